/*
 * Describes an event request as an event kind, a suspend policy and a list of modifiers, and
 * flattens them into a byte array for sending.
 */
using System.Collections.Generic;
using SmaliDebugBridge.Constants;
using Utilities;

namespace SmaliDebugBridge.Data
{
	class Event
	{
		public EventKind EventKind { get; private set; }

		public SuspendPolicy SuspendPolicy { get; private set; }

		public List<EventMod> EventMods { get; private set; }

		/// <summary>
		/// Keeps a reference to the caller's list, so later changes to that list show up in
		/// GetBytes.
		/// </summary>
		public Event(EventKind eventKind, SuspendPolicy suspendPolicy, List<EventMod> eventMods)
		{
			EventKind = eventKind;
			SuspendPolicy = suspendPolicy;
			EventMods = eventMods;
		}

		public Event(EventKind eventKind, SuspendPolicy suspendPolicy, EventMod eventMod)
		{
			EventKind = eventKind;
			SuspendPolicy = suspendPolicy;
			EventMods = new List<EventMod>() {eventMod};
		}

		/// <summary>
		/// The layout is the kind byte, the suspend policy byte, the modifier count, then each
		/// modifier's bytes in list order. An empty list writes a count of zero and no modifiers.
		/// </summary>
		public byte[] GetBytes()
		{
			List<byte> ret = new List<byte>();

			ret.Add((byte)EventKind);
			ret.Add((byte)SuspendPolicy);
			ret.AddRange(EventMods.Count.ToByteArray());

			foreach (EventMod eventMod in EventMods)
				ret.AddRange(eventMod.GetBytes());

			return ret.ToArray();
		}

		/// <summary>
		/// Only each modifier's kind is listed, separated by spaces. Trim drops the trailing space,
		/// so an event with no modifiers gets an empty Mods part.
		/// </summary>
		public override string ToString()
		{
			string strMods = "";
			foreach (EventMod mod in EventMods)
			{
				strMods += mod.ModKind + " ";
			}
			return $"Kind: {EventKind}, Susped: {SuspendPolicy}, Mods: {strMods.Trim()}";
		}
	}
}
