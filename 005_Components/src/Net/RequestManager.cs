/*
 * Declares the callback signatures a transfer uses to open an output stream per URI and to report
 * progress, completion, failure and response status.
 */
using System;
using System.IO;
using CYTERIA.Logging;

namespace Components.Net
{
    public delegate System.IO.Stream OpenOutputStream(Uri fileUri);
    public delegate void ProgressDelegate(long totalBytes, double pctComplete, double transferRate);
    public delegate void DoneDelegate();
    public delegate void FailedDelegate(string failInfo);
    public delegate void ResponseInfoDelegate(string statusDescr, string contentLength);
}
