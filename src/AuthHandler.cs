using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ElvaTia
{
	using ParameterDict = Dictionary<string, string>;

	/// <summary>
	/// Pairs phones and checks that their requests are signed. A request's sig is the lowercase
	/// hex MD5 of its other parameters, sorted by name and written name=value with decoded values,
	/// joined by '&amp;' and followed directly by the device passcode.
	/// </summary>
	class AuthHandler
	{
		/// <summary>
		/// Answers 0 while the device waits for the user to authorize it in Preferences, and 1 once
		/// the request is signed with the passcode the user typed there, or with the passcode it
		/// is already paired with.
		/// </summary>
		public void handleParingRequest(ParameterDict parameters, TextWriter tw) {
			if (!hasParameters(parameters, tw, "deviceUDID", "appID")) {
				return;
			}

			string deviceUDID = GalrorixRequestHandler.getParameter(parameters, "deviceUDID");
			string appID = GalrorixRequestHandler.getParameter(parameters, "appID");
			int result = 0;
			Device aDevice = AppSettings.sharedInstance.getDevice(deviceUDID, appID);
			if (aDevice == null) {
				// An unknown device shows as Pending in Preferences until the user authorizes it
				// or its pairing window closes.
				aDevice = new Device();
				aDevice.deviceID = String.Format("{0}:{1}", deviceUDID, appID);
				aDevice.deviceName = GalrorixRequestHandler.getParameter(parameters, "deviceName");
				aDevice.appName = GalrorixRequestHandler.getParameter(parameters, "appName");
				aDevice.appVersion = GalrorixRequestHandler.getParameter(parameters, "appVersion");
				aDevice.appRevision = GalrorixRequestHandler.getParameter(parameters, "appRevision");
				AppSettings.sharedInstance.addDevice(aDevice);
			} else if (aDevice.enteredPasscode != null) {
				// The typed passcode is tried once: a wrong signature clears it, and the user has
				// to authorize the device again.
				string enteredPasscode = aDevice.enteredPasscode;
				aDevice.enteredPasscode = null;
				if (!signatureIsValid(parameters, enteredPasscode)) {
					writeError(tw, GalrorixRequestHandler.kProtocolErrorAPISignatureFailed);
					return;
				}
				aDevice.devicePasscode = enteredPasscode;
				aDevice.paringRequested = false;
				AppSettings.sharedInstance.updateAuthorizedDevices();
				AppSettings.sharedInstance.notifyDeviceChanged(aDevice);
				result = 1;
			} else if (aDevice.devicePasscode != null && signatureIsValid(parameters, aDevice.devicePasscode)) {
				result = 1;
			} else {
				// Any other known device gets a new pairing window.
				AppSettings.sharedInstance.addDevice(aDevice);
			}

			StringBuilder returnString = new StringBuilder();
			returnString.Append(GalrorixRequestHandler.kProtocolXMLReturnHeader);
			returnString.AppendFormat(GalrorixRequestHandler.kProtocolResult, result);
			tw.WriteLine(returnString.ToString());
		}

		/// <summary>
		/// True when the request comes from a paired device and is signed with its passcode;
		/// otherwise the error is written and false returned.
		/// </summary>
		public bool validateRequest(ParameterDict parameters, TextWriter tw) {
			if (!hasParameters(parameters, tw, "deviceUDID", "appID", "sig")) {
				return false;
			}

			string deviceUDID = GalrorixRequestHandler.getParameter(parameters, "deviceUDID");
			string appID = GalrorixRequestHandler.getParameter(parameters, "appID");
			Device aDevice = AppSettings.sharedInstance.getDevice(deviceUDID, appID);
			if (aDevice == null || aDevice.devicePasscode == null) {
				writeError(tw, String.Format(GalrorixRequestHandler.kProtocolErrorDeviceNotPaired, String.Format("{0}:{1}", deviceUDID, appID)));
				return false;
			}

			if (!signatureIsValid(parameters, aDevice.devicePasscode)) {
				writeError(tw, GalrorixRequestHandler.kProtocolErrorAPISignatureFailed);
				return false;
			}
			return true;
		}

		private bool signatureIsValid(ParameterDict parameters, string passcode) {
			string sig = GalrorixRequestHandler.getParameter(parameters, "sig");
			if (sig == null) {
				return false;
			}

			List<string> names = new List<string>(parameters.Keys);
			names.Remove("sig");
			names.Sort(StringComparer.Ordinal);
			List<string> pairs = new List<string>();
			foreach (string name in names) {
				pairs.Add(String.Format("{0}={1}", name, GalrorixRequestHandler.getParameter(parameters, name)));
			}

			StringBuilder expected = new StringBuilder();
			using (MD5 md5 = MD5.Create()) {
				byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(String.Join("&", pairs) + passcode));
				foreach (byte aByte in hash) {
					expected.Append(aByte.ToString("x2"));
				}
			}
			return expected.ToString().Equals(sig);
		}

		/// <summary>
		/// Writes the missing-parameter error for the first name absent from the request.
		/// </summary>
		private bool hasParameters(ParameterDict parameters, TextWriter tw, params string[] names) {
			foreach (string name in names) {
				if (GalrorixRequestHandler.getParameter(parameters, name) == null) {
					writeError(tw, String.Format(GalrorixRequestHandler.kProtocolErrorParameterMissing, name));
					return false;
				}
			}
			return true;
		}

		private void writeError(TextWriter tw, string error) {
			StringBuilder errString = new StringBuilder();
			errString.Append(GalrorixRequestHandler.kProtocolXMLReturnHeader);
			errString.Append(error);
			tw.WriteLine(errString.ToString());
		}
	}
}
