/*
 * Keeps editor options in a lazily created singleton backed by SettingsBase, with each property
 * stored under its own name in EditorSettings.xml. The integer properties are millisecond delays,
 * as their comments state, and the booleans are plain on/off switches. Every getter supplies a
 * default that is cached on first read, so a later Save writes the default even if it was never
 * set.
 */
using System;

namespace AppSettings
{
    public class EditorSettings : SettingsBase
    {
        #region Singleton
        static EditorSettings _Instance;
        public static EditorSettings Instance
        {
            get
            {
                // Creates the instance on first access and returns the stored one afterwards.
                return _Instance ?? ( _Instance = new EditorSettings() );
            }
        }
        #endregion

        #region Properties

        public bool WrapSmali
        {
            get { return GetValue(() => true); }
            set { SetValue(value); }
        }

        public bool WrapM10
        {
            get{ return GetValue(() => false); }
            set{ SetValue(value); }
        }

        public bool WrapXml
        {
            get { return GetValue(() => true); }
            set { SetValue(value); }
        }

        public bool HideUnknownM10Parts
        {
            get{ return GetValue( () => true ); }
            set { SetValue( value ); }
        }

        // smali syntax check delay (in ms)
        public int SmaliSyntaxCheckDelay
        {
            // 600 applies only when no SmaliSyntaxCheckDelay entry is stored. A loaded entry must
            // carry Type Int32, because GetValue casts the stored object straight to int.
            get{ return GetValue( () => 600 ); }
            set { SetValue( value ); }
        }

        // multipurpose bar pop up delay (in ms)
        public int MultiPurposeBarPopUpDelay
        {
            get { return GetValue(() => 100); }
            set { SetValue(value); }
        }

        // smali color search delay (in ms)
        public int SmaliColorSearchDelay
        {
            // Defaults to 1000 ms, so colour search waits longer than the 600 ms syntax check.
            get{ return GetValue( () => 1000 ); }
            set { SetValue( value ); }
        }

        public bool SearchForSmaliColors
        {
            get { return GetValue(() => true); }
            set{ SetValue( value ); }
        }

        public bool UseLegacyColorFormatForSmali
        {
            get { return GetValue(()=>true); }
            set{ SetValue( value ); }
        }

        #endregion

        //#################################################################################################################

        #region BASE

        protected override String SettingsName
        {
            // Combined with the settings folder to form this class's own file, which keeps these
            // keys apart from other settings classes that reuse property names.
            get { return "EditorSettings.xml"; }
        }
        #endregion
    }
}
