using System;
using System.Net;

namespace Evvovik.Net.Http
{
    /// <summary>
    /// An exception to indicate, that something went wrong during a remote call.
    /// </summary>
    /// <seealso cref="Exception" />
    public class RemoteCallException : Exception
    {
        /// <summary>
        /// Gets the status code.
        /// </summary>
        public HttpStatusCode StatusCode { get; }

        /// <summary>
        /// Gets the url of the remote call.
        /// </summary>
        public Uri Url { get; }

        /// <summary>
        /// A value indicating whether this exception originated from a Evvovik service action.
        /// </summary>
        public bool FromEvvovikServiceAction { get; }

        /// <summary>
        /// Creates a new instance of <see cref="RemoteCallException"/>.
        /// </summary>
        /// <param name="statusCode">The status code.</param>
        /// <param name="uri">The url.</param>
        /// <param name="fromEvvovikServiceAction">A value indicating whether this exception originated from a Evvovik service action.</param>
        /// <param name="innerException">An inner exception.</param>
        public RemoteCallException(HttpStatusCode statusCode, Uri uri, bool fromEvvovikServiceAction, Exception innerException) : base($"An error occured while calling an remote service at this address: '{uri}'. See inner exception for details.", innerException)
        {
            // Status, URL and origin are kept as properties so handlers can branch on them without
            // parsing the message. The message embeds the URL.
            StatusCode = statusCode;
            Url = uri;
            FromEvvovikServiceAction = fromEvvovikServiceAction;
        }

        /// <summary>
        /// Creates a new instance of <see cref="RemoteCallException"/>.
        /// </summary>
        /// <param name="statusCode">The status code.</param>
        /// <param name="uri">The url.</param>
        /// <param name="fromEvvovikServiceAction">A value indicating whether this exception originated from a Evvovik service action.</param>
        /// <param name="message">The error message.</param>
        public RemoteCallException(HttpStatusCode statusCode, Uri uri, bool fromEvvovikServiceAction, string message) : base($"An error occured while calling an remote service at this address: '{uri}. {message}")
        {
            // This overload has no inner exception. The caller's text is appended to the fixed
            // message instead.
            StatusCode = statusCode;
            Url = uri;
            FromEvvovikServiceAction = fromEvvovikServiceAction;
        }
    }
}
