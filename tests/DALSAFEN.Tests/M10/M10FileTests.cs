/*
 * Decodes the rich fixture into x10 text, loads that text into an M10File and checks that
 * textures, fonts and the scene tree are found with their property values and the text lines they
 * came from.
 */
using System;
using System.IO;
using System.Linq;
using M10Framework;
using M10Structure2;
using M10Structure2.Contents.Containers.Scenes;
using Xunit;

namespace DALSAFEN.Tests.M10
{
    public class M10FileTests
    {
        [Fact]
        public void LoadFromXmlDataGivesTexturesFontsAndSceneTree()
        {
            string folder = M10Fixtures.TempFolder();
            string m10 = Path.Combine(folder, "rich.m10");
            File.WriteAllBytes(m10, M10Fixtures.Rich(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }));
            Assert.True(M10Transformer.Decode(m10, false, false));
            string text = File.ReadAllText(Path.Combine(folder, "rich", "rich.x10"));
            string[] lines = text.Replace("\r\n", "\n").Split('\n');
            // Gives the 1-based number of the first line containing s, so an item's LineNumber can
            // be compared with the text; a missing s gives 0.
            Func<string, int> lineOf = s => Array.FindIndex(lines, l => l.Contains(s)) + 1;

            var file = new M10File();
            file.LoadFromXmlData(text);

            var texture = Assert.Single(file.Textures);
            Assert.Equal(lineOf("<FxTexture"), texture.LineNumber);
            // The four stored bytes 02 80 88 0B appear as this uppercase hex string.
            Assert.Equal("0280880B", texture.Properties.Single(p => p.Name == "ResourceID").Value);
            Assert.Equal(lineOf("\"ResourceID\""), texture.Properties.Single(p => p.Name == "ResourceID").LineNumber);
            var font = Assert.Single(file.Fonts);
            Assert.Equal("Roboto", font.Properties.Single(p => p.Name == "FontFamily").Value);
            var scene = Assert.Single(file.Scenes);
            Assert.Equal("root", scene.Name);
            // The three floats 1.5, -2 and 0.25 are joined with colons.
            Assert.Equal("1.5:-2:0.25", scene.Properties.Single(p => p.Name == "Position").Value);
            // The nested container value has no Name, so only the named image is a child scene.
            var child = Assert.IsType<FxDynamicImage>(Assert.Single(scene.Childs));
            Assert.Equal("bg", child.Name);
            Assert.Equal(lineOf("Name=\"bg\">"), child.LineNumber);
        }
    }
}
