using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using MiniJSON;

namespace com.dalvalin.space
{
	/// <summary>
	/// Counts outstanding sub-tasks and fires mCallBack once: true when mRemainedTask reaches zero,
	/// false on the first failure. Later calls do nothing.
	/// </summary>
	public class TaskKey
	{
		public System.Action<bool> mCallBack;
		public int mRemainedTask;
		public bool mActive;
		public int mRetryTimes;

		public TaskKey()
		{
			mActive = true;
			mRetryTimes = 0;
		}

		/// <summary>
		/// mRemainedTask must be set above zero before the first call. Starting at 0, the first
		/// success takes it to -1 and the callback never fires.
		/// </summary>
		public void ReduceTask(bool failed = false)
		{
			if( !mActive )
				return;

			if( failed )
			{
				mRemainedTask = -1;
				mCallBack(false);
				mActive = false;
			} 
			else
			{
				mRemainedTask--;
				if( mRemainedTask == 0 )
				{
					mCallBack(true);
					mActive = false;
				}
			}
		}
	}

	// Network management, async http requests to get text, image, and data
	public class NetworkTaskManager : BaseManager
	{
		public class NetworkTask
		{
			/// <summary>
			/// Retry waits in seconds, indexed by attemptTimes and clamped to the last entry.
			/// Attempt 0 waits 2; attempt 7 waits 30.
			/// </summary>
			public static float[] backOffTime = { 2, 5, 10, 20, 30 };
			public WWW wwwTask;
			public bool saveToFile;
			public string taskUrl;
			public float waitTime;
			public float startTime;
			public float timeout;
			public string filePath;
			public string fileName;
			public NetworkTaskCallback callback;
			public string callbackParameter;
			public int retryTimes;
			public int attemptTimes;
			public bool critical;
			public bool isWebServiceCall;
			public byte[] postData;
			public Dictionary<string,string> headers;

			public NetworkTaskCondition condition;
			public int errorCode;
			/// <summary>
			/// These properties read wwwTask, which EndTask sets to null. Read them only before the
			/// task ends, as the callbacks do.
			/// </summary>
			public AssetBundle AssetBundle{
				get{ return wwwTask.assetBundle;}
			}

			public string text{
				get{ return wwwTask.text; }
			}

			public byte[] bytes
			{
				get{ return wwwTask.bytes; }
			}

			public string errorText
			{
				get{ return wwwTask.error; }
			}

			public bool isDone
			{
				get{ return wwwTask.isDone; }
			}

			public float progress
			{
				get{ return wwwTask.progress;		}
			}

			public NetworkTask()
			{
				saveToFile = false;
				timeout = 15;
				filePath = string.Empty;
				fileName = string.Empty;
				callbackParameter = string.Empty;
				retryTimes = 0;
				condition = NetworkTaskCondition.NotStarted;
				errorCode = 0;
				critical = false;
				isWebServiceCall = false;
				headers = null;
				postData = null;
				taskUrl = string.Empty;
			}

			public void SetErrorType()
			{
				// isDone separates an answered request (Error) from one still running at the
				// timeout (Timeout).
				if( isDone )
				{
					// Later sources overwrite earlier ones: first the JSON status_code, then the
					// STATUS header, then the error text only if the code is still 0.
					condition = NetworkTaskCondition.Error;
					// Check Json error
					if( text != null && text != string.Empty )
					{
						Dictionary<string, object> json = MiniJSON.Json.Deserialize(text) as Dictionary<string, object>;
						if( json != null )
							errorCode =  Util.GetInt( json, "status_code", 0 );
					}

					// If server respond to this request
					if (wwwTask.responseHeaders.ContainsKey ("STATUS")) 
					{
						// Parse response header
						string[] split = wwwTask.responseHeaders["STATUS"].Split();
						// Example: "HTTP/1.1 401 Unauthorized" splits on whitespace to give 401. A
						// non-numeric second token makes TryParse set errorCode to 0, dropping any
						// JSON code.
						if (split.Length > 1)
							int.TryParse (split [1], out errorCode );
					}

					// If we can't set error code from the server
					if (errorCode == 0) 
					{
						// Check our custom 404 message
						if( errorText == "404 Not Found\r" )
							errorCode = 404;

						// Check Timeout / Bad Request message
						else if( errorText == "503 Service Unavailable\r" )
							errorCode = 503;
				
						// Check error text is empty
						else if( string.IsNullOrEmpty(errorText) )
							errorCode = 0;

						// Otherwise get error code from response header
						else 
							int.TryParse( errorText.Split(' ')[0], out errorCode );
					}

					// Cancel all retry if the error code is 404, 401, or whenever is a critital 500 error (cloudfront server error)
					if (errorCode == 404 || errorCode == 401 || (critical && errorCode == 500)) 
					{
						// Equal counts fail Update's attemptTimes < retryTimes test, so the task
						// goes straight to HandleTaskError.
						attemptTimes = retryTimes;
					}
					// Retry 5 times for Service Unavailable 503
					// This error happens when the server is down / maintenance, so the reties will happen in the back off method
					else if (errorCode == 503) 
					{
						// This overrides the caller's count. With backOffTime the five retries
						// wait 2, 5, 10, 20 and 30 seconds, 67 in total.
						retryTimes = 5;
					}
				}
				else
				{
					// The WWW is still running here; Restart or HandleTaskError disposes it.
					condition = NetworkTaskCondition.Timeout;

					// If the task is critical, cancel retrying if it's timeout
					if (critical) 
					{
						attemptTimes = retryTimes;
					}
				}
			}

			public void Start()
			{
				// Only Start resets attemptTimes. Restart keeps counting, which drives both the
				// retry limit and the back-off index.
				attemptTimes = 0;
				condition = NetworkTaskCondition.Pending;
				startTime = Time.time;
				wwwTask = new WWW( taskUrl, postData, headers );
			}

			public void Restart()
			{
				EndTask();

				startTime = Time.time;
				attemptTimes++;
				wwwTask = new WWW( taskUrl, postData, headers );
				Engine.log.Log( "Task error code: " + errorCode + "! Retrying... " + taskUrl + ", " + attemptTimes + " of " + retryTimes + " times...", LogLevel.INFO, LogModule.NETWORK);
				// This is cleared after the log line so the message shows the failed code. It also
				// lets SetErrorType's errorCode == 0 fallback work on the next attempt.
				errorCode = 0;
			}

			public void EndTask()
			{
				// A second call does nothing, since wwwTask is already null.
				if( wwwTask != null )
				{
					wwwTask.Dispose();
					wwwTask = null;
				}
			}
		}
		
		public delegate void NetworkTaskCallback( NetworkTask task );
		
		private List<NetworkTask> tasks;						// Active assets
		private List<NetworkTask> waitingTasks;			// Failed downloads to be retried
		private Queue<NetworkTask> pendingTasks;				// Queued up downloads that are started when there is space in the live tasks	
		public Dictionary<TaskKey,int> subTasks;
		/// <summary>
		/// This caps tasks only for addDownload and when draining pendingTasks. addGet and retries
		/// from waitingTasks join tasks without this check.
		/// </summary>
		private int DEFAULT_CONCURRENT_LIMIT = 15;
		
		public NetworkTaskManager() : base()
		{
		}
		
		public override void Init()
		{
			waitingTasks = new List<NetworkTask>();
			tasks = new List<NetworkTask>();
			subTasks = new Dictionary<TaskKey,int>();
			pendingTasks = new Queue<NetworkTask>();
			base.Init ();
		}
		
		/// <summary>
		/// Each frame, expired waits restart, then live tasks are checked, then free slots are
		/// filled from pendingTasks. Loops run backwards so RemoveAt skips nothing.
		/// </summary>
		public override void Update ()
		{
            // Process waiting tasks
            for (int i = waitingTasks.Count-1; i >= 0; i--)
            {
                NetworkTask task = waitingTasks[i];
                task.waitTime -= Time.deltaTime;
                if (task.waitTime < 0)
                {
                    waitingTasks.RemoveAt(i);
                    tasks.Add(task);
                    task.Restart();
                }
            }

            NetworkTask networkTask;
            for (int i = tasks.Count - 1; i >= 0; i--)
            {
                networkTask = tasks[i];

                // Before processing individual task, check for connection lost
                // Skip checking this event for non-webservice calls, this is need for checking user status (as guest), and patch version updates
                // (And also for safety, assets downloads and texture2d retrives do not really need this kind of checkings regarding the situation)
                if (networkTask.isWebServiceCall && !WebServiceManager.CheckConnectionAvailable())
                {
                    WebServiceManager.HandleConnectionLost();
                    // break leaves this task and all lower-index tasks unchecked this frame. Their
                    // timeouts can pass before the next check; the pending queue is still drained
                    // below.
                    break;
                }

                // The task is removed without any callback. The public add methods always Start a
                // task before adding it to tasks.
                if (networkTask.condition == NetworkTaskCondition.NotStarted)
                {
                    Debug.LogError("Error: uninitialized networkTask " + networkTask.taskUrl);
                    tasks.RemoveAt(i);
                    networkTask.EndTask();
                }
                else if (networkTask.isDone && networkTask.errorText == null && networkTask.bytes.Length > 0)
                {
                    // Task done, write to a file or return the result to client
                    tasks.RemoveAt(i);
                    HandleTaskSuccess(networkTask);
                }
                // Else the network task timeoout or there's a error
                else if (networkTask.isDone || Time.time >= networkTask.startTime + networkTask.timeout)
                {
                    // A finished request with an empty body and no error text also lands here. It
                    // gets errorCode 0 and is retried while attempts remain.
                    networkTask.SetErrorType();
                    
                    if (networkTask.attemptTimes < networkTask.retryTimes)
                    {
                        HandleTaskRetry(networkTask);
                        tasks.RemoveAt(i);
                    }
                    else
                    {
                        tasks.RemoveAt(i);
                        HandleTaskError(networkTask);
                    }
                }                
            }
            
            while (tasks.Count < DEFAULT_CONCURRENT_LIMIT && pendingTasks.Count > 0)
            {
                networkTask = pendingTasks.Dequeue();
                networkTask.Start();
                tasks.Add(networkTask);
            }
        }

        private void HandleTaskSuccess(NetworkTask networkTask)
        {
            // The callback runs while wwwTask is live, so it can read text and bytes. saveFile and
            // EndTask still run if it throws.
            networkTask.condition = NetworkTaskCondition.Succeed;
            
            // See if there's a callback function, This is put above the file saving
            // The callback function need to deal with the data first
            if (networkTask.callback != null)
            {
                try
                {
                    networkTask.callback(networkTask);
                }
                catch (Exception ex)
                {
                    Debug.LogError(StackTraceUtility.ExtractStringFromException(ex));
                    // The last URL segment tags the error; for example, .../api/login gives login.
                    string[] split = networkTask.taskUrl.Split('/');
					PixlogManager.Instance.LogError( split[split.Length-1], "NetworkTask");
					string action = string.Empty;
					PopupManager.Instance.OOSMessage("FATAL ERROR", "Having technical problems!\nRestarting the game...", action, Engine.Reset);
                }
            }
			// if we have specified in the TASK that we want to save it to file then write the file out to local file system
			if (networkTask.saveToFile)
			{
				saveFile(networkTask);
			}

            // End the task, so the wwwTask's resources could be properly released
            networkTask.EndTask();
        }
        
        private void HandleTaskRetry(NetworkTask networkTask)
        {
            // Task timeout, exponantial back-off and retry
            Debug.Log("retry " + networkTask.attemptTimes + " (" + networkTask.retryTimes + ") " + networkTask.taskUrl + " : " + CSTime.DateTimeNow);

            int waitIndex = networkTask.attemptTimes;
            if (waitIndex >= NetworkTask.backOffTime.Length)
                waitIndex = NetworkTask.backOffTime.Length - 1;

            // Reset waittime on same tasks so we don't have multiple retries
            networkTask.waitTime = NetworkTask.backOffTime[waitIndex];
            // Update's countdown moves the task back into tasks once waitTime drops below 0.
            waitingTasks.Add(networkTask);
        }

        private void HandleTaskError(NetworkTask networkTask)
        {
            // The condition is logged first. The callback then sees Error or Timeout with
            // errorCode already set.
            DefaultCallBackFunc(networkTask);
            if (networkTask.callback != null)
            {
                try
                {
                    networkTask.callback(networkTask);
                }
                catch (Exception ex)
                {
                    Debug.LogError(ex);
                    Debug.LogError(StackTraceUtility.ExtractStringFromException(ex));
                    string[] split = networkTask.taskUrl.Split('/');
                    PixlogManager.Instance.LogError(split[split.Length - 1], "NetworkTask");
					string action = string.Empty;
					PopupManager.Instance.OOSMessage("FATAL ERROR", "Having technical problems!\nRestarting the game...",
						action, Engine.Reset);
                }
            }
            networkTask.EndTask();
        }
        
        // Add a new task to download data
        public NetworkTask addDownload(string url, 
                                       NetworkTaskCallback callback = null, 
                                       int retryTimes = 3, 
                                       string parameter = "", 
                                       float delayRequestTime = 0, 
                                       float timout = 15, 
                                       bool saveToFile = false, 
                                       string filePath = "./Logs/",
                                       string fileName = "downloadTask.txt")
        {
            NetworkTask task = new NetworkTask();
            task.timeout = timout;
            task.saveToFile = saveToFile;
            task.filePath = filePath;                           // if we are saving to a file, then we will save it to this path
            task.fileName = fileName;                           // if we are saving to a file, then we will save with this name
            task.callback = callback;
            task.callbackParameter = parameter;
            task.retryTimes = retryTimes;
            task.taskUrl = url;

            // A positive delay only routes the task to pendingTasks. It starts on the first Update
            // with a free slot, not after delayRequestTime seconds.
            if (tasks.Count < DEFAULT_CONCURRENT_LIMIT && delayRequestTime <= 0 )
            {
                // Start the task if there's room and no delay, otherwise, add it to queque
                task.Start();
                tasks.Add(task);
            }
			else
			{
                // Pend task
				pendingTasks.Enqueue( task );
			}
			return task;
		}

		public NetworkTask addGet(  string url, 
									NetworkTaskCallback callback = null,
									byte[] postData = null,
									Dictionary<string,string> headers = null, 
									int retryTimes = 0, 
									string parameter = "", 
									float delayRequestTime = 0, 
				 					float timout = 15, 
									bool saveToFile = false, 
									string filePath = "./Logs/",
									string fileName = "downloadTask.txt") 
		{
			// Use WWW task
			NetworkTask task = new NetworkTask();
			task.timeout = timout;
			task.saveToFile = saveToFile;
			task.filePath = filePath;	// if we are saving to a file, then we will save it to this path
			task.fileName = fileName;	// if we are saving to a file, then we will save with this name
			task.callback = callback;
			task.callbackParameter = parameter;
			task.retryTimes = retryTimes;
			task.isWebServiceCall = true;
			task.taskUrl = url;
			// Headers are copied, so later changes to the caller's dictionary do not reach this
			// request or its retries. postData is kept by reference.
			task.headers = headers == null ? null : new Dictionary<string, string> (headers);
			task.postData = postData;

			// The task starts regardless of the concurrency limit. With a positive delay it is
			// added to pendingTasks.
			if ( delayRequestTime <= 0 )
			{
                // Start the task if there's no delay
                task.Start();
				tasks.Add( task );
			}
			else
			{
				// Pend task
				pendingTasks.Enqueue( task );
			}
			return task;
		}

		/// <summary>
		/// Returns -1 when the key is not registered.
		/// </summary>
		public int keyIsDone(TaskKey key)
		{
			if (subTasks.ContainsKey (key))
				return subTasks[key];
			else
				return -1;
		}

		public void deleteKey( TaskKey key )
		{
			if (subTasks.ContainsKey (key))
				subTasks.Remove( key );
		}

		private void saveFile( NetworkTask task )
		{
			// The path parts are joined without a separator, so filePath needs its trailing slash,
			// as in ./Logs/. An existing file is overwritten.
			string destFile = task.filePath + task.fileName;
			var folder     = System.IO.Path.GetDirectoryName(destFile);
			if (!System.IO.Directory.Exists(folder))
				Directory.CreateDirectory(folder);
			File.WriteAllBytes(task.filePath + task.fileName, task.bytes);
		}

		public void DefaultCallBackFunc( NetworkTask task )
		{
			switch( task.condition )
			{
				case NetworkTaskCondition.NotStarted:
					Engine.log.Log( "Task : " + task.taskUrl + " is null!", LogLevel.ERROR, LogModule.ENGINE );
					break;
				case NetworkTaskCondition.Succeed:
					Engine.log.Log( "Task : " + task.taskUrl + " is Done! ", LogLevel.DEBUG, LogModule.ENGINE);
					break;
				case NetworkTaskCondition.Timeout:
					Engine.log.Log( "Task : " + task.taskUrl + " is timeout!", LogLevel.DEBUG, LogModule.ENGINE);
					break;
				case NetworkTaskCondition.Error:
					Engine.log.Log( "Error: " + task.taskUrl +" "+ task.errorText, LogLevel.ERROR, LogModule.ENGINE);
					break;
				default:
					break;
			}
		}

		// Returns number of active tasks
		public int GetNumActiveTasks() 
		{
			return tasks.Count;
		}

		// Set number of concurrent request limit
		public void SetConcurrentLimit()
		{
			// The current limit is passed as the fallback value for a missing key.
			DEFAULT_CONCURRENT_LIMIT = Util.GetInt (Engine.GameData.config, "NETWORKTASK_CONCURRENT_LIMIT", DEFAULT_CONCURRENT_LIMIT);
		}

		// Kill all tasks
		public void EndAllTasks()
		{
			// No callback fires for any dropped task, and subTasks is left as is.
			for (int i = waitingTasks.Count-1; i >= 0; i--)
			{
				waitingTasks.RemoveAt (i);
			}

			while (pendingTasks.Count > 0)
			{
				// If pending
				pendingTasks.Dequeue();
			}

			// Kill all the tasks
			NetworkTask networkTask;
			for (int i = tasks.Count-1; i >= 0; i--)
			{
				networkTask = tasks[i];
				tasks.RemoveAt( i );
				networkTask.EndTask();
			}
		}
	}
}
