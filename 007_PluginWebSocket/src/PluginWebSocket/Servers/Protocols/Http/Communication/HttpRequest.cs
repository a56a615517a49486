/*
 * Adapts an HttpListenerContext to the library's Request base. Nearly every public property and
 * certificate method reads through the private Request property, so each one throws
 * InvalidOperationException when the context carries no request. The WebSocket upgrade goes
 * through the context instead. AcceptWebSocketAsync forwards the sub-protocol, buffer size and
 * keep-alive interval. ConvertContext wraps the resulting HttpListenerWebSocketContext in an
 * HttpConnection.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.WebSockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using PluginWebSocket.Servers.Base.Communication;

namespace PluginWebSocket.Servers.Protocols.Http.Communication
{
    public sealed class HttpRequest : Request<HttpListenerWebSocketContext, HttpConnection>
    {
        /// <summary>
        /// Set once in the constructor and never replaced. The attribute keeps it out of debugger
        /// variable views.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly HttpListenerContext _context;

        internal HttpRequest(HttpListenerContext context)
        {
            // A null context fails here rather than on first property access.
            _context = context ?? throw new ArgumentNullException(nameof(context));
        }

        /// <summary>
        /// Every forwarding member below depends on this getter. It reads the context's Request
        /// afresh on each call, so nothing is cached.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private HttpListenerRequest Request
        {
            get
            {
                HttpListenerRequest? value = _context.Request;

                // Guards against a null request. A null becomes an InvalidOperationException
                // instead of a NullReferenceException in the caller.
                if (value is null)
                    throw new InvalidOperationException("HTTP request is null.");

                return value;
            }
        }

        public bool IsSecureConnection
        {
            get
            {
                return Request.IsSecureConnection;
            }
        }

        public string UserHostAddress
        {
            get
            {
                return Request.UserHostAddress;
            }
        }

        public string UserAgent
        {
            get
            {
                return Request.UserAgent;
            }
        }

        public Uri UrlReferrer
        {
            get
            {
                return Request.UrlReferrer;
            }
        }

        public Uri Url
        {
            get
            {
                return Request.Url;
            }
        }

        public TransportContext TransportContext
        {
            get
            {
                return Request.TransportContext;
            }
        }

        public string ServiceName
        {
            get
            {
                return Request.ServiceName;
            }
        }

        public Guid RequestTraceIdentifier
        {
            get
            {
                return Request.RequestTraceIdentifier;
            }
        }

        public IPEndPoint RemoteEndPoint
        {
            get
            {
                return Request.RemoteEndPoint;
            }
        }

        public string RawUrl
        {
            get
            {
                return Request.RawUrl;
            }
        }

        public NameValueCollection QueryString
        {
            get
            {
                return Request.QueryString;
            }
        }

        public Version ProtocolVersion
        {
            get
            {
                return Request.ProtocolVersion;
            }
        }

        public IPEndPoint LocalEndPoint
        {
            get
            {
                return Request.LocalEndPoint;
            }
        }

        public bool KeepAlive
        {
            get
            {
                return Request.KeepAlive;
            }
        }

        /// <summary>
        /// The only overridden property. It lets the base class ask whether the listener saw a
        /// WebSocket upgrade request.
        /// </summary>
        public override bool IsWebSocketRequest
        {
            get
            {
                return Request.IsWebSocketRequest;
            }
        }

        public string UserHostName
        {
            get
            {
                return Request.UserHostName;
            }
        }

        public string[] UserLanguages
        {
            get
            {
                return Request.UserLanguages;
            }
        }

        public bool IsAuthenticated
        {
            get
            {
                return Request.IsAuthenticated;
            }
        }

        public Stream InputStream
        {
            get
            {
                return Request.InputStream;
            }
        }

        public string HttpMethod
        {
            get
            {
                return Request.HttpMethod;
            }
        }

        public NameValueCollection Headers
        {
            get
            {
                return Request.Headers;
            }
        }

        public bool HasEntityBody
        {
            get
            {
                return Request.HasEntityBody;
            }
        }

        public CookieCollection Cookies
        {
            get
            {
                return Request.Cookies;
            }
        }

        public string ContentType
        {
            get
            {
                return Request.ContentType;
            }
        }

        public long ContentLength64
        {
            get
            {
                return Request.ContentLength64;
            }
        }

        public Encoding ContentEncoding
        {
            get
            {
                return Request.ContentEncoding;
            }
        }

        public int ClientCertificateError
        {
            get
            {
                return Request.ClientCertificateError;
            }
        }

        public string[] AcceptTypes
        {
            get
            {
                return Request.AcceptTypes;
            }
        }

        public bool IsLocal
        {
            get
            {
                return Request.IsLocal;
            }
        }

        /// <summary>
        /// Calls the context directly, not the Request property. The null-request check therefore
        /// does not apply to the upgrade. A null subProtocol is passed through unchanged.
        /// </summary>
        protected override Task<HttpListenerWebSocketContext> AcceptWebSocketAsync(string? subProtocol, int receiveBufferSize, TimeSpan keepAliveInterval)
        {
            return _context.AcceptWebSocketAsync(subProtocol, receiveBufferSize, keepAliveInterval);
        }

        /// <summary>
        /// Wraps the upgraded context so the base type can hand out an HttpConnection.
        /// </summary>
        protected override HttpConnection ConvertContext(HttpListenerWebSocketContext asyncConnection)
        {
            return new HttpConnection(asyncConnection);
        }

        /// <summary>
        /// Begin/End pair in the older asynchronous pattern. The IAsyncResult returned here must be
        /// passed to EndGetClientCertificate.
        /// </summary>
        public IAsyncResult BeginGetClientCertificate(AsyncCallback requestCallback, object state)
        {
            return Request.BeginGetClientCertificate(requestCallback, state);
        }

        public X509Certificate2 EndGetClientCertificate(IAsyncResult asyncResult)
        {
            return Request.EndGetClientCertificate(asyncResult);
        }

        /// <summary>
        /// Blocking form; the Task-returning form follows.
        /// </summary>
        public X509Certificate2 GetClientCertificate()
        {
            return Request.GetClientCertificate();
        }

        public Task<X509Certificate2> GetClientCertificateAsync()
        {
            return Request.GetClientCertificateAsync();
        }
    }
}
