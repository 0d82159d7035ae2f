/*
 * Picks which surveys the player can take, opens a chosen survey in an Android web view once the
 * server activates it, and refreshes the list when the player comes back. Awake reads the survey
 * definitions and the priority setting, then splits valid surveys into available, always-active
 * and timed lists. When the web view is cancelled or the app resumes, the opened survey is marked
 * finished locally. The user's survey record is then fetched again, the lists are rebuilt, and
 * OnSurveysUpdated is raised.
 */
using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;
using Prime31;
using com.dalvalin.space;

public class SurveyManager : MonoBehaviour 
{
	/// <summary>
	/// Only the first instance to wake becomes Instance, and OnDestroy does its cleanup only for
	/// that instance.
	/// </summary>
	private static SurveyManager instance = null;
	public static SurveyManager Instance {
		get {
			return instance;
		}
	}
	
	List<SurveyCriteriaData> availableSurveys = new List<SurveyCriteriaData>(); 
	public List<SurveyCriteriaData> AvailableSurveys
	{
		get
		{
			return availableSurveys;
		}
	}
	List<SurveyCriteriaData> alwaysActiveSurveys = new List<SurveyCriteriaData>();
	public List<SurveyCriteriaData> AlwaysActiveSurveys
	{
		get
		{
			return alwaysActiveSurveys;
		}
	}
	List<SurveyCriteriaData> timedSurveys = new List<SurveyCriteriaData>();
	public List<SurveyCriteriaData> TimedSurveys
	{
		get
		{
			return timedSurveys;
		}
	}
	
	List<SurveyData> surveyDatas = new List<SurveyData>();
	/// <summary>
	/// Filled from CLIENT_SURVEY_PRIORITY in Awake. An empty or unknown value takes the default
	/// case of CurrentSurvey.
	/// </summary>
	string sortPriority = string.Empty;
	
	public SurveyCriteriaData CurrentSurvey
	{
		get
		{
			// With "id" the result is the lowest id. With "timestamp_soonest" it is the timed
			// survey that ends earliest, for example endTime 5 rather than 9, and only without
			// timed surveys the first always-active one. With "timestamp_latest" it is the first
			// always-active survey, or else the timed survey that ends last.
			if(availableSurveys.Count <= 0)
				return null;
			switch(sortPriority)
			{
			case "id":
			default: 
				return availableSurveys[0];
			case "timestamp_soonest":
				if(timedSurveys.Count > 0)
					return timedSurveys[0];
				else if(alwaysActiveSurveys.Count > 0)
					return alwaysActiveSurveys[0];
				break;
			case "timestamp_latest":
				if(alwaysActiveSurveys.Count > 0)
					return alwaysActiveSurveys[0];
				else if(timedSurveys.Count > 0)
					return timedSurveys[timedSurveys.Count - 1];
				break;
			}
			return availableSurveys[0];
		}
	}
	
	public static event Action OnSurveysUpdated;
	
	void RaiseOnSurveysUpdated()
	{
		SafeSet.SafeInvoke(OnSurveysUpdated);
	}
	
	void Awake()
	{
		if(instance == null)
		{
			instance = this;
		}
		//check surveydata
		if(Engine.GameData.surveyDatas == null)
		{
			// An early return skips the web view subscription and leaves every list empty, so
			// CurrentSurvey returns null.
			Debug.Log("Survey Data is null");
			return;
		}
		if(Engine.GameData.surveyDatas.Count <= 0)
		{
			Debug.Log("Nothing is surveyData");
			return;
		}
		surveyDatas = new List<SurveyData>();
		// Holds the same list instance as game data, so the Clear in OnDestroy empties the game
		// data's list as well.
		surveyDatas = Engine.GameData.surveyDatas;
		
		EtceteraAndroidManager.webViewCancelledEvent += OnWebViewCancelled;
		
		//get priority config
		sortPriority = Util.GetString(Engine.GameData.config, "CLIENT_SURVEY_PRIORITY", "id");
		FindAvailableSurveys();
	}
	
	void OnDestroy()
	{
		if (instance != this)
			return;
		// Dropping all subscribers keeps them from outliving this manager.
		instance = null;
		availableSurveys.Clear();
		surveyDatas.Clear();
		
		EtceteraAndroidManager.webViewCancelledEvent -= OnWebViewCancelled;
		
		OnSurveysUpdated = null;
	}
	
	public void FindAvailableSurveys()
	{
		// Fresh lists are made on each call, so a caller still holding an earlier list from a
		// property keeps the old contents.
		availableSurveys = new List<SurveyCriteriaData>();
		alwaysActiveSurveys = new List<SurveyCriteriaData>();
		timedSurveys = new List<SurveyCriteriaData>();
		foreach(SurveyData sd in surveyDatas)
		{
			if(sd.IsValid)
			{
				SurveyCriteriaData scd = sd.GetAvailableSurvey();
				if(scd != null)
				{
					availableSurveys.Add(scd);
					if(scd.surveyData.AlwaysActive)
					{
						alwaysActiveSurveys.Add(scd);
					}
					else
					{
						timedSurveys.Add(scd);
					}
				}
			}
		}
		// The id sort serves the "id" priority. Timed surveys are sorted by ascending endTime, so
		// index 0 is the soonest and the last entry is the latest.
		availableSurveys.Sort((x, y) => x.surveyData.id.CompareTo(y.surveyData.id));
		timedSurveys.Sort((x, y) => x.surveyData.endTime.CompareTo(y.surveyData.endTime));
	}
	
	SurveyCriteriaData currentOpenedSurvey;
	/// <summary>
	/// Success and failure share one callback, and rd.success decides the outcome. Instance must
	/// still exist when the response arrives.
	/// </summary>
	public static void ShowSurvey(SurveyCriteriaData currentSurvey)
	{
		if(currentSurvey == null)
			return;
		
		Action<string> callback = (string s) => 
		{
			WebResponseData rd = new WebResponseData(s);
			if(rd.success)
			{
				// Set only after the server confirms activation. This field gates the refresh on
				// cancel or resume.
				Instance.currentOpenedSurvey = currentSurvey;
				PopupManager.Instance.DismissPopup();
				EtceteraAndroid.showCustomWebView(currentSurvey.surveyLink, true, false);
			}
			else
			{
				PopupManager.Instance.DismissPopup();
				PopupManager.Instance.Message("ERROR", "There was an error, please try again later");
			}
		};
		
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters.Add("surveyId", currentSurvey.surveyData.id.ToString());
		parameters.Add("userId", PixlogManager.Instance.GetUserID());
		string str = MiniJSON.Json.Serialize(parameters);
		Debug.Log(str);
		WebServiceManager.CallWebService("survey/activate", str, 
			callback, 
			callback, 
			false);
	}
	
	void OnWebViewDidLoadURL(string url)
	{
		UpdateAvailableSurveyList();
		Debug.Log("Webview loaded : " + url);
	}
	
	void OnWebViewCancelled()
	{
		Debug.Log("Survey Webview Cancelled");
		if(currentOpenedSurvey != null)
		{
			UpdateAvailableSurveyList();
		}
	}
	
	/// <summary>
	/// Cancel and resume both land here, but UpdateAvailableSurveyList clears currentOpenedSurvey,
	/// so only the first of them refreshes.
	/// </summary>
	void OnApplicationPause(bool pauseStatus)
	{
		if(pauseStatus)
		{
			//mobbage was paused
		}
		else
		{
			//mobbage was unpaused
			if(currentOpenedSurvey != null)
			{
				UpdateAvailableSurveyList();
			}
		}
	}
	
	private void UpdateAvailableSurveyList()
	{	
		Debug.Log("Updating Available Survey List");
		if(currentOpenedSurvey == null)
		return;
		// The id is recorded locally before the server request. The reference is then cleared so
		// that a repeated event does nothing.
		AddFinishedSurveyOnClient();
		UpdateUserFinishedSurveys();
		currentOpenedSurvey = null;
	}
	
	private void AddFinishedSurveyOnClient()
	{
		UserManager.MyUserData.completedSurveys.Add(currentOpenedSurvey.surveyData.id);
	}
	
	public void UpdateUserFinishedSurveys()
	{	
		WebServiceManager.CallWebService("UserSurveyRecord", string.Empty, UpdateUserSurveysCallback, UpdateUserSurveysCallback, false);
	}
	
	/// <summary>
	/// The lists are rebuilt and subscribers notified only on success. The log and the mail fetch
	/// run either way.
	/// </summary>
	private void UpdateUserSurveysCallback(string s)
	{
		WebResponseData rd = new WebResponseData(s);
		if(rd.success)
		{
			UserManager.MyUserData.ParseSurveyHistory(rd.data);
			FindAvailableSurveys();
			RaiseOnSurveysUpdated();
		}
		CrashManager.Log("[SurveyManager] - UpdateUserSurveysCallback() response " + s + " Uptime:"+Time.realtimeSinceStartup + " seconds");
		MailManager.Instance.FetchMail(true);
	}
}
