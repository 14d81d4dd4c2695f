/*
 * Picks the HTTP handler for each request by looking only at the URI path before any '?'. The
 * handlers are single instances shared by all requests.
 */
using System;
using System.Linq;

using HybridDSP.Net.HTTP;

namespace ElvaTia
{
	class ElvaTiaHandlerFactory : IHTTPRequestHandlerFactory {
		private TodoSyncHandler todoHandler;
		private RootHandler defaultHandler;
        
        string[] uriSeparators;

        public ElvaTiaHandlerFactory() {
			todoHandler = new TodoSyncHandler();
			defaultHandler = new RootHandler();
            uriSeparators = new string[] { "?" };
		}

		public IHTTPRequestHandler CreateRequestHandler(HTTPServerRequest request) {
			String[] parts = request.URI.Split(uriSeparators, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Count() > 0) {
				String uriPart = parts[0];
                if (uriPart.Equals("/Todo")) {
                    return todoHandler;    
                }
			}
			return defaultHandler;
		}
	}
}
