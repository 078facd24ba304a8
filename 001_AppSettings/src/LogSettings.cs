/*
 * Holds visibility switches for log levels in a lazily created singleton over SettingsBase, stored
 * in LogSettings.xml by property name. Four levels default to shown and the debug level to hidden.
 */
using System;

namespace AppSettings
{
    public class LogSettings : SettingsBase
    {
        #region Singleton
        static LogSettings _Instance;
        public static LogSettings Instance
        {
            get
            {
                // Builds the single instance on first access.
                return _Instance ?? ( _Instance = new LogSettings() );
            }
        }
        #endregion

        #region Properties

        public bool ShowNormal
        {
            get{ return GetValue( () => true ); }
            set { SetValue( value ); }
        }

        public bool ShowSuccess
        {
            get { return GetValue(()=>true); }
            set { SetValue( value ); }
        }

        public bool ShowWarning
        {
            get { return GetValue(()=>true); }
            set { SetValue( value ); }
        }

        public bool ShowError
        {
            get { return GetValue(()=>true); }
            set { SetValue( value ); }
        }

        public bool ShowDebug
        {
            // Debug is the only level that starts hidden. It turns on only once a true value is
            // set or loaded.
            get { return GetValue(()=>false); }
            set { SetValue( value ); }
        }

        #endregion

        //#################################################################################################################

        #region BASE

        protected override String SettingsName
        {
            // The file name joined to the settings folder in Initialize.
            get { return "LogSettings.xml"; }
        }
        #endregion
    }
}
