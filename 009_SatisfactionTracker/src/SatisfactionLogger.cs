/*
 * Appends usage records as pipe-separated lines to a text file under the user's personal folder,
 * and can upload that file to a server. Intialize must run first: it sets the path and ID, opens
 * an append-mode writer, caches the date and sets IsInitialized, which WriteRecord checks before
 * writing. The Track methods format their values and pass them to WriteRecord.
 * UploadSatisfactionData closes the writer, posts the file, deletes it only on an "OK!" reply,
 * then reopens it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using LogFramework;
using Utilities;

namespace SatisfactionTracker {
	public static class SatisfactionLogger {
		/// <summary>
		/// WriteRecord and UploadSatisfactionData both lock this, so a write cannot land between
		/// the upload's close and reopen.
		/// </summary>
		private static object _locker = new object();
		private static StreamWriter LogStream;
		private static string LogFilePath;
		private static string TodayString;
		private static DateTime Today;
		private static bool IsInitialized;
		private static string UniqueVTSID;


		public static void Intialize(string uniqueID, bool deleteUsageLogs) {
			try {
				_locker = new object();
				UniqueVTSID = uniqueID;
				var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Virtuous Ten Studio", "Logs", "Satisfaction");
				LogFilePath = Path.Combine(folder, "SatisfactionRecords.txt");
				if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);

				// A failed delete is only logged as a warning, and initialization goes on with the
				// existing file.
				if (deleteUsageLogs && File.Exists(LogFilePath)) {
					Logger.LogDebug("Deleting outdated satisfaction records");
					try {
						File.Delete(LogFilePath);
					}
					catch (Exception ex) {
						Logger.LogWarning("Can't delete outdated satisfaction log! Exception: " + ex.Message);
					}
				}
				OpenLogFile();

				RefreshDate();
				IsInitialized = true;
			}
			catch (Exception ex) {
				Logger.LogFatalError("Initializing satisfaction tracker failed! Exception: " + ex.Message);
			}

		}

		private static void OpenLogFile() {
			if (!File.Exists(LogFilePath)) File.Create(LogFilePath).Close();
			// AutoFlush pushes each record line to disk as soon as it is written.
			var fileStream = File.Open(LogFilePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
			LogStream = new StreamWriter(fileStream) { AutoFlush = true };
		}

		private static void RefreshDate() {
			Today = DateTime.Today;
			// TodayString is the yyyy-MM-dd stamp on every record; WriteRecord refreshes it when
			// the day changes.
			TodayString = DateTime.Now.ToString("yyyy-MM-dd");
		}

		public static void CloseLogFile() {
			if (!IsInitialized) return;
			LogStream.Flush();
			LogStream.Close();
			IsInitialized = false;
		}


		public static void UploadSatisfactionData() {
			lock (_locker) {
				if (!IsInitialized) return;
				// Closing first releases the writer's handle, so File.Delete can remove the file
				// after a successful upload.
				CloseLogFile();

				try {
					using (var webClient = new WebClient()) {
						webClient.Headers.Add("Content-Type", "binary/octet-stream");
						webClient.Headers.Add("User-Agent", "vtsclient");

						var result = webClient.UploadFile("http://logs.tracker.example/upload_usage_logs.php", "POST", LogFilePath);

						// Convert and analyze
						var responseString = System.Text.Encoding.UTF8.GetString(result, 0, result.Length).Trim();

						// Check if OK!
						if (responseString == "OK!") {
							File.Delete(LogFilePath);
							Logger.LogDebug("Upload successful!");
						}
						else {
							Logger.LogDebug("Error while uploading data. Server message: " + responseString);
						}
					}
				}
				catch (Exception ex) {
					Logger.LogDebug("Uploading usage data failed, exception: " + ex.Message);
				}
				// The file is reopened whether or not the upload worked; after a delete,
				// OpenLogFile creates a fresh empty file.
				OpenLogFile();
				IsInitialized = true;
			}
		}

		public static void TrackCommand(string commandName) {
			WriteRecord(RecordType.Command,commandName);
		}
			
		public static void TrackPerformance(string name, double elapsed) {
			WriteRecord(RecordType.Performance,$"{name}|{elapsed}");
		}

		public static void TrackUptime(TimeSpan uptime) {
			WriteRecord(RecordType.Uptime, uptime.ToString());
		}
		public static void TrackProjectType(string type) {
			WriteRecord(RecordType.ProjectType,type);
		}
		public static void TrackFileType(string type) {
			WriteRecord(RecordType.FileType,type);
		}
			

		public static void TrackLicense(bool hasLicense, string hash) {
			WriteRecord(RecordType.HasLicense,$"{hasLicense}|{hash}");
		}

		public static void TrackSystemInformation(string os, int cpuCores, string resolution, float ram) {
			// Invariant culture keeps the RAM value locale-independent, e.g. 7.5 stays "7.5"
			// rather than "7,5".
			WriteRecord(RecordType.SystemInformation,$"{os}|{cpuCores}|{ram.ToString(System.Globalization.CultureInfo.InvariantCulture)}|{resolution}");
		}
		public static void TrackProjectCount(int count) {
			WriteRecord(RecordType.ProjectCount,count.ToString(System.Globalization.CultureInfo.InvariantCulture));
		}

		public static void TrackTamperingState(string fileName, TamperingState state, string tamperedMD5) {
			// The state is written as its number: NotTampered 1, Unknown 2, Tampered 3.
			WriteRecord(RecordType.TamperingState, $"{fileName}|{(int) state}|{tamperedMD5}");
		}

		public static void TrackDevLicense() {
			WriteRecord(RecordType.IsDevLicense,"");
		}

		public static void TrackDALSAFENVersion(string version) {
			WriteRecord(RecordType.DALSAFENVersion,version);
		}

		public static void TrackCustomMessage(string message) {
			WriteRecord(RecordType.CustomMessage, RSAHelper.Encrypt(message));
		}

		public static void TrackFatalException(Exception e) {
			if (!IsInitialized) return;
			var str = "";
			str += "Exception: " + e.Message + "\r\n";
			str += "Stacktrace:\r\n" + e.StackTrace +"\r\n";
			var next = e.InnerException;
			// Walks the whole inner-exception chain, indenting each level's message and trace; the
			// multi-line text is Base64-encoded because each record must fit on one line.
			while (next != null) {
				str += "   Inner Exception: " + next.Message + "\r\n";
				str += "   Stacktrace: " + next.StackTrace + "\r\n";
				str += "\r\n\r\n";
				next = next.InnerException;
			}
			WriteRecord(RecordType.FatalException, Base64.StringToBase64(str.Trim()));
		}
			

		/// <summary>
		/// Returns to the caller at once; the write runs on a thread-pool task and errors are only
		/// logged. A record reads type|ID|date|data, e.g. TrackCommand("Save") writes
		/// 1|ID|date|Save.
		/// </summary>
		private static async void WriteRecord(RecordType type, string data) {
			await Task.Run(() => {
				lock (_locker) {
					if (!IsInitialized) {
						Logger.LogFatalError("Trying to write record before logger was initialized!");
						return;
					}
					try {
						// Records written after midnight get the new date instead of the one
						// cached at startup.
						if (DateTime.Today != Today) RefreshDate();

						var recordStr = $"{(int)type}|{UniqueVTSID}|{TodayString}|{data}";
						LogStream.WriteLine(recordStr);
					}
					catch (Exception ex) {
						Logger.LogFatalError("Writing usage record failed, exception: " + ex.Message);
					}
				}
			});
		}

		/// <summary>
		/// Opens the file where all the usage data (and other information) are stored.
		/// </summary>
		public static void OpenUsageDataFile() {
			try {
				Process.Start(LogFilePath);
			}
			catch (Exception ex) {
				Logger.LogError("Can't open usage data, execption: " + ex.Message);
			}
		}
	}


	public enum TamperingState {
		NotTampered = 1,
		Unknown,
		Tampered
	}

	/// <summary>
	/// These numbers form each record's first field, so reordering or inserting members changes
	/// what stored and uploaded records mean.
	/// </summary>
	public enum RecordType {
		Command = 1,
		Performance,
		Uptime,
		SystemInformation,
		ProjectType,
		FileType,
		HasLicense,
		ProjectCount,
		TamperingState,
		IsDevLicense,
		DALSAFENVersion,
		CustomMessage,
		FatalException
	}
}
