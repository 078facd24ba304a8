/*
 * Defines a node of a settings tree: each pane has a display name, a user control as its content,
 * and an observable list of child panes that starts empty.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace DALSAFEN.Windows.GlobalSettings.SettingsPanes
{
    public class BaseSettingsPane
    {
        protected BaseSettingsPane()
        {
            Children = new ObservableCollection<BaseSettingsPane>();
        }

        public string Name { get; protected set; }
        public UserControl Content { get; protected set; }

        public ObservableCollection<BaseSettingsPane> Children { get; set; }
    }
}
