using DRIVE.UI.Core;

namespace DRIVE.UI.Windows
{
    public class GameLoadingWindow : ScreenSingleton<GameLoadingWindow>
    {
    }
}
