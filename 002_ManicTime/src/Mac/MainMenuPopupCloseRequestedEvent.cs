/*
 * Has no members; whatever it means lies in the type alone.
 */
namespace ManicTime.Mac
{
  public class MainMenuPopupCloseRequestedEvent
  {
  }
}
