using Utilities;

#if WINDOWS
using System.Drawing;
#endif

#if ANDROID
using Android.Graphics;
#endif

using LogFramework;
using M10Structure2.Contents.Properties;

namespace M10Structure2.Contents.Containers
{
    public class FxFont : FxContainer
    {
        public FxFont()
        {
            Name = "Font";
        }
    }
}
