/*
 * Launches calc.exe from the Windows system folder, or shows an error box naming the path it
 * checked when that file is missing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;
using DALSAFEN.Logic.Commands.Misc;

namespace DALSAFEN.Logic.Commands.Extras
{
    public class OpenWindowsCalculatorCommand : BaseCommand
    {
        private static ICommand _Instance;
        private OpenWindowsCalculatorCommand() : base(false)
        {
        }

        public static ICommand Instance => _Instance ?? (_Instance = new OpenWindowsCalculatorCommand());

        public override void Execute(object parameter)
        {
            LogUsage();

            // SpecialFolder.System is the system directory, e.g. C:\Windows\System32, so calcPath
            // becomes C:\Windows\System32\calc.exe.
            string windowsPath = Environment.GetFolderPath(Environment.SpecialFolder.System);
            string calcPath = Path.Combine(windowsPath, "calc.exe");
            // Checking first turns a missing file into a message instead of an exception from
            // Process.Start.
            if (File.Exists(calcPath))
            {
                Process.Start(calcPath);
            }
            else
            {
                MessageBox.Show("Couldn't find windows calculator!\r\nPath: " + calcPath, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
    }
}
