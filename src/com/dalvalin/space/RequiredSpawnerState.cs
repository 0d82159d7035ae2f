/*
 * Radial option that toggles whether the selected spawner is required. It shows O on purple when
 * the spawner is required and R on green otherwise. A tap follows the same path as the disable
 * option, but inverts IsRequired and keeps IsDisabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.dalvalin.space
{
	public class RequiredSpawnerState : SpawnerToolOption 
		
	{
		
		public override void SetData (Vector3 position, string text, float size)
		{
			base.SetData (position, text, size);
			if(spawnerTool.currentIcon != null)
			{
				if(spawnerTool.currentIcon.Spawner.IsRequired)
				{
					buttonText.text = "O";
					bgImage.color = GameConstants.Colors.IconPurple;
				}
				else
				{
					buttonText.text = "R";
					bgImage.color = GameConstants.Colors.IconGreen;
				}
			}
		}
		
		public override void OnTapped ()
		{
			base.OnTapped ();
			// The pending record is built before the spawner changes, so SaveSpawnerData can
			// compare the new state with the spawner's original.
			SpawnerToolData std = new SpawnerToolData(spawnerTool.currentIcon.name, spawnerTool.currentIcon.Spawner.IsDisabled, !spawnerTool.currentIcon.Spawner.IsRequired);
			int challengeId = ChallengeManager.Instance.CurrentChallenge.Id;
			//update spawner
			SaveSpawnerData(challengeId, std);
			spawnerTool.currentIcon.Spawner.IsRequired = std.isRequired;
			spawnerTool.currentIcon.ChangeSpawnerState();
			
			ChallengeManager.Instance.SelectSpawner(null, true, true, false);
		}
	}
}
