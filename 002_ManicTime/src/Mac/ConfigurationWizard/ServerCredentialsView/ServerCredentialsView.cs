/*
 * Native-registered wizard view whose handle and coder constructors, the latter used when loading
 * from an archive, both call an empty Initialize.
 */
using AppKit;
using Foundation;
namespace ManicTime.Mac.ConfigurationWizard.ServerCredentialsView
{
  [Register("ServerCredentialsView")]
  public class ServerCredentialsView : NSView, IConfigurationWizardView
  {
    public ServerCredentialsView(nint handle)
        : base(handle)
    {
      Initialize();
    }

    [Export("initWithCoder:")]
    public ServerCredentialsView(NSCoder coder)
        : base(coder)
    {
      Initialize();
    }

    private void Initialize()
    {

    }
  }
}
