using UnityEngine;
using UnityEngine.UI;


namespace com.dalvalin.space
{
	public class ProfilerScreen : MonoBehaviour
	{


		public Text profileText;


		//Reference to the game's space profiler
		private SpaceProfiler spaceProfiler;


		private void Awake()
		{


			spaceProfiler = Engine.game.mSpaceProfiler;


		}


		/// <summary>
		/// Rebuilds the readout text every frame while the profiler reference exists.
		/// </summary>
		public void Update() {

			// only update if spaceProfiler isn't null
			if (spaceProfiler != null) {

				// Construct the profile text from the space profiler. Can't SafeSet this.

				this.profileText.text = spaceProfiler.ConstructProfileText();

			}

		}

		void OnEnable() {

			// Flag tracks whether this screen is showing, so it is set on enable and cleared on
			// disable.
			SpaceGameManager.profilerIsActive = true;
		}

		void OnDisable() {

			SpaceGameManager.profilerIsActive = false;
		}

	}
}
