/*
 * Represents one filter attached to an event request, with a property for every filter type.
 * GetBytes serializes only the properties that belong to the current ModKind. The constructor
 * gives every other property a known default.
 */
using System;
using System.Collections.Generic;
using SmaliDebugBridge.Constants;
using Utilities;

namespace SmaliDebugBridge.Data
{
	class EventMod
	{
		public EventModKind ModKind { get; set; }

		public int Count { get; set; }

		public long Thread { get; set; }

		public long Class { get; set; }

		public string ClassPattern { get; set; }

		public CodeLocation Location { get; set; }

		public long ExceptionOrNull { get; set; }

		public byte Caught { get; set; }

		public byte Uncaught { get; set; }

		public long Declaring { get; set; }

		public int FieldID { get; set; }

		public StepSize StepSize { get; set; }

		public StepDepth StepDepth { get; set; }

		public long Instance { get; set; }

		/// <summary>
		/// Sets IDs and counts to -1, the pattern to empty, the flags to zero, the step size to the
		/// minimum and the depth to step-over. Location stays null.
		/// </summary>
		public EventMod(EventModKind kind)
		{
			ModKind = kind;
			Count = -1;
			Thread = -1;
			Class = -1;
			ClassPattern = "";
			ExceptionOrNull = -1;
			Caught = 0;
			Uncaught = 0;
			Declaring = -1;
			FieldID = -1;
			StepSize = StepSize.Min;
			StepDepth = StepDepth.Over;
			Instance = -1;
		}
		

		/// <summary>
		/// Writes the kind byte, then only that kind's payload. For example, a ClassOnly filter
		/// gives the kind byte followed by the bytes of Class.
		/// </summary>
		public byte[] GetBytes()
		{
			List<byte> ret = new List<byte>();

			ret.Add((byte)ModKind);

			switch (ModKind)
			{
				case EventModKind.Count:
					ret.AddRange(Count.ToByteArray());
					break;

				case EventModKind.ThreadOnly:
					ret.AddRange(Thread.ToByteArray());
					break;

				case EventModKind.ClassOnly:
					ret.AddRange(Class.ToByteArray());
					break;

				// ClassMatch and ClassExclude share the same payload, which is the bytes of the
				// pattern string.
				case EventModKind.ClassMatch:
					ret.AddRange(ClassPattern.ToByteArray());
					break;

				case EventModKind.ClassExclude:
					ret.AddRange(ClassPattern.ToByteArray());
					break;

				// Location must be set before a LocationOnly filter is serialized, because the
				// constructor leaves it null and GetBytes is called on it here.
				case EventModKind.LocationOnly:
					ret.AddRange(Location.GetBytes());
					break;

				// The exception type ID comes first, then the caught and uncaught flags as single
				// bytes.
				case EventModKind.ExceptionOnly:
					ret.AddRange(ExceptionOrNull.ToByteArray());
					ret.Add(Caught);
					ret.Add(Uncaught);
					break;

				case EventModKind.FieldOnly:
					ret.AddRange(Declaring.ToByteArray());
					ret.AddRange(FieldID.ToByteArray());
					break;

				// A step filter writes the thread ID followed by the size and the depth as 4-byte integers.
				case EventModKind.Step:
					ret.AddRange(Thread.ToByteArray());
					ret.AddRange(((int)StepSize).ToByteArray());
					ret.AddRange(((int)StepDepth).ToByteArray());
					break;

				case EventModKind.InstanceOnly:
					ret.AddRange(Instance.ToByteArray());
					break;

				// A kind with no case here makes serialization throw, instead of emitting a kind
				// byte with no payload.
				default:
					throw new ArgumentOutOfRangeException();
			}

			return ret.ToArray();
		}
	}
}
