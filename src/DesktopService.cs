using System;
using HybridDSP.Net.HTTP;

namespace ElvaTia
{
	/// <summary>
	/// Serves the phone API (ElvaTiaHandlerFactory) over HTTP. Port 0 means automatic: the
	/// service binds a free port and Port then reports it. A fixed port is kept in
	/// AppSettings.listenPort, so it holds across restarts.
	/// </summary>
	class DesktopService
	{
		private static DesktopService instance = null;
		public static DesktopService Instance {
			get {
				lock (typeof(DesktopService)) {
					if (instance == null) {
						instance = new DesktopService();
					}
					return instance;
				}
			}
		}

		private HTTPServer server;

		DesktopService() {}

		public int Port {
			get {
				if (server != null) {
					return server.Port;
				}
				return AppSettings.sharedInstance.listenPort;
			}
			set {
				AppSettings.sharedInstance.listenPort = value;
			}
		}

		public bool StaticPort {
			get { return AppSettings.sharedInstance.listenPort != 0; }
		}

		/// <summary>
		/// Lets a SocketException through, so the caller can tell a port in use from one it may
		/// not use.
		/// </summary>
		public void Start() {
			HTTPServer newServer = new HTTPServer(new ElvaTiaHandlerFactory(), AppSettings.sharedInstance.listenPort);
			newServer.Start();
			server = newServer;
			Logger.Instance.RecordMessage(String.Format("ElvaTia service listening on port {0}", server.Port), Log.MessageType.Informational);
		}

		public void Stop() {
			if (server != null) {
				server.Stop();
				server = null;
			}
		}
	}
}
