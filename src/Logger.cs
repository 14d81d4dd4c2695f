/*
 * Process-wide logging front end. A lazily created singleton holds one Log backend and forwards
 * both RecordMessage overloads to it. Setting LogType replaces that backend.
 */
using System;
using System.IO;
using System.Reflection;

namespace ElvaTia {
	// Singleton implementation of a Log handler
	public class Logger {
		private Log _Logger;
		private LogTypes _LogType = LogTypes.File;
		
		// Allowed Log Types: File (log file) or Event (windows event log)
		public enum LogTypes : int {
			Event = 1,
			File
		}
		
		// set and get the type of Logger
		public LogTypes LogType {
			get {
				return _LogType;
			}
			set {
				_LogType = value;
				// Only Event selects EventLog. Every other value, including File and undefined
				// enum values, selects FileLog.
				switch(value) {
					case LogTypes.Event:
						_Logger = new EventLog();
						break;
					default:
						_Logger = new FileLog();
						break;
				}
			}
		}
		
		private Logger() {
			// Going through the setter rather than the field makes sure _Logger exists before
			// Instance records its first messages.
			LogType = LogTypes.File;
		}
		
		private static Logger instance;
		public static Logger Instance {
			get {
				lock (typeof(Logger)) {
					if (instance == null) {
						instance = new Logger();
						// The first access to Instance logs the assembly version, then the process
						// bitness. IntPtr.Size is 8 in a 64-bit process and 4 in a 32-bit one.
						string buildString = string.Format("App Version: {0}", Assembly.GetExecutingAssembly().GetName().Version.ToString());
						instance.RecordMessage(buildString, Log.MessageType.Informational);
						
						if (IntPtr.Size == 8) {
							instance.RecordMessage("Detected ElvaTia in 64 bit mode", Log.MessageType.Informational);
						} else {
							instance.RecordMessage("Detected ElvaTia in 32 bit mode", Log.MessageType.Informational);
						}
					}
					return instance;
				}
			}
		}
		
		public void RecordMessage(Exception Message, Log.MessageType Severity) {
			_Logger.RecordMessage(Message, Severity);
		}
		
		public void RecordMessage(String Message, Log.MessageType Severity) {
			_Logger.RecordMessage(Message, Severity);
		}
	}
	
}
