using Utilities;

#if WINDOWS
#endif

#if ANDROID
using Android.Graphics;
#endif

using LogFramework;
using M10Structure2.Contents.Properties;

namespace M10Structure2.Contents.Containers.Scenes
{
    public class FxDynamicImage : FxScene
    {
        public FxDynamicImage()
        {
            
        }
    }
}
