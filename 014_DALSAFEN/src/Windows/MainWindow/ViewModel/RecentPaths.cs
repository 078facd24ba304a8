/*
 * Six kinds of recent path; Projects is 0, so it is the default.
 */
namespace DALSAFEN.Windows.MainWindow.ViewModel
{
    public enum RecentPaths
    {
        Projects,
        Solutions,
        Imports,
        ADB,
        SignApk,
        Frameworks
    }
}
