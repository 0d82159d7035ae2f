/*
 * Radial option that toggles whether the selected spawner is disabled. It shows E on green when
 * the spawner is disabled and D on red otherwise. A tap records the flipped state in the tool's
 * pending list, applies it to the spawner, and calls SelectSpawner with null.
 */
using UnityEngine;
using UnityEngine.UI;
using com.dalvalin.space;

namespace com.dalvalin.space
{
	public class DisableSpawnerOption : SpawnerToolOption
	{
		public override void SetData (Vector3 position, string text, float size)
		{
			base.SetData (position, text, size);
			if(spawnerTool.currentIcon != null)
			{
				if(spawnerTool.currentIcon.Spawner.IsDisabled)
				{
					buttonText.text = "E";
					bgImage.color = Color.green;
				}
				else
				{
					buttonText.text = "D";
					bgImage.color = Color.red;
				}
			}
		}

		public override void OnTapped ()
		{
			base.OnTapped ();
			// Only the disabled flag is inverted, and the required flag is carried over. Unlike
			// SetData, this needs currentIcon to be non-null.
			SpawnerToolData std = new SpawnerToolData(spawnerTool.currentIcon.name, !spawnerTool.currentIcon.Spawner.IsDisabled, spawnerTool.currentIcon.Spawner.IsRequired);
			int challengeId = ChallengeManager.Instance.CurrentChallenge.Id;
			SaveSpawnerData(challengeId, std);
			//update spawner
			spawnerTool.currentIcon.Spawner.IsDisabled = std.isDisabled;
			spawnerTool.currentIcon.ChangeSpawnerState();
			ChallengeManager.Instance.SelectSpawner(null, true, true, false);
		}
	}
}
