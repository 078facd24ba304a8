using System;
using System.IO;
using LogFramework;
using M10Framework.Constants;
using M10Framework.SpecificClasses;
using M10Framework.SpecificClasses.SpecificContainers;

namespace M10Framework.RawClasses
{
    /// <summary>
    /// Binary form of a whole file: magic value, version, the header bytes up to the main
    /// container, then the main container.
    /// </summary>
    class RawM10File
    {
        public RawM10File()
        {
            UnknownHeaderPart = new byte[0];
        }

        public string Path { get; private set; }

        public int Version { get; private set; }

        public byte[] UnknownHeaderPart { get; private set; }

        public RawContainer MainContainer { get; private set; }

        /// <summary>
        /// Parses a binary file; false on failure.
        /// </summary>
        /// <param name="isPC">If true, skip memory adress and pointer conversion. No field of the
        /// read containers holds an address, so both forms are read alike.</param>
        public bool LoadFromBinaryFile(string path, bool isPC)
        {
            Path = path;

            try
            {
                byte[] bytes = File.ReadAllBytes(path);

                using (var reader = new BinaryReader(new MemoryStream(bytes)))
                {
                    if (reader.ReadInt32() != MiscValues.M10MagicValue)
                    {
                        Logger.LogError("Not an m10 file, magic value missing: " + path, "M10");
                        return false;
                    }

                    Version = reader.ReadInt32();

                    // The header runs up to the first aligned main container header.
                    int start = (int)reader.BaseStream.Position;
                    int mainStart = start;
                    while (BitConverter.ToInt32(bytes, mainStart) != ContainerHeaders.MainContainer)
                        mainStart += MiscValues.ContainerPadding;

                    UnknownHeaderPart = reader.ReadBytes(mainStart - start);

                    MainContainer = RawContainer.Read(reader, bytes.Length);
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.LogError(string.Format("Can't parse m10 file! Exception: '{0}' Path: '{1}'", ex.Message, path), "M10");
                return false;
            }
        }

        /// <summary>
        /// Builds the raw tree from the typed file and computes its sizes.
        /// </summary>
        public void LoadFromSpecificFile(SpecificM10File file)
        {
            Path = file.Path;
            Version = file.Version;
            UnknownHeaderPart = M10Utilities.EncodeStringToBytes(file.UnknownHeaderHex);

            var main = new SpecificContainer();
            main.Childs.AddRange(file.MainContainers);

            MainContainer = RawContainer.FromSpecificContainer(ContainerHeaders.MainContainer, main);
            MainContainer.CalculateContainerSize();
        }

        /// <summary>
        /// Serialises the file.
        /// </summary>
        /// <param name="isPC">If true, do not convert pointer and memory addresses; see
        /// LoadFromBinaryFile.</param>
        public byte[] GetBinaryData(bool isPC)
        {
            using (var stream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(stream))
                {
                    writer.Write(MiscValues.M10MagicValue);
                    writer.Write(Version);
                    writer.Write(UnknownHeaderPart);
                    MainContainer.Write(writer);
                }

                return stream.ToArray();
            }
        }
    }
}
