/*
 * Holds tool locations, recent path and file lists, and a custom project folder in a lazily
 * created singleton over SettingsBase. The properties are stored by name in PathSettings.xml.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using Utilities;

namespace AppSettings
{
    public class PathSettings : SettingsBase
    {
        #region Singleton
        static PathSettings _Instance;
        public static PathSettings Instance
        {
            get
            {
                // Creates the instance on first access and reuses it afterwards.
                return _Instance ?? ( _Instance = new PathSettings() );
            }
        }
        #endregion

        #region Properties

        public String ADB
        {
            get { return GetValue(() => ""); }
            set { SetValue(value); }
        }

        public String Java
        {
            // The method group serves as the default factory. It is called only when no Java entry
            // is stored, and its result is cached and saved like any other value.
            get { return GetValue( FileSystem.GetJavaInstallationPath ); }
            set { SetValue( value ); }
        }

        /// <summary>
        /// Browsable(false) keeps these lists out of property grids that list this object's
        /// properties.
        /// </summary>
        [Browsable( false )]
        public StringCollection RecentPaths
        {
            // The first read caches a new empty collection and later reads return that same
            // object. Adding entries to it changes the stored list without raising
            // PropertyChanged, and Save writes the entries joined with '*'.
            get{ return GetValue( () => new StringCollection() ); }
            set { SetValue( value ); }
        }

        [Browsable( false )]
        public StringCollection RecentFiles
        {
            get { return GetValue(()=>new StringCollection()); }
            set { SetValue( value ); }
        }

        public string CustomProjectPath
        {
            get { return GetValue( ()=> "" ); }
            set { SetValue( value ); }
        }

        public bool AutoScanCustomProjectPath
        {
            get { return GetValue(()=>true); }
            set { SetValue( value ); }
        }

        #endregion

        //#################################################################################################################

        #region BASE

        protected override String SettingsName
        {
            // The file name joined to the settings folder.
            get { return "PathSettings.xml"; }
        }
        #endregion
    }
}
