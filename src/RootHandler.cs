/*
 * Answers every request with the same fixed HTML page and never reads the request, setting the
 * content type before sending the body.
 */
using System.IO;
using HybridDSP.Net.HTTP;

namespace ElvaTia
{
	/// <summary>
	/// Returns a static HTML document that identifies the desktop sync tool.
	/// </summary>
	class RootHandler : IHTTPRequestHandler
	{
		public void HandleRequest(HTTPServerRequest request, HTTPServerResponse response)
		{
			response.ContentType = "text/html";

			using( Stream outstr = response.Send() )
			{
				// Disposing the writer flushes its buffered lines and closes the response stream,
				// so the page is written out when this block ends.
				using( TextWriter outr = new StreamWriter(outstr) )
				{
					outr.WriteLine("<html>");
					outr.WriteLine("<head>");
					outr.WriteLine("<title>Galrorix Desktop Sync</title>");
					outr.WriteLine("</head>");
					outr.WriteLine("<body>");
					outr.WriteLine("<h1>Galrorix Desktop Sync</h1>");
					outr.WriteLine("You've connected to the desktop sync tool for Galrorix.");
					outr.WriteLine("</body>");
					outr.WriteLine("</html>");
				}
			}
		}
	}
}
