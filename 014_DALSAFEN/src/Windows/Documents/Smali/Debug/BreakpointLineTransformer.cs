using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Windows;

namespace DALSAFEN.Windows.Documents.Smali.Debug
{
    /// <summary>
    /// A DocumentColorizingTransformer that colours Smali breakpoint lines.
    /// </summary>
    public class BreakpointLineTransformer : DocumentColorizingTransformer
    {
        /// <summary>
        /// Active breakpoint lines.
        /// </summary>
        private readonly List<int> BreakpointLines;

        /// <summary>
        /// The current stopped line
        /// </summary>
        private int ActiveDebuggingLine;

        /// <summary>
        /// Single constructor
        /// </summary>
        public BreakpointLineTransformer()
        {
            // Line numbers may repeat in this list; Remove drops only the first match, and
            // ColorizeLine applies the colour once per matching entry.
            BreakpointLines = new List<int>();
        }

        /// <summary>
        /// Add a breakpoint line
        /// </summary>
        /// <param name="line">The DocumentLine.LineNumber of the line</param>
        public void AddBreakpointLine(int line)
        {
            BreakpointLines.Add(line);
        }

        /// <summary>
        /// Remove a breakpoint line
        /// </summary>
        /// <param name="line">The DocumentLine.LineNumber of the line</param>
        public void RemoveBreakpointLine(int line)
        {
            BreakpointLines.Remove(line);
        }

        /// <summary>
        /// Set the line where the debugger stopped at
        /// </summary>
        /// <param name="line">The DocumentLine.LineNumber of the line</param>
        public void SetActiveDebuggerLine(int line)
        {
            // Field starts at 0, and AvalonEdit line numbers start at 1, so no line matches before
            // this is called.
            ActiveDebuggingLine = line;
        }

        /// <summary>
        /// Clear the line where the debugger stopped at
        /// </summary>
        public void ClearActiveDebuggerLine()
        {
            // -1 never equals a DocumentLine.LineNumber, so this turns the stopped-line colour
            // off.
            ActiveDebuggingLine = -1;
        }

        /// <summary>
        /// Override method from base class to colour breakpoint lines.
        /// </summary>
        /// <param name="line">The DocumentLine to check</param>
        protected override void ColorizeLine(DocumentLine line)
        {
            // The stopped line wins over a breakpoint on the same line: its colours are applied
            // and the breakpoint branch is skipped.
            if (line.LineNumber == ActiveDebuggingLine)
            {
                ChangeLinePart(line.Offset, line.EndOffset, delegate(VisualLineElement e)
                {
                    e.TextRunProperties.SetBackgroundBrush(new SolidColorBrush(Color.FromArgb(0xff, 0xff, 0xf1, 0x7b)));
                    e.TextRunProperties.SetForegroundBrush(Brushes.Black);
                });
            }
            else
            {
                // Each duplicate entry for this line repeats the same colouring; the visible
                // result is the same as one entry.
                foreach (int breakpointLine in BreakpointLines.Where(breakpointLine => line.LineNumber == breakpointLine))
                {
                    ChangeLinePart(line.Offset, line.EndOffset, delegate(VisualLineElement e)
                    {
                        e.TextRunProperties.SetBackgroundBrush(new SolidColorBrush(Color.FromArgb(0xff, 0xab, 0x61, 0x6b)));
                        e.TextRunProperties.SetForegroundBrush(Brushes.White);
                    });
                }
            }
        }
    }
}
