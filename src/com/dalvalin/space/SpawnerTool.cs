/*
 * Edits a challenge's spawners through a ring of option buttons around a tapped icon. Each edit is
 * stored in spawnerDataList, keyed by spawner name. Init seeds that list from the current
 * challenge's SpawnerData and builds two save buttons and a dimmer. It must run before ShowOptions
 * or Close, because both use screenDimmer. Save Locally copies the list into SpawnerData. Save To
 * CMS first checks that the list differs from OriginalSpawnerData, then posts it as JSON. On a
 * response containing "200", it copies the list into both SpawnerData and OriginalSpawnerData.
 */
using System;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using com.dalvalin.space;
using Prime31;

namespace com.dalvalin.space
{
	public class SpawnerTool : MonoBehaviour 
	{		
		public List<SpawnerToolOption> listOfOptions;
		public GameObject saveButtonPrefab;
		public GameObject screenDimmerPrefab;

		float radius;
		float angleDelta;
		public DecorIcon currentIcon;
		
		public Dictionary<int, SpawnerToolData> spawnerToolDict = new Dictionary<int, SpawnerToolData>();

		/// <summary>
		/// The payload for the CMS post, rebuilt on every send.
		/// </summary>
		public Dictionary<string, object> spawnerDataDict = new Dictionary<string, object>();
		/// <summary>
		/// The working copy of spawner states. SpawnerToolOption.SaveSpawnerData replaces, adds or
		/// removes entries by spawnerName.
		/// </summary>
		public List<SpawnerToolData> spawnerDataList = new List<SpawnerToolData>();

		//buttons
		public SpawnerSaveButton saveToCMSButton;
		public SpawnerSaveButton saveLocallyButton;
		public RectTransform screenDimmer;

		public bool canShow = true;

		/// <summary>
		/// The instance is moved to the last sibling so it draws above the other children of
		/// parent.
		/// </summary>
		public static SpawnerTool CreateSpawnerTool(Transform parent)
		{
			GameObject gobjPrefab = Resources.Load("UI/Prefabs/Instances/SpawnerTool") as GameObject;
			GameObject gobjSpawnerTool = Util.AddChild(parent, gobjPrefab);
			gobjSpawnerTool.transform.SetAsLastSibling();

			return gobjSpawnerTool.GetComponent<SpawnerTool>();
		}

		/// <summary>
		/// Subscribed only while enabled, so any spawner selection during that time closes the
		/// ring.
		/// </summary>
		void OnEnable()
		{
			ChallengeManager.OnSpawnerSelected += HandleSpawnerSelected;
		}

		void OnDisable()
		{
			ChallengeManager.OnSpawnerSelected -= HandleSpawnerSelected;
		}
		
		/// <summary>
		/// Initializes the spawner tool.
		/// </summary>
		/// <param name="saveButtonParent">Save button parent.</param>
		public void Init(Transform saveButtonParent)
		{
			// The tool stays hidden until ShowOptions. The buttons and dimmer are created once;
			// later Init calls reuse them and replace their click handlers.
			gameObject.SetActive(false);
			ParseCMSToSpawnerData();
			if(saveToCMSButton == null)
			{
				GameObject gobjBtn = Util.AddChild(saveButtonParent, saveButtonPrefab);
				saveToCMSButton = gobjBtn.GetComponent<SpawnerSaveButton>();
			}
			saveToCMSButton.SetData(new Vector3(-400, 0, 0), "Save To CMS", SendDataToCMS);

			if(saveLocallyButton == null)
			{
				GameObject gobjBtn = Util.AddChild(saveButtonParent, saveButtonPrefab);
				saveLocallyButton = gobjBtn.GetComponent<SpawnerSaveButton>();
			}
			saveLocallyButton.SetData(new Vector3(-260, 0, 0), "Save Locally", SaveLocally);

			if(screenDimmer == null)
			{
				// The dimmer is placed under the tool's parent, so sibling order can put it
				// beneath the icon and the tool.
				GameObject gobjSD = Util.AddChild(gameObject.transform.parent, screenDimmerPrefab);
				screenDimmer = gobjSD.GetComponent<RectTransform>();
			}
			screenDimmer.gameObject.SetActive(false);
		}

		/// <summary>
		/// Shows the options.
		/// </summary>
		/// <param name="icon">Icon.</param>
		/// <param name="position">Position.</param>
		public void ShowOptions(DecorIcon icon, Vector3 position)
		{
			// Options sit 55 degrees apart, 35 units outside the icon's radius.
			angleDelta = -55;
			radius = icon.IconRadius + 35;

			currentIcon = icon;
			// Probe points 20 units inside the ring, below the icon and to its right, detect
			// whether the ring would cross the bottom or right edge.
			Vector3 bottomLeft = new Vector3(icon.transform.localPosition.x, icon.transform.localPosition.y - radius + 20, icon.transform.localPosition.z);
			Vector3 rightSide = new Vector3(icon.transform.localPosition.x + radius - 20, icon.transform.localPosition.y, icon.transform.localPosition.z);

			Boundaries edgeBot = icon.GetOverlappedBoundaries(bottomLeft);
			Boundaries edgeSide = icon.GetOverlappedBoundaries(rightSide);
			
			gameObject.transform.localPosition = position;
			gameObject.SetActive(true);
			
			screenDimmer.gameObject.SetActive(true);
			// This order stacks the tool above the icon, the icon above the dimmer, and the dimmer
			// above everything else.
			screenDimmer.transform.SetAsLastSibling();
			currentIcon.gameObject.transform.SetAsLastSibling();
			gameObject.transform.SetAsLastSibling();

			DisplayOptions(edgeBot, edgeSide);
		}

		// Displays options in a circle formation around the icon.
		void DisplayOptions(Boundaries edgeBot = Boundaries.None, Boundaries edgeSide = Boundaries.None)
		{
			float startAngle = 0;
			float currentAngleDelta = angleDelta;
			
			// Angles are in degrees counterclockwise from the right. With three options the
			// default is 0, -55, -110. At the bottom edge it is 0, 55, 110. At the right edge it
			// is 270, 215, 160. At both edges it is 90, 145, 200.
			if(edgeBot == Boundaries.Bottom && edgeSide == Boundaries.Right)
			{
				startAngle = 90;
				currentAngleDelta = -angleDelta;
			}
			else if(edgeBot == Boundaries.Bottom)
			{
				currentAngleDelta = -angleDelta;
			}
			else if(edgeSide == Boundaries.Right)
			{
				startAngle = 270;
			}
			foreach(SpawnerToolOption stOption in listOfOptions)
			{
				Vector2 v2 = PointOnCircle(radius, startAngle);
				Vector3 position = new Vector3(v2.x, v2.y, stOption.gameObject.transform.localPosition.z);
				
				// Each button's side is 80% of the ring radius. For example, an icon radius of 65
				// gives a radius of 100 and 80-unit buttons.
				stOption.SetData(position, "R", radius * 0.8f);
				
				startAngle += currentAngleDelta;
			}
		}
		
		/// <summary>
		/// Converts polar to local coordinates. For example, radius 100 at 90 degrees gives about
		/// (0, 100).
		/// </summary>
		Vector2 PointOnCircle(float radius, float angleInDegrees)
		{
			float x = (float)(radius * Math.Cos(angleInDegrees * Math.PI/180F));
			float y = (float)(radius * Math.Sin(angleInDegrees * Math.PI/180F));
			
			return new Vector2(x,y);
		}

		public void ParseCMSToSpawnerData()
		{
			spawnerDataDict = new Dictionary<string, object>();
			spawnerDataList = new List<SpawnerToolData>();
			// The indexer throws if the current challenge is missing from challengeDict. Entries
			// are copied by reference, so the list shares its objects with SpawnerData.
			List<SpawnerToolData> sptd = ChallengeManager.Instance.challengeDict[ChallengeManager.Instance.CurrentChallenge.Id].SpawnerData;
			foreach(SpawnerToolData ss in sptd)
			{
				spawnerDataList.Add(ss);
			}
		}
		
		void HandleSpawnerSelected ()
		{
			Close();
		}

		//closes the UI and nulls the currentIcon
		public void Close()
		{
			gameObject.SetActive(false);
			screenDimmer.gameObject.SetActive(false);
			currentIcon = null;
		}

		/// <summary>
		/// Sends the data to CMS on save. Will check if you will be overwriting something, before sending the data.
		/// </summary>
		public void SendDataToCMS()
		{
			// Stops here without posting when the pending list matches the original.
			if(!CanSendDataToCMS())
			{
				PopupManager.Instance.Message("CMS ERROR", "Same as CMS data. Not pushing!!!");
				Debug.Log("NO CHANGE");
				return;
			}

			// Stays disabled until the next option tap calls OnOptionTapped, so the same data is
			// not posted twice.
			saveToCMSButton.button.interactable = false;
			spawnerDataDict = new Dictionary<string, object>();
			spawnerDataDict.Add("challengeId", ChallengeManager.Instance.CurrentChallenge.Id);
			spawnerDataDict.Add("userId", PixlogManager.Instance.GetUserID());
			spawnerDataDict.Add("userName", UserManager.UserName);
			spawnerDataDict.Add("spawners", spawnerDataList);

			SaveToCMS();
		}

		void SaveToClient(bool updateOriginal)
		{
			saveLocallyButton.button.interactable = false;
			int currChallengeId = ChallengeManager.Instance.CurrentChallenge.Id;
			// updateOriginal is true only after the CMS accepts the data. SpawnerData and
			// OriginalSpawnerData then hold the same objects.
			ChallengeManager.Instance.challengeDict[currChallengeId].SpawnerData.Clear();
			if(updateOriginal)
			{
				ChallengeManager.Instance.challengeDict[currChallengeId].OriginalSpawnerData.Clear();
			}
			foreach(SpawnerToolData std in spawnerDataList)
			{
				ChallengeManager.Instance.challengeDict[currChallengeId].SpawnerData.Add(std);
				if(updateOriginal)
				{
					ChallengeManager.Instance.challengeDict[currChallengeId].OriginalSpawnerData.Add(std);
				}
			}
			if(!updateOriginal)
				PopupManager.Instance.Message("CMS Success", "Saved locally!");
		}
		
		void SaveLocally()
		{
			SaveToClient(false);
		}
		
		void SaveToCMS()
		{
			string url = "http://cms.example:8888/index.php/UpdateSpawnerSettings";
			string postStr = MiniJSON.Json.Serialize(spawnerDataDict);
			Debug.Log(postStr);
			Action<string, string> successCallback = (string myURL, string response) => 
			{
				// Success means the substring "200" appears anywhere in the response. The same
				// handler receives both outcomes.
				if (response.Contains("200")) 
				{	
					PopupManager.Instance.Message("CMS Success", response);
					SaveToClient(true);
				}
				else 
				{
					PopupManager.Instance.Message("CMS ERROR", response);
				}
				Debug.Log(response);
			};
			
			ChallengeManager.Instance.StartCoroutine(Util.SendToCMS(url, postStr, null, 
			                                                        (string myURL, string response) => successCallback(myURL, response), 
			                                                        (string myURL, string response) => successCallback(myURL, response)));
		}

		private void ShowCMSMessage(string message, bool shortDuration = false)
		{
			EtceteraAndroid.showToast(message, shortDuration);
		}

		public bool CanSendDataToCMS()
		{
			// Returns true when the lists differ: the counts differ, a name is missing from the
			// original, or an entry is not Equal. For example, original {A, B} against pushed {A}
			// returns true. A duplicate spawnerName makes Dictionary.Add throw.
			bool sameAsCMS = true;
			
			int currChallengeId = ChallengeManager.Instance.CurrentChallenge.Id;
			Dictionary<string, SpawnerToolData> dictToPush = new Dictionary<string, SpawnerToolData>();
			Dictionary<string, SpawnerToolData> originalDict = new Dictionary<string, SpawnerToolData>();
			foreach(SpawnerToolData stp in ChallengeManager.Instance.challengeDict[currChallengeId].OriginalSpawnerData)
			{
				originalDict.Add(stp.spawnerName, stp);
			}

			foreach(SpawnerToolData stp in spawnerDataList)
			{
				dictToPush.Add(stp.spawnerName, stp);
			}
			
			if(originalDict.Count != dictToPush.Count)
			{
				sameAsCMS = false;
			}
			
			foreach(KeyValuePair<string, SpawnerToolData> kvp in dictToPush)
			{
				if(originalDict.ContainsKey(kvp.Key))
				{
					if(!kvp.Value.Equals(originalDict[kvp.Key]))
					{
						sameAsCMS = false;
					}
				}
				else
				{
					sameAsCMS = false;
					break;
				}
			}
			return !sameAsCMS;
		}

		/// <summary>
		/// Every option tap calls this, so any new edit re-enables both save buttons.
		/// </summary>
		public void OnOptionTapped()
		{
			saveToCMSButton.button.interactable = true;
			saveLocallyButton.button.interactable = true;
		}
	}
}
