/*
 * Provides an attached Stretch property for ListViews whose GridView columns should share the
 * leftover width. Setting the property runs the coerce callback, which subscribes to the
 * ListView's Loaded and SizeChanged events. Both events call SetColumnWidths. On its first run,
 * SetColumnWidths picks out the columns with no explicit width and stores that list in the
 * ListView's Tag. Later runs reuse the list, because those columns have been given fixed widths by
 * then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DALSAFEN.Logic.General {

    public class ListViewColumns : DependencyObject {

        public static readonly DependencyProperty StretchProperty = DependencyProperty.RegisterAttached("Stretch",
                                                                                                 typeof(bool),
                                                                                                 typeof(ListViewColumns),
                                                                                                 new UIPropertyMetadata(true, null,
                                                                                                 new CoerceValueCallback(
                                                                                                     OnCoerceStretch)));

        public static bool GetStretch(DependencyObject obj) {
            return (bool)obj.GetValue(StretchProperty);
        }

        public static void SetStretch(DependencyObject obj, bool value) {
            obj.SetValue(StretchProperty, value);
        }

        /// <summary>
        /// Coercion is used as the hook to attach the event handlers, and it returns the value
        /// unchanged.
        /// </summary>
        private static object OnCoerceStretch(DependencyObject source, object value) {
            ListView listView = source as ListView;
            if(listView == null) {
                throw new ArgumentException("This property may only be used on ListViews");
            }
            listView.Loaded += lv_Loaded;
            listView.SizeChanged += lv_SizeChanged;
            return value;
        }

        private static void lv_SizeChanged(object sender, SizeChangedEventArgs e) {
            ListView listView = sender as ListView;
            // Size changes before the first load are ignored, because the Loaded handler does the
            // initial layout.
            if(listView != null && listView.IsLoaded) {
                SetColumnWidths(listView);
            }
        }

        private static void lv_Loaded(object sender, RoutedEventArgs e) {
            ListView listView = sender as ListView;
            SetColumnWidths(listView);
        }

        private static void SetColumnWidths(ListView listView) {
            List<GridViewColumn> columns = listView.Tag as List<GridViewColumn>;
            double totalSetWidth = 0.0;

            // Views other than GridView are left untouched, and Tag is not written.
            GridView gridView = listView.View as GridView;
            if (gridView != null) {
                if (columns == null) {
                    columns = new List<GridViewColumn>();
                    foreach (GridViewColumn column in gridView.Columns) {
                        // Written as a negated comparison so that NaN (Auto width) also counts as
                        // a stretch column, along with any negative width.
                        if (!(column.Width >= 0)) {
                            columns.Add(column);
                        } else {
                            totalSetWidth += column.ActualWidth;
                        }
                    }
                } else {
                    // The cached stretch columns now have numeric widths, so the fixed total is
                    // taken from every column that is not in the cached list.
                    totalSetWidth = gridView.Columns.Where(column => !columns.Contains(column)).Sum(column => column.ActualWidth);
                }

                foreach (GridViewColumn column in columns) {
                    // For example, a ListView 500 wide with 200 of fixed columns and two stretch
                    // columns gives 150 each, and each is set to 140.
                    double newWidth = (listView.ActualWidth - totalSetWidth) / columns.Count;
                    // If the share is under 10, the column keeps its previous width rather than
                    // getting a zero or negative one.
                    if (newWidth >= 10) {
                        column.Width = newWidth - 10;
                    }
                }

                // The list overwrites anything else held in Tag; keeping it there is what lets
                // later calls recognise the stretch columns.
                listView.Tag = columns;                
            }
        }
    }
}
