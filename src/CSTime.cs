using UnityEngine;
using System;
using com.dalvalin.space;

/// <summary>
/// Game clock in Unix seconds (UTC), shifted by TimeOffset and corrected toward server time.
/// </summary>
public static class CSTime
{
	public static readonly DateTime Epoch = new DateTime(1970, 1, 1);

	public const long
	    Day = 86400;

	public static int TimeOffset = 0;
	public static int ClockError = 0;
	public static int DaysOffset {
		get { return (int)(TimeOffset / Day); }
		// Replaces TimeOffset with whole days. The getter truncates, so 90000 seconds reads back
		// as 1.
		set { TimeOffset = value * (int)Day; }
	}

	public static void Initialize()
	{
		_shouldPixlog = true;
		EventManager.AddListener(GameEvent.OnGamePaused, OnAppMinimize);
	}


	public static long Now
	{
		get { return Convert.ToInt64((DateTime.UtcNow - Epoch + TimeSpan.FromSeconds(TimeOffset - ClockError)).TotalSeconds);}
	}

	public static DateTime DateTimeNow
	{
		get { return DateTime.UtcNow + TimeSpan.FromSeconds(TimeOffset - ClockError); }
	}

	public static long TimeStamp(this DateTime dateTime)
	{
		return Convert.ToInt64((dateTime - Epoch).TotalSeconds);
	}

	public static DateTime ToDateTime(this long timestamp)
	{
		return Epoch.AddSeconds(timestamp);
	}
	
	public static void ServerTimeRecieved(long timestamp){
		//always adjust our idea of what the server time is according to the latest data
		ClockError = (int)(Convert.ToInt64((DateTime.UtcNow - Epoch).TotalSeconds) - timestamp);
		
		//if our clock error is more than 24 hours, then send a pixlog
		if(_shouldPixlog){
			// Reports at most once until the next pause re-arms the flag.
			if(ClockError > Day || ClockError < -86400){
				_shouldPixlog = false;
				PixlogManager.Instance.LogError("UserTimeIsOff", "seconds", ClockError);
			}
		}
	}
	
	//Let's reset the opportunity for pixlog when the app is paused
	static bool _shouldPixlog = false;
	private static void OnAppMinimize(object wasMinimizedBool){
		_shouldPixlog = true;
	}
}
