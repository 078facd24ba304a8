using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DALSAFEN.Logic.TenSolution;
using LogFramework;

namespace DALSAFEN.Logic.Misc
{
    /// <summary>
    /// Named text values of a solution, project or preset. A name added again replaces the earlier
    /// value; a name that is missing or holds an unreadable value gives the caller's default.
    /// </summary>
    public class XmlSettingsObject
    {
        #region Members

        private readonly List<XmlSetting> _Settings = new List<XmlSetting>();

        #endregion

        #region Properties

        public IEnumerable<XmlSetting> Settings
        {
            get { return _Settings; }
        }

        #endregion

        #region Add

        private void AddSetting(XmlSetting setting)
        {
            _Settings.RemoveAll(s => s.Name == setting.Name);
            _Settings.Add(setting);
        }

        public void AddSetting(string name, string value)
        {
            AddSetting(new XmlSetting(name, value));
        }

        public void AddSetting(string name, bool value)
        {
            AddSetting(new XmlSetting(name, value));
        }

        public void AddSetting(string name, Enum value)
        {
            AddSetting(new XmlSetting(name, value));
        }

        public void AddSetting(string name, int value)
        {
            AddSetting(new XmlSetting(name, value.ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Copies every setting of the other object, replacing values stored under the same names.
        /// </summary>
        public void AddRange(XmlSettingsObject settings)
        {
            foreach (XmlSetting setting in settings.Settings.ToList())
            {
                AddSetting(setting);
            }
        }

        #endregion

        #region Get

        /// <summary>
        /// Returns null when the name is missing.
        /// </summary>
        public string GetSettingString(string name)
        {
            XmlSetting setting = _Settings.FirstOrDefault(s => s.Name == name);
            return setting == null ? null : setting.Value;
        }

        public bool GetSettingBool(string name, bool defaultValue)
        {
            bool result;
            return bool.TryParse(GetSettingString(name), out result) ? result : defaultValue;
        }

        public int GetSettingInt(string name, int defaultValue)
        {
            int result;
            return int.TryParse(GetSettingString(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        /// <summary>
        /// Reads an enum stored by member name.
        /// </summary>
        public T GetSettingEnum<T>(string name, T defaultValue) where T : struct
        {
            string value = GetSettingString(name);
            if (value == null)
                return defaultValue;

            T result;
            if (Enum.TryParse(value, out result))
                return result;

            Logger.LogWarning(string.Format("Unknown value '{0}' for setting '{1}', using '{2}'.", value, name, defaultValue));
            return defaultValue;
        }

        #endregion
    }
}
