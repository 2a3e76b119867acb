/*
 * Registers LegacyLicenseProvider with Autofac as the single shared ILLProvider implementation.
 */
using Autofac;
using ManicTime.Client.Licensing;

namespace ManicTime.Mac.Licensing;
internal class LicensingModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<LegacyLicenseProvider>().As<ILLProvider>().SingleInstance();
    }
}
