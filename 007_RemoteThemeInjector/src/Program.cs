/*
 * Console entry point that picks a theme file (*.rti) and a target apk from the executable's own
 * folder, then hands both paths to RTIPatcher.PatchApk. All output goes through RTILogger, whose
 * LogMessageReceived event is hooked up first so that the console handler below prints every later
 * message. Each selection lists the candidates numbered from 1 and repeats until an in-range
 * number is entered. A lone candidate is taken without prompting. A command-line argument
 * overrides the chosen theme, and every path ends in CloseApp, which waits for a key and ends the
 * process.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using RTILibrary;

namespace RemoteThemeInjector
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            // Subscribed before the banner is logged so that these first messages also reach the
            // console handler.
            RTILogger.LogMessageReceived += LogMessageReceived;

            RTILogger.Log("Welcome to RTI, the 'Remote Theme Injector'!", LogStatus.Normal);
            RTILogger.Log("Version: " + Assembly.GetExecutingAssembly().GetName().Version, LogStatus.Normal);
            RTILogger.NewLine();

            #region Theme Selection

            // Files are searched next to the executable rather than in the working directory, and
            // subfolders are not searched.
            var currentDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var themes = Directory.EnumerateFiles(currentDirectory, "*.rti", SearchOption.TopDirectoryOnly).ToList();

            if (themes.Count < 1)
            {
                RTILogger.Log("No themes found! Please ensure the desired theme\r\n" +
                              "is in the same folder as the patcher.", LogStatus.Normal);
                // CloseApp ends the process with Environment.Exit, so the indexing below never
                // runs on an empty list.
                CloseApp();
            }

            var selectedTheme = "";

            if (themes.Count > 1)
            {
                RTILogger.Log(string.Format("Found {0} themes", themes.Count), LogStatus.Normal);

                bool valid;
                do
                {
                    RTILogger.Log("Please select one of the following themes by entering its number and\r\npressing ENTER:", LogStatus.Normal);

                    var i = 1;
                    foreach (var theme in themes)
                    {
                        RTILogger.Log(string.Format("     [{0}]: {1}", i, Path.GetFileNameWithoutExtension(theme)), LogStatus.Normal);
                        i++;
                    }

                    var input = Console.ReadLine();

                    // Only 1 through Count is accepted: with 3 themes, "0", "4" or "abc" fail and
                    // the menu is printed again, while "2" selects themes[1].
                    valid = int.TryParse(input, out int inputParsed) && inputParsed > 0 && inputParsed <= themes.Count;
                    if (!valid)
                    {
                        RTILogger.Log("Please enter a valid number!", LogStatus.Normal);
                        RTILogger.NewLine();
                    }
                    else
                    {
                        selectedTheme = themes[inputParsed - 1];
                    }
                } while (!valid);
            }
            else
            {
                selectedTheme = themes[0];
            }

            // The argument is applied after selection, so with several themes the user is still
            // prompted and that answer is then replaced by args[0].
            if (args.Length > 0)
            {
                selectedTheme = args[0];
                RTILogger.Log("Using argument supplied theme: " + selectedTheme, LogStatus.Normal);
            }

            #endregion

            #region APK Selection

            var apks = Directory.EnumerateFiles(currentDirectory, "*.apk", SearchOption.TopDirectoryOnly).ToList();
            var selectedApk = "";

            if (apks.Count < 1)
            {
                RTILogger.Log("No apk found! Please ensure the target apk\r\n" +
                              "is in the same folder as the patcher.", LogStatus.Normal);
                CloseApp();
            }

            // The zero case has already exited, so the else branch only runs for two or more apks.
            if (apks.Count == 1)
            {
                selectedApk = apks[0];
            }
            else
            {
                RTILogger.Log(string.Format("Found {0} apks", apks.Count), LogStatus.Normal);

                bool valid;
                do
                {
                    RTILogger.Log("Please select one of the following apks by entering its number and\r\npressing ENTER:", LogStatus.Normal);

                    var i = 1;
                    foreach (var apk in apks)
                    {
                        RTILogger.Log(string.Format("     [{0}]: {1}", i, Path.GetFileNameWithoutExtension(apk)), LogStatus.Normal);
                        i++;
                    }

                    var input = Console.ReadLine();

                    valid = int.TryParse(input, out int inputParsed) && inputParsed > 0 && inputParsed <= apks.Count;
                    if (!valid)
                    {
                        RTILogger.Log("Please enter a valid number!", LogStatus.Normal);
                        RTILogger.NewLine();
                    }
                    else
                    {
                        selectedApk = apks[inputParsed - 1];
                    }
                } while (!valid);
            }

            #endregion

            // A failure while patching is reported by its message only, and the app then closes
            // the same way as after a successful patch.
            try
            {
                RTIPatcher.PatchApk(selectedTheme, selectedApk);
            }
            catch (Exception e)
            {
                RTILogger.LogError("Fatal exception: " + e.Message);
            }

            CloseApp();
        }

        private static void CloseApp()
        {
            RTILogger.NewLine();
            RTILogger.NewLine();
            RTILogger.Log("Press any key to exit.", LogStatus.Normal);
            Console.ReadKey();
            // The exit code is 0 on every path, including after a reported patch failure.
            Environment.Exit(0);
        }

        /// <summary>
        /// Console handler for RTILogger messages: Normal keeps the current color, while Warning,
        /// Error and Success switch to yellow, red and green. Any other status value throws before
        /// anything is written.
        /// </summary>
        private static void LogMessageReceived(string msg, LogStatus status)
        {
            // Saved so that the color can be restored after the line is written, keeping later
            // Normal messages in the console's own color.
            var defaultColor = Console.ForegroundColor;

            switch (status)
            {
                case LogStatus.Normal:
                    break;
                case LogStatus.Warning:
                    Console.ForegroundColor = ConsoleColor.Yellow;
                    break;
                case LogStatus.Error:
                    Console.ForegroundColor = ConsoleColor.Red;
                    break;
                case LogStatus.Success:
                    Console.ForegroundColor = ConsoleColor.Green;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(status));
            }

            Console.WriteLine(msg);
            Console.ForegroundColor = defaultColor;
        }
    }
}
