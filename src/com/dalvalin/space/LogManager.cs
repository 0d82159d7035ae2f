/*
 * Keeps every logged message in memory together with its level, echoes messages that pass the
 * level and module filters to the Unity console with color markup, and writes entries at or above
 * the threshold to a time-stamped file on request. Init must run before any other call, because it
 * creates the lists and the module table that Log reads directly.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using System;

namespace com.dalvalin.space
{
	public class LogManager : BaseManager
	{
		/// <summary>
		/// Private variables.
		/// </summary>
		private string filePath;
		/// <summary>
		/// The threshold is compared by the enum's integer value, so the order of the LogLevel
		/// values decides what counts as more severe. It is used for both console output and file
		/// output.
		/// </summary>
		private LogLevel logShowLevel;
		/// <summary>
		/// logs and levels are parallel lists: entry i of one belongs to entry i of the other, and
		/// OutputToFile relies on this pairing.
		/// </summary>
		private List<string> logs;
		private List<LogLevel> levels;
		private bool outputToConsole;
		private Dictionary<LogModule,bool> LogModules;

		/// <summary>
		/// Construct instance of LogManager. Do not modify or delete any of the contents in the constructor
		/// </summary>
		public LogManager () : base()
		{
			// Do not modify any code in the constructor
		}

		public override void Init()
		{
			// Init your variables here
			filePath =  "./Logs/" + "log";
			// With WARN as the default, any level whose integer value is below WARN stays off the
			// console until SetLogShowLevel lowers the threshold.
			logShowLevel = LogLevel.WARN;
			logs = new List<string>();
			levels = new List<LogLevel>();
			outputToConsole = true;
			LogModules = new Dictionary<LogModule, bool>();
			// Every module starts enabled. EnableLogModule can only change modules that are
			// already keys here.
			LogModules[LogModule.PERSONAL] = true;
			LogModules[LogModule.ENGINE] = true;
			LogModules[LogModule.UI] = true;
			LogModules[LogModule.GAME] = true;
			LogModules[LogModule.NETWORK] = true;
			LogModules[LogModule.PIPELINE] = true;
			base.Init ();
		}

		public void SetFilePath(string newPath)
		{
			filePath = newPath;
		}

		public void SetLogShowLevel( LogLevel newlevel = LogLevel.INFO )
		{
			// A value outside the TRACE..FATAL range leaves the current threshold unchanged.
			if( (int)newlevel <= (int)LogLevel.FATAL && (int)newlevel >= (int)LogLevel.TRACE)
				logShowLevel = newlevel;
		}

		public void EnableLogModule(LogModule LogModule, bool enable)
		{
			if (LogModules.ContainsKey(LogModule))
				LogModules[LogModule] = enable;
		}

		public void EnableConsoleOutput(bool enable)
		{
			outputToConsole = enable;
		}

		public void OutputToFile( )
		{
			// log file initialize
			StreamWriter sw = File.CreateText( filePath+ DateTime.Now.Month + DateTime.Now.Day + "_" + DateTime.Now.Hour + "_" + DateTime.Now.Minute + ".txt");

			for( int i = 0; i< logs.Count; i++ )
			{
				// Only the level is checked here; module flags do not affect file output.
				if( (int)levels[i] >= (int)logShowLevel )
				{
					sw.WriteLine (logs[i]);
				}
			}

			sw.Close ();
		}


		public void Log( string message, LogLevel level= LogLevel.TRACE, LogModule LogModule = LogModule.PERSONAL )
		{
			// This condition guards only the console switch. The module must be a key in
			// LogModules.
			if (outputToConsole && (int)level >= (int)logShowLevel && LogModules[LogModule])
			switch (level) 
			{
				case LogLevel.TRACE:
					Debug.Log ("<color=white>" + LogModule + " : " + message + "</color>");
					break;
				case LogLevel.DEBUG:
					Debug.Log ("<color=blue>" + LogModule + " : " + message + "</color>");
					break;
				case LogLevel.INFO:
					Debug.Log ("<color=green>" + LogModule + " : " + message + "</color>");
					break;
				case LogLevel.WARN:
					Debug.Log ("<color=yellow>" + LogModule + " : " + message + "</color>");
					break;
				case LogLevel.ERROR:
					// ERROR and FATAL go through LogError, so Unity marks them as errors.
					Debug.LogError ("<color=orange>" + LogModule + " : " + message + "</color>");
					break;
				case LogLevel.FATAL:
					Debug.LogError ("<color=red>" + LogModule + " : " + message + "</color>");
					break;
				default:
					Debug.Log ("<color=black>" + LogModule + " : " + message + "</color>");
					break;
			}
				
			// Every call stores the entry, whatever the console flag, threshold or module setting.
			switch( level )
			{
			case LogLevel.TRACE:
				levels.Add(level);
				logs.Add( DateTime.Now + " [TRACE]: "+message );
				break;
			case LogLevel.DEBUG:
				levels.Add(level);
				logs.Add( DateTime.Now + " [DEBUG]: "+message );
				break;
			case LogLevel.INFO:
				levels.Add(level);
				logs.Add( DateTime.Now + " [INFO]: "+message );
				break;
			case LogLevel.WARN:
				levels.Add(level);
				logs.Add( DateTime.Now + " [WARN]: "+message );
				break;
			case LogLevel.ERROR:
				levels.Add(level);
				logs.Add( DateTime.Now + " [ERROR]: "+message );
				break;
			case LogLevel.FATAL:
				levels.Add(level);
				logs.Add( DateTime.Now + " [FATAL]: "+message );
				break;
			default:
				levels.Add(level);
				logs.Add( DateTime.Now + " [OFF]: "+message );
				break;
			}
		}

		/// <summary>
		/// For example, caller typeof(Foo), arg 5 and expecting typeof(string) give "[Foo] Error:
		/// Argument is System.Int32, expecting type System.String", logged at ERROR under the
		/// PERSONAL module.
		/// </summary>
		public void LogInvalidArgument( Type caller, System.Object arg, Type expecting )
		{
			string message;
			if( arg == null )
			{
				message = string.Format ("[{0}] Error: Argument is null", caller );
			}
			else
			{
				message = string.Format ("[{0}] Error: Argument is {1}, expecting type {2}", caller, arg.GetType().ToString(), expecting );
			}
			Log (message, LogLevel.ERROR);
		}

		// Clear all output message and status
		public void ClearLog()
		{
			// Both lists are cleared together so they stay paired.
			logs.Clear();
			levels.Clear ();
		}

		public override void Deinit()
		{
			// Entries not yet written by OutputToFile are lost here.
			ClearLog ();
			base.Deinit ();
		}

	}
}
