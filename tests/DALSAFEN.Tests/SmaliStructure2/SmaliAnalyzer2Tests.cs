/*
 * Feeds a hand-written smali class through the analyzer and checks the offsets it records for
 * fields, methods and in-code references, which let the editor jump from a reference to its
 * target. The source holds two overloads of run, a quoted string containing "#" and a class name,
 * an if, a goto, a packed switch and a hex constant. Analyze writes the source to a temp file and
 * deletes it after parsing. The last test checks that opcode help is found for opcode forms but
 * not for directives or operands.
 */
using System.IO;
using System.Linq;
using SmaliStructure2;
using SmaliStructure2.SmaliFileContents;
using SmaliStructure2.SmaliHelp;
using Xunit;

namespace DALSAFEN.Tests.SmaliStructure2
{
    public class SmaliAnalyzer2Tests
    {
        /// <summary>
        /// Every line ends in CRLF, so offsets taken with IndexOf on this string line up with the
        /// analyzer's offsets in the file written from it.
        /// </summary>
        private const string Smali =
            ".class public Lcom/example/Foo;\r\n" +
            ".super Ljava/lang/Object;\r\n" +
            "\r\n" +
            ".field private count:I\r\n" +
            "\r\n" +
            ".field public static final TAG:Ljava/lang/String; = \"Foo # Lcom/x/Y;\"\r\n" +
            "\r\n" +
            ".method public run(I)V\r\n" +
            "    .registers 3\r\n" +
            "    if-eqz p1, :cond_0\r\n" +
            "    const v0, 0x7f030001\r\n" +
            "    invoke-virtual {p0, v0}, Lcom/example/Bar;->show(I)V\r\n" +
            "    :cond_0\r\n" +
            "    iget v1, p0, Lcom/example/Foo;->count:I\r\n" +
            "    return-void\r\n" +
            ".end method\r\n" +
            "\r\n" +
            ".method public run(Ljava/lang/String;)V\r\n" +
            "    .registers 2\r\n" +
            "    new-instance v0, Lcom/example/Bar;\r\n" +
            "    packed-switch v0, :pswitch_data_0\r\n" +
            "    :cond_0\r\n" +
            "    goto :cond_0\r\n" +
            "    :pswitch_data_0\r\n" +
            "    .packed-switch 0x0\r\n" +
            "        :cond_0\r\n" +
            "    .end packed-switch\r\n" +
            ".end method\r\n";

        /// <summary>
        /// The temp file is deleted even when analysis throws; the tests read the result only after
        /// deletion, so the returned object holds all they need.
        /// </summary>
        private static SmaliFile Analyze()
        {
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, Smali);
                return SmaliAnalyzer2.AnalyzeSmaliFile(path);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void FindsClassMembersAndTheReferencesTheEditorJumpsBy()
        {
            SmaliFile file = Analyze();

            Assert.Equal("Lcom/example/Foo;", file.ClassName);

            Assert.Equal(new[] { "count:I", "TAG:Ljava/lang/String;" }, file.SmaliFields.Select(f => f.ReferenceName));
            SmaliObjectReference tag = file.SmaliFields[1];
            Assert.StartsWith(".field public static final TAG", Smali.Substring(tag.SourceOffset));
            // A field's span runs from its .field directive to just before the CRLF that closes
            // its line.
            Assert.Equal(Smali.IndexOf("\r\n", tag.SourceOffset), tag.SourceEndOffset);

            // Overloads stay apart: the name carries the signature, as a breakpoint needs it.
            Assert.Equal(new[] { "run(I)V", "run(Ljava/lang/String;)V" }, file.SmaliMethods.Select(m => m.ReferenceName));
            SmaliObjectReference run = file.SmaliMethods[0];
            // The method's span and its Offset both start at the first .method directive.
            Assert.Equal(Smali.IndexOf(".method"), run.SourceOffset);
            Assert.Equal(run.SourceOffset, run.Offset);
            // The span ends just past the first ".end method", so the second overload is not
            // included.
            Assert.Equal(Smali.IndexOf(".end method") + ".end method".Length, run.SourceEndOffset);
            // The target span covers the name with its signature, "run(I)V", which is what keeps
            // the overloads apart.
            Assert.Equal("run(I)V", Smali.Substring(run.TargetOffset, run.TargetEndOffset - run.TargetOffset));
            // Nine lines run from .method through .end method in the first overload, with no
            // trailing CRLF in SourceText.
            Assert.Equal(9, run.SourceText.Split(new[] { "\r\n" }, System.StringSplitOptions.None).Length);

            // The if-eqz in the first method is recorded as a Goto; its source offset is the first
            // ":cond_0" in the text, its label operand.
            SmaliObjectReference jump = file.SmaliObjectReferences.Single(r => r.Type == SmaliLineType.Goto && r.SourceOffset < run.SourceEndOffset);
            Assert.Equal(Smali.IndexOf(":cond_0"), jump.SourceOffset);
            // The target is the label line itself; the + 4 skips its indentation.
            Assert.Equal(Smali.IndexOf("    :cond_0") + 4, jump.TargetOffset);
            Assert.Equal(jump.TargetOffset + ":cond_0".Length, jump.TargetEndOffset);

            SmaliObjectReference call = file.SmaliObjectReferences.Single(r => r.Type == SmaliLineType.Method);
            // The class in a method call is given without its leading L and trailing semicolon.
            Assert.Equal("com/example/Bar", call.TargetText);
            Assert.Equal("show(I)V", call.ReferenceName);
            // The call's source span covers the whole reference, class, arrow, name and signature.
            Assert.Equal("Lcom/example/Bar;->show(I)V", Smali.Substring(call.SourceOffset, call.SourceEndOffset - call.SourceOffset));

            SmaliObjectReference field = file.SmaliObjectReferences.Single(r => r.Type == SmaliLineType.Field);
            Assert.Equal(new[] { "com/example/Foo", "count:I" }, new[] { field.TargetText, field.ReferenceName });

            // The hex constant is given in decimal: 0x7f030001 is 2130903041.
            Assert.Equal("2130903041", file.SmaliObjectReferences.Single(r => r.Type == SmaliLineType.HexValue).TargetText);

            // Quoted text and comments name no class.
            Assert.Equal(new[] { "com/example/Foo", "java/lang/Object", "com/example/Bar" },
                file.SmaliObjectReferences.Where(r => r.Type == SmaliLineType.Class).Select(r => r.TargetText));
        }

        [Fact]
        public void LabelsAreLocalToTheirMethodAndSwitchTablesUseThem()
        {
            SmaliFile file = Analyze();
            SmaliObjectReference second = file.SmaliMethods[1];
            // The label inside the second method, past its four spaces of indentation; the first
            // method has a label of the same name.
            int label = Smali.IndexOf("    :cond_0", second.SourceOffset) + 4;

            var gotos = file.SmaliObjectReferences.Where(r => r.Type == SmaliLineType.Goto && r.SourceOffset > second.SourceOffset).ToList();

            // Three jumps: the packed-switch to its data, the goto and the :cond_0 entry inside
            // the switch table.
            Assert.Equal(3, gotos.Count);
            Assert.Equal(Smali.IndexOf("    :pswitch_data_0") + 4, gotos.Single(g => g.ReferenceName == ":pswitch_data_0").TargetOffset);
            // Both uses of :cond_0 in the second method resolve to its own label, not to the first
            // method's.
            Assert.All(gotos.Where(g => g.ReferenceName == ":cond_0"), g => Assert.Equal(label, g.TargetOffset));
        }

        [Fact]
        public void HelpShipsWithThePartForEveryOpcodeForm()
        {
            // The help table is filled here, before any lookup.
            SmaliHelpResources.Initialize();

            // Opcode forms with a slash suffix have their own help entries.
            Assert.True(SmaliHelpResources.HasHelpResource("invoke-virtual/range"));
            Assert.True(SmaliHelpResources.HasHelpResource("const/4"));
            Assert.NotNull(SmaliHelpResources.GetHelpResource("move-result-object"));
            // Directives and operand text such as "v0," get no help.
            Assert.False(SmaliHelpResources.HasHelpResource(".method"));
            Assert.False(SmaliHelpResources.HasHelpResource("v0,"));
        }
    }
}
