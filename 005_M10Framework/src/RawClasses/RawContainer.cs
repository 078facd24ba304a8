using System;
using System.Collections.Generic;
using System.IO;
using M10Framework.Constants;
using M10Framework.SpecificClasses.SpecificContainers;
using M10Framework.SpecificClasses.SpecificProperties;

namespace M10Framework.RawClasses
{
    /// <summary>
    /// One binary block: 4-byte header, 4-byte size word and either data bytes or child blocks.
    /// The size counts the metadata but not the padding that follows the block.
    /// </summary>
    class RawContainer
    {
        public RawContainer(int header)
        {
            Header = header;
            Childs = new List<RawContainer>();
        }

        public int Header { get; private set; }

        /// <summary>
        /// Payload of a data container; null when the container holds children.
        /// </summary>
        public byte[] Data { get; private set; }

        public List<RawContainer> Childs { get; private set; }

        public bool IsDataContainer { get; private set; }

        public uint Size { get; private set; }

        /// <summary>
        /// Reads the block at the reader's position and the padding after it.
        /// </summary>
        public static RawContainer Read(BinaryReader reader, long end)
        {
            var container = new RawContainer(reader.ReadInt32());
            bool isDataContainer;
            container.Size = M10Utilities.ToNormalSize(reader.ReadUInt32(), out isDataContainer);
            container.IsDataContainer = isDataContainer;

            long contentEnd = reader.BaseStream.Position - MiscValues.ContainerMetaDataLength + container.Size;
            if (container.Size < MiscValues.ContainerMetaDataLength || contentEnd > end)
                throw new InvalidDataException(string.Format("Container 0x{0:x} overruns its parent!", container.Header));

            if (isDataContainer)
            {
                container.Data = reader.ReadBytes((int)(contentEnd - reader.BaseStream.Position));
            }
            else
            {
                while (reader.BaseStream.Position < contentEnd)
                    container.Childs.Add(Read(reader, contentEnd));
            }

            reader.BaseStream.Position = Math.Min(end, Pad(contentEnd));
            return container;
        }

        /// <summary>
        /// Writes the block and its padding.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.Write(Header);
            writer.Write(M10Utilities.ToHtcSize(Size, IsDataContainer));

            if (IsDataContainer)
                writer.Write(Data);
            else
                foreach (RawContainer child in Childs)
                    child.Write(writer);

            writer.Write(new byte[Pad(Size) - Size]);
        }

        /// <summary>
        /// Recomputes the size of this container and all containers below it.
        /// </summary>
        public void CalculateContainerSize()
        {
            long size = MiscValues.ContainerMetaDataLength;

            if (IsDataContainer)
            {
                size += Data.Length;
            }
            else
            {
                foreach (RawContainer child in Childs)
                {
                    child.CalculateContainerSize();
                    size += Pad(child.Size);
                }
            }

            Size = (uint)size;
        }

        private static long Pad(long size)
        {
            return (size + MiscValues.ContainerPadding - 1) / MiscValues.ContainerPadding * MiscValues.ContainerPadding;
        }

        #region From specific classes

        public static RawContainer FromData(int header, byte[] data)
        {
            return new RawContainer(header) { Data = data, IsDataContainer = true };
        }

        /// <summary>
        /// Builds a raw container from a typed one, children in their stored order.
        /// </summary>
        public static RawContainer FromSpecificContainer(int header, SpecificContainer container)
        {
            if (container.UnknownData != null)
                return FromData(header, container.UnknownData);

            var raw = new RawContainer(header);

            foreach (SpecificBaseContainer child in container.Childs)
            {
                var property = child as SpecificProperty;
                if (property != null)
                {
                    raw.Childs.Add(FromSpecificProperty(property));
                    continue;
                }

                var childContainer = (SpecificContainer)child;
                raw.Childs.Add(FromSpecificContainer(childContainer.Header, childContainer));
            }

            return raw;
        }

        private static RawContainer FromSpecificProperty(SpecificProperty property)
        {
            var raw = new RawContainer(ContainerHeaders.PropertyContainer);

            uint nameType = PropertyNames.TranslateNameToType(property.Name);
            raw.Childs.Add(FromData(ContainerHeaders.PropertyNameContainer, BitConverter.GetBytes(nameType)));

            // After XML the value kind follows from the data: bytes make a data container, a
            // nested container or nothing make a container with children.
            foreach (SpecificPropertyValue value in property.Values)
            {
                if (value.RawData != null)
                    raw.Childs.Add(FromData(value.Header, value.RawData));
                else if (value.ContainerData != null)
                    raw.Childs.Add(FromSpecificContainer(value.Header, value.ContainerData));
                else
                    raw.Childs.Add(new RawContainer(value.Header));
            }

            return raw;
        }

        #endregion From specific classes
    }
}
