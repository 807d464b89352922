/*
 * Specializes the shared request state for HTTP and FTP, holding the request and response in
 * protocol-typed fields behind the base class's WebRequest and WebResponse properties.
 */
using System.Net;
using CYTERIA.Logging;

namespace Components.Net
{
    /// <summary>
    /// HTTP specific implementation of the web request state.
    /// </summary>
    public class HttpWebRequestState : WebRequestState
    {
        HttpWebRequest _request = null;
        HttpWebResponse _response = null;

        /// <summary>
        /// The buffer size is handed unchanged to the base constructor.
        /// </summary>
        public HttpWebRequestState(int buffSize)
            : base(buffSize)
        {
        }

        public override WebRequest request
        {
            get { return _request; }
            // Assigning a non-HTTP WebRequest throws InvalidCastException here, while null is
            // stored as is.
            set { _request = (HttpWebRequest)value; }
        }

        public override WebResponse response
        {
            get { return _response; }
            set { _response = (HttpWebResponse)value; }
        }
    }

    /// <summary>
    /// FTP specific implementation of the web request state.
    /// </summary>
    public class FtpWebRequestState : WebRequestState
    {
        FtpWebRequest _request = null;
        FtpWebResponse _response = null;

        /// <summary>
        /// Same construction as the HTTP state; only the stored types differ.
        /// </summary>
        public FtpWebRequestState(int buffSize)
            : base(buffSize)
        {
        }

        public override WebRequest request
        {
            get { return _request; }
            // Assigning a non-FTP WebRequest throws InvalidCastException here, while null is
            // stored as is.
            set { _request = (FtpWebRequest)value; }
        }

        public override WebResponse response
        {
            get { return _response; }
            set { _response = (FtpWebResponse)value; }
        }
    }
}
