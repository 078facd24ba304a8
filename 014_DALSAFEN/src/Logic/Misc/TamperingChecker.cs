/*
 * Records an MD5 hash for each file in the entry assembly's folder, then later compares the folder
 * against that record. UpdateFileInfo stores "name|hash" lines in the FileInfo setting and saves
 * it. CheckFileInfo parses that setting into a name-to-hash map and logs files whose hash changed
 * or that have no stored entry. If the setting is empty, every file counts as Unknown. Files whose
 * hash comes back null or empty are skipped by both methods.
 */
using SatisfactionTracker;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Utilities;
using DALSAFEN.Properties;

namespace DALSAFEN.Logic.Misc
{
	[Obfuscation(Feature = "virtualization", Exclude = false)]
	internal static class TamperingChecker
	{
		/// <summary>
		/// CheckFileInfo never reports these names, matched exactly and case-sensitively, though
		/// UpdateFileInfo still records them.
		/// </summary>
		private static readonly List<string> BlackList = new List<string>
		{
			"unins000.dat",
			"unins000.exe",
			"XmlResourceParser.dll",
			"AsyncCtpLibrary.dll",
			"M10Structure.dll",
			"Microsoft.CompilerServices.AsyncTargetingPack.Net4.dll"
		};

		internal static void UpdateFileInfo()
		{
			string directoryName = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
			if (directoryName == null)
			{
				// Returning here leaves the saved setting untouched.
				return;
			}
			string text = "";
			IEnumerable<string> files = Directory.EnumerateFiles(directoryName, "*.*", SearchOption.TopDirectoryOnly);
			foreach (string filepath in files)
			{
				string mD5FileHash = FileSystem.GetMD5FileHash(filepath);
				if (!string.IsNullOrEmpty(mD5FileHash))
				{
					text += $"{Path.GetFileName(filepath)}|{mD5FileHash}\r\n";
				}
			}
			// Replaces the whole previous record, so deleted files drop out of it.
			Settings.Default.FileInfo = text;
			Settings.Default.Save();
		}

		internal static void CheckFileInfo()
		{
			string directoryName = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
			if (directoryName == null)
			{
				return;
			}
			IEnumerable<string> files = Directory.EnumerateFiles(directoryName, "*.*", SearchOption.TopDirectoryOnly);
			string[] array = Settings.Default.FileInfo.Split(new string[1]
			{
				"\r\n"
			}, StringSplitOptions.RemoveEmptyEntries);
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			string[] array2 = array;
			foreach (string text in array2)
			{
				string[] array3 = text.Split(new char[1]
				{
					'|'
				}, StringSplitOptions.RemoveEmptyEntries);
				// Skips lines that don't split into exactly two non-empty parts, such as a name
				// containing '|'.
				if (array3.Length == 2)
				{
					string text2 = array3[0];
					string value = array3[1];
					// For a duplicated name, the first stored hash wins.
					if (!dictionary.ContainsKey(text2))
					{
						dictionary.Add(text2, value);
					}
				}
			}
			foreach (string text3 in files)
			{
				string mD5FileHash = FileSystem.GetMD5FileHash(text3);
				if (string.IsNullOrEmpty(mD5FileHash))
				{
					continue;
				}
				string fileName = Path.GetFileName(text3);
				if (fileName != null && !BlackList.Contains(fileName))
				{
					TamperingState tamperingState = TamperingState.NotTampered;
					if (!dictionary.ContainsKey(fileName))
					{
						tamperingState = TamperingState.Unknown;
					}
					else if (mD5FileHash != dictionary[fileName])
					{
						tamperingState = TamperingState.Tampered;
					}
					// Only Unknown and Tampered files are logged, along with their current hash.
					if (tamperingState != TamperingState.NotTampered)
					{
						SatisfactionLogger.TrackTamperingState(fileName, tamperingState, mD5FileHash);
					}
				}
			}
		}
	}
}
