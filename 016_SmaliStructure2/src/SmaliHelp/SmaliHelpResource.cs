using System.Windows;
using System.Windows.Documents;

namespace SmaliStructure2.SmaliHelp
{
    /// <summary>
    /// The help of one opcode.
    /// </summary>
    public class SmaliHelpResource
    {
        private readonly string Name;
        private readonly string Format;
        private readonly string Syntax;
        private readonly string Description;

        internal SmaliHelpResource(string name, string format, string syntax, string description)
        {
            Name = name;
            Format = format;
            Syntax = syntax;
            Description = description;
        }

        /// <summary>
        /// A new document on every call: a FlowDocument can be shown by one viewer at a time.
        /// </summary>
        public FlowDocument ToolTipDocument
        {
            get
            {
                FlowDocument document = new FlowDocument { FontSize = 12, PagePadding = new Thickness(2) };
                document.Blocks.Add(new Paragraph(new Bold(new Run(Name))));
                document.Blocks.Add(new Paragraph(new Run(Syntax)) { FontFamily = new System.Windows.Media.FontFamily("Consolas") });
                document.Blocks.Add(new Paragraph(new Run(Description)));
                document.Blocks.Add(new Paragraph(new Run("Instruction format: " + Format)));
                return document;
            }
        }
    }
}
