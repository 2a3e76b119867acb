namespace Oblatix.ManicTime.Shared.UserSettings.Dto.Common
{
    public enum ScreenCaptureMode
    {
        SingleScreen,
        AllScreens
    }
}
