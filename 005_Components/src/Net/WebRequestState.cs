using System;
using System.IO;
using System.Net;

namespace Components.Net
{
    /// <summary>
    /// The state of one download: its request and response, the read buffer, the counters and the
    /// callbacks of the item it belongs to.
    /// </summary>
    public abstract class WebRequestState
    {
        public byte[] bufferRead;
        public long bytesRead;
        public long totalBytes;
        public DateTime transferStart;
        public Stream streamResponse;
        public Stream outStream;
        public Uri fileURI;
        public string FTPMethod;

        public ProgressDelegate progCB;
        public ResponseInfoDelegate respInfoCB;
        public DoneDelegate doneCB;
        public FailedDelegate failedCB;
        public OpenOutputStream openOutputStreamCB;

        protected WebRequestState(int buffSize)
        {
            bufferRead = new byte[buffSize];
        }

        public abstract WebRequest request { get; set; }

        public abstract WebResponse response { get; set; }

        /// <summary>
        /// The response's Last-Modified header; null before a response, or once the response is
        /// closed and its headers are gone.
        /// </summary>
        public string LastModifiedResponseHeader
        {
            get
            {
                try
                {
                    return response == null ? null : response.Headers[HttpResponseHeader.LastModified];
                }
                catch (ObjectDisposedException)
                {
                    return null;
                }
            }
        }

        public bool Aborted { get; private set; }

        public void Abort()
        {
            Aborted = true;
            if (request != null)
                request.Abort();
        }
    }
}
