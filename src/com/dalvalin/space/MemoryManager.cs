using UnityEngine;
using System;

namespace com.dalvalin.space
{
    // Memory warning
	public class MemoryManager : MonoBehaviour 
	{
		public static MemoryManager Instance;
		
		private bool cleanRequested = false;

		public delegate void MemoryEvent( MemoryStatus status );
		public event MemoryEvent OnMemoryStatus;	// Event for memory warning

		/// <summary>
		/// Memory status reported to the listeners of OnMemoryStatus.
		/// </summary>
		public enum MemoryStatus
		{
			OK = 0,
            Low = 1,
            Critical = 2
		}
		
		// Use this for initialization
		void Awake ()
		{
			// The first instance wins. A later one logs the error and keeps running, but never
			// becomes Instance.
			if( Instance != null )
			{
				Debug.LogError( "DUPLICATE MANAGER ERROR " + this );
				return;
			}
			Instance = this;
		}

		/// <summary>
		/// Only listeners subscribed before Start receive this OK.
		/// </summary>
		void Start( )
		{
			// Notify listeners of the initial memory status
			if( OnMemoryStatus != null )
				OnMemoryStatus( MemoryStatus.OK );
		}
		
		// Memory warning from App
		// NOTE: iOS only triggers the memory warning the first time memory runs out -- if the game does not manually clear memory before going back into the memory warning state, iOS will just kill the app. 
		// BE extra careful with memory and disable all extra functionality that may push iOS into memory warning mode while running often
		public void MemoryLowWarning( string message )
		{
			// Send Low memory event to our listeners
			if( OnMemoryStatus != null )
				OnMemoryStatus( MemoryStatus.Low );
		}
		
		// Clean all unnecessary memory
		public void CleanMemory()
		{
			// The flag collapses repeated requests into one queued Clean until that Clean has run.
			if( cleanRequested == false )
			{
				cleanRequested = true;
				// Clean memory since we could be under low memory
				Engine.delayRequestQueue.addFrameRequest( Clean, 1 );
			}
		}

		// Force memory clean-up and GC
		private void Clean()
		{
            // IMPORTANT: Memory hogging events must clean themselves when they receive low memory warning
            GC.Collect();
            // This is reset only after the collection, so a later request queues a new one.
            cleanRequested = false;
        }

        private void OnDestroy( )
		{
			CleanMemory();
			if( Instance == this )
				Instance = null;
		}
	}
}
