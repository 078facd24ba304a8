using Utilities;

#if WINDOWS
#endif

#if ANDROID
using Android.Graphics;
#endif

using LogFramework;
using M10Structure2.Contents.Properties;

namespace M10Structure2.Contents.Containers
{
    public class FxContainer : FxElement
    {
        public FxContainer()
        {
            Properties = new ThreadSafeObservableCollection<FxProperty>();
        }
        private ThreadSafeObservableCollection<FxProperty> _Properties;

        public ThreadSafeObservableCollection<FxProperty> Properties
        {
            get { return _Properties; }
            set
            {
                _Properties = value;
                PropertyChange("Properties");
            }
        }
    }
}
