/*
 * Sends log messages to the Windows event log under one fixed source, turning each severity into
 * an entry type. An exception is logged as its ToString text, which holds its type, message and
 * any stack trace.
 */
using System;
using System.Diagnostics;

namespace ElvaTia
{
	/// <summary>
	/// Writes each message to the system event log under the source "ElvaTia".
	/// </summary>
	public class EventLog : Log
	{
		private const string kEventSource = "ElvaTia";

		public override void RecordMessage(Exception Message, MessageType Severity) {
			RecordMessage(Message.ToString(), Severity);
		}

		public override void RecordMessage(string Message, MessageType Severity) {
			EventLogEntryType entryType;
			switch (Severity) {
				case MessageType.Error:
				case MessageType.Failure:
					entryType = EventLogEntryType.Error;
					break;
				case MessageType.Warning:
					entryType = EventLogEntryType.Warning;
					break;
				// Informational and every other severity not listed above become Information
				// entries.
				default:
					entryType = EventLogEntryType.Information;
					break;
			}
			// Fully qualified because this class's own name hides System.Diagnostics.EventLog.
			System.Diagnostics.EventLog.WriteEntry(kEventSource, Message, entryType);
		}
	}
}
