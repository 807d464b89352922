/*
 * Downloads HTTP, HTTPS and FTP resources into a local data folder. Files are named by a hash of
 * their URL, and the server's Last-Modified time is stored so later requests can be conditional.
 * Download registers each URL once as a shared DownloadItemState and either starts a thread-pool
 * worker or, when the static worker count has reached MaxRequests, queues it. Each worker sends an
 * asynchronous request, waits on the item's TerminationSignal, retries failed items through the
 * queue, and then takes the next queued item. Completions and failures are counted on every
 * DownloadToken that holds the item, and a token's single continuation runs once all of its items
 * have terminated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using CYTERIA.Logging;
using Components.Utilities;
using System.Runtime.CompilerServices;
using System.Linq;
using System.Globalization;

namespace Components.Net
{
    /// <summary>
    /// A caller passes a DownloadCollection to Download or DowloadAsync and gets back a
    /// DownloadToken that tracks it. Item states, tokens and the wait queue are instance fields
    /// guarded by separate locks. The active-worker counter is static, so the MaxRequests limit is
    /// shared by every DownloadManager in the process.
    /// </summary>
    public class DownloadManager
	{
        /// <summary>
        /// Called with each URL just before its request is built; the returned credentials are set
        /// on the HTTP or FTP request.
        /// </summary>
        public Func<string, NetworkCredential> GetCredentials { get; protected set; }
        /// <summary>
        /// Root folder for downloaded files, their ".part" temporaries and the cache manifest.
        /// </summary>
        public string DataPath { get; protected set; }

        /// <summary>
        /// The data folder is created here, so GetFilePath and the cache manager can assume it
        /// exists.
        /// </summary>
        public DownloadManager(string dataPath, int maxRetries = 3, Func<string, NetworkCredential> getCredentials = null)
        {
            MaxRetries = maxRetries;
            DataPath = dataPath;

            if (!Directory.Exists(dataPath))
                Directory.CreateDirectory(dataPath);

            // Lazy, so the manifest file is only read on the first cache lookup or update, not
            // when the manager is constructed.
            _cacheManager = new System.Lazy<DownloadCacheManager>(() => new DownloadCacheManager(DataPath));

            // Without a delegate, every request gets null credentials.
            GetCredentials = getCredentials ?? ((uri) => null);
        }

        #region OVERRIDABLES
        /// <summary>
        /// Hook run after an item finishes and its final file exists; notModified is true when the
        /// server answered 304 and the existing file was kept.
        /// </summary>
        public virtual void postProcessFile(string url, string path, bool notModified)
        {

        }

        /// <summary>
        /// Keyed by the final file path, so the time recorded for a URL is found again through
        /// GetFilePath.
        /// </summary>
        protected void setLastModified(DownloadItemState itemState, DateTime cacheTime)
        {
            var filePath = GetFilePath(itemState.Url);

            cacheManager.SetCacheTime(filePath, cacheTime);
        }

        /// <summary>
        /// A cached time counts only while the file is present; with the file gone this returns
        /// MinValue and the request is sent without a usable If-Modified-Since.
        /// </summary>
        protected DateTime getLastModified(DownloadItemState itemState)
        {
            var filePath = GetFilePath(itemState.Url);

            // If the manifest has no entry, GetCacheTime also yields MinValue.
            if (File.Exists(filePath))
            {
                return cacheManager.GetCacheTime(filePath);
            }
            else
                return DateTime.MinValue;
        }

        // OVERRIDABLE
        protected virtual string urlToFileName(string sUrl)
        {
            // A null URL is treated as empty, so it still maps to a name.
            sUrl = sUrl ?? "";

            try
            {
                var u = new Uri(sUrl);
                sUrl = u.ToString();
            }
            catch { } // old android emulator causes a "Malformed mailto URL" excepion

            var fileUrl = sUrl;
            // The query is dropped only for picking the extension; the hash below still covers the
            // full URL including its query.
            if (fileUrl.Contains("?"))
               fileUrl = fileUrl.Remove(fileUrl.IndexOf("?"));

            string ext = "";
            if (fileUrl.Contains("."))
            {
                ext = fileUrl.Substring(fileUrl.LastIndexOf("."));
                // Keeps only the leading dot and alphanumerics, so ".com/path" is cut to ".com"
                // and ".png" stays as it is.
                var m = Regex.Match(ext, @"\.[a-zA-Z0-9]+");
                if (m.Success)
                {
                    ext = m.Value;
                }
            }

            // The name is the MD5String of the URL plus the extension. Two URLs that differ only
            // in their query get different files with the same extension.
            return sUrl.MD5String() + ext;
        }
        #endregion

        #region PUBLIC OPERATIONS
        /// <summary>
        /// Checks only the final path; a partly written ".part" file does not count.
        /// </summary>
        public bool LocalCopyExists(string url)
        {
            var path = GetFilePath(url);

            return File.Exists(path);
        }

		public virtual string GetFilePath(string url)
		{
            // Leading separators are trimmed because Path.Combine returns the second argument
            // alone when it is rooted, which would place the file outside DataPath.
            return Path.Combine(DataPath, urlToFileName(url).TrimStart(Path.DirectorySeparatorChar));
		}

		/// <summary>
		/// Incoming bytes are written here first, and commitItem moves the file to the final path
		/// once the transfer ends.
		/// </summary>
		private string getTemporaryPath(string url)
		{
			return GetFilePath(url) + ".part";
		}
        #endregion

        /// <summary>
        /// Wrapped in Lazy so construction and manifest loading run once, on first access.
        /// </summary>
        private System.Lazy<DownloadCacheManager> _cacheManager;
        protected DownloadCacheManager cacheManager 
        { 
            get 
            { 
                return _cacheManager.Value; 
            } 
        }

		/**
		 * MAIN DOWNLOADER OPERATIONS
		 * 
		 * The two main public entrypoins here are DowloadAsync which as the name says is an asyncronous
		 * re-implementation of the base Download method which is signalve threaded and may spawn a few
		 * more download "helper threads".
		 * 
		 * DowloadAsync is a "Task oriented" methow, so it returns a Task. A Task represents a task which
		 * can be awaited for completition. Here, when Download finished all related DownloadItems, the Task
		 * signal its completition and return !
		 * 
		 **/
		#region MAIN BACKGROUND DOWNLOAD API

		public async Task<DownloadToken> DowloadAsync(DownloadCollection collection)
		{
			// Bridges the token's one-shot Continue callback to a Task. The awaited result is the
			// same token, with its final Successes and Fails counts.
			var tcs = new TaskCompletionSource<DownloadToken> ();

			// Continue runs the callback at once if the token has already terminated, e.g. an
			// empty collection, so the task still completes.
			Download (collection).Continue ((t)=> {
				tcs.SetResult(t);
			});

			return await tcs.Task;
		}
		/// <summary>
		/// Wraps a single item in a new collection.
		/// </summary>
		public async Task<DownloadToken> DowloadAsync(DownloadItem item)
		{
			return await DowloadAsync (new DownloadCollection () { item });
		}

		/// <summary>
		/// Download the url, optionally de-caching from the applications cache
		/// if it doesn't exist in the cache, or if downloadIfExists is true,
		/// keep in mind that caching is defined by "modified" data sent back by
		/// the web server pointed by the specified url !..
		/// </summary>
		/// <returns><c>true</c>, if asynchronous was downloaded, <c>false</c> otherwise.</returns>
		/// <param name="url">Download url.</param>
		/// <param name="downloadIfExists">If set to <c>true</c> download if exists.</param>
		public async Task<bool> DowloadAsync(string url, bool downloadIfExists = false)
		{
			// The existing-file shortcut skips the network entirely, so no conditional request or
			// 304 check happens for that URL.
			if (!downloadIfExists && File.Exists(GetFilePath(url)))
			{
				return true;
			} 

			var downloadToken = await DowloadAsync (new DownloadItem () { Url = url});

			// With a single item, at least one success means the download or the 304 revalidation
			// worked.
			return downloadToken.Successes >= 1;
		}
		#endregion

        #region helpers



        /// <summary>
        /// Number of active worker threads. It is static and changed with Interlocked, and addItem
        /// compares it with MaxRequests.
        /// </summary>
        static long fileDownloaders = 0;
        /// <summary>
        /// Guards _tokens. Completion notices take it too, so an item cannot be counted before
        /// Download has registered its token.
        /// </summary>
        readonly object _tokensLock = new object();
        /// <summary>
        /// Guards _items, the set of in-flight states that addItem looks up by URL.
        /// </summary>
        readonly object _itemsLock = new object();
        /// <summary>
        /// Guards _itemsQueue. addItem takes it before _itemsLock, and a worker takes it before
        /// deciding whether to start the next queued item.
        /// </summary>
        readonly object  _queueLock = new object();

        /// <summary>
        /// Tokens still waiting for items. Every completion or failure is offered to each token in
        /// the list.
        /// </summary>
        List<DownloadToken> _tokens = new List<DownloadToken>();
        /// <summary>
        /// One state per URL while it is in flight. Items that share a URL also share the state,
        /// and the state is removed once it completes or finally fails.
        /// </summary>
        HashSet<DownloadItemState> _items = new HashSet<DownloadItemState>();
        /// <summary>
        /// A Stack, so dequeueItem hands out the most recently pushed state first.
        /// </summary>
        Stack<DownloadItemState> _itemsQueue = new Stack<DownloadItemState>(); 

        /// <summary>
        /// Collects the outcome of one Download call. Successes and Fails rise as the manager
        /// reports item states that belong to Collection, and the continuation runs when every item
        /// is Terminated.
        /// </summary>
        public class DownloadToken
        {
		    /// <summary>
		    /// Incremented for each token to give it an id for the log.
		    /// </summary>
		    private static int s_refCount = 0;

            /// <summary>
            /// Counters start at zero. A token only counts events reported after it was added to
            /// the manager's list.
            /// </summary>
            public DownloadToken(DownloadCollection collection)
            {
                Collection = collection;
                Successes = 0;
                Fails = 0; 
            }

            /// <summary>
            /// The items collection so far considered in this task.
            /// </summary>
            ///
            /// <value>A  DownloadCollection object.</value>
            /// <see cref="DownloadCollection"/>
            public DownloadCollection Collection { get; protected set; }

			/// <summary>
			/// Cancel this instance.
			/// </summary>
            public void Cancel() { }

			/// <summary>
			/// Computes Downloads progress from 0 to 1
			/// </summary>
			/// <value>The progress.</value>
            public float Progress
            {
                // Items with an unknown Length count as FAKE_SIZE bytes. With one item at Length
                // 1000 and 500 downloaded, plus one unknown item at 0, this gives 500 / (1000 +
                // 102400).
                get
                {
                    // Downloaded is updated from read callbacks on other threads, so this is a
                    // snapshot.
                    float sum = Collection.Sum((item) => item.State.Downloaded);
                    float total = Collection.Sum((item) => item.State.Length > 0 ? item.State.Length : FAKE_SIZE);
                    // Guards against dividing by zero; this branch is taken when the collection is
                    // empty.
                    if (total == 0) total = 1;
                    return sum/total; 
                }
            }

            /// <summary>
            /// Ises this instance terminated.
            /// </summary>
            /// <returns><c>true</c> if this instance is terminated; otherwise, <c>false</c>.</returns>
            public bool IsTerminated()
            {
                // True for an empty collection, because Any finds no unterminated item.
                return !Collection.Any(di => !di.State.Terminated);
            }

            /// <summary>
            /// Notifies the failed.
            /// </summary>
            /// <returns><c>true</c>, if failed was notifyed, <c>false</c> otherwise.</returns>
            /// <param name="itemState">Item state.</param>
            public bool notifyFailed(DownloadItemState itemState)
            {
                // Matches by state reference. Items that share a URL share one state, so a single
                // report counts for each item in the collection that holds it.
                var res = Collection.Any(di => di.State == itemState);
                if (res)
                {
                    Fails += 1;
                    checkAndHandleTermination();
                }
                return res;
            }

            /// <summary>
            /// Once set, later calls skip the IsTerminated scan and go straight to the continuation
            /// check.
            /// </summary>
            private bool _terminationHandled = false;
            public void checkAndHandleTermination()
            {
                // The first time every item is terminated, the token is marked as handled.
                if (_terminationHandled || IsTerminated())
                {
                    _terminationHandled = true;

                    Log.Debug(this, "DownloadToken[{2}] Terminated with {0} Completed and {1} Failed", Successes, Fails, _refCount);
                    // Taken and cleared in one step, so two threads finishing at once schedule it once.
                    var continueWith = Interlocked.Exchange (ref _continueWith, null);
                    // A continuation set after termination is still run, because Continue calls
                    // back into this method.
                    if (continueWith != null)
                    {
                        // Runs the callback on a separate task, so the worker thread that reported
                        // the last item does not run user code while holding _tokensLock.
                        Task.Factory.StartNew((object state) => {

                            var callback = state as Action<DownloadToken>;
                            callback(this);

                        }, continueWith);
                    }
                }
            }

            /// <summary>
            /// Notifies the completed.
            /// </summary>
            /// <returns><c>true</c>, if completed was notifyed, <c>false</c> otherwise.</returns>
            /// <param name="itemState">Item state.</param>
            public bool notifyCompleted(DownloadItemState itemState)
            {
                // Items that share a URL and appear twice in one collection are counted once per
                // report, not once per entry.
                var res = Collection.Any(di => di.State == itemState);
                if (res)
                {
                    Successes += 1;
                    checkAndHandleTermination();
                }
                return res;
            }

            /// <summary>
            /// Gets the total.
            /// </summary>
            /// <value>The total.</value>
            public int Totals
            {
                // Counts collection entries, including repeated URLs.
                get
                {
                    return Collection.Count;
                }
            }
            /// <summary>
            /// Gets the success.
            /// </summary>
            /// <value>The success.</value>
            public int Successes { get; protected set; }

            /// <summary>
            /// Gets the fail.
            /// </summary>
            /// <value>The fail.</value>
            public int Fails { get; protected set; }

            /// <summary>
            /// Instance id taken from the static counter when the token is created, used only in
            /// the log line.
            /// </summary>
            private int _refCount = s_refCount++;

			/// <summary>
			/// Holds at most one callback. Continue replaces it, and termination handling clears it
			/// when it is taken.
			/// </summary>
			protected Action<DownloadToken> _continueWith;

			/// <summary>
			/// Implementation specific Continue aka Listener which's
			/// used to report the Download terminations. It only allows
			/// for just one listen .. no ContinueWith here ...
			/// </summary>
			/// 
			/// <param name="continueTask">Continue task.</param>
			public DownloadToken Continue(Action<DownloadToken> continueTask)
			{
				// A later Continue call replaces an earlier callback that has not run yet.
				this._continueWith = continueTask;

				// Covers tokens that terminated before a listener was attached, such as an empty
				// collection.
				checkAndHandleTermination ();

				return this;
			}
        }

        /// <summary>
        /// What a caller asks for. Download fills State with the shared per-URL state, and Length
        /// seeds that state's expected size.
        /// </summary>
        public class DownloadItem
        {
            /// <summary>
            /// Gets the unique hash code.
            /// </summary>
            /// <returns>The hash code.</returns>
            public override int GetHashCode()
            {
                // Hash and equality use Url only, so two items with the same URL are
                // interchangeable in hashed collections.
                return Url.GetHashCode();
            }

            /// <summary>
            /// Checks if the equality, which's Url based between DownloadItems.
            /// </summary>
            /// <returns><c>true</c>, if equals, <c>false</c> otherwise.</returns>
            /// <param name="obj">Object.</param>
            public override bool Equals(object obj)
            {
                return obj is DownloadItem && (obj as DownloadItem).Url == Url;
            }

            /// <summary>
            /// Gets or sets the url.
            /// </summary>
            /// <value>The url.</value>
            public string Url { get; set; }

            /// <summary>
            /// Gets or sets the length.
            /// </summary>
            /// <value>The length.</value>
            public long Length { get; set; }

            /// <summary>
            /// Gets or sets the state.
            /// </summary>
            /// <value>The state.</value>
            public DownloadItemState State { get; set; }

        }

        /// <summary>
        /// A list of DownloadItem with an extra overload that adds a sequence of items.
        /// </summary>
        public class DownloadCollection : List<DownloadItem>
        {
            /// <summary>
            /// Add the specified items.
            /// </summary>
            /// <param name="items">Items.</param>
            public void Add(IEnumerable<DownloadItem> items)
            {
                // The sequence is materialised first, then appended in one call.
                var arr = items.ToArray();
                base.AddRange(arr);
            }
        }

        /// <summary>
        /// Per-URL download state that is shared by every DownloadItem asking for that URL.
        /// linkItem wires it to a WebRequestState's callbacks, and done or failed sets
        /// TerminationSignal, which the worker waits on.
        /// </summary>
        public class DownloadItemState
        {
            /// <summary>
            /// A new state is not terminated and has no bytes, fails or retries yet.
            /// </summary>
            public DownloadItemState()
            {
                Terminated = false;
                // Manual reset: once set it stays set, which is why download resets it before each
                // attempt.
                TerminationSignal = new ManualResetEvent(false);
                Downloaded = 0;
                Length = 0;
                Fails = 0;
                Retries = 0;
            }

            /// <summary>
            /// Gets or sets the termination signal.
            /// </summary>
            /// <value>The termination signal.</value>
            public ManualResetEvent TerminationSignal { get; protected set; }
            /// <summary>
            /// Set by linkItem; done uses it to commit the file, record the cache time and run the
            /// hook.
            /// </summary>
            protected DownloadManager manager { get; set; }

            /// <summary>
            /// Gets the unique hash code.
            /// </summary>
            /// <returns>The hash code.</returns>
            public override int GetHashCode()
            {
                // Url-based hashing lets the _items HashSet and the queue's Contains check treat
                // two states with the same URL as duplicates.
                return Url.GetHashCode();
            }

            /// <summary>
            /// Checks if the equality, which's Url based between DownloadItems.
            /// </summary>
            /// <returns><c>true</c>, if equals, <c>false</c> otherwise.</returns>
            /// <param name="obj">Object.</param>
            public override bool Equals(object obj)
            {
                // Compares Url only, matching GetHashCode.
                return obj is DownloadItemState && (obj as DownloadItemState).Url == Url;
            }

            /// <summary>
            /// Gets or sets the url.
            /// </summary>
            /// <value>The url.</value>
            public string Url { get; set; }

            /// <summary>
            /// Gets or sets the length.
            /// </summary>
            /// <value>The length.</value>
            public long Length { get; set; }

			/// <summary>
			/// Gets or sets the downloaded.
			/// </summary>
			/// <value>The downloaded.</value>
            public long Downloaded { get; protected set; }
            /// <summary>
            /// The request state of the current attempt, kept so done can read its Last-Modified
            /// header.
            /// </summary>
            protected WebRequestState requestState { get; set; }


            /// <summary>
            /// Gets or sets a value indicating whether this <see cref="Components.Net.DownloadManager+DownloadItemState"/> terminated.
            /// </summary>
            /// <value><c>true</c> if terminated; otherwise, <c>false</c>.</value>
            public bool Terminated { get; set; }

            /// <summary>
            /// Links the item.
            /// </summary>
            /// <param name="downloadManager">Download manager.</param>
            /// <param name="state">State.</param>
            public void linkItem(DownloadManager downloadManager, WebRequestState state)
            {
                // Called again on each retry with a new request state, so the callbacks always
                // point at the latest attempt.
                this.manager = downloadManager;
                this.requestState = state;

                // The read and response callbacks report through these delegates, running on
                // thread-pool threads.
                state.progCB = updateProgress;
                state.respInfoCB = setResponseInfo;
                state.doneCB = () => done();
                state.failedCB = failed;
            }

            /// <summary>
            /// Called once the response headers arrive. statusDescr is not used here.
            /// </summary>
            private void setResponseInfo(string statusDescr, string contentLength)
            {
                long tmpLength = 0;
                // Length changes only when the text parses. An HTTP ContentLength of -1 parses, so
                // Length becomes -1 and Progress treats it as unknown.
                if (long.TryParse(contentLength, out tmpLength))
                {
                    Length = tmpLength;
                }
            }

            /// <summary>
            /// Only the running byte total is kept; the percentage and rate are dropped.
            /// </summary>
            private void updateProgress(long totalBytes, double pctComplete, double transferRate)
            {
                Downloaded = totalBytes;
            }

            /// <summary>
            /// Finishes a successful attempt, or a 304 when notModified is true. It commits the
            /// file, records its time, runs the hook and then always sets the signal.
            /// </summary>
            private void done(bool notModified = false)
            {
                try
                {
                    // Clears the failures of earlier attempts, so the worker's Fails check sees
                    // this attempt as a success.
                    this.Fails = 0;

                    // Checked before the commit, to decide whether a 304 can keep the local copy.
                    var exists = File.Exists(manager.GetFilePath(this.Url));

                    // An unknown or zero length is replaced by 1 of 1, so Progress counts the item
                    // as complete.
                    if (Length > 0)
                        Downloaded = Length;
                    else
                    {
                        Length = 1; // fake's it
                        Downloaded = 1;
                    }

                    // A 304 with no local file still commits, moving any ".part" file into place,
                    // so the item does not end with nothing on disk.
                    if (!notModified || !exists)
                    { // commit content file if reloaded it
                        manager.commitItem(this);

                        var cacheTime = DateTime.MinValue;
                        // Parses the Last-Modified header with the current culture; if it fails,
                        // the local clock is used.
                        if (!DateTime.TryParse(requestState.LastModifiedResponseHeader, out cacheTime))
                        {
                            cacheTime = DateTime.Now; // suppose to be now
                        }
                        // Runs after the commit, so the time is stored under the path the file now
                        // occupies.
                        manager.setLastModified(this, cacheTime);
                    }

                    // Checked again because the commit may have just created the file.
                    var filePath = manager.GetFilePath(this.Url);
                    exists = File.Exists(filePath);

                    if (!exists)
                    {
                        Log.Warning(this, "url downloaded, but file doesn't exists");
                    }
                    else
                    {
                        // The hook gets the final path and whether the server answered 304.
                        manager.postProcessFile(this.Url, filePath, notModified);
                    }
                }
                catch (Exception e)
                {
                    Log.Exception(this, e, "problem in done()");
                }
                // Outside the try, so the waiting worker is released even when the commit or the
                // hook throws.
                signalTermination();
            }

            /// <summary>
            /// Releases the worker blocked in _startItemDownload. Every terminal path ends here.
            /// </summary>
            private void signalTermination()
            {
                TerminationSignal.Set();
                Log.Debug(this, "termination signaled");
            }

            /// <summary>
            /// All failure reports from the callbacks, timeouts and request setup come through
            /// here.
            /// </summary>
            private void failed(string info)
            {
                // RespCallback passes a WebException's HTTP status as text, so a 304 Not Modified
                // arrives as "304" and is handled as a success that keeps the file.
                if (info == "304")
                {
                    done(true);
                }
                else
                {
                    Fails += 1;
                    signalTermination(); // termination but fail
                }
            }

            /// <summary>
            /// Public entry for download(), which reports setup errors as "REQUEST" or "DOWNLOAD".
            /// </summary>
            public void Failed(string info)
            {
                failed(info);
            }

            /// <summary>
            /// Reports a timeout as an ordinary failure, which counts toward the retries.
            /// </summary>
            public void Timeout()
            {
                failed("TIMEOUT");
            }

            /// <summary>
            /// Gets or sets the fails.
            /// </summary>
            /// <value>The fails.</value>
            public int Fails { get; protected set; }

            /// <summary>
            /// Gets or sets the number of retries left.
            /// </summary>
            /// <value>The retries.</value>
            public int Retries { get; set; }
        }

        /// <summary>
        /// Wraps the item in a new one-item collection.
        /// </summary>
        public DownloadToken Download(DownloadItem item)
        {
            return Download(new DownloadCollection() { item });
        }

        /// <summary>
        /// Registers every item and creates the token while holding _tokensLock. Item completions
        /// need the same lock, so the token is in the list before any of its items can be counted.
        /// </summary>
        public DownloadToken Download(DownloadCollection collection)
        {
            // addItem also takes _queueLock and _itemsLock. The order here is tokens, then queue,
            // then items.
            lock (_tokensLock)
            {
                foreach (var item in collection)
                {
                    addItem(item);
                }

                var token = new DownloadToken(collection);
                // Only non-empty collections wait in the list, because an empty one is already
                // terminated.
                if (collection.Count > 0)
                {
                    _tokens.Add(token);
                }
                else
                {
                    // Marks the empty token handled now. Its continuation runs when Continue is
                    // called.
                    token.checkAndHandleTermination();
                }

                return token;
            }
        }

		/// <summary>
		/// Removes the URL's state from the set, so a later request for that URL creates a fresh
		/// state and downloads again.
		/// </summary>
		protected void releaseDownloadItemState(DownloadItemState state)
		{
			lock (_itemsLock)
			{
				_items.Remove(state);
			}
		}

        /// <summary>
        /// Offers the finished state to every pending token, then drops the tokens that are now
        /// fully terminated.
        /// </summary>
        protected void notifyCompleted(DownloadItemState itemState)
        {
            lock(_tokensLock)
            {
                // ToArray forces notifyCompleted to run on every token before the list is rebuilt.
                var completedTokens = _tokens.Where(
                    (token)=> token.notifyCompleted(itemState)
                ).ToArray();

                // Only tokens that held the item can have just terminated, so only those are
                // passed for removal.
                purgeCompletedTokens(completedTokens);
            }
			// Released after the tokens are updated and outside _tokensLock.
			releaseDownloadItemState(itemState);
        }

        /// <summary>
        /// Same flow as notifyCompleted, but it increments the tokens' Fails.
        /// </summary>
        protected void notifyFailed(DownloadItemState itemState)
        {
            lock (_tokensLock)
            {
                var completedTokens = _tokens.Where(
                    (token) => token.notifyFailed(itemState)
                ).ToArray();

                purgeCompletedTokens(completedTokens);
            }
			releaseDownloadItemState(itemState);
        }

        /// <summary>
        /// With no argument, every terminated token is dropped. With an array, only the terminated
        /// ones from that array are removed.
        /// </summary>
        protected void purgeCompletedTokens(DownloadToken[] tokens = null)
        {
            lock (_tokensLock)
            {
                // Rebuilds the list instead of changing it in place.
                if (tokens == null)
                {
                    _tokens = new List<DownloadToken>(_tokens.Where(
                        (t) => !t.IsTerminated()));
                }
                else
                {
                    // Except compares tokens by reference, since DownloadToken does not override
                    // Equals.
                    _tokens = _tokens.Except( tokens.Where(
                        (t) => t.IsTerminated())).ToList();
                }
            }            
        }

		/// <summary>
		/// Returns null when the queue is empty, which ends a worker's loop.
		/// </summary>
		protected DownloadItemState dequeueItem()
		{
			lock (_queueLock)
			{
				// Pop takes the most recently pushed state.
				if (_itemsQueue.Count > 0)
					return _itemsQueue.Pop ();

				return null;
			}
		}

		/// <summary>
		/// Duplicates are detected with the Url-based Equals, so a URL is never queued twice.
		/// </summary>
		protected void enqueueItem(DownloadItemState item)
		{
			lock (_queueLock)
			{
				// Contains scans the whole stack, so the cost grows with the queue length.
				if (!_itemsQueue.Contains(item))
				{
					_itemsQueue.Push (item);
				}
			}
		}

		/// <summary>
		/// Reads the count under the same lock that push and pop use.
		/// </summary>
		protected bool queueEmpty()
		{
			lock (_queueLock)
			{
				return _itemsQueue.Count == 0;
			}
		}

        /// <summary>
        /// Looks up or creates the single state for the item's URL. A new state starts a worker or
        /// is queued, and the item always ends up pointing at the shared state.
        /// </summary>
        protected void addItem(DownloadItem item)
        {
            // _queueLock is held while the slot check and start happen, so a worker leaving at
            // that moment cannot miss a newly queued item.
            lock (_queueLock)
            {
                lock (_itemsLock)
                {
                    // Linear search by URL. A URL that is already in flight reuses its state
                    // instead of starting a second download.
                    var itemState = _items.Where(istate => istate.Url == item.Url).FirstOrDefault();
                    if (itemState == null)
                    {
                        itemState = new DownloadItemState() { 
                            Url = item.Url, 
                            Length = item.Length 
                        };

                        // Added before the start, so a concurrent request for the same URL finds
                        // it.
                        _items.Add(itemState);
                        

                        if (!_itemsQueue.Contains(itemState))
                        {
                            // With 4 active workers the state waits in the queue, and with 3 a new
                            // worker starts at once. The counter is shared with the other
                            // managers.
                            if (fileDownloaders >= MaxRequests)
                            {
                                enqueueItem(itemState);
                            }
                            else
                            {
                                startItemDownload(itemState);
                            }
                        }
                    }
                    // Set for new and reused states alike, so tokens and Progress read the shared
                    // state.
                    item.State = itemState;                   
                }
            }
        }

		/// <summary>
		/// Claims a worker slot, then runs the item and any queued items on a pool thread. When the
		/// loop ends, the thread frees the slot and, under _queueLock, starts one more worker if
		/// anything is still queued.
		/// </summary>
		private void startItemDownload(DownloadItemState item)
		{
			// Incremented before the work is queued, so addItem sees the slot as taken straight
			// away.
			Interlocked.Increment(ref DownloadManager.fileDownloaders);  // increment following
			// The catch keeps one item's unexpected exception from skipping the decrement and the
			// hand-off below.
			ThreadPool.QueueUserWorkItem((s) => 
			{try
			{
					if (item != null)
						_startItemDownload (item);                        
			}
			catch (Exception e)
			{
				Log.Exception(this, e, "CRITICAL: should have never happened {0}");
			}
			Interlocked.Decrement(ref DownloadManager.fileDownloaders);
			// An item queued while this worker was leaving, when the count still looked full, is
			// started here, under the lock addItem holds while it decides.
			lock (_queueLock)
			{
				var next = dequeueItem();
				if (next != null) startItemDownload(next);
			}
			});
		}

        /// <summary>
        /// A worker loop. It runs one attempt, waits for its signal, reports success or failure or
        /// requeues for a retry, and then pops the next state until the queue is empty.
        /// </summary>
        private void _startItemDownload(DownloadItemState item)
        {
            do
            {
                // WaitOne has no timeout, so every attempt must end in done or failed. The request
                // timeouts are what make that happen for stalled transfers.
                download(item).WaitOne(); // may fail and try a few more times ...
                // Fails is reset only by done, so any non-zero value means this attempt failed.
                if (item.Fails > 0)
                {
                    // Retries counts up from 0. With MaxRetries 3, attempts after the first run at
                    // 0, 1 and 2, and the failure at 3 is final, so there are four attempts in
                    // all.
                    if (item.Retries < MaxRetries)
                    {
                        Log.Debug(this, "download {0} failed for {1} times, retrying", item.Url, item.Fails);
                        item.Retries += 1;
                        enqueueItem(item); // requeue at end of queue (wait more)
                    }
                    else
                    {
                        Log.Debug(this, "download {0} failed for {1} times, fatal", item.Url, item.Fails);
                        // Set before notifying, because tokens check Terminated when deciding
                        // whether they are finished.
                        item.Terminated = true;

                        notifyFailed(item);
                    }
                }
                else
                {
                    Log.Debug(this, "download {0} completed after {1} retries", item.Url, item.Retries);
                    item.Terminated = true;

                    notifyCompleted(item);
                }

                // A requeued state may be popped straight back by this same loop, since the stack
                // returns the latest push.
                item = dequeueItem();
                if (item == null)
                {
                    Log.Warning(this, "No more waiting jobs");
                }

                // Yields the rest of the time slice between items.
                Thread.Sleep(0);

            } while (item != null);
        }
        /// <summary>
        /// Cap on workers running at once, compared with the static fileDownloaders.
        /// </summary>
        const int MaxRequests = 4; // only
        const int MAX_REQUESTS = 4;
        /// <summary>
        /// Size in bytes assumed by Progress for items whose length is unknown.
        /// </summary>
        const int FAKE_SIZE = 102400;

        // This function performs the download for the "resource"
        //  the id is the url

        const int BUFFER_SIZE = 25600;
        /// <summary>
        /// Milliseconds to wait for the response after the request is sent, before the attempt is
        /// aborted.
        /// </summary>
        const int DEFAULT_CONNECTION_TIMEOUT = 15000; /* 15 sec*/
        /// <summary>
        /// Milliseconds to wait for each chunk read, registered again for every read.
        /// </summary>
        const int DEFAULT_READ_TIMEOUT = 30000; /* 30 sec*/

        /// <summary>
        /// Starts one asynchronous attempt for the state and returns its TerminationSignal for the
        /// worker to wait on. Any failure while building the request is reported through Failed, so
        /// the signal is still set.
        /// </summary>
        protected ManualResetEvent download(DownloadItemState item)
        {
            try
            {
                // Reset the signal ... here what would happen here if we
                //  had a second download online while stopping
                item.TerminationSignal.Reset();

                string url = item.Url;

				Log.Info (this, "downloading : {0}", url);

                WebRequest request = null;
                WebRequestState state = null;

                // An invalid URL throws here and is reported as "DOWNLOAD".
                Uri fileUri = new Uri(url);
                // Fetched once per attempt, so a retry can pick up new credentials.
                var credentials = GetCredentials(url);

                // Check for a http:// resource (internet)
                if (fileUri.Scheme == Uri.UriSchemeHttp || fileUri.Scheme == Uri.UriSchemeHttps)
                {
                    request = HttpWebRequest.Create(fileUri);

                    request.Credentials = credentials;

                    request.Proxy = WebRequest.DefaultWebProxy;

                    // Reads the stored time for the final file, which only exists after an earlier
                    // successful commit.
                    var lastModified = getLastModified(item);

                    // When a time is stored, the server can answer 304, which done treats as
                    // success without rewriting the file.
                    if (lastModified > DateTime.MinValue)
                    {
                        (request as HttpWebRequest).IfModifiedSince = lastModified;
                    }
                    else
                    {
                        (request as HttpWebRequest).IfModifiedSince = DateTime.MinValue;
                    }

                    // The state owns the read buffer that ReadCallback fills, BUFFER_SIZE bytes at
                    // a time.
                    state = new HttpWebRequestState(BUFFER_SIZE);
                    state.request = request;

                }
                // Check for a ftp:// resource (ftp)
                else if (fileUri.Scheme == Uri.UriSchemeFtp)
                {
                    // FTP first sends a SIZE request. RespCallback reads the length and then
                    // issues RETR on the same state.
                    request = FtpWebRequest.Create(fileUri);

                    request.Credentials = credentials;

                    state = new FtpWebRequestState(BUFFER_SIZE);

                    // Check if we're asking the size of the file
                    ((FtpWebRequest)request).KeepAlive = false;
                    ((FtpWebRequest)request).Method = "SIZE";

                    // Records the phase, which RespCallback uses to choose how to handle the
                    // response.
                    state.FTPMethod = "SIZE";
                    state.request = request;
                }
                else
                {
                    throw new Exception("URL must be either http://xxx or ftp://xxx");
                }

                // The branches above either set request or throw, so the REQUEST failure below is
                // not reached from them.
                if (request != null)
                {
                    // Linked before the request starts, so the callbacks already route to this
                    // state when the response arrives.
                    item.linkItem(this, state);

                    
                    // The output file is opened lazily through this callback and goes to the
                    // ".part" path.
                    state.openOutputStreamCB = openOutputStream;
                    state.fileURI = fileUri;


                    state.transferStart = DateTime.Now;

					// RespCallback runs on a pool thread when the response headers arrive.
					var asyncResult = request.BeginGetResponse(new AsyncCallback(RespCallback), state);
                    // ensure timeout catch ..
                    ThreadPool.RegisterWaitForSingleObject(asyncResult.AsyncWaitHandle, new WaitOrTimerCallback(timeoutFatalReqState), state, DownloadManager.DEFAULT_CONNECTION_TIMEOUT, true);
                }
                else
                {
                    // Sets the signal as a failure, so the worker does not block.
                    item.Failed("REQUEST");
                }

            }
            catch (Exception ex)
            {
                Log.Exception(this, ex, "download()");
                // The signal is set through failed, so the returned handle is already signalled.
                item.Failed("DOWNLOAD");
            }
            // Returned whether or not the attempt started. Its wait ends when done or failed runs.
            return item.TerminationSignal;
        }

        /// <summary>
        /// Runs when the response handle is signalled or after the connection timeout. Only the
        /// timeout case aborts the request.
        /// </summary>
        private void timeoutFatalReqState(object state, bool timedOut)
        {
            // False means the response arrived in time, so nothing is done.
            if (timedOut)
            {
                Log.Error(state, "FATAL: download of {0} timed out", (state as WebRequestState).fileURI);
                (state as WebRequestState).Abort();
            }
        }

        /// <summary>
        /// Same as the connection timeout but for a single chunk read. It is static because it only
        /// uses the state it is given.
        /// </summary>
        private static void timeoutReadFatalReqState(object state, bool timedOut)
        {
            if (timedOut)
            {
                Log.Error(state, "FATAL: download of {0} read timed out", (state as WebRequestState).fileURI);
                (state as WebRequestState).Abort();
            }
        }

        /// <summary>
        /// Creates the ".part" file for a URL, after deleting any leftover from an earlier attempt
        /// and creating missing folders. Called from ReadCallback.
        /// </summary>
        private Stream openOutputStream(Uri fileUri)
        {
            // fileUri.ToString() is hashed here, while the item's Url is hashed elsewhere.
            // urlToFileName first normalises both through Uri, so they map to the same name.
            string destinationFilePath = getTemporaryPath(fileUri.ToString());

            if (File.Exists(destinationFilePath))
            {
                File.Delete(destinationFilePath);
            }

            // FileInfo is only used to reach the parent folder.
            var parentDir = new FileInfo(destinationFilePath);
            if (!parentDir.Directory.Exists)
            {
                parentDir.Directory.Create();
            }
            // FileMode.Create truncates any file that is still there.
            return new FileStream(destinationFilePath, FileMode.Create);
        }

		/// <summary>
		/// Moves the finished ".part" file over the final path. Without a temporary file, as after
		/// a 304 with nothing written, it does nothing.
		/// </summary>
		public void commitItem(DownloadItemState downloadItemState)
		{
			var tempPath = getTemporaryPath(downloadItemState.Url);
			var finalPath = GetFilePath(downloadItemState.Url);

			// ensure final file does not exist before moving
			if (File.Exists (tempPath))
			{
				// The delete is needed because File.Move fails when the target exists.
				if (File.Exists(finalPath))
					File.Delete (finalPath);
				
				// The final path only changes once the transfer has finished, so readers never see
				// a half-written final file.
				File.Move (tempPath, finalPath);
			}
		}

		#region Aynchronious data read !
        // This lovely piece of work will be fired when the web request is ready to response
        // (i.e. when the data is ready to read)
        private static void RespCallback(IAsyncResult asyncResult)
        {
            // The state passed to BeginGetResponse carries the request, the callbacks and the FTP
            // phase across the asynchronous calls.
            WebRequestState state = (WebRequestState)asyncResult.AsyncState;

            try
            {
                WebRequest request = state.request;

                string responseInfo = "";
                string responseLength = "";

                // For HTTP the response is kept for streaming, and its ContentLength, which can be
                // -1, becomes totalBytes.
                if (state.fileURI.Scheme == Uri.UriSchemeHttp || state.fileURI.Scheme == Uri.UriSchemeHttps)
                {
                    HttpWebResponse response = (HttpWebResponse)request.EndGetResponse(asyncResult);
                    state.response = response;

                    responseInfo = response.StatusDescription;
                    // Used as the divisor for the percentage in ReadCallback.
                    state.totalBytes = state.response.ContentLength;
                    responseLength = state.response.ContentLength.ToString();
                }
                else if (state.fileURI.Scheme == Uri.UriSchemeFtp && state.FTPMethod == "SIZE")
                {
                    FtpWebResponse response = (FtpWebResponse)request.EndGetResponse(asyncResult);
                    
                    responseInfo = response.StatusDescription;
                    state.totalBytes = response.ContentLength;
                    responseLength = response.ContentLength.ToString();
                    // The SIZE reply only carries the length, so it is closed before RETR starts.
                    response.Close();
                }
                else if (state.fileURI.Scheme == Uri.UriSchemeFtp && state.FTPMethod == "RETR")
                {
                    // RETR keeps the response so its stream can be read below.
                    FtpWebResponse response = (FtpWebResponse)request.EndGetResponse(asyncResult);
                    state.response = response;
                }
                else
                    throw new Exception("Unexpected URI");

                // Skipped for RETR, so the length from SIZE stays on the item.
                if (responseInfo != "")
                    state.respInfoCB(responseInfo, responseLength);

                // After SIZE, a second request downloads the file and re-enters this callback in
                // the RETR phase.
                if (state.fileURI.Scheme == Uri.UriSchemeFtp && state.FTPMethod == "SIZE")
                {
                    // A new request because each FtpWebRequest carries a single method.
                    request = FtpWebRequest.Create(state.fileURI);
                    request.Credentials = state.request.Credentials;

                    ((FtpWebRequest)request).UseBinary = true;
                    ((FtpWebRequest)request).KeepAlive = true;
                    ((FtpWebRequest)request).Method = "RETR"; // redownload, keeping alive

                    state.request = request;
                    state.FTPMethod = "RETR";

                    // The connection timeout is not registered again for this second request.
                    var asyncMtdResult = request.BeginGetResponse(new AsyncCallback(RespCallback), state);
                }
                else // start reading info after checked content-length
                {
                    // From here on data moves through ReadCallback, one BeginRead of up to
                    // BUFFER_SIZE bytes at a time.
                    Stream responseStream = state.response.GetResponseStream();
                    state.streamResponse = responseStream;

                    // Reads into the shared buffer; ReadCallback writes each chunk out before
                    // starting the next read.
                    var asyncResponse = responseStream.BeginRead(state.bufferRead, 0, DownloadManager.BUFFER_SIZE,
                       new AsyncCallback(ReadCallback), state);

                    // Executes once: if this read does not finish within DEFAULT_READ_TIMEOUT, the
                    // state is aborted.
                    ThreadPool.RegisterWaitForSingleObject(asyncResponse.AsyncWaitHandle, new WaitOrTimerCallback(timeoutReadFatalReqState), state, DownloadManager.DEFAULT_READ_TIMEOUT, true);
                }

            }
            catch (Exception ex)
            {
                // HTTP error statuses, including 304 for conditional requests, arrive as a
                // WebException with a response.
                if (ex is WebException && (ex as WebException).Response is HttpWebResponse)
                {
                    var response = (ex as WebException).Response as HttpWebResponse;

                    if (state != null && state.failedCB != null)
                    {
                        // The numeric status, e.g. "304" or "404", goes to failed, and only "304"
                        // is treated as success.
                        state.failedCB(((int)response.StatusCode).ToString());
                    }

                    Log.Warning(state, "{1} ({0}) [{2}]", (int)response.StatusCode, response.StatusDescription, state.fileURI);
                    response.Close();
                }
                else
                {
                    // Network and other errors pass their message text, which failed counts as an
                    // ordinary failure.
                    if (state != null && state.failedCB != null)
                    {
                        state.failedCB(ex.Message);
                    }
                    Log.Exception(state, ex, string.Format("[RespCallback({0})]", state.fileURI));
                }
            }
        }

		// This function will be called when we are reading the stream
		//  we are reading the stream in chunks
		/// <summary>
		/// Reads the callback.
		/// </summary>
		/// <param name="asyncResult">Async result.</param>
        private static void ReadCallback(IAsyncResult asyncResult)
        {
            // Each call handles one finished read, writes it, reports progress and starts the next
            // read. A zero-length read closes the streams and completes the item.
            WebRequestState state = (WebRequestState)asyncResult.AsyncState;

            try
            {
                // An aborted state is reported as a failure without touching the streams.
                if (!state.Aborted)
                {
					if (state.outStream == null)
					{
						// It should be created only when the first byte is read else if the resource
						// was already cached, an empty file would have been created.
						state.outStream = state.openOutputStreamCB(state.fileURI);
					}

					Stream responseStream = state.streamResponse;

					Stream outputStream = state.outStream;
					// Zero means the response stream has ended.
					int bytesRead = responseStream.EndRead(asyncResult);

					// We've finished reading so close all resources (output stream)
					if (bytesRead > 0)
					{
						// Running total across all chunks, used for the progress percentage and
						// rate.
						state.bytesRead += bytesRead;

						// For example 25600 of 102400 bytes gives 25.0. When totalBytes is -1 the
						// value comes out negative.
						double pctComplete = (double)state.bytesRead / (double)state.totalBytes * 100.0;

						outputStream.Write(state.bufferRead, 0, bytesRead);

						// We need to update the progress meter also
						TimeSpan ts = DateTime.Now - state.transferStart;

						// Bytes scaled by 1000 over milliseconds times 1024. For example 51200
						// bytes after 2000 ms gives 51200000 / 2048000 = 25.
						double bytesPerSecond = state.bytesRead * 1000f / (ts.TotalMilliseconds * 1024.0);

						// Call the callback service
						state.progCB((long)state.bytesRead, pctComplete, bytesPerSecond);

						// Read the next 
						var asyncRead = responseStream.BeginRead(state.bufferRead, 0, DownloadManager.BUFFER_SIZE,
							                  new AsyncCallback(ReadCallback), state);
						// A new read timeout is registered for each chunk, so the limit applies
						// per read, not to the whole transfer.
						ThreadPool.RegisterWaitForSingleObject(asyncRead.AsyncWaitHandle, new WaitOrTimerCallback(timeoutReadFatalReqState), state, DownloadManager.DEFAULT_READ_TIMEOUT, true);
					}
					else
					{
						Log.Info(state, "download completed : {0}", state.fileURI);

						// Closed before doneCB, because done moves the ".part" file and the move
						// needs the file closed.
						if (state.outStream != null)
						{
							state.outStream.Close();

							state.outStream.Dispose();
							state.outStream = null;
						}

						// Both network resources are released before completion is reported.
						responseStream.Close();
						state.response.Close();


						// Runs done on this pool thread, which commits the file and releases the
						// waiting worker.
						state.doneCB();
					}
                }
                else
                {
                    // Routed through failed, so the item counts a failure and may be retried.
                    state.failedCB("ABORTED");
                }
            }
            catch (Exception ex)
            {
                if (state != null)
                {
                    // Closes the partial output so a retry can delete and recreate the ".part"
                    // file.
                    if (state.outStream != null)
                    {
                        state.outStream.Close();

                        state.outStream.Dispose();
                        state.outStream = null;
                    }
                    if(state.failedCB != null)
                        state.failedCB(ex.Message);
                }

				// Logged after the failure is reported, so the worker is already free by then.
				Log.Exception(state, ex, string.Format("[ReadCallback({0})]", state.fileURI));
            }
        }
        #endregion

        #region HTTP request utilities
        /// <summary>
        /// Formats a time in the RFC 1123 style used by HTTP headers. It converts to UTC and uses
        /// fixed English names, so the output does not depend on the current culture.
        /// </summary>
        public static string DateToHTTPDate(DateTime date)
        {
            // The " GMT" suffix below is only correct after this conversion.
            date = date.ToUniversalTime();

            return
                engWeekDayName(date) + ", " +
                right("0" + date.Day, 2) + " " +
                engMonthName(date) + " " +
                date.Year + " " +
                right("0" + date.Hour, 2) + ":" +
                right("0" + date.Minute, 2) + ":" +
                right("0" + date.Second, 2) + " GMT";
        }

        /// <summary>
        /// Takes the last length characters. right("0" + 5, 2) gives "05" and right("0" + 12, 2)
        /// gives "12".
        /// </summary>
        private static string right(string s, int length)
        {
            return s.Substring(s.Length - length);
        }

        /// <summary>
        /// Takes the first three letters of the DayOfWeek enum name, e.g. "Monday" becomes "Mon".
        /// </summary>
        private static string engWeekDayName(DateTime dt)
        {
            // http://msdn.microsoft.com/en-us/library/system.datetime.dayofweek.aspx
            // http://msdn.microsoft.com/en-us/library/73ctwc8h.aspx
            return dt.DayOfWeek.ToString(System.Globalization.CultureInfo.InvariantCulture).Substring(0, 3);
        }

        /// <summary>
        /// Fixed English month abbreviations, independent of culture.
        /// </summary>
        private static string engMonthName(DateTime dt)
        {
            switch (dt.Month)
            {
                case 1: return "Jan";
                case 2: return "Feb";
                case 3: return "Mar";
                case 4: return "Apr";
                case 5: return "May";
                case 6: return "Jun";
                case 7: return "Jul";
                case 8: return "Aug";
                case 9: return "Sep";
                case 10: return "Oct";
                case 11: return "Nov";
                case 12: return "Dec";
            }
            // DateTime.Month is always between 1 and 12, so this return is never reached with a
            // valid date.
            return "";
        }

        #endregion

        #region Cache management

        /// <summary>
        /// Maps final file paths to their server modification times and keeps the map in
        /// "cachemanifest.dat" under the data path. Updates go to memory at once and reach disk
        /// through a single delayed write.
        /// </summary>
        protected class DownloadCacheManager
        {
            protected string dataPath { get; set; }

            /// <summary>
            /// True while a delayed write is pending. It folds repeated SetCacheTime calls into one
            /// write.
            /// </summary>
            private bool _bSaveRequested = false;

            /// <summary>
            /// Keys are full file paths and values are DateTime, matching the format that readTable
            /// and writeTable use.
            /// </summary>
            private Hashtable _filetable;
            /// <summary>
            /// Static, so every cache manager in the process shares one lock for reads, writes and
            /// file saves.
            /// </summary>
            private static readonly object syncRoot = new object();

            /// <summary>
            /// Written first in the manifest and checked on load. A mismatch discards the file's
            /// contents.
            /// </summary>
            private const string CACHE_FILE_HEADER = "DownloadCacheTable1";

            /// <summary>
            /// Loads the manifest if it exists. A bad header or a truncated file leaves the table
            /// empty instead of failing construction.
            /// </summary>
            public DownloadCacheManager(string path)
            {
                lock (syncRoot)
                {
                    dataPath = path;

                    // first use ??
                    if (File.Exists(cacheDataFilePath))
                    {
                        // The using closes the file even when parsing throws.
                        using (var stream = new FileStream(cacheDataFilePath, FileMode.Open))
                        {
                            var reader = new BinaryReader(stream);

                            try
                            {
                                _filetable = readTable(reader);
                            }
                            catch
                            {
                                // The failure is written to the console only, and the existing
                                // file stays until the next save replaces it.
                                Console.WriteLine("Warning cache table is empty");
                            }
                        }
                    }

                    // Covers both a missing manifest and a failed read.
                    _filetable = _filetable ?? new Hashtable();
                }
            }

            /// <summary>
            /// Built from dataPath on every access, so it must not be read before the constructor
            /// sets dataPath.
            /// </summary>
            protected string cacheDataFilePath
            {
                get
                {
                    return Path.Combine(dataPath, "cachemanifest.dat");
                }
            }

            /// <summary>
            /// Delay in milliseconds between the first change and the file write. Changes made
            /// within this window are saved together.
            /// </summary>
            private const int DELAYED_FILE_WRITE = 5000; /* in ms */

            /// <summary>
            /// Format: the header string, an Int32 count, then count pairs of a length-prefixed
            /// path string and a DateTime as Int64 from ToBinary.
            /// </summary>
            private static Hashtable readTable(BinaryReader reader)
            {
                if (reader.ReadString() != CACHE_FILE_HEADER)
                    throw new InvalidDataException("unknown cache table format");

                var table = new Hashtable();
                // The count comes from the file. A count larger than the data ends in an
                // end-of-stream exception, which the constructor catches.
                int count = reader.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    var key = reader.ReadString();
                    var value = DateTime.FromBinary(reader.ReadInt64());
                    table[key] = value;
                }
                return table;
            }

            /// <summary>
            /// Writes the same layout that readTable expects, and flushes before the caller closes
            /// the stream.
            /// </summary>
            private static void writeTable(BinaryWriter writer, Hashtable table)
            {
                writer.Write(CACHE_FILE_HEADER);
                writer.Write(table.Count);
                foreach (DictionaryEntry entry in table)
                {
                    writer.Write((string)entry.Key);
                    writer.Write(((DateTime)entry.Value).ToBinary());
                }
                writer.Flush();
            }

            /// <summary>
            /// Returns MinValue for paths with no entry, which callers read as having no stored
            /// time.
            /// </summary>
            public DateTime GetCacheTime(string sFilePath)
            {
                lock (syncRoot)
                {
                    DateTime value = DateTime.MinValue;
                    if (_filetable.Contains(sFilePath))
                    {
                        value = (DateTime)_filetable[sFilePath];
                    }
                    return value;
                }
            }

            /// <summary>
            /// The table changes immediately, and the disk write is scheduled, not done.
            /// </summary>
            public void SetCacheTime(string sFilePath, DateTime value)
            {
                lock (syncRoot)
                {
                    _filetable[sFilePath] = value;
                    store();
                }
            }

            /// <summary>
            /// Must be called while holding syncRoot, as SetCacheTime does, so only one delayed
            /// write is scheduled at a time.
            /// </summary>
            protected void store()
            {
                // When a save is already pending, nothing more is scheduled; that save writes the
                // whole table, including this change.
                if (!_bSaveRequested)
                {
                    _bSaveRequested = true;

                    // The pool thread sleeps first and then takes the lock. For 5 seconds it ties
                    // up a pool thread without blocking other callers.
                    ThreadPool.QueueUserWorkItem((object state) =>
                    {
                        Thread.Sleep(DELAYED_FILE_WRITE);

                        lock (syncRoot)
                        {
                            // Cleared under the lock before writing, so a change made during the
                            // write schedules another save.
                            _bSaveRequested = false;

                            // write backup file
                            var backupFileName = cacheDataFilePath + ".bck";
                            // Only one backup is kept: the old one is deleted, then the current
                            // manifest becomes the backup.
                            if (File.Exists(backupFileName))
                            {
                                File.Delete(backupFileName);
                            }
                            // On the first save there is no manifest to move yet.
                            if (File.Exists(cacheDataFilePath))
                            {
                                File.Move(cacheDataFilePath, backupFileName);
                            }

                            // FileMode.Create writes the file from scratch. If this write fails,
                            // the previous contents remain in the ".bck" file.
                            using (var stream = new FileStream(cacheDataFilePath, FileMode.Create))
                            {
                                var writer = new BinaryWriter(stream);

                                writeTable(writer, _filetable);
                            }
                        }
                    });
                }
            }
        }
        #endregion

        //#########################################################################################
        // Members for class DownloadManager
        private int MaxRetries = 0;

        #endregion
    }

}
