/*
 * Turns raw build tool output lines into BuildError objects, using pattern definitions read once
 * from Resources/BuildErrors.xml beside the entry assembly. The static constructor fills the
 * shared description list on first use of the class. If the file is missing or has no BuildErrors
 * element, the list stays empty and parsing finds nothing. ParseBuildErrors tests every line
 * against every loaded description and builds one BuildError per match, with the description's
 * {group} placeholders replaced by the text the pattern captured.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using LogFramework;

namespace DALSAFEN.Logic.TenSolution.TenProject.BuildErrors
{
    public static class BuildErrorParser
    {
        private static readonly List<BuildErrorDescription> BuildErrorDescriptions;

        static BuildErrorParser()
        {
            BuildErrorDescriptions = new List<BuildErrorDescription>();

            LoadBuildErrors();
        }

        private static void LoadBuildErrors()
        {
            // Load build error definitions from the application folder (the file which contains all kinds of tool messages)

            var binariesFolder = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            var buildErrorsPath = Path.Combine(binariesFolder, "Resources", "BuildErrors.xml");

            if (!File.Exists(buildErrorsPath)) { Logger.LogError("Can't find build error definition file! Build errors won't be parsed!"); return; }

            var doc = XDocument.Load(buildErrorsPath);
            var root = doc.Root;
            if (root == null) return;

            var buildErrors = root.Element("BuildErrors");
            if (buildErrors == null) { Logger.LogFatalError("Found broken BuildErrors.xml!"); return; }

            foreach (var buildError in buildErrors.Elements())
            {
                // Each child element must carry Name, Description, HelpURL and Regex attributes.
                // Only the description construction below is guarded, so an invalid pattern is
                // logged and that entry is left out.
                var name = buildError.Attribute("Name").Value;
                var desc = buildError.Attribute("Description").Value;
                var url = buildError.Attribute("HelpURL").Value;
                var regexString = buildError.Attribute("Regex").Value;

                try
                {
                    var error = new BuildErrorDescription(name, desc, regexString, url);
                    BuildErrorDescriptions.Add(error);
                }
                catch (Exception e){ Logger.LogFatalError("Can't create build error description! Name: " + name + ", exception: " + e.Message); }
            }
        }

        /// <summary>
        /// A null sequence gives an empty list. A line that matches several descriptions yields
        /// several errors, and lines that match none are dropped.
        /// </summary>
        public static IEnumerable<BuildError> ParseBuildErrors(BuildErrorSource source, string parentProject, IEnumerable<String> errors)
        {
            var returnValue = new List<BuildError>();
            if (errors != null)
            {
                // Apply parsers for all matched lines

                foreach (var error in errors)
                {
                    foreach (var errorDescription in BuildErrorDescriptions)
                    {
                        var match = errorDescription.Regex.Match(error);
                        if (match.Success)
                        {
                            var formattedMessage = errorDescription.Description;
                            var groupNames = errorDescription.Regex.GetGroupNames();

                            foreach (var groupName in groupNames)
                            {
                                var value = match.Groups[groupName].Value;
                                formattedMessage = formattedMessage.Replace("{" + groupName + "}",value);
                            }

                            returnValue.Add(new BuildError(source, parentProject, errorDescription.Name, formattedMessage, errorDescription.HelpUrl));
                        }

                    }
                }
            }
            return returnValue;
        }

    }
}
