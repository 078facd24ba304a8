/*
 * Turns m10 binaries into x10 XML text and back, and checks whether a binary survives a round trip
 * unchanged. Decode runs a High-level Test first, then loads a RawM10File from the bytes, lifts it
 * into a SpecificM10File and writes that object's XML into a folder named after the binary. Encode
 * mirrors this path: it checks the XML against the schema via M10SyntaxChecker, parses it into a
 * SpecificM10File, lowers it to a RawM10File and writes the binary one directory above the x10
 * file. The three Test levels rebuild the binary through more stages each time (raw only, raw to
 * specific to raw, and through XML text) and compare the result with the original file. No state
 * is kept between calls, and each path passes the same isPC flag to loading and to rebuilding.
 */
using System;
using System.IO;
using LogFramework;
using M10Framework.RawClasses;
using M10Framework.SpecificClasses;

namespace M10Framework
{
    /// <summary>
    /// Provides functions to transform m10 files.
    /// </summary>
    public static class M10Transformer
    {
        /// <summary>
        /// Decode a given binary M10 file into a xml file, that can be found at same location with an x10 extension.
        /// </summary>
        /// <param name="binaryPath">Path of the file to decode.</param>
        /// <param name="forceDecomp">If true, we will attempt to decode it regardless of compatibility test.</param>
        /// <param name="isPC">If true, skip memory adress and pointer conversion.</param>
        /// <returns>True on success.</returns>
        public static bool Decode(string binaryPath, bool forceDecomp, bool isPC)
        {
            // The returned token is handed to LogPerformance at the end, so the early returns
            // below log no timing.
            string start = Logger.StartPerformanceLogger();

            string extension = Path.GetExtension(binaryPath);

            // The comparison is exact and case-sensitive, so "menu.M10" gets extension ".M10" and
            // is rejected here.
            if (extension != ".m10")
            {
                Logger.LogDebug("File is not an m10 file: " + extension);
                return false;
            }

            // The test parses the file on its own and passes saveEncodedBytes as false, so no
            // .m10e file is written during a decode; the file is read and parsed again below.
            bool test = Test(M10TestLevel.High, binaryPath, false, isPC);
            
            if (test == false)
            {
                // forceDecomp only overrides a failed round-trip check; if the binary cannot be
                // loaded at all, the method still returns false further down.
                if (forceDecomp == false)
                {
                    Logger.LogWarning("Can't handle m10 file, skipping it. File: " + binaryPath, "M10");
                    return false;    
                }

                Logger.LogWarning("Decompiling m10 file despite failed compatibility check!", "M10");
            }

            RawM10File rawData = new RawM10File();

            bool loadState = rawData.LoadFromBinaryFile(binaryPath, isPC);
            // A load failure returns before anything is written, so an existing output folder is
            // left as it was.
            if (loadState == false)
                return false;

            SpecificM10File specificData = new SpecificM10File();
            specificData.LoadFromRawFile(rawData);

            string xmlData = specificData.GetXmlData();

            // For "C:\data\menu.m10" the folder is "C:\data\menu", the file name is "menu.x10" and
            // the save path is "C:\data\menu\menu.x10".
            string folder = Path.Combine(Path.GetDirectoryName(binaryPath),
                                    Path.GetFileNameWithoutExtension(binaryPath));

            string filename = Path.ChangeExtension(Path.GetFileName(binaryPath), ".x10");

            string fullSavePath = Path.Combine(folder, filename);

            try
            {
                // The folder is deleted with everything in it before being recreated, so any other
                // files placed there are lost. Encode relies on this layout to find the target
                // directory one level up.
                if(Directory.Exists(folder))
                    Directory.Delete(folder, true);

                Directory.CreateDirectory(folder);
                File.WriteAllText(fullSavePath, xmlData);
            }
            catch (Exception e)
            {
                // Failures in the delete, the create or the write all end here. Depending on where
                // it failed, the folder may already be gone or empty.
                Logger.LogError(string.Format("Can't save decoded m10 xml file! Exception: '{0}' Path: '{1}'", e.Message, fullSavePath), "M10");
                return false;
            }

            Logger.LogPerformance(start, "M10 decode");

            return true;
        }

        /// <summary>
        /// Encode a given .x10 file into its representing .m10 file, that can be found at the directory with same name as the .m10 file.
        /// </summary>
        /// <param name="xmlPath">Path of the xml file to encode.</param>
        /// <param name="ignoreErrors">If true, syntax errors are being ignored (if existing at all).</param>
        /// <param name="isPC">If true, do not convert pointer and memory addresses.</param>
        /// <returns>True on success.</returns>
        public static bool Encode(string xmlPath, bool ignoreErrors, bool isPC)
        {
            string start = Logger.StartPerformanceLogger();

            string xmlString;
            try
            {
                // The XML text is read whole, because both the syntax check and the parser take a
                // string.
                xmlString = File.ReadAllText(xmlPath);
            }
            catch (Exception e)
            {
                Logger.LogError("Can't read x10 file, exception: " + e.Message, "M10");
                return false;
            }

            // The list holds schema errors and, because the checker reports warnings, schema
            // warnings too. A well-formedness failure stops the read and adds a single entry.
            var errors = M10SyntaxChecker.CheckSyntax(xmlString);
            if (errors.Count > 0)
            {
                // ignoreErrors only lets syntax problems through; the parse below can still fail
                // and stop the encode.
                if (ignoreErrors == false)
                {
                    Logger.LogError("File contains syntax errors, can't encode it! Errors listed below:", "M10");

                    // Each entry is logged as "[line]: message", the same format that
                    // M10XmlError.ToString produces.
                    foreach (M10XmlError error in errors)
                        Logger.LogError(string.Format("[{0}]: {1}", error.LineNumber, error.Message));

                    return false;
                }

                Logger.LogWarning("Ignoring existing syntax errors!", "M10");
            }

            SpecificM10File specificData = new SpecificM10File();

            // Parsing starts from the same string that was checked, so the file is read only once.
            bool parseState = specificData.LoadFromXmlData(xmlString);
            if (parseState == false)
            {
                Logger.LogError("Parsing x10 file failed!", "M10");
                return false;
            }

            RawM10File rawData = new RawM10File();

            rawData.LoadFromSpecificFile(specificData);

            // For "C:\data\menu\menu.x10" the file name becomes "menu.m10" and the folder is
            // "C:\data", giving "C:\data\menu.m10". This is the path Decode read from, and
            // WriteAllBytes overwrites it.
            string filename = Path.GetFileName(Path.ChangeExtension(xmlPath, ".m10"));

            string folder = Path.GetDirectoryName(Path.GetDirectoryName(xmlPath));

            string fullSavePath = Path.Combine(folder, filename);

            byte[] finalBinary;

            try
            {
                // Building the binary sits inside the try, so an exception while building is
                // reported as a save failure too.
                finalBinary = rawData.GetBinaryData(isPC);

                File.WriteAllBytes(fullSavePath, finalBinary);
            }
            catch (Exception e)
            {
                Logger.LogError(string.Format("Can't save encoded m10 file! Exception: '{0}' Path: '{1}'", e.Message, fullSavePath), "M10");
                return false;
            }

            Logger.LogPerformance(start, "M10 encode");

            return true;
        }

        /// <summary>
        /// Test decode and encode to see if a .m10 file is supported.
        /// </summary>
        public static bool Test(M10TestLevel level, string binaryPath, bool saveEncodedBytes, bool isPC)
        {
            // Any level outside the three listed falls through to the exception below.
            switch (level)
            {
                    case M10TestLevel.Raw: return TestOnRawLevel(binaryPath, saveEncodedBytes, isPC);
                    case M10TestLevel.High: return TestOnHighLevel(binaryPath, saveEncodedBytes, isPC);
                    case M10TestLevel.Xml: return TestOnXmlLevel(binaryPath, saveEncodedBytes, isPC);
            }

            throw new ArgumentOutOfRangeException("level");
        }

        #region Test

        /// <summary>
        /// Tests the decode-encode passage in lower level.
        /// </summary>
        static private bool TestOnRawLevel(string binaryPath, bool saveEncodedBytes, bool isPC)
        {
            string start = Logger.StartPerformanceLogger();

            RawM10File rawData = new RawM10File();
            bool loadState = rawData.LoadFromBinaryFile(binaryPath, isPC);
            if (loadState == false)
            {
                Logger.LogError("Parsing binary m10 data failed!");
                return false;
            }

            // The size read from the file is compared with a freshly calculated one. A mismatch is
            // only logged as fatal and does not fail the test; the byte comparison still decides
            // the result.
            long oldSize = rawData.MainContainer.Size;

            // CalculateContainerSize replaces the stored Size, which is why newSize is read after
            // this call.
            rawData.MainContainer.CalculateContainerSize();

            long newSize = rawData.MainContainer.Size;

            long sizeDiff = Math.Abs(oldSize - newSize);
            if (sizeDiff != 0)
                Logger.LogFatalError("Calculating size failed, size difference: " + sizeDiff);

            // Rebuilding uses the same isPC mode that was used for loading.
            byte[] encodedBytes = rawData.GetBinaryData(isPC);
            byte[] inputBytes = File.ReadAllBytes(binaryPath);

            // The comparison is exact, so one differing byte anywhere fails this level.
            bool result = CompareBytes(inputBytes, encodedBytes, binaryPath);

            // The rebuilt bytes are kept only when asked for and only when the test failed, e.g.
            // "menu.m10" becomes "menu.m10e" beside it. A write error is logged but does not
            // change the result.
            if (saveEncodedBytes && result == false)
            {
                try
                {
                    File.WriteAllBytes(Path.ChangeExtension(binaryPath, ".m10e"), encodedBytes);
                }
                catch (Exception ex)
                {
                    Logger.LogError(string.Format("Can't save encoded test file! Exception: '{0}', Path: '{1}'", ex.Message, binaryPath));
                }
            }

            Logger.LogPerformance(start, "M10 raw test");

            return result;
        }

        /// <summary>
        /// Tests the decode-encode passage with using the intermediate specific raw file.
        /// </summary>
        private static bool TestOnHighLevel(string binaryPath, bool saveEncodedBytes, bool isPC)
        {
            string start = Logger.StartPerformanceLogger();

            RawM10File rawData = new RawM10File();
            bool loadState = rawData.LoadFromBinaryFile(binaryPath, isPC);
            if (loadState == false)
            {
                Logger.LogError("Parsing binary m10 data failed!");
                return false;
            }

            long oldSize = rawData.MainContainer.Size;

            rawData.MainContainer.CalculateContainerSize();
            
            long newSize = rawData.MainContainer.Size;

            long sizeDiff = Math.Abs(oldSize - newSize);
            if (sizeDiff != 0)
                Logger.LogFatalError("Calculating size failed, size difference: " + sizeDiff);

            // ------- And back ---------------

            SpecificM10File specificData = new SpecificM10File();
            // Compared with the raw level, this adds the raw-to-specific-to-raw conversion, so any
            // loss in that step shows up as differing bytes under the same exact comparison.
            specificData.LoadFromRawFile(rawData);

            // ------- And again --------------

            RawM10File rawData2 = new RawM10File();

            rawData2.LoadFromSpecificFile(specificData);

            byte[] encodedBytes = rawData2.GetBinaryData(isPC);
            byte[] inputBytes = File.ReadAllBytes(binaryPath);

            bool result = CompareBytes(inputBytes, encodedBytes, binaryPath);

            if (saveEncodedBytes && result == false)
            {
                try
                {
                    File.WriteAllBytes(Path.ChangeExtension(binaryPath, ".m10e"), encodedBytes);
                }
                catch (Exception e)
                {
                    Logger.LogError(string.Format("Can't save encoded test file! Exception: '{0}', Path: '{1}'", e.Message, binaryPath));
                }
            }

            Logger.LogPerformance(start, "M10 high test");

            return result;
        }

        /// <summary>
        /// Tests the decode-encode passage through the xml format.
        /// </summary>
        private static bool TestOnXmlLevel(string binaryPath, bool saveEncodedBytes, bool isPC)
        {
            string start = Logger.StartPerformanceLogger();

            RawM10File rawData = new RawM10File();
            bool loadState = rawData.LoadFromBinaryFile(binaryPath, isPC);
            if (loadState == false)
            {
                Logger.LogError("Parsing binary m10 data failed!");
                return false;
            }

            long oldSize = rawData.MainContainer.Size;

            rawData.MainContainer.CalculateContainerSize();
            
            long newSize = rawData.MainContainer.Size;

            long sizeDiff = Math.Abs(oldSize - newSize);
            if(sizeDiff != 0)
                Logger.LogFatalError("Calculating size failed, size difference: " + sizeDiff);

            // ------ To xml ----------

            SpecificM10File specificData = new SpecificM10File();
            specificData.LoadFromRawFile(rawData);

            // The XML is kept in memory only; this test writes no x10 file.
            string xmlData = specificData.GetXmlData();

            // ------- And back ---------------

            SpecificM10File specificData2 = new SpecificM10File();
            specificData2.LoadFromXmlData(xmlData);

            RawM10File rawData2 = new RawM10File();

            rawData2.LoadFromSpecificFile(specificData2);

            byte[] encodedBytes = rawData2.GetBinaryData(isPC);
            byte[] inputBytes = File.ReadAllBytes(binaryPath);

            // Only this level compares with tolerance, so small per-byte differences accepted by
            // JudgeError may pass, up to the ratio limit.
            bool result = CompareBytes(inputBytes, encodedBytes, binaryPath, true);

            if (saveEncodedBytes && result == false)
            {
                try
                {
                    File.WriteAllBytes(Path.ChangeExtension(binaryPath, ".m10e"), encodedBytes);
                }
                catch (Exception e)
                {
                    Logger.LogError(string.Format("Can't save encoded test file! Exception: '{0}', Path: '{1}'", e.Message, binaryPath));
                }
            }

            Logger.LogPerformance(start, "M10 xml test");

            return result;
        }

        /// <summary>
        /// Compare an input byte array to an output byte array and return true, if identical.
        /// </summary>
        static private bool CompareBytes(byte[] original, byte[] encoded, string path, bool heuristical = false)
        {
            Logger.LogDebug("Testing file: " + path, "M10CMP");
            // A length mismatch fails at once, even in tolerant mode, because the bytes are
            // compared position by position.
            if (encoded.Length != original.Length)
            {
                Logger.LogError(string.Format("Different sizes for original and encoded! Difference: {0} bytes", Math.Abs(original.Length - encoded.Length)), "M10CMP");
                return false;
            }

            int errors = 0;
            for (int i = 0; i < original.Length; i++)
            {
                // In tolerant mode a differing byte counts only if JudgeError rejects it; accepted
                // differences are not counted at all.
                if (original[i] != encoded[i])
                {
                    if (heuristical == false)
                    {
                        errors++;
                    }
                    else
                    {
                        bool judgement = JudgeError(original[i], encoded[i]);

                        if (judgement == false)
                            errors++;
                    }
                }
            }

            // In exact mode the error count is still checked here.
            if (heuristical == false)
            {
                if (errors != 0)
                {
                    Logger.LogError(string.Format("Found {0} wrong bytes in encoded m10 file. Path: {1}", errors, path), "M10CMP");
                    return false;
                }

                Logger.LogDebug("Test passed!", "M10CMP");
            }
            else
            {
                if (errors > 0)
                {
                    // The limit is a ratio: 3 differing bytes in 10000 is 0.0003 and passes
                    // because it is not greater, while 4 fails. The logged percent is the ratio
                    // times 100.
                    double ratio = (double)errors / encoded.Length;

                    Logger.LogDebug(string.Format("Found {0} different bytes, that's {1}% of length: {2} bytes, max: {3}% allowed", errors, ratio * 100, encoded.Length, 0.0003 * 100), "M10CMP");
                    if (ratio > 0.0003)
                    {
                        Logger.LogError("Wrong bytes passed critical limit!", "M10CMP");
                        return false;
                    }

                    Logger.LogDebug("Test heuristically passed!", "M10CMP");
                }
                else
                {
                    Logger.LogDebug("Test passed!", "M10CMP");
                }
            }
            return true;
        }

        /// <summary>
        /// If a mismatch is found, compare them to see if they are accepted as actually identical.
        /// </summary>
        static private bool JudgeError(byte orig, byte modded)
        {
            // The 0x80 case is picked before default whatever order they appear in, so 0x80
            // against 0x7F or 0x81 fails even though the gap is 1. Only 0x00 is accepted for it.
            switch (orig)
            {
                default:
                    // Bytes within 2 of the original either way pass, e.g. orig 0x10 with 0x0F or
                    // 0x12, while 0x0C or 0x14 fail.
                    int diff = Math.Abs(orig - modded);
                    if (diff <= 2)
                        return true;
                    // Leaving the switch falls through to the rejection below.
                    break;

                case 0x80:
                    return modded == 0;
            }

            return false;
        }
        #endregion Test
    }
}
