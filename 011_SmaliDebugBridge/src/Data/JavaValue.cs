/*
 * Wraps the raw bytes of a tagged value and decodes them on demand into a .NET object.
 * Construction only stores the bytes. LoadActualData reads them big-endian according to the tag.
 * For strings and class objects it passes the decoded ID to SmaliDebugger and keeps that result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SmaliDebugBridge.Constants;
using Utilities.Endianness;

namespace SmaliDebugBridge.Data
{
	public class JavaValue
	{
		public Tag Tag { get; private set; }

		public List<byte> RawData { get; private set; }

		public object DataObject { get; private set; }

		public bool HasActualDataLoaded { get; private set; }

		public JavaValue(Tag tag, List<byte> data)
		{
			HasActualDataLoaded = false;
			
			Tag = tag;
			RawData = data;
		}

		/// <summary>
		/// Each tag accepts only its expected byte count. A mismatch returns early, which leaves
		/// DataObject unset and HasActualDataLoaded false.
		/// </summary>
		public void LoadActualData()
		{
			EndianBinaryReader binReader = new EndianBinaryReader(EndianBitConverter.Big, new MemoryStream(RawData.ToArray()));
			
			switch (Tag)
			{
				case Tag.Byte:
					if (RawData.Count != 1)
						return;

					DataObject = RawData[0];
					break;

				case Tag.Char:
					if (RawData.Count != 2)
						return;

					// The 16-bit value is read as signed and then cast to char. For example, the
					// bytes 00 41 give 'A'.
					DataObject = (char) binReader.ReadInt16();
					break;

				// Object references are only length-checked and are not decoded, so DataObject
				// stays null.
				case Tag.Object:
					if (RawData.Count != 8)
						return;
					break;

				case Tag.Float:
					if (RawData.Count != 4)
						return;

					// The four bytes are read as a big-endian int, and those bits are then
					// reinterpreted as a float. GetBytes and ToSingle use the same machine byte
					// order, so the bits pass through unchanged.
					DataObject = BitConverter.ToSingle(BitConverter.GetBytes(binReader.ReadInt32()), 0);
					break;

				case Tag.Double:
					if (RawData.Count != 8)
						return;

					DataObject = BitConverter.Int64BitsToDouble(binReader.ReadInt64());
					break;

				case Tag.Int:
					if (RawData.Count != 4)
						return;

					DataObject = binReader.ReadInt32();
					break;

				case Tag.Long:
					if (RawData.Count != 8)
						return;

					DataObject = binReader.ReadInt64();
					break;

				case Tag.Short:
					if (RawData.Count != 2)
						return;

					DataObject = binReader.ReadInt16();
					break;

				case Tag.Void:
				case Tag.Array:
					break;

				case Tag.Boolean:
					if (RawData.Count != 1)
						return;

					// Any nonzero byte counts as true.
					DataObject = RawData[0] > 0;
					break;

				case Tag.String:
					if (RawData.Count != 8)
						return;

					// The eight bytes are a string object ID, and the text is fetched through
					// SmaliDebugger.
					long stringId = binReader.ReadInt64();
					DataObject = SmaliDebugger.GetStringValue(stringId);
					break;

				case Tag.ClassObject:
					if (RawData.Count != 8)
						return;

					// The eight bytes are a reference type ID. DataObject gets the ID that
					// GetReflectedType returns for it, not a name.
					long refTypeId = binReader.ReadInt64();
					long reflectedTypeId = SmaliDebugger.GetReflectedType(refTypeId);

					DataObject = reflectedTypeId;
					break;

				case Tag.Thread:
				case Tag.ThreadGroup:
				case Tag.ClassLoader:
					break;
				
				default:
					throw new ArgumentOutOfRangeException();
			}

			HasActualDataLoaded = true;
		}

		public override string ToString()
		{
			// A null DataObject can mean that decoding was never run, that the length check
			// failed, or that the tag is not decoded at all.
			if (DataObject == null)
				return "No actual data loaded! Type Tag: " + Tag;

			return DataObject.ToString();
		}
	}
}
