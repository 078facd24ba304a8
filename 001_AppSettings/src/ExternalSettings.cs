/*
 * Stores options for external tools in a lazily created singleton over SettingsBase: timeouts,
 * heap sizes and extra command-line argument strings. Heap sizes and argument strings are kept as
 * raw text and are never parsed here, so whatever is stored is handed back unchanged. Each
 * property's name is its key in ExternalSettings.xml.
 */
using System;

namespace AppSettings
{
    public class ExternalSettings : SettingsBase
    {
        #region Singleton
        static ExternalSettings _Instance;
        public static ExternalSettings Instance
        {
            get
            {
                // The first access creates the instance and later accesses return it, so all
                // readers see the same values.
                return _Instance ?? ( _Instance = new ExternalSettings() );
            }
        }
        #endregion

        #region Properties

        public bool ForceM10Decompile
        {
            get { return GetValue(() => false); }
            set { SetValue(value); }
        }

        public bool IgnoreM10SyntaxErrors
        {
            get { return GetValue(() => false); }
            set { SetValue(value ); }
        }

        public string AdditionalADBCommands
        {
            // An empty string is a valid default. It is saved with Type String and reloads as an
            // empty string rather than being skipped.
            get { return GetValue( () => "" ); }
            set { SetValue( value ); }
        }

        public String Dex2JarMaxHeapSize
        {
            // The size stays text such as "1024m". Because of that, a malformed value is not
            // caught by StringToObject and loads as it stands.
            get { return GetValue( () => "1024m" ); }
            set { SetValue( value ); }
        }

        public String SmaliMaxHeapSize
        {
            get { return GetValue(()=> "512m"); }
            set { SetValue( value ); }
        }

        public String ApkToolMaxHeapSize
        {
            get{ return GetValue( ()=>"512m" ); }
            set { SetValue( value ); }
        }

        public int Dex2JarTimeout
        {
            // The timeout is an integer with no unit stated in the code. A stored value that is
            // not a valid Int32 is logged and dropped, and reading falls back to 300.
            get{ return GetValue( () => 300 ); }
            set { SetValue( value ); }
        }

        public int JadTimeout
        {
            get { return GetValue(() => 600 ); }
            set { SetValue(value); }
        }

        public bool UseJdGui
        {
            get { return GetValue( ()=>false ); }
            set { SetValue( value ); }
        }

        public string DefaultAdditionalApktoolDecompileArgs
        {
            get { return GetValue( () => "" ); }
            set { SetValue( value ); }
        }

        public string DefaultAdditionalApktoolCompileArgs
        {
            get { return GetValue( () => "" ); }
            set { SetValue( value ); }
        }

        public string DefaultAdditionalSmaliArgs
        {
            get { return GetValue( () => ""); }
            set { SetValue( value ); }
        }

        public string DefaultAdditionalBaksmaliArgs
        {
            // The default keeps its trailing space. The String case of StringToObject returns the
            // text unchanged, so the space survives a save and reload.
            get { return GetValue( ()=> "--sequential-labels "); }
            set { SetValue( value ); }
        }

        #endregion

        //#################################################################################################################

        #region BASE

        protected override String SettingsName
        {
            // The file name under the settings folder.
            get { return "ExternalSettings.xml"; }
        }
        
        #endregion
    }
}
