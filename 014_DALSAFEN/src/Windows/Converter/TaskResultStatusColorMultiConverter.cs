/*
 * Picks the text brush for a WPF multi-binding from a task's status and result: blue while the
 * task is running, red when it finished with Failed, and green for a finished success and for
 * every other combination. The three brushes are static, so every converter instance hands out the
 * same objects.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using TaskFramework;

namespace DALSAFEN.Windows.Converter
{
    //------------------------------------------------------------------------------------------
    // This converter return the text color of a progress bar
    // The two parameters are the TaskStatus and TaskResult
    public class TaskResultStatusColorMultiConverter : IMultiValueConverter
    {
        private static readonly Brush BlueBrush = new SolidColorBrush(Color.FromRgb(43, 87, 154));
        private static readonly Brush GreenBrush = new SolidColorBrush(Color.FromRgb(0, 128, 0));
        private static readonly Brush RedBrush = new SolidColorBrush(Color.FromRgb(202, 81, 0));

        //----------------------------------------------------------------------------------
        // Here is the logic of the status
        public object Convert(object[] values, Type targetType,
            object parameter, CultureInfo culture)
        {

            // Both the count and the order are checked, so a binding that passes the result first
            // fails here with an ArgumentException rather than being cast wrongly below.
            if (values.Length != 2 || !(values[0] is TaskStatus) || !(values[1] is TaskResult))
                throw new ArgumentException("Values are from wrong type or in wrong order!");

            var status = (TaskStatus) values[0];
            var result = (TaskResult) values[1];

            switch (status)
            {
                case TaskStatus.Finished:
                    switch (result)
                    {
                        case TaskResult.Success:
                            return GreenBrush;

                        case TaskResult.Failed:
                            return RedBrush;
                    }
                    // A finished task whose result is neither Success nor Failed breaks out here
                    // and ends with the green fallback below.
                    break;

                case TaskStatus.RunningProgress:
                    return BlueBrush;

                case TaskStatus.RunningIndeterminate:
                    return BlueBrush;

            }

            // Reached for any status not handled above and for the finished case that broke out,
            // so all of those render green.
            return GreenBrush;
        }

        // Not in use in this case
        #region Conversion back not in use

        public object[] ConvertBack(object value, Type[] targetTypes,
            object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
