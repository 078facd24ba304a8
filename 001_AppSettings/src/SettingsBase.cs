/*
 * Provides a keyed value store that each settings class fills through its property getters and
 * setters, with property names as keys. Initialize fixes the file path and Load reads the XML,
 * turning each typed string into an object. GetValue caches a default for any missing key, and
 * SetValue stores a value and raises PropertyChanged. Save writes the whole dictionary back,
 * including defaults and entries that no property reads. Load clears the store, so values read or
 * set before Initialize are discarded.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using System.Xml.Linq;
using LogFramework;

namespace AppSettings
{
    /// <summary>
    /// Derived classes supply only SettingsName and properties that call GetValue and SetValue,
    /// whose names become the XML keys.
    /// </summary>
    public abstract class SettingsBase : INotifyPropertyChanged
    {

        #region VARIABLES

        protected abstract String SettingsName { get; } // name of the settings used for deriving class in save format

        /// <summary>
        /// Stays null until Initialize succeeds in combining the path, and Save writes to whatever
        /// path it holds.
        /// </summary>
        String SettingsPath; // path to settings file
        /// <summary>
        /// Holds the parsed values. Every entry must be one of the six types that StringToObject
        /// and ObjectToString handle, and must be non-null, because Save calls GetType on each.
        /// </summary>
        Dictionary<String, object> SettingsValues; // known settings values

        #endregion


        //#########################################################################################################################
        //#########################################################################################################################

        #region INIT

        /// <summary> Constructor, initializes stuff. </summary>
        protected SettingsBase()
        {
            SettingsValues = new Dictionary<String, object>();
        }

        /// <summary> Initialize settings: setup file, create directory, load settings. </summary>
        public void Initialize(String settingsPath)
        {
            try
            {
                // If this combine throws, the error is logged and Load still runs. With a null
                // path File.Exists returns false, so Load leaves the store empty.
                SettingsPath = Path.Combine(settingsPath, SettingsName);
                string directory = Path.GetDirectoryName(SettingsPath);

                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
            }
            catch (Exception e)
            {
                Logger.LogError( "Error while setting up settings folder, exception: '" + e.Message + "', settingsPath: " + SettingsPath );
            }

            Load();
        }

        /// <summary> Load settings from file. </summary>
        void Load()
        {
            try
            {
                // Clearing first makes a reload replace, not merge, any values cached by earlier
                // reads or sets.
                SettingsValues.Clear();

                // A missing file leaves the store empty, so each getter returns and caches its
                // default.
                if (!File.Exists(SettingsPath))
                {
                    return; // no settings file available
                }

                XDocument document;
                try
                {
                    document = XDocument.Load(SettingsPath);
                }
                catch (Exception e)
                {
                    // An unreadable file is logged and left in place. The store stays empty until
                    // the next Save overwrites the file.
                    Logger.LogError("Error while parsing xml settings file, file is probably corrupt! Name: " + SettingsName + ", Exception: " + e.Message );
                    return;
                }

                XElement settings = document.Element("Settings");
                if (settings == null)
                {
                    Logger.LogError("Settings file is broken, can't find 'Settings' Element! Name: " + SettingsName );
                    return;
                }

                // Every child element is read, whatever its element name. Entries for names no
                // property reads are kept and written back by Save.
                foreach (XElement element in settings.Elements())
                {
                    // A missing Name, Value or Type attribute throws here and reaches the outer
                    // catch. Entries already added stay, and the rest of the file is not read.
                    String name = element.Attribute("Name").Value;
                    String value = element.Attribute("Value").Value;
                    String type = element.Attribute("Type").Value;

                    // The first entry with a given name wins; later duplicates are logged and
                    // skipped.
                    if (SettingsValues.ContainsKey( name ) )
                    {
                        Logger.LogFatalError("Duplicate setting found: " + name );
                        continue;
                    }

                    object result = StringToObject( value, type );
                    if (result == null)
                    {
                        // A null result means the conversion failed or the type was unknown.
                        // Skipping the entry lets the getter fall back to its default.
                        continue;
                    }

                    SettingsValues.Add( name, result );
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error while loading settings file! Name: " + SettingsName + ", Exception: " + e.Message );
            }
        }

        /// <summary> Converts setting string to correct object. </summary>
        object StringToObject(String value, String type)
        {
            object result = null;

            try
            {
                // Type holds the short runtime type name that Save writes, so each case matches
                // one type ObjectToString can produce.
                switch (type)
                {
                    case "String":
                        result = value;
                        break;
                    case "Int32":
                        result = Int32.Parse(value);
                        break;
                    case "Boolean":
                        result = Boolean.Parse(value);
                        break;
                    case "Color":
                        // Reads back the text that Color.ToString writes, such as "#FF112233".
                        result = ColorConverter.ConvertFromString(value);
                        break;
                    case "Double":
                        result = Double.Parse(value);
                        break;
                    case "StringCollection":
                        StringCollection collection = new StringCollection();

                        // Entries are split on '*' with empty pieces dropped, so "a*b*" gives "a"
                        // and "b". An entry that contains '*' splits into parts, and an empty
                        // entry is lost.
                        String[] entries = value.Split( new[]{'*'}, StringSplitOptions.RemoveEmptyEntries  );
                        foreach (String entry in entries)
                        {
                            collection.Add( entry );
                        }

                        result = collection;
                        break;
                    default:
                        Logger.LogFatalError("Unhandled settings type: " + type );
                        break;
                }
            }
            catch (Exception e)
            {
                // Parse failures are logged here and result stays null, which tells Load to skip
                // the entry.
                Logger.LogError( String.Format("Broken settings value, failed to convert string to object! Type: {0}, Value: {1}, Exception: {2}", type, value, e.Message) );
            }

            return result;
        }

        #endregion


        //#########################################################################################################################
        //#########################################################################################################################

        #region SET & GET

        /// <summary> Set setting value. </summary>
        protected void SetValue(object value, [CallerMemberName] String name = null)
        {
            // The name comes from CallerMemberName, so it is empty only if a caller passes one
            // explicitly.
            if (String.IsNullOrEmpty(name))
            {
                Logger.LogFatalError("Trying to set value with empty settings name!");
                return;
            }

            if (!SettingsValues.ContainsKey(name))
            {
                SettingsValues.Add(name, null);
            }

            // The event is raised even when the new value equals the old one.
            SettingsValues[name] = value;
            OnPropertyChanged(name);
        }

        /// <summary> Get setting value. </summary>
        protected T GetValue<T>(Func<T> defaultValue, [CallerMemberName] String name = null)
        {
            if (String.IsNullOrEmpty(name))
            {
                Logger.LogFatalError("Trying to get value with empty settings name!");
                return defaultValue();
            }

            // A missing key gets the default stored, so the default is fixed from the first read
            // on and is written by the next Save.
            if (!SettingsValues.ContainsKey(name))
            {
                T result = defaultValue();
                SettingsValues.Add(name, result);

                return result;
            }

            // The cast throws if the loaded object is not a T, for example an entry of Type Int32
            // read by a bool property.
            return (T) SettingsValues[ name ];
        }

        #endregion


        //#########################################################################################################################
        //#########################################################################################################################

        #region SAVE

        /// <summary> Save settings to file. </summary>
        public void Save()
        {
            // The file is rebuilt from the dictionary alone and overwrites what was on disk.
            XDocument document = new XDocument( );
            XElement settings = new XElement("Settings");
            document.Add( settings );

            foreach (KeyValuePair<String, object> setting in SettingsValues)
            {
                XElement element = new XElement("Setting");
                element.Add( new XAttribute("Name", setting.Key) );
                element.Add( new XAttribute("Value", ObjectToString(setting.Value) ) );
                // The runtime type's short name, such as "Int32" or "StringCollection", is what
                // StringToObject switches on when loading.
                element.Add( new XAttribute("Type", setting.Value.GetType().Name) );
                settings.Add( element );
            }

            document.Save(SettingsPath);
        }

        /// <summary> Converts object to string. </summary>
        String ObjectToString(object value)
        {
            String type = value.GetType().Name;

            switch (type)
            {
                case "String":
                case "Boolean":
                case "Color":
                case "Int32":
                case "Double":
                    return value.ToString();
                case "StringCollection":
                    StringCollection collection = value as StringCollection;
                    // Each entry is followed by '*', so ["a","b"] becomes "a*b*" and an empty
                    // collection becomes "".
                    return collection.Cast<string>().Aggregate("", (current, entry) => current + entry  + "*");
                default:
                    Logger.LogFatalError("Can't convert object to string. Type: " + type);
                    // The entry is still written with this text. On reload its unknown Type is
                    // logged and the entry is skipped.
                    return "TYPE NOT DEFINED!!!";
            }
        }

        #endregion


        //#########################################################################################################################
        //#########################################################################################################################

        #region RESET
        /// <summary> Reset all settings to default. Just remove all known settings, thus they will be recreated in GetValue(). </summary>
        public void Reset()
        {
            // The file is untouched until Save runs. No PropertyChanged is raised, and entries for
            // unknown names are dropped too.
            SettingsValues.Clear();
        }
        #endregion


        //#########################################################################################################################
        //#########################################################################################################################

        #region INotifyPropertyChanged

        /// <summary> Interface implementation. </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary> Raise event. </summary>
        void OnPropertyChanged(String propertyName = null)
        {
            // Copying the delegate first means a handler removed between the check and the call
            // cannot leave it null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
