using System.Windows.Documents;

namespace DALSAFEN.Windows.GlobalHelp
{
    /// <summary>
    /// One help topic: its group (the folder under Resources/FAQ), its name (the file name) and
    /// its document.
    /// </summary>
    public class GlobalHelpResource
    {
        public GlobalHelpResource(string group, string name, FlowDocument document)
        {
            Group = group;
            Name = name;
            Document = document;
        }

        public string Group { get; private set; }

        public string Name { get; private set; }

        public FlowDocument Document { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
