using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Utilities
{
    /// <summary>
    /// Static drag and drop helper
    /// </summary>
    public static class DragDrop
    {
        /// <summary>
        /// Gets the paths of the files that are dragged
        /// </summary>
        /// <returns>Empty list if no files are dragged</returns>
        public static List<string> GetDragDropFilePaths(DragEventArgs e)
        {
            var paths = e.Data.GetDataPresent(DataFormats.FileDrop) ? e.Data.GetData(DataFormats.FileDrop) as string[] : null;
            return paths == null ? new List<string>() : paths.ToList();
        }
    }
}
