/*
 * Splits the file name of an installed framework into an ID and an optional tag for display.
 */
using System.IO;

namespace ToolWrapper.ApkTool
{
    /// <summary>
    /// One framework file installed in apktool's framework folder, named "&lt;id&gt;.apk" or "&lt;id&gt;-&lt;tag&gt;.apk".
    /// </summary>
    public class ApkToolFrameworkViewModel
    {
        public string FilePath { get; private set; }
        public string ID { get; private set; }
        public string Tag { get; private set; }

        public ApkToolFrameworkViewModel(string filePath)
        {
            FilePath = filePath;
            string name = Path.GetFileNameWithoutExtension(filePath);
            // The name is split at the first dash: "1-htc-m8.apk" gives ID "1" and tag "htc-m8",
            // shown as "1 (htc-m8)"; "1.apk" gives ID "1" and no tag.
            int dash = name.IndexOf('-');
            ID = dash < 0 ? name : name.Substring(0, dash);
            Tag = dash < 0 ? "" : name.Substring(dash + 1);
        }

        public override string ToString()
        {
            return string.IsNullOrEmpty(Tag) ? ID : ID + " (" + Tag + ")";
        }
    }
}
