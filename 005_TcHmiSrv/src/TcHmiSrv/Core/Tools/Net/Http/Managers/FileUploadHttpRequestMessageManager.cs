using System.Net.Http;
using TcHmiSrv.Core.Tools.Net.Http.Handlers;

namespace TcHmiSrv.Core.Tools.Net.Http.Managers
{
    /// <summary>
    /// Represents a file upload HTTP request message manager that processes the HTTP request messages for the specified paths.
    /// </summary>
    public abstract class FileUploadHttpRequestMessageManager : ChunkedHttpRequestMessageManager<FileUploadHttpRequestMessageHandler>
    {
        /// <summary>
        /// Creates the path to which all the received data is written for the specified request message.
        /// </summary>
        /// <param name="context">The TwinCAT HMI server extension context for the handler to be returned.</param>
        /// <param name="httpRequest">The HTTP request message received from the TwinCAT HMI server.</param>
        /// <returns>The path to which all the received data is written for the specified request message.</returns>
        protected abstract string CreatePath(Context context, HttpRequestMessage httpRequest);

        /// <summary>
        /// Initializes a new instance of the <see cref="FileUploadHttpRequestMessageManager"/> class.
        /// </summary>
        protected FileUploadHttpRequestMessageManager()
        {
            // Do nothing.
        }

        /// <summary>
        /// Creates an HTTP request message handler (<see cref="FileUploadHttpRequestMessageHandler"/>) for the specified request message.
        /// </summary>
        /// <param name="context">The TwinCAT HMI server extension context for the handler to be returned.</param>
        /// <param name="httpRequest">The HTTP request message received from the TwinCAT HMI server.</param>
        /// <returns>An HTTP request message handler that handles the received data.</returns>
        protected sealed override FileUploadHttpRequestMessageHandler CreateHandler(Context context, HttpRequestMessage httpRequest) => new FileUploadHttpRequestMessageHandler(context, httpRequest, CreatePath(context, httpRequest));
    }
}
