using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using M10Framework.Properties;

namespace M10Framework
{
    /// <summary>
    /// Provides functions to check for syntax validity of .x10 files.
    /// </summary>
    public static class M10SyntaxChecker
    {
        /// <summary>
        /// Store errors encountered while checking.
        /// </summary>
        private static List<M10XmlError> XmlErrors;

        /// <summary>
        /// Settings to parse xml.
        /// </summary>
        static readonly XmlReaderSettings Settings;

        /// <summary>
        /// Prepare checker.
        /// </summary>
        static M10SyntaxChecker()
        {
            Settings = new XmlReaderSettings
            {
                ValidationType = ValidationType.Schema
            };

            // The schema is loaded once from the embedded resource and shared by every reader
            // created with Settings.
            XmlReader reader = XmlReader.Create(new StringReader(Resources.M10SyntaxScheme));
            Settings.Schemas.Add(null, reader);

            // Warnings are reported as well, so they also count toward the returned error list.
            Settings.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;
            Settings.ValidationEventHandler += settings_ValidationEventHandler;
        }

        /// <summary>
        /// Syntax xml reader validation handler.
        /// </summary>
        private static void settings_ValidationEventHandler(object sender, ValidationEventArgs e)
        {
            // Events go into the list of the current CheckSyntax call, so XmlErrors must be
            // assigned before reading starts.
            XmlErrors.Add(new M10XmlError(e.Message, e.Exception.LineNumber, null));
        }

        /// <summary>
        /// Checks an xml string against M10 xml syntax scheme.
        /// </summary>
        /// <param name="xmlText">Xml text to check.</param>
        /// <returns>List of errors.</returns>
        public static List<M10XmlError> CheckSyntax(string xmlText)
        {
            XmlReader reader = XmlReader.Create(new StringReader(xmlText), Settings);

            // Each call gets a fresh list, but the field is static, so concurrent calls share it.
            XmlErrors = new List<M10XmlError>();

            // Reading to the end validates the whole document. A well-formedness error throws and
            // stops reading, so only errors found up to that point are listed.
            try
            {
                while (reader.Read());
            }
            catch (XmlException ex)
            {
                XmlErrors.Add(new M10XmlError(ex));
            }

            reader.Close();

            // An empty list means the text passed.
            return XmlErrors;
        }
    }

    /// <summary>
    /// Describes an xml error.
    /// </summary>
    public class M10XmlError
    {
        /// <summary>
        /// Construct from xml exception.
        /// </summary>
        public M10XmlError(XmlException e) : this(e.Message, e.LineNumber, e)
        {

        }

        /// <summary>
        /// Create error.
        /// </summary>
        public M10XmlError(string msg, int line, Exception e)
        {
            Message = msg;

            LineNumber = line;

            Exception = e;
        }

        /// <summary>
        /// Error message.
        /// </summary>
        public string Message { get; private set; }

        /// <summary>
        /// Line where error occurs.
        /// </summary>
        public int LineNumber { get; private set; }

        /// <summary>
        /// Exception.
        /// </summary>
        public Exception Exception { get; private set; }

        /// <summary>
        /// Returns formatted message: [line]: message
        /// </summary>
        public override string ToString()
        {
            return string.Format("[{0}]: {1}", LineNumber, Message);
        }
    }
}
