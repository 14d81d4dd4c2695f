using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Reflection;

namespace ElvaTia
{
	public class FileLog : Log
	{
		private string _FileName = "";
		private string _FileLocation = "";

		public string FileName {
			get {
				return _FileName;
			}
			set {
				_FileName = value;
			}
		}

		public string FileLocation {
			get {
				return _FileLocation;
			}
			set {
				_FileLocation = value;

				// the file path must end with the directory separator
				if (_FileLocation.LastIndexOf("\\") != _FileLocation.Length - 1) {
					_FileLocation += "\\";
				}
			}
		}
		
		public FileLog() {
			string LogLocation = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
			string daemonName = Assembly.GetExecutingAssembly().GetName().Name;
			
			// The folder is created if missing. The file is named after the assembly, e.g.
			// ElvaTia.log.
			LogLocation = Path.Combine (LogLocation, "Galrorix Todo");
			if (!Directory.Exists (LogLocation)) {
				Directory.CreateDirectory(LogLocation);
			}
			
			FileLocation = LogLocation;
			FileName = daemonName + ".log";
		}

		public override void RecordMessage(Exception Message, MessageType Severity) {
			RecordMessage(Message.ToString(), Severity);
		}

		public override void RecordMessage(string Message, MessageType Severity) {
			FileStream Reader = null;
			StreamWriter Writer = null;
			StringBuilder WriteBuilder = new StringBuilder();

			try {
				// open the stream to the file
				Reader = new FileStream(_FileLocation + _FileName, FileMode.OpenOrCreate, FileAccess.Write);
				Writer = new StreamWriter(Reader);

				// seek the end of the file
				Writer.BaseStream.Seek(0, SeekOrigin.End);

				// write the data to the file
				WriteBuilder.Append(DateTime.Now.ToString()).Append(",").Append(Message);
				Writer.WriteLine(WriteBuilder.ToString());
				Writer.Flush();
			} finally {
				// close the file
				if (Writer != null) {
					Writer.Close();
				}
			}
		}
	}
}
