/*
 * Holds user-interface preferences as one shared object whose properties read and write through
 * the base class's GetValue and SetValue, with each getter handing GetValue a lambda for that
 * property's built-in value. The object is created on the first read of Instance, and SettingsName
 * gives the base class the name "UISettings.xml". Several properties are hidden from property-grid
 * editors with Browsable(false). DefaultBaseColor and DefaultFontSize have no setters and repeat
 * the built-in values of BaseColor and FontSize.
 */
using System.Windows.Media;
using System.ComponentModel;

namespace AppSettings
{
    public class UISettings : SettingsBase
    {
        /// <summary>
        /// Backing field for Instance; it stays null until Instance is first read.
        /// </summary>
        private static UISettings _Instance = null;
        protected override string SettingsName
        {
            get { return "UISettings.xml"; }
        }
        public static UISettings Instance
        {
            // The ?? assigns a new UISettings only while _Instance is null, so every later read
            // returns that same object.
            get { return _Instance ?? (_Instance = new UISettings()); }
        }

        public bool SaveDockLayout
        {
            get
            {
                return GetValue(() => true);
            }
            set { SetValue(value); }
        }

        /// <summary>
        /// Browsable(false) keeps this property out of PropertyGrid-style editors, but code can
        /// still read and set it.
        /// </summary>
        [Browsable(false)]
        public string DefaultDockLayout
        {
            get
            {
                return GetValue(() => "");
            }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public string DockLayout
        {
            get
            {
                return GetValue(() => "");
            }
            set { SetValue(value); }
        }

        public Color BaseColor
        {
            get
            {
                // ColorConverter parses the #AARRGGBB hex string into a WPF Color each time this
                // lambda runs.
                return GetValue(() => (Color)ColorConverter.ConvertFromString("#FF2B579A"));
            }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public Color DefaultBaseColor
        {
            // There is no setter, and the lambda uses the same literal as BaseColor's built-in
            // value.
            get
            {
                return GetValue(() => (Color)ColorConverter.ConvertFromString("#FF2B579A"));
            }
        }

        public bool ShowWelcomeDocument
        {
            get
            {
                return GetValue(() => true);
            }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public bool UseProjectWizard
        {
            get
            {
                return GetValue(() => false);
            }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public bool AskForUserKnowledge
        {
            get
            {
                return GetValue(() => true);
            }
            set { SetValue(value); }
        }

        public bool AlwaysRecompileUnsavedChanges
        {
            get
            {
                return GetValue(() => false);
            }
            set { SetValue(value); }
        }

        public double FontSize
        {
            get
            {
                // The d suffix makes the literal a double, matching the property type.
                return GetValue(() => 13d);
            }
            set { SetValue(value); }
        }

        public double DefaultFontSize
        {
            get
            {
                return GetValue(() => 13d);
            }
        }

        public bool AutoExpandSolutionExplorerEntries
        {
            get
            {
                return GetValue(() => true);
            }
            set { SetValue(value); }
        }

        public bool AlwaysResetProjectNameWhenChangingBinaryPathInNewProjectWindow
        {
            get
            {
                return GetValue(() => false);
            }
            set { SetValue(value); }
        }

        /// <summary>
        /// Property editors show this Description text; the getter returns the raw string without
        /// splitting it.
        /// </summary>
        [Description("Please separate single extensions by a ';'")]
        public string CustomTextExtensions
        {
            get
            {
                return GetValue(() => "");
            }
            set { SetValue(value); }
        }
    }
}
