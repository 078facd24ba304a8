/*
 * Lists the attached devices by parsing the output of the ADB tool's "devices" command. Each line
 * after the first that splits on tabs into a name and a status word known to DeviceStatus becomes
 * a DebugDevice. If the tool exits with a nonzero code, the method logs an error and returns an
 * empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LogFramework;

namespace SmaliDebugBridge.DeviceBridge
{
	public static class DeviceManager
	{
		public static List<DebugDevice> GetAttachedDevices()
		{
			List<DebugDevice> deviceList = new List<DebugDevice>();
			int toolExitCode;
			List<string> toolResult =ToolWrapper.ADBTool.ExecuteWithOutput("devices", out toolExitCode);
			if (toolExitCode != 0)
			{
				Logger.LogError("Getting attached devices failed! ADB exitcode: " + toolExitCode);
				return new List<DebugDevice>();
			}

			// Skip(1) drops the first output line, which is treated as a header.
			foreach (string deviceLine in toolResult.Skip(1))
			{
				string[] split = deviceLine.Split(new[] { "\t" }, StringSplitOptions.RemoveEmptyEntries);
				if (split.Length == 2)
				{
					string deviceName = split[0];
					string deviceStatusString = split[1];
					DeviceStatus devStatus;
					// The status is parsed without regard to case, so "device" becomes Device. A
					// status word that isn't a DeviceStatus name makes TryParse fail, and that
					// device is left out.
					bool status = Enum.TryParse(deviceStatusString, true, out devStatus);
					if (status)
					{
						DebugDevice deviceInfo = new DebugDevice(deviceName, devStatus);
						deviceList.Add(deviceInfo);
					}
				}
			}
			return deviceList;
		}
	}
}
