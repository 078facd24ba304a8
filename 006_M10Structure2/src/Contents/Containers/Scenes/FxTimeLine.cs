using Utilities;

#if WINDOWS
#endif

#if ANDROID
using Android.Graphics;
#endif

using LogFramework;

namespace M10Structure2.Contents.Containers.Scenes
{
    public class FxTimeLine : FxScene
    {
        public FxTimeLine()
        {
            
        }
    }
}
