/*
 * Turns a sequence of TenProjectViewModel objects into the sequence of their SettingsPane values
 * for a one-way binding; any other input gives null, and converting back throws
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Animation;
using DALSAFEN.Logic.TenSolution.TenProject;
using DALSAFEN.Windows.GlobalSettings.SettingsPanes;
using DALSAFEN.Windows.GlobalSettings.SettingsPanes.External;

namespace DALSAFEN.Windows.Converter
{
    class ProjectSettingsPaneConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var list = value as IEnumerable<TenProjectViewModel>;
            if (list == null) return null;
            // The projection is lazy, so each SettingsPane is read when the binding enumerates the
            // result, not during Convert.
            return list.Select(ten => ten.SettingsPane);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
