using Utilities;

#if WINDOWS
#endif

#if ANDROID
using Android.Graphics;
#endif

using LogFramework;

namespace M10Structure2.Contents.Properties
{
    public class FxProperty : FxElement
    {
        public string Value { get; set; }

        public FxProperty()
        {
            
        }
    }
}
