/*
 * Base HTTP handler for the sync protocol. For a GET it takes the query string after the '?', and
 * for a POST it reads the whole body text. It parses that text into a key/value dictionary and
 * passes the dictionary, with a writer on the response body, to HandleRequestWithParameters.
 * Subclasses override that method, and this base version answers with an unsupported-method error.
 * Any other HTTP method, or a GET URI without exactly one '?', gets a 404 with no body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Web;

using HybridDSP.Net.HTTP;

namespace ElvaTia
{
	using ParameterDict = Dictionary<string, string>;
	
    class GalrorixRequestHandler : IHTTPRequestHandler {
		// protocol common strings
		public const string kProtocolXMLReturnHeader = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
		/// <summary>
		/// Constants containing {0} are format templates to fill in. The others are complete XML
		/// elements that can be written as they are.
		/// </summary>
		public const string kProtocolResult = "<result>{0}</result>";
		public const string kProtocolErrorUpdatingNotification = "<error id=\"34\">Unable to update notification</error>";
		public const string kProtocolErrorAddingNotification = "<error id=\"35\">Unable to add notification</error>";
		public const string kProtocolErrorUpdatingContext = "<error id=\"36\">Unable to update context</error>";
		public const string kProtocolErrorAddingContext = "<error id=\"37\">Unable to add context</error>";
		public const string kProtocolErrorUpdatingTask = "<error id=\"38\">Unable to update task</error>";
		public const string kProtocolErrorAddingTask = "<error id=\"39\">Unable to add task</error>";
		public const string kProtocolErrorUpdatingList = "<error id=\"40\">Unable to update list</error>";
		public const string kProtocolErrorAddingList = "<error id=\"41\">Unable to add list</error>";
		public const string kProtocolErrorUnsupportedMethod = "<error id=\"44\">Unsupported method</error>";
		public const string kProtocolErrorAPISignatureFailed = "<error id=\"46\">API Signature failed</error>";
		public const string kProtocolErrorParameterMissing = "<error id=\"47\">Missing '{0}' parameter</error>";
		public const string kProtocolErrorDeviceNotPaired = "<error id=\"48\">Device not paired: {0}</error>";
		public const string kProtocolErrorSyncSessionNotAvailable = "<error id=\"50\">Sync Session not available</error>";
		public const string kProtocolErrorSyncSessionInvalid = "<error id=\"51\">Sync Session passed is not valid</error>";
		public const string kProtocolErrorOutlookError = "<error id=\"60\">Error communicating with Outlook</error>";
		public const string kProtocolErrorTaskNotFound = "<error id=\"61\">Unable to update task.  Task not found: {0}</error>";
		
		private string[] uriSeparators;
		private string[] parameterSeparators;
		private string[] valueSeparators;
		/// <summary>
		/// Each handler instance gets its own AuthHandler, and it is protected so that subclasses
		/// can check requests with it.
		/// </summary>
		protected AuthHandler authHandler;
		public GalrorixRequestHandler() {
			uriSeparators = new string[] { "?" };
			parameterSeparators = new string[] { "&" };
			valueSeparators = new string[] { "=" };
			authHandler = new AuthHandler();
		}
		
		/// <summary>
		/// The writer is disposed by HandleRequest as soon as this returns, so overrides must write
		/// everything here and not keep the writer. An override should also write the XML header
		/// line first, as this version does.
		/// </summary>
		public virtual void HandleRequestWithParameters(ParameterDict parameters, TextWriter tw) {
			tw.WriteLine(kProtocolXMLReturnHeader);
			tw.WriteLine(kProtocolErrorUnsupportedMethod);			
		}

		public void HandleRequest(HTTPServerRequest request, HTTPServerResponse response) {

			String[] parts = request.URI.Split(uriSeparators, StringSplitOptions.None);
			if (request.Method.Equals("GET")) {
				if (parts.Count() != 2) {
					response.StatusAndReason = HTTPServerResponse.HTTPStatus.HTTP_NOT_FOUND;
					response.Send();
					return;
				}

				// The content type is set before Send is called to obtain the body stream.
				response.ContentType = "text/xml";
				
				String uriPart = parts[0];
				String parameterPart = parts[1];
				
				ParameterDict parameters = this.GetParameters(parameterPart);
				

				using (Stream sendStream = response.Send()) {
					// Disposing the StreamWriter flushes its buffered text into the response
					// stream, and the outer using then disposes that stream.
					using (TextWriter server = new StreamWriter(sendStream)) {
						HandleRequestWithParameters(parameters, server);
					}
				}
			} else if (request.Method == "POST") {
				Stream requestStream = request.GetRequestStream();
				TextReader reader = new StreamReader(requestStream);
				// The POST body is handled exactly like a GET query string, e.g. "a=1&b=2".
				string parameterPart = reader.ReadToEnd();
				if (parameterPart != null) {
					response.ContentType = "text/xml";	
					ParameterDict parameters = this.GetParameters(parameterPart);
					using (var sendStream = response.Send()) {
						using (TextWriter server = new StreamWriter(sendStream)) {
							HandleRequestWithParameters(parameters, server);
						}
					}
				} else {
					response.StatusAndReason = HTTPServerResponse.HTTPStatus.HTTP_NOT_FOUND;
					response.Send();					
				}				
			} else {
				response.StatusAndReason = HTTPServerResponse.HTTPStatus.HTTP_NOT_FOUND;
				response.Send();					
			}
		}

		/// <summary>
		/// Parses "a=1&amp;b=2" into {a:1, b:2}. Only keys are URL-decoded, and values stay encoded
		/// until read. Pieces without exactly one '=' are dropped, and a repeated key keeps its last
		/// value.
		/// </summary>
		private ParameterDict GetParameters(string parameterPart) {
			ParameterDict parameters = new ParameterDict();
			// For example, "list=Work%20Items&x&a=b=c" keeps only list -> "Work%20Items". The
			// piece "x" has no '=' and "a=b=c" splits into three pieces, so both are dropped.
			String[] parms = parameterPart.Split(parameterSeparators, StringSplitOptions.None);
			foreach (var parameter in parms) {
				String[] keyValue = parameter.Split(valueSeparators, StringSplitOptions.None);
				if (keyValue.Count() == 2) {
					parameters[HttpUtility.UrlDecode(keyValue[0])] = keyValue[1];
				}
			}
			return parameters;
		}
        
        /// <summary>
        /// Returns the raw, still percent-encoded value, for callers that decode it themselves. It
        /// returns null when the key is absent or any exception occurs.
        /// </summary>
        public static string getEncodedParameter(ParameterDict parameters, string key) {
            try {
                if (parameters.ContainsKey(key)) {
                    return parameters[key];
                }
                return null;
            } catch (KeyNotFoundException) {
                return null;
            } catch (Exception) {
                return null;
            }
        }
        
        public static string getParameter(ParameterDict parameters, string key) {
            try {
                if (parameters.ContainsKey(key)) {
                    // UrlDecode turns "Work%20Items" into "Work Items" and also turns '+' into a
                    // space.
                    return HttpUtility.UrlDecode(parameters[key]);
                }
                return null;
            } catch (KeyNotFoundException) {
                return null;
            } catch (Exception) {
                return null;
            }
        }
	}
}
