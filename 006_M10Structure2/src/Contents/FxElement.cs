using System;
using System.ComponentModel;

namespace M10Structure2.Contents
{
    /// <summary>
    /// Base of every element of an m10 structure: its name and the line of the x10 file it
    /// stands on.
    /// </summary>
    public class FxElement : INotifyPropertyChanged
    {
        private string _Name;
        private int _LineNumber;

        public string Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                PropertyChange("Name");
            }
        }

        public int LineNumber
        {
            get { return _LineNumber; }
            set
            {
                _LineNumber = value;
                PropertyChange("LineNumber");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void PropertyChange(String name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
