/*
 * Checks that SnippetManager saves its snippets to SnippetFile and that LoadSnippets replaces the
 * in-memory list with what the file holds, deriving each snippet's title from its content.
 */
using System.IO;
using System.Linq;
using DALSAFEN.Windows.Snippets;
using Xunit;

namespace DALSAFEN.Tests.DALSAFEN
{
    public class SnippetManagerTests
    {
        [Fact]
        public void SnippetsAreSavedToTheSettingsFolderAndLoadedBack()
        {
            File.Delete(SnippetManager.SnippetFile);
            SnippetManager.LoadSnippets();
            Assert.Empty(SnippetManager.Snippets);

            SnippetManager.AddNewSnippet().Content = "\n    const/4 v0, 0x1\n    return v0";
            SnippetManager.AddNewSnippet().Content = "invoke-static {}, Lfoo;->bar()V";
            // The third snippet is deleted before saving, so only two are written.
            SnippetManager.DeleteSnippet(SnippetManager.AddNewSnippet());
            SnippetManager.SaveSnippets();
            Assert.DoesNotContain(SnippetManager.Snippets, s => s.IsChanged);

            // This unsaved snippet must vanish on reload, showing that LoadSnippets replaces the
            // list rather than adding to it.
            SnippetManager.AddNewSnippet();
            SnippetManager.LoadSnippets();
            // The title is the first non-blank line without its indentation: "\n    const/4 v0,
            // 0x1\n..." gives "const/4 v0, 0x1", while the content keeps its leading newline.
            Assert.Equal(new[] { "const/4 v0, 0x1", "invoke-static {}, Lfoo;->bar()V" }, SnippetManager.Snippets.Select(s => s.Title));
            Assert.Equal("\n    const/4 v0, 0x1\n    return v0", SnippetManager.Snippets[0].Content);
        }
    }
}
