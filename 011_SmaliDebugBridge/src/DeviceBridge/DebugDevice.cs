/*
 * Finds the debuggable apps on a device. It takes a list of process IDs from the ADB tool's "jdwp"
 * output, then maps each ID to a process name by parsing the "ps" shell output. Each ID that has a
 * name becomes a DebugApp. A failing tool call or an unmatched ID only logs a message and yields
 * fewer apps; no exception is thrown.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using LogFramework;

namespace SmaliDebugBridge.DeviceBridge
{
	public enum DeviceStatus
	{
		Device,
		Offline,
		Recovery
	}

	public class DebugDevice
	{
		public string Name { get; private set; }
		public DeviceStatus Status { get; private set; }

		public DebugDevice(string name, DeviceStatus status)
		{
			Name = name;
			Status = status;
		}

		public List<DebugApp> GetDebugApps()
		{
			List<DebugApp> appList = new List<DebugApp>();

			int exitCode;
			// Each output line is used as-is as a PID string, so it must match the ps "pid" column
			// text exactly for a name to be found.
			List<string> activeDebugProcesses = ToolWrapper.ADBTool.ExecuteWithOutput("jdwp", out exitCode);
			// A nonzero exit code returns an empty list. Callers can't tell this failure apart
			// from a device that has no debuggable processes.
			if (exitCode != 0)
			{
				Logger.LogError("Getting debug apps failed! ADB exitcode: " + exitCode);
				return new List<DebugApp>();
			}

			List<string> allPsProcesses = ToolWrapper.ADBTool.Shell("ps");
			// The lines are joined with CRLF so that one regex pass can scan every ps row.
			string aggregatedPsOutput = allPsProcesses.Aggregate("", (current, s) => current + s + "\r\n");

			// A row matches only if it has nine whitespace-separated columns in this order, with
			// pid, ppid, vsize and rss all numeric; the header row therefore fails. Example:
			// "u0_a5 1234 200 1000 500 ffff 0000 S app.name" gives pid 1234 and name app.name.
			MatchCollection psRowMatches = Regex.Matches(aggregatedPsOutput,
				@"(?<user>\S+)\s+(?<pid>\d+)\s+(?<ppid>\d+)\s+(?<vsize>\d+)\s+(?<rss>\d+)\s+(?<wchan>\S+)\s+(?<pc>\S+)\s+(?<noi>\S+)\s+(?<name>\S+)",
				RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture);

			Dictionary<string, string> pidToProcess = new Dictionary<string, string>();
			foreach (Match psRowMatch in psRowMatches)
			{
				if (psRowMatch.Success)
				{
					string pid = psRowMatch.Groups["pid"].Value;
					string name = psRowMatch.Groups["name"].Value;
					// If a PID repeats, the first name seen is kept and the later rows are
					// skipped.
					if (pidToProcess.ContainsKey(pid))
					{
						Logger.LogWarning("Duplicate PID found: " + pid);
						continue;
					}
					pidToProcess.Add(pid, name);
				}
			}

			// The result follows the order of the jdwp output, not the ps output.
			foreach (string pid in activeDebugProcesses)
			{
				if (!pidToProcess.ContainsKey(pid))
				{
					Logger.LogDebug("Can't find process name for PID: " + pid);
					continue;
				}
				string processName = pidToProcess[pid];

				DebugApp app = new DebugApp(processName, pid);
				appList.Add(app);
			}
			return appList;
		}

		public override string ToString()
		{
			return string.Format("{0} - {1}", Name, Status);
		}
	}
}
