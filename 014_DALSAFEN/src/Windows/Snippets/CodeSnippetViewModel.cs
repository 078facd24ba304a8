using System;
using System.ComponentModel;

namespace DALSAFEN.Windows.Snippets
{
    /// <summary>
    /// One code snippet; IsChanged marks edits not yet saved by the SnippetManager.
    /// </summary>
    public class CodeSnippetViewModel : INotifyPropertyChanged
    {
        private string _Content;

        public CodeSnippetViewModel(string content)
        {
            _Content = content;
        }

        public string Content
        {
            get { return _Content; }
            set
            {
                _Content = value;
                PropertyChange("Content");
                PropertyChange("Title");
            }
        }

        /// <summary>
        /// The first non-empty line of the content, which names the snippet in the list.
        /// </summary>
        public string Title
        {
            get
            {
                foreach (string line in Content.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                    if (line.Trim().Length > 0)
                        return line.Trim();
                return "(empty snippet)";
            }
        }

        public bool IsChanged { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        private void PropertyChange(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
