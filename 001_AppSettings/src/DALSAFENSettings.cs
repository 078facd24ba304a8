/*
 * Holds the application-wide option flags in a lazily created singleton whose properties read and
 * write the SettingsBase store, keyed by each property's own name. Stored values replace the
 * defaults only after Initialize loads the file.
 */
using System;

namespace AppSettings
{
    /// <summary>
    /// Persisted to DALSAFENSettings.xml. Only the first two options default to true. The rest stay off
    /// until set.
    /// </summary>
    public class DALSAFENSettings : SettingsBase
    {
        #region Singleton
        static DALSAFENSettings _Instance;
        public static DALSAFENSettings Instance
        {
            get
            {
                // The first access builds the instance and stores it, and later accesses return
                // that same object, so all callers share one set of values.
                return _Instance ?? ( _Instance = new DALSAFENSettings() );
            }
        }
        #endregion

        #region Properties

        public bool UploadUsageData
        {
            // The lambda runs only while nothing is stored under "UploadUsageData". Its result is
            // then cached and is written out by the next Save.
            get{ return GetValue( ()=> true ); }
            set { SetValue( value ); }
        }

        public bool SearchForUpdates
        {
            get { return GetValue(() => true); }
            set { SetValue(value); }
        }

        public bool SearchForBetaUpdates
        {
            get{ return GetValue( () => false ); }
            set { SetValue( value ); }
        }

        public bool ClearLogsUponBuild
        {
            get { return GetValue(() => false); }
            set { SetValue(value); }
        }

        public bool AutomaticBackupBeforeImport
        {
            get { return GetValue(() => false); }
            set { SetValue(value); }
        }

        public bool AutomaticBackupAfterImport
        {
            get { return GetValue(() => false); }
            set { SetValue(value); }
        }

        public bool StartAsAdmin
        {
            get { return GetValue(() => false); }
            set { SetValue(value); }
        }

        public bool EnableTestFeatures
        {
            get { return GetValue(()=>false); }
            set { SetValue( value ); }
        }

        #endregion

        //#################################################################################################################

        #region BASE

        protected override String SettingsName
        {
            // Joined with the folder given to Initialize to form the file path, and quoted in load
            // error messages.
            get { return "DALSAFENSettings.xml"; }
        }
        #endregion
    }
}
