using Utilities;

#if WINDOWS
#endif

#if ANDROID
using Android.Graphics;
#endif

using LogFramework;
using M10Structure2.Contents.Properties;
using M10Framework;

namespace M10Structure2.Contents.Containers.Scenes
{
    public class FxTextLabel : FxScene
    {
        public FxTextLabel()
        {
            
        }
    }
}
