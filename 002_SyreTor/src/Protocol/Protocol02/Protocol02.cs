/*
 * Keeps named buckets of documents in a local SQLite-backed store in step with a server, using a
 * JSON request/reply protocol. Callers register buckets, and a background worker wakes on two
 * shared signals to find buckets whose poll time has passed. CheckUpdateTask sends a "poll" and
 * decides from the reply whether the bucket's stored revision has an update point.
 * CheckAndUpdateRevisionTask then sends a "pull-revision" and applies the returned
 * clear/set/delete operations between updateBegins and updateEnds, saving the new revision and
 * hash. Replies find their waiting task through the request and listener stored in each
 * ClientMessage's Dictionary.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Timers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;
using System.Threading;



namespace SyreTor.Protocol.Protocol02
{
	/// <summary>
	/// Implements IProtocolHandler; outgoing calls go through Request, and the connection layer
	/// reports back through HandleServerMessage or the message's Failed callback.
	/// </summary>
	public class Protocol02 : IProtocolHandler
	{

		/// <summary>
		/// Request method names are put in Request.Method; the REPLY_ constants are compared
		/// against Reply.Response.
		/// </summary>
		protected const string REQUEST_POLL = "poll";
		protected const string REQUEST_PULL_REVISION = "pull-revision";

		protected const string REPLY_NORESPONSE = "noresponse";
		protected const string REPLY_NOTMODIFIED = "notmodified";
		protected const string REPLY_POLL = "poll-rep";
		protected const string REPLY_PULL_REVISION = "pull-rep";
		protected const string REPLY_PULL_REVISION_ERROR = "pull-error";
		/// <summary>
		/// errortype value of a "pull-error" reply that makes the pull worker reload the whole
		/// bucket from revision 0.
		/// </summary>
		protected const string REPLY_PULL_REVISION_ERRORTYPE_UNMANTAINED = "unmantained-revision";

		public const string VAR_REVISION = "var:db-revision";
		public const string VAR_REVISION_HASH = "var:db-revision-hash";

		/// <summary>
		/// Connection is not set here; SetConnection must be called before Request or
		/// CheckUpdateTask run, because both read Connection.Connected.
		/// </summary>
		public Protocol02 (SyretorObjectsStore<Protocol02> store)
		{
			this.ProtocolOperationProgress = 0F;
			this.Store = store;
		}
			
		/// <summary>
		/// Copied into the Version field of every request built by prepareRequest.
		/// </summary>
		protected string ProtocolVersion = "0.2";


		/// <summary>
		/// UriForRequest is left empty, so Request sends to the connection's default URI unless the
		/// caller sets it.
		/// </summary>
		protected Request prepareRequest(string method, object paramsData=null){
			Request r = new Request { Version = this.ProtocolVersion, 
												Params = paramsData,
												Method = method};
			return r;
		}

		#region BucketSupport
		/// <summary>
		/// Guards _buckets; the worker's scan and register/unregister all take it, and the nested
		/// lock in RegisterBucket works because Monitor locks are reentrant.
		/// </summary>
		private readonly object _bucketlock = new object();
		private Dictionary<string,BucketDefinition> _buckets= new Dictionary<string, BucketDefinition>();
		/// <summary>
		/// Index 0 ends the worker and index 1 wakes it for a scan; both are manual-reset, so they
		/// stay set until reset.
		/// </summary>
		private ManualResetEvent[] _signals = new ManualResetEvent[]{new ManualResetEvent(false),new ManualResetEvent(false)};

		public SyretorObjectsStore<Protocol02> Store { get; protected set;}

		public  virtual void Configure(JObject configuration){
			
		}

	
		public BucketDefinition RegisterBucket(string bucketName, int pollTime,BucketDefinition.UpdateMode updateMode){
			return RegisterBucket(new BucketDefinition{BucketName=bucketName,PollTime=pollTime, Mode=updateMode});
		}

		/// <summary>
		/// A bucket with the same name is replaced. The zero-timeout signalDataIn sets the wake
		/// signal almost at once, so a running worker rescans straight away.
		/// </summary>
		public BucketDefinition RegisterBucket(BucketDefinition bucketDefinition){
			lock(_bucketlock){
				if(_buckets.ContainsKey(bucketDefinition.BucketName)){
					UnregisterBucket(bucketDefinition);
				}
				_buckets[bucketDefinition.BucketName] = bucketDefinition;
				signalDataIn(new TimeSpan(0));
				return bucketDefinition;
			}
		}

		/// <summary>
		/// Matches by BucketName only; nothing happens if the name is absent.
		/// </summary>
		public void UnregisterBucket(BucketDefinition bucketDefinition){
			lock(_bucketlock){
				if(_buckets.ContainsKey(bucketDefinition.BucketName)){
					_buckets.Remove(bucketDefinition.BucketName);
				}
			}
		}

		/// <summary>
		/// Set by workerProcess itself when it starts and cleared when it leaves its loop.
		/// </summary>
		public bool IsRunning { get ; protected set; } // Auto Update Process
		public bool Terminated {get; protected set;}

		public float ProtocolOperationProgress { get; protected set;}

		/// <summary>
		/// The terminate signal is reset first so an earlier TerminateAutoProcess does not end the
		/// new worker at once.
		/// </summary>
		protected void startAutoProcess(){
			if(!IsRunning){
				_signals[0].Reset();	// Signal
				Task.Factory.StartNew(this.workerProcess);
			}
		}

		public void TerminateAutoProcess(){
			if(IsRunning){
				_signals[0].Set();	// Signal
			}
		}

		/// <summary>
		/// WaitAny returns the lowest index among set handles, so termination (0) wins over a wake
		/// (1) and ends the loop; each wake runs one scan.
		/// </summary>
		void workerProcess ()
		{
			IsRunning = true;
			while(WaitHandle.WaitAny(_signals) > 0)
			{
				DateTime minimumTime = DateTime.MaxValue;
				DateTime now = DateTime.Now;
				// Reset before scanning, so any wake set from here on triggers another pass.
				_signals[1].Reset();
				
				lock(_bucketlock)
				{
					foreach(var bucket in _buckets.Values){
						if(bucket.Mode == BucketDefinition.UpdateMode.Manual){
							continue;
						}
						// NextPoll of DateTime.MaxValue marks a bucket that is not scheduled, so
						// it does not take part in choosing the next wake time.
						if(bucket.NextPoll != DateTime.MaxValue && now < bucket.NextPoll){
							if(minimumTime > bucket.NextPoll){
								minimumTime = bucket.NextPoll;
							}
						}
						if(now > bucket.NextPoll){
							// Marked unscheduled before the task starts so later scans do not
							// start the same bucket again; the bucket goes to processBucket as
							// task state.
							bucket.NextPoll = DateTime.MaxValue;
							Task.Factory.StartNew((b) => {
								this.processBucket(b as BucketDefinition);
							},bucket);	
						}
					}
				}

				// Arms a timed wake for the earliest future poll, e.g. a NextPoll 5 s after now
				// gives signalDataIn(5 s).
				if(minimumTime != DateTime.MaxValue){
					signalDataIn(minimumTime.Subtract(now));
				}
			}
			IsRunning = false;
		}

		void processBucket(BucketDefinition bucket){
		}

	
		/// <summary>
		/// The background wait returns early if either signal is set first; only a full timeout
		/// sets the wake signal, so an earlier wake or a termination supersedes this timer.
		/// </summary>
		protected void signalDataIn(TimeSpan timeOut){
			Task.Factory.StartNew(() => {
				if(WaitHandle.WaitAny(_signals, timeOut) == WaitHandle.WaitTimeout){
					_signals[1].Set();
				}
			});
		}

		protected void Handle (Reply result)
		{
			
		}

		protected void Failed(Request message)
		{

		}

		/// <summary>
		/// Runs one operation for one bucket and serves as its own IReplyListener, turning the
		/// reply callback into a blocking wait. lastReply and _replySignal are shared per instance,
		/// so one request at a time.
		/// </summary>
		public abstract class BucketTask<T>:IReplyListener
		{
			private ManualResetEvent _replySignal = new ManualResetEvent(false);

			/// <summary>
			/// Milliseconds that requestAndWait waits for a reply; DEFAULT_TIMEOUT is 30 s.
			/// </summary>
			public int TimeOut {get; set;}
			private Protocol02 _protocol;
			public Protocol02 Protocol { get { return _protocol;}}

			private BucketDefinition _bucket;
			public BucketDefinition Bucket { get { return _bucket;}}

			public const int DEFAULT_TIMEOUT = 30000;

			public BucketTask(Protocol02 protocol, BucketDefinition bucket){
				_protocol = protocol;
				_bucket = bucket;
				TimeOut = BucketTask<T>.DEFAULT_TIMEOUT;
			}

			public abstract Task<T> Execute ();


			public Task<TResult> ExecuteAndContinueWith<TResult> (Func<Task<T>,TResult> continueWith){
				var task =  this.Execute().ContinueWith<TResult>(continueWith);
				return task;
			
			}

			/// <summary>
			/// Written by Handle or Failed and read by requestAndWait once _replySignal is set;
			/// null means no usable reply.
			/// </summary>
			protected Reply lastReply;

			#region IReplyListener implementation

			/// <summary>
			/// Records a code entry and a detail entry on the bucket, then releases the waiter with
			/// a null reply.
			/// </summary>
			public void Failed (Request request)
			{
				this.lastReply = null;
				this.Bucket.SetError("EFAILED");
				this.Bucket.SetError("failed request: " + request.Method);
				_replySignal.Set();
			}

			/// <summary>
			/// "error" and "exception" record the server's message and null the reply;
			/// "notmodified" nulls it without an error. Any other reply is kept only if
			/// Result["bucket"] equals this bucket's name; a missing Result or field compares as
			/// null and is rejected.
			/// </summary>
			public void Handle (Request request, Reply result)
			{
				this.lastReply = result;
				switch(result.Response){
					case "error":
						this.Bucket.SetError("EPROTOCOLERROR");
						this.Bucket.SetError((string)result.Result["message"]);
						this.lastReply = null;	
					break;
					case "exception":
						this.Bucket.SetError("EPROTOCOLEXCEPTION");
						this.Bucket.SetError((string)result.Result["message"]);
						this.lastReply = null;
					break;
					case REPLY_NOTMODIFIED:
						this.lastReply = null;
					break;
					default:
						if((string)result.Result?["bucket"] != this.Bucket.BucketName){
							this.Bucket.SetError("EPROTOCOLERROR");
							this.Bucket.SetError("not for bucket: " + this.Bucket.BucketName);
							this.lastReply = null;
						}
					break;
				}
				_replySignal.Set();
			}
			#endregion

			private Reply requestAndWait(object r){
				// Reset before sending so a signal left from an earlier reply cannot release this
				// wait.
				_replySignal.Reset();
				this.Protocol.Request(r as Request, this);
				// On timeout the result is null with ETIMEOUT recorded.
				if(! _replySignal.WaitOne(this.TimeOut)){
					this.lastReply = null;
					this.Bucket.SetError("ETIMEOUT");
				}
				return lastReply;
			}

			/// <summary>
			/// The task is created unstarted so the continuation is attached before it runs;
			/// callers get the continuation task, whose result is continueWith's value.
			/// </summary>
			public Task<TResult> RequestWaitAndContinueWith<TResult> (Request request,Func<Task<Reply>,TResult> continueWith){
				var r = new Task<Reply>(requestAndWait, request);
				var t  = r.ContinueWith<TResult>(continueWith);
				r.Start();
				return t;
		}	
	}

	/// <summary>
	/// Poll, then pull and apply; it allows 60 s per request instead of the base 30 s.
	/// </summary>
	class CheckAndUpdateRevisionTask: Protocol02.BucketTask<bool>
		{

			const int CHECKANDUPDATE_DEFAULT_TIMEOUT = 60000;
			public CheckAndUpdateRevisionTask (Protocol02 protocol, BucketDefinition bucket) : base (protocol, bucket) { 
				this.TimeOut = CHECKANDUPDATE_DEFAULT_TIMEOUT;
			}

			public override Task<bool> Execute ()
			{

				this.Protocol.updateOperationProgress(0,1);
				var checkUpdate = new Protocol02.CheckUpdateTask(Protocol, Bucket);

				// Runs when the poll finishes; a true poll result means the stored revision has an
				// update point, and the pull is then awaited inside this continuation.
				return checkUpdate.ExecuteAndContinueWith(t => {
					if(t.Result){
						// Update needed
						var request = this.Protocol.prepareRequest(REQUEST_PULL_REVISION,
							new P2PullParam{
							// DB Revision
							DBRevision = this.Protocol.getBucketRevision(Bucket),
							// Bucket Revision Hash
							DBRevisionHash = this.Protocol.getBucketRevisionHash(Bucket),
							// BucketName
							BucketName = Bucket.BucketName
						});
						// The sentinel means the poll gave no "apply" URL, so the pull goes to the
						// connection's default URI.
						if(checkUpdate.UpdateUrl != CheckUpdateTask.INVARIANT_UPDATE_URL){
							request.UriForRequest = checkUpdate.UpdateUrl;
						}
						var taskPull = this.RequestWaitAndContinueWith(request,taskPullWorker);
						taskPull.Wait();
						return taskPull.Result;
					}
					else{
						// No update needed
						return false;
					}
				});

			}

			/// <summary>
			/// Maps a pull reply to success. "pull-rep" is applied. An "unmantained-revision" error
			/// with a nonzero db-revision re-pulls from revision 0 with an empty hash through this
			/// same method; a reply with db-revision 0 ends that chain with false.
			/// </summary>
			private bool taskPullWorker(Task<Reply> taskPull){
				bool result = false;
				var reply = taskPull.Result;
				if(reply != null){
					switch(reply.Response){
						case Protocol02.REPLY_PULL_REVISION:
							result = this.handlePullResponse(reply);
							break;
						case Protocol02.REPLY_PULL_REVISION_ERROR:
							if((string)reply.Result["errortype"] == REPLY_PULL_REVISION_ERRORTYPE_UNMANTAINED){
								// PULL UNMANTAINED
								if(((JValue)reply.Result["db-revision"]).Value<int>() != 0){
									// Reload from begin
									Logger.Warning(this, "UNMANTAINED REVISION, RELOADING FULL BUCKET: " + this.Bucket.BucketName);
									var request = this.Protocol.prepareRequest(Protocol02.REQUEST_PULL_REVISION,
										new P2PullParam{
											BucketName = Bucket.BucketName,
											DBRevision = 0,
											DBRevisionHash = ""
									});
									var taskRepull = this.RequestWaitAndContinueWith(request,taskPullWorker);
									taskRepull.Wait();
									result = taskRepull.Result;

								}
							} 
							break;
					}
				}
				return result;
			}

			/// <summary>
			/// Runs inside Store.Exec with its connection. A reply is applied when its db-revision
			/// equals the stored revision, or when db-revision is 0 and the apply revision/hash
			/// differ from the stored pair. Example: stored 7, reply db-revision 7, apply-revision
			/// 9 → applied, stored becomes 9; stored 7, reply db-revision 5 → discarded and false.
			/// </summary>
			private bool handlePullResponse(Reply reply){
				bool result = false;
				if(reply != null){
					this.Protocol.Store.Exec((c) => {
						var newRevision = ((JValue)reply.Result["db-revision"]).Value<int>();
						var currentRevision = this.Protocol.getBucketRevision(Bucket);

						var newApplyRevision = ((JValue)reply.Result["db-apply-revision"]).Value<int>();
						var newApplyRevisionHash = ((JValue)reply.Result["db-apply-revision-hash"]).Value<string>();

						
						// Reads the stored revision and hash at call time, not the values captured
						// above.
						Func<int,string,bool> sameRevisionAndHash = (rev, hash) => {
							return (rev == this.Protocol.getBucketRevision(Bucket) && hash == this.Protocol.getBucketRevisionHash(Bucket));
						};

						if((newRevision == 0 && ! sameRevisionAndHash(newApplyRevision,newApplyRevisionHash))
							|| this.Protocol.getBucketRevision(Bucket) == ((JValue)reply.Result["db-revision"]).Value<int>()){
							// Only if version is last or is a full-bucket request
							var sw = new Stopwatch();
							sw.Start();
							// Operations run in array order; progress is reported after each, e.g.
							// 3 of 12 gives 0.25.
							var oparray = reply.Result["apply"] as JArray;
							int total = oparray.Count;
							int progress = 0;
							this.Protocol.updateBegins(c);
							this.Protocol.updateOperationProgress(progress,total);
							foreach(var jo in oparray){
								applyOperation(c, jo as JObject);
								this.Protocol.updateOperationProgress(++progress, total);
							}
							Logger.Info(this, string.Format("{0} operations managed in {1}ms", oparray.Count,sw.ElapsedMilliseconds));
							sw.Restart();

							// Saved before updateEnds so the new revision falls inside the same
							// update bracket as the operations.
							this.Protocol.setBucketRevision(c,Bucket,newApplyRevision,newApplyRevisionHash);
							
							this.Protocol.updateEnds(c);
							currentRevision = newApplyRevision;
							Logger.Debug(this, string.Format("Committed revision {0} for bucket {1} in {2}ms", currentRevision, this.Bucket.BucketName,sw.ElapsedMilliseconds)); 
							result = true;
							sw.Stop();
						}
						else{
							Logger.Warning(this, 
								string.Format("Pull message discarderd (bucket: {0}) [currentRevision: {1}:{2} remoteRevision: {3}:{4} ]",
									this.Bucket.BucketName, 
									currentRevision, 
									this.Protocol.getBucketRevisionHash(this.Bucket),
									newApplyRevision,
									newApplyRevisionHash));
						}
					});
				}
				return result;
			}	

			/// <summary>
			/// "clear" empties the bucket, "set" stores the "doc" token under "key", "delete"
			/// removes "key"; any other op is ignored.
			/// </summary>
			protected void applyOperation(SQLiteConnection c, JObject operationRecord){
				var op = ((JValue)operationRecord["op"]).Value<string>();
				switch(op){
					case "clear":
						Protocol.clearStore(c, Bucket.BucketName);
					break;
					case "set":
						Protocol.setDocument(c, ((JValue)operationRecord["key"]).Value<string>(),
							operationRecord["doc"], Bucket.BucketName);
					break;
					case "delete":
						Protocol.deleteDocument(c, ((JValue)operationRecord["key"]).Value<string>(), 
							Bucket.BucketName);
					break;
				}
			}
		}

		/// <summary>
		/// Sends a "poll" for the bucket and reports whether its stored revision has an update;
		/// UpdateUrl is then read by CheckAndUpdateRevisionTask.
		/// </summary>
		public class CheckUpdateTask: Protocol02.BucketTask<bool>
		{
			public CheckUpdateTask (Protocol02 protocol, BucketDefinition bucket) : base (protocol, bucket) { }

			/// <summary>
			/// Only assigned when an update is found; stays null otherwise.
			/// </summary>
			public string UpdateUrl {get; protected set;}
			public int ApplicableRevision {get;protected set;}

			/// <summary>
			/// Means an update is needed but the pull should use the default connection URI.
			/// </summary>
			public const string INVARIANT_UPDATE_URL="{NOURI}";

			public override Task<bool> Execute () 
			{
				// Errors are cleared first, so the bucket's errors describe this run only.
				var f = new Task<bool>(()=>{
					this.Bucket.ClearErrors();

					if(!this.Protocol.Store.Opened){
						this.Bucket.SetError("ENOTOPENED");
						return false;
					}

					// The URI string does not start with "/", so Request parses it as an absolute
					// URI.
					if(this.Protocol.Connection.Connected){
						var request = this.Protocol.prepareRequest(Protocol02.REQUEST_POLL, 
							new P2PollParam{
							// DB Revision
							DBRevision = this.Protocol.getBucketRevision(Bucket),
							// BucketName
							BucketName = Bucket.BucketName,
							// Bucket Revision Hash
							DBRevisionHash = this.Protocol.getBucketRevisionHash(Bucket)
						});
						// Maybe encoded url for bucket to watch independent
						request.UriForRequest = string.Format("{0}/{1}",this.Protocol.Connection.ConnectionUri, this.Bucket.BucketName);
						// Only a "poll-rep" reply can report an update; a null or other reply
						// gives false.
						var task = this.RequestWaitAndContinueWith(request, (t) =>
						{
							bool result = false;
							var reply = t.Result;
								if(reply != null){
									if(reply.Response == Protocol02.REPLY_POLL){
										result = handlePollResponse(reply);
									}
								}
							return result;
							});
							task.Wait();
							return task.Result;
					}
					else{
						this.Bucket.SetError("ENOCONNECTION");
						return false;
					}
				});
				f.Start();
				return f;
			}

			/// <summary>
			/// A "static" reply mode switches the connection to GET only. The update entry whose
			/// db-revision equals the stored revision sets updateUrl, the later match winning; its
			/// "apply" URL is used, or the sentinel if absent. Example: stored 4 and updates
			/// [{db-revision:3},{db-revision:4,apply:"/x"}] gives UpdateUrl "/x" and true.
			/// </summary>
			private bool handlePollResponse(Reply reply){
				string updateUrl = "";
				if((string)reply.Mode == "static"){
					// Static connection mode
					this.Protocol.Connection.UseGETOnly = true;
				}
				try{
					

					if(reply.Result != null && (reply.Result["updates"] as JArray) != null){
						foreach(var updatePoint in reply.Result["updates"] as JArray){
							var updateRevision = ((JValue)updatePoint["db-revision"]).Value<int>();
							if(updateRevision == this.Protocol.getBucketRevision(Bucket)){
								// Version needed
								// Find apply url ir exists of use updateUrl
								if(updatePoint["apply"] != null){
									updateUrl = ((JValue)updatePoint["apply"]).Value<string>();
								}
								else{
									updateUrl = INVARIANT_UPDATE_URL;
								}
							}
						}
					}
				}
				catch(Exception e){
					this.Bucket.SetError("EEXCEPTION");
					this.Bucket.SetError(e.Message);
					Logger.Exception(this, "HandlePollResponse", e);
				}
				if(!string.IsNullOrEmpty(updateUrl)){
					// A bucket update is needed
					this.UpdateUrl = updateUrl;
				}
				return !string.IsNullOrEmpty(updateUrl);
			}
		}


		/// <summary>
		/// Awaitable wrappers; each call builds a fresh task object, so calls do not share reply
		/// state.
		/// </summary>
		public async Task<bool> CheckAndUpdateRevisionAsync(BucketDefinition bucket){
			return await new CheckAndUpdateRevisionTask(this, bucket).Execute();
		}
		public async Task<bool> CheckUpdateAsync(BucketDefinition bucket){
			return await new CheckUpdateTask(this, bucket).Execute();
		}

		#endregion


		/// <summary>
		/// Callback runs on the continuation's thread; t.Result rethrows as an AggregateException
		/// if the task faulted.
		/// </summary>
		public void CheckUpdate(BucketDefinition bucket, Action<bool> callback){

			new CheckUpdateTask(this, bucket).Execute().ContinueWith(t => {
				callback.Invoke(t.Result);
			});
		}

		public void CheckAndUpdateRevision(BucketDefinition bucket, Action<bool> callback)
		{	
			new CheckAndUpdateRevisionTask(this, bucket).Execute().ContinueWith(t => {
				callback.Invoke(t.Result);
			});
		}

		#region StoreHandlingHelpers
		/// <summary>
		/// Revision and hash are kept as config keys "&lt;bucket&gt;:revid" and
		/// "&lt;bucket&gt;:revhash" through connection c.
		/// </summary>
		public void setBucketRevision(SQLiteConnection c, BucketDefinition bucket, int applyingRevision, string revisionHash)
		{
			this.Store.SetConfigKey(c, bucket.BucketName +  ":revid", applyingRevision.ToString());
			this.Store.SetConfigKey(c, bucket.BucketName + ":revhash", revisionHash);
		}




		/// <summary>
		/// A missing or non-numeric revid yields 0, so the first poll asks from revision 0.
		/// </summary>
		protected int getBucketRevision(BucketDefinition bucket)
		{
			int result = 0;
			int.TryParse(this.Store.GetConfigKey(bucket.BucketName + ":revid"), out result);
			return result;
		}

		protected string getBucketRevisionHash(BucketDefinition bucket)
		{
			return this.Store.GetConfigKey(bucket.BucketName + ":revhash");
		}
		#endregion

		/// <summary>
		/// Fraction of operations done, from 0 to 1.
		/// </summary>
		internal void updateOperationProgress (int opCompleted, int opTotals)
		{
			ProtocolOperationProgress = (float)opCompleted/(float)opTotals;
		}

		public void Begin ()
		{
		}

		#region IProtocolHandler implementation

		public Connection Connection {get; protected set;}



		/// <summary>
		/// Keys under which Request stores the request and its listener in ClientMessage.Dictionary
		/// for the reply and failure paths.
		/// </summary>
		protected const string DICT_REQUEST_KEY = "REQUEST";
		protected string DICT_LISTENER_KEY = "LISTENER";

		public virtual void SetConnection (Connection connection)
		{
			this.Connection = connection;
		}

		/// <summary>
		/// Not virtual and returns false, so HandleServerMessage always returns false and a null
		/// reply always goes to HandleFailed.
		/// </summary>
		protected bool autoRescheduleOnNullReply(){
			return false;
		}

		/// <summary>
		/// A null parse result (no server message) goes to HandleFailed. Otherwise the reply goes
		/// to the listener stored with the request, or to Handle when none was given.
		/// </summary>
		public bool HandleServerMessage (ClientMessage cm, ServerMessage sm)
		{
			bool autoReschedule = autoRescheduleOnNullReply();

			var result = this.parseServerMessage(cm, sm);

			
			
			if(result ==null){
				if(!autoReschedule){
					this.HandleFailed(cm, cm.Dictionary[DICT_REQUEST_KEY] as Request);
				}
			}
			else{
				Logger.Debug(this, " <-- " + sm.Text);
				if(cm.Dictionary.ContainsKey(DICT_LISTENER_KEY)){
					// Handle as (Request,Reply)
					(cm.Dictionary[DICT_LISTENER_KEY] as IReplyListener)
						.Handle(cm.Dictionary[DICT_REQUEST_KEY] as Request, result);
				}
				else{
					// Handle as (Reply)
					this.Handle(result);
				}
				autoReschedule = false; 
			}
			return autoReschedule;
		}





		/*
		 * Public routine to create a request to a server with convenient parameters and types
		 */
		
		public void Request (Request request, IReplyListener listener = null)
		{
			// When not connected nothing is sent and the listener gets no callback, so a waiting
			// BucketTask ends through its timeout.
			if(this.Connection.Connected){
				// Create A Client Message to send from the request data, and custon Message
				System.Uri uriRequest = null;
				if(!string.IsNullOrEmpty(request.UriForRequest)){
					// A leading "/" makes the path relative to ConnectionUri; anything else must
					// parse as absolute. A failed parse leaves uriRequest null, meaning the
					// connection's default URI.
					if(request.UriForRequest.StartsWith("/")){
						Uri.TryCreate(this.Connection.ConnectionUri, request.UriForRequest.Substring(1),out uriRequest);
					}
					else{
						Uri.TryCreate(request.UriForRequest, UriKind.Absolute,out uriRequest);
					}

				}	// Just use default connections

				// The whole Request, including Version, Method and Params, is the POST body.
				var message = JsonConvert.SerializeObject(request,Formatting.None);
				var clientMessage = new ClientMessage{
					PostData = message,
					LastResponseDate = request.LastModified,
					Failed = (fsm) => { 
						this.HandleFailed(fsm, fsm.Dictionary[DICT_REQUEST_KEY] as Request);
					},
					Uri = uriRequest
				};
				// The Dictionary carries the request and listener to HandleServerMessage and
				// HandleFailed.
				clientMessage.Dictionary[DICT_REQUEST_KEY] = request;
				if(listener != null){
					clientMessage.Dictionary[DICT_LISTENER_KEY] = listener;
				}
				Logger.Debug(this, " --> " + message);
				this.Connection.Send(clientMessage);
			}	
		}

		/// <summary>
		/// The server's LastModified is copied to the reply only when it was set.
		/// </summary>
		protected virtual Reply parseServerMessage (ClientMessage cm, ServerMessage sm)
		{

			Reply result = null;

			if(sm!=null){
				result = JsonConvert.DeserializeObject<Reply>(sm.Text);
				if(sm.LastModified > DateTime.MinValue){
					if(result != null){
						result.LastModified = sm.LastModified;
					}
				}	
				// A body that deserializes to null becomes a "noresponse" Reply, so only a missing
				// server message produces a null result.
				result = result ?? new Reply{Response = REPLY_NORESPONSE};
			}
			return result;
		}

		/// <summary>
		/// Failures go to the request's listener if it had one, otherwise to Failed.
		/// </summary>
		protected virtual void HandleFailed(ClientMessage cm, Request request){
			if(cm.Dictionary.ContainsKey(DICT_LISTENER_KEY)){
				// Async responde listener
				(cm.Dictionary[DICT_LISTENER_KEY] as IReplyListener).Failed(request);
			}
			else{
				this.Failed(request);
			}
		}

		/// <summary>
		/// These helpers forward store changes to Store on the caller's connection, so they join
		/// the Store.Exec work in handlePullResponse.
		/// </summary>
		internal void clearStore (SQLiteConnection c, string bucketName)
		{
			this.Store.clear(c, bucketName);
		}

		internal void setDocument (SQLiteConnection c, string key, JToken jToken, string bucketName)
		{
			this.Store.setDocument(c, key, jToken, bucketName);
		}

		internal void deleteDocument (SQLiteConnection c, string key, string bucketName)
		{
			this.Store.deleteDocument(c, key, bucketName);
		}

		internal void updateBegins (SQLiteConnection c)
		{
			this.Store.updateBegins(c);
		}

		internal void updateEnds (SQLiteConnection c)
		{
			this.Store.updateEnds(c);
		}
		#endregion
	}
}
