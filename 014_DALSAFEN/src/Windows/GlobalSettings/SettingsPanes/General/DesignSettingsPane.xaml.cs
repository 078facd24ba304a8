/*
 * Code-behind for the design settings pane; the constructor only loads its markup.
 */
using System.Windows.Controls;

namespace DALSAFEN.Windows.GlobalSettings.SettingsPanes.General
{
    public partial class DesignSettingsPane : UserControl
    {
        #region Constructors

        public DesignSettingsPane()
        {
            InitializeComponent();
        }

        #endregion
    }
}
