/*
 * Checks the build-error rules in Resources/BuildErrors.xml against output from smali and against
 * sample apktool lines. LoadRules turns each rule element into a BuildErrorDescription. MatchRule
 * then takes the first output line that a named rule's Regex matches, so the tests can read the
 * rule's "file" and "line" groups. The smali test runs the real tool through the shared fixture of
 * the Tools collection. The apktool test uses fixed lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using DALSAFEN.Logic.TenSolution.TenProject.BuildErrors;
using DALSAFEN.Tests.ToolWrapper;
using global::ToolWrapper;
using Xunit;

namespace DALSAFEN.Tests.DALSAFEN
{
    /// <summary>
    /// BuildErrorParser reads its rules beside the entry assembly, which the test host's domain lacks, so
    /// these tests read the same file, copied beside the exe, into BuildErrorDescriptions as the parser does.
    /// </summary>
    [Collection("Tools")]
    public class BuildErrorRulesTests
    {
        /// <summary>
        /// Fixture that xUnit supplies to every class in the Tools collection; its Folder is where
        /// the test writes its smali sources and its dex output.
        /// </summary>
        readonly ToolSetup setup;

        public BuildErrorRulesTests(ToolSetup setup)
        {
            this.setup = setup;
        }

        static List<BuildErrorDescription> LoadRules()
        {
            // Resolved against the test host's base directory, so the rules file has to be copied
            // into a Resources folder next to the test binaries.
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "BuildErrors.xml");
            // Each child of BuildErrors becomes one rule. If any of the four attributes is
            // missing, reading .Value on the null attribute throws, and every test that loads the
            // rules fails.
            return XDocument.Load(file).Root.Element("BuildErrors").Elements()
                .Select(e => new BuildErrorDescription(e.Attribute("Name").Value, e.Attribute("Description").Value,
                                                       e.Attribute("Regex").Value, e.Attribute("HelpURL").Value))
                .ToList();
        }

        static Match MatchRule(List<BuildErrorDescription> rules, string name, IEnumerable<string> output)
        {
            // Single throws when the rule name is missing or appears twice. First throws when no
            // line matches, so a rule that fails to match makes the test fail instead of returning
            // an unsuccessful Match.
            return output.Select(line => rules.Single(r => r.Name == name).Regex.Match(line)).First(m => m.Success);
        }

        [Fact]
        public void FailingSmaliOutputGivesTheFileAndLine()
        {
            string smaliDir = Path.Combine(setup.Folder, "broken");
            Directory.CreateDirectory(smaliDir);
            string[] lines = ToolSetup.SmaliSource.Split('\n');
            // Index 5 is the sixth line of the source, which is why line "6" is expected from the
            // error message below.
            lines[5] = "    bogus-op v0";
            File.WriteAllLines(Path.Combine(smaliDir, "Main.smali"), lines);

            SmaliResult result = SmaliTool.Smali(smaliDir, 15, Path.Combine(setup.Folder, "broken.dex"), "");

            Assert.False(result.Succeeded);
            Match match = MatchRule(LoadRules(), "Smali syntax error", result.Messages);
            // EndsWith accepts whatever prefix the tool prints before the folder and file name.
            Assert.EndsWith(Path.Combine("broken", "Main.smali"), match.Groups["file"].Value);
            Assert.Equal("6", match.Groups["line"].Value);
        }

        [Fact]
        public void ApktoolOutputGivesTheResourceFileAndLine()
        {
            List<BuildErrorDescription> rules = LoadRules();
            string[] output =
            {
                "I: Building resources...",
                "W: /p/Data/res/values/strings.xml:3: error: Found text \"x\" where item tag is expected",
                "W: /p/Data/res/drawable/icon.png: error: failed to read PNG signature: file does not start with PNG signature.",
                "Exception in thread \"main\" brut.androlib.AndrolibException: brut.common.BrutException: could not exec (exit code = 1)"
            };

            Match resource = MatchRule(rules, "Resource error", output);
            Assert.Equal("/p/Data/res/values/strings.xml", resource.Groups["file"].Value);
            Assert.Equal("3", resource.Groups["line"].Value);
            Assert.Equal("/p/Data/res/drawable/icon.png", MatchRule(rules, "Resource file error", output).Groups["file"].Value);
            Assert.True(MatchRule(rules, "Tool failed", output).Success);
            // Only "Resource error" may match the line that carries a line number, so the rules
            // cannot both claim it.
            Assert.DoesNotContain(rules, r => r.Name != "Resource error" && r.Regex.IsMatch(output[1]));
        }
    }
}
