using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using SyreTor.Protocol;
using SyreTor.Utils;

namespace SyreTor
{
	/// <summary>
	/// Generic Connection handler. It does not have a concept of channel or sessions.
	/// Sub class it to implement new Connection types
	/// </summary>
    public class Connection
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IProtocolHandler _protocol;
        //Time to sleep after the inbound queue is empty (polling interval)
        const int MINSLEEPTIME = 200;

		/// <summary>
		/// The connection URI. This is used as the default URI for any message that is sent after Connect()
		/// That can be overriden for indivudual messages passed to Send.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		 private Uri _connectionUri;

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
	        bool _connected;

		/// <summary>
		/// Termiate signal and array of signals for when the connection thread
		/// has some data to put in the outbound queue.
		/// </summary>
        ManualResetEvent terminateSignal = new ManualResetEvent(false), dataQueueSignal = new ManualResetEvent(false), terminatedSignal = new ManualResetEvent(false);
        System.Threading.WaitHandle[] signals;

        Queue<ClientMessage> _outMessages = new Queue<ClientMessage>();

		/// <summary>
		/// Lock object for queue access
		/// </summary>
		readonly object queueLock = new object ();

		public Connection (IProtocolHandler protocol, Uri uri)
        {
            ConnectionUri = uri;
            Protocol = protocol;
            Protocol.SetConnection(this);
            Connected = false;

            //Set up the signals we'll wait on to wake up
            signals = new System.Threading.WaitHandle[] { terminateSignal, dataQueueSignal };
        }

        public IProtocolHandler Protocol
        {
            get { return _protocol; }
            protected set { _protocol = value; }
        }

		public Uri ConnectionUri
		{ get { return _connectionUri; } protected set { _connectionUri = value; } }

        /// <summary>
        /// Send a message. This will queue the data and dedicated thread will try to send it and queue the returns from the server
        /// in the input queue
        /// </summary>
        /// <param name="message"></param>
        public void Send(ClientMessage message)
        {
			//Add message to the queue
			lock (queueLock)
			{
				// Enqueue under queueLock because the worker thread dequeues concurrently.
				_outMessages.Enqueue (message);
			}
            //Wake up worker thread
            dataQueueSignal.Set();
        }

        public bool Connected { get { return _connected; } protected set { _connected = value; } }

        /// <summary>
        /// deactivates the bidirectional Connection
		/// The Connection can be reconnect by calling Connect
        /// </summary>
        public void Terminate()
        {
            Connected = false;
            //Wake up connect thread
            terminateSignal.Set();
        }

        /// <summary>
        /// Returns false only when woken by the terminate signal, which ends the worker loop. A
        /// true result can still carry a null message if the queue was drained between the signal
        /// and the dequeue.
        /// </summary>
        private bool waitForMessage(out ClientMessage message)
        {
            //Sleep some time or wait by the dataQueueSignaler or the terminate signal
            System.Threading.Thread.Sleep(MINSLEEPTIME);

            bool ready = false;

            message = null;
            lock (queueLock)
            {
                if (_outMessages.Count > 0)
                {
                    message = _outMessages.Dequeue();
                }
            }

            if (message != null)
            {
                ready = true;
            }
            else
            {
                //Wait signal
                ready = System.Threading.WaitHandle.WaitAny(this.signals) == 1; //dataQueueSignal

                terminateSignal.Reset(); //might not be needed, but it shouldn't harm

                lock (queueLock)
                {
                    if (ready && _outMessages.Count > 0)
                    {
                        message = _outMessages.Dequeue();
                    }
                }
            }

            // Reset after taking at most one message; anything left in the queue is picked up by
            // the non-blocking dequeue on the next call.
            dataQueueSignal.Reset();

            return ready;
        }

        /// <summary>
        /// Turns a 304 reply into a synthetic "notmodified" JSON message so the protocol handler
        /// sees a response; any other status yields null.
        /// </summary>
        private ServerMessage checkNotModified(ClientMessage outMessage, Http.HttpSimpleResponse response)
        {
            var uri = (outMessage.Uri ?? ConnectionUri);
            ServerMessage inMessage = null;
            if (response.Status == 304)
            {
                inMessage = new ServerMessage { Text = "{ \"response\":\"notmodified\" }", LastModified = response.LastModified, Uri = uri };
            }
            return inMessage;
        }

        private bool sendMessageToServer(ClientMessage outMessage, out ServerMessage inMessage)
        {
            inMessage = null;
            try
            {
                var uri = (outMessage.Uri ?? ConnectionUri);
                #region POST
                // POST is tried first unless UseGETOnly is set. If POST throws, or returns a
                // status other than 200 or 304, inMessage stays null and the GET block below runs.
                if (!UseGETOnly)
                {
                    // POST
                    try
                    {
                        Http.HttpSimpleResponse response = Http.SendRequest(uri.ToString(), "POST", "", outMessage.PostData, outMessage.LastResponseDate);
                        if (response.Status == 200)
                        {
                            inMessage = new ServerMessage() { Text = response.Body, LastModified = response.LastModified, Uri = uri };
                        }
                        else
                        {
                            inMessage = checkNotModified(outMessage, response);
                        }
                    }
                    catch (Exception e)
                    {
                        SyreTor.Logger.Exception(this, "POST failed", e);
                        SyreTor.Logger.Debug(this, "POST failed, trying with GET");
                    }
                }
                #endregion

                #region GET
                if (inMessage == null)
                {
                    //GET
                    Http.HttpSimpleResponse response = Http.SendRequest(uri.ToString(), "GET", "", "", outMessage.LastResponseDate);
                    if (response.Status == 200)
                    {
                        inMessage = new ServerMessage() { Text = response.Body, LastModified = response.LastModified, Uri = uri };
                    }
                    else if (response.Status == 500)
                    {
                        SyreTor.Logger.Warning(this, "sendMessageToServer fail with (" + response.Body + ")");
                    }
                    else
                    {
                        inMessage = checkNotModified(outMessage, response);
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                Logger.Exception(this, "sendMessageToServer (" + outMessage.PostData + ")", ex);
            }
            // The worker ignores this result and passes inMessage, possibly null, to the protocol
            // handler, which decides whether to requeue.
            return inMessage != null;
        }


        /// <summary>
        /// Gets or sets flag to use GET instead of GET/POST when handling a message
        /// </summary>
        /// <value><c>true</c> if use GET only; otherwise, <c>false</c>.</value>
        public bool UseGETOnly { get; set; }


		/// <summary>
		/// Connects to the server.
		/// This is done asynchronously, so the connection may output some errors from
		/// the connection thread if something bad happens.
		/// </summary>
		/// <returns><c>true</c>, if connection was started, <c>false</c> if it was already connected.</returns>
		public bool Connect()
        {
            bool openConnection = false;

			// Connected is set before the worker starts, so a second Connect call returns false
			// instead of starting another worker.
			if (!Connected)
            {
                openConnection = true;
                Connected = true;
                terminatedSignal.Reset();

                //Loop sending messages here in a blocking fashion
                ThreadPool.QueueUserWorkItem(state =>
                    {
                        ClientMessage outMessage;
                        while (waitForMessage(out outMessage))
                        {
                            if (outMessage != null)
                            {
                                bool requeue = false;
                                try
                                {
                                    ServerMessage inMessage;
                                    sendMessageToServer(outMessage, out inMessage);

                                    // HandleServerMessage returning true means the message must be
                                    // retried; it is also called when inMessage is null.
                                    requeue = Protocol.HandleServerMessage(outMessage, inMessage);
                                }
                                catch (Exception ex)
                                {
                                    Logger.Exception(this, "connection worker", ex);
                                    requeue = true;
                                }

                                if (requeue)
                                {
                                    lock (queueLock)
                                    {
                                        // Retry does not enqueue right away; it schedules a later
                                        // Send or invokes Failed once MaxRetry is exceeded.
                                        outMessage.Retry(this);
                                    }
                                }
                            }
                        }
                        // Set only after the loop exits, which happens when waitForMessage sees
                        // the terminate signal.
                        terminatedSignal.Set();
                    });                    
            }
            return openConnection;
        }
    }
}
