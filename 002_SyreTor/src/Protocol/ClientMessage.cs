/*
 * Holds one outgoing request (target URI, POST body, last response date and a lazily built
 * dictionary) together with its retry policy. Retry counts failures. It either has the message
 * re-sent through its Connection after RetryInterval milliseconds or, once the count passes
 * MaxRetry, calls Failed instead.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace SyreTor.Protocol
{
    public class ClientMessage
    {
        private Dictionary<String, object> _dict = null;
        public Dictionary<String, object> Dictionary
        {
            get
            {
                // Created on first access, so callers never see a null dictionary.
                if (_dict == null)
                {
                    _dict = new Dictionary<String, object>();
                }

                return _dict;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Uri _uri;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DateTime _lastResponseDate;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private String _postData;

        public Uri Uri { get { return _uri; } set { _uri = value; } }
        public DateTime LastResponseDate { get { return _lastResponseDate; } set { _lastResponseDate = value; } }

        public String PostData { get { return _postData; } set { _postData = value; } }

        public int MaxRetry = 5;
        public int RetryInterval = 5000; //miliseconds

        private int _retryCount = 0;
        public Action<ClientMessage> Failed = message => { };

        /// <summary>
        /// Called to retry sending a message (if it failed).
        /// Invokes Failed when the maximum number of retries is reached.
        /// </summary>
        public void Retry(Connection connection)
        {
            _retryCount++;
            // With MaxRetry at 5, calls one to five reschedule; the sixth call reaches a count of
            // 6, runs Failed, and the message is not queued again.
            if (_retryCount > MaxRetry)
            {
                Failed(this);
            }
            else
            {
                reschedule(connection);
            }
        }

        protected void reschedule(Connection connection)
        {
            // One-shot timer: it fires once after RetryInterval milliseconds, and a period of 0
            // means no repeat. The message is queued again with Send only if the connection is
            // still connected; otherwise it is dropped.
            var timer = new System.Threading.Timer(state =>
            {
                if ((state as Connection).Connected)
                {
                    (state as Connection).Send(this);
                }
            }, connection, RetryInterval, 0);
        }
    }
}
