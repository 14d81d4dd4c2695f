/*
 * Abstract log sink that takes either an exception or a text message, together with a severity.
 */
using System;

namespace ElvaTia
{
	public abstract class Log
	{
		/// <summary>
		/// The values are numbered from 1: Informational=1, Failure=2, Warning=3, Error=4.
		/// </summary>
		public enum MessageType: int {
			Informational = 1,
			Failure,
			Warning,
			Error
		}
		
		public abstract void RecordMessage(Exception Message, MessageType Severity);
		public abstract void RecordMessage(String Message, MessageType Severity);
	}
}
