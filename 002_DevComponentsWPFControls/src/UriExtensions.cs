using System;
using System.Reflection;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Provides some extensions for Uri related methods
    /// </summary>
    public static class UriExtensions
    {
        #region Static

        private static string _assemblyShortName;

        #endregion

        #region Members
        
        /// <summary>
        /// Get the Short Name of the assembly
        /// </summary>
        private static string AssemblyShortName
        {
            get
            {
                // Cached after the first call; concurrent first calls just compute the same value
                // twice.
                if (_assemblyShortName == null)
                {
                    Assembly assembly = typeof(UriExtensions).Assembly;

                    // Pull out the FullName, which might look like this:
                    // BitmapEffectLibrary, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null 
                    _assemblyShortName = assembly.ToString().Split(',')[0];
                }

                return _assemblyShortName;
            }
        }

        #endregion Members

        #region Extensions
        
        /// <summary>
        /// Builds a "Pack URI" for a particular file
        /// </summary>
        public static Uri MakePackUri(this string relativeFile)
        {
            // relativeFile is appended unescaped, so it must already be a valid relative resource
            // path in this assembly.
            string uriString = "pack://application:,,,/" + AssemblyShortName + ";component/" + relativeFile;

            return new Uri(uriString);
        }
        #endregion Extensions
    }
}
