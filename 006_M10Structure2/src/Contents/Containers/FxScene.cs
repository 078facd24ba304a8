using Utilities;

#if WINDOWS
#endif

#if ANDROID
using Android.Graphics;
#endif

using LogFramework;

namespace M10Structure2.Contents.Containers
{
    public class FxScene : FxContainer
    {
        public FxScene()
        {
            Childs = new ThreadSafeObservableCollection<FxScene>();
            Name = "Scene";
            IsExpanded = true;
        }

        private ThreadSafeObservableCollection<FxScene> _Childs;
        private bool _IsExpanded;

        public ThreadSafeObservableCollection<FxScene> Childs
        {
            get { return _Childs; }
            set
            {
                _Childs = value;
                PropertyChange("Childs");
            }
        }

        public bool IsExpanded
        {
            get { return _IsExpanded; }
            set
            {
                _IsExpanded = value;
                PropertyChange("IsExpanded");
            }
        }
    }
}
