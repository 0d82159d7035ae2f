/*
 * Shows the subheader belonging to the current screen, beneath a drop shadow. On each screen
 * change it hides the previous subheader and creates the new screen's prefab as a child, once per
 * prefab. Created subheaders are cached for reuse and shown again later, and the shadow appears
 * only while a subheader is showing.
 */
using UnityEngine;
using System.Collections.Generic;

namespace com.dalvalin.space
{
	public class SubHeaderController : MonoBehaviour
	{
		private const string kPrefabPath = "UI/Prefabs/Overlays/";

		public static SubHeaderController Instance;

		private GameObject currentSubheader = null;
		public GameObject dropShadow;

		Dictionary<GameObject, GameObject> cachedSubheaders = new Dictionary<GameObject, GameObject>();

		void Awake()
		{
			// A second instance logs an error and never subscribes, so only the first one reacts
			// to screen changes.
			if(Instance != null) // sanity check
			{
				Debug.LogError("DUPLICATE FOOTER ERROR");
				return;
			}
			else
			{
				Instance = this;
			}

			ScreenManager.OnScreenChanged += HandleOnScreenChanged;
		}

		private void HandleOnScreenChanged(UIScreen screen)
		{
			if (currentSubheader != null)
			{
				SafeSet.SafeSetActive(currentSubheader, false);
				currentSubheader = null;			
			}

			if (screen != null && screen.subHeader != null)
			{
				// The cache is keyed by prefab, so screens sharing a subheader prefab share one
				// instance.
				if (!cachedSubheaders.ContainsKey(screen.subHeader))
				{
					GameObject subheader = LoadSubHeader(screen.subHeader);
					cachedSubheaders.Add(screen.subHeader, subheader);
				}

				currentSubheader = cachedSubheaders[screen.subHeader];
				SafeSet.SafeSetActive(currentSubheader, true);
			}

			dropShadow.SetActive(currentSubheader != null);
		}

		void OnDestroy()
		{	
			ScreenManager.OnScreenChanged -= HandleOnScreenChanged;
		}

		private GameObject LoadSubHeader(GameObject prefab)
		{
			GameObject newSubHeader = null;

			if (prefab != null)
			{
				newSubHeader = Util.AddChild(transform, prefab);
			}

			return newSubHeader;
		}
	}
}
