/*
 * Radial option drawn as a white "Save To CMS" button. A tap pushes the pending spawner edits
 * through SpawnerTool.SendDataToCMS and then calls SelectSpawner with null.
 */
namespace com.dalvalin.space
{
	public class SaveAndSendToCMSOption : SpawnerToolOption 
	{
		public override void SetData (UnityEngine.Vector3 position, string text, float size)
		{
			base.SetData (position, text, size);
			buttonText.text = "Save\nTo\nCMS";
			buttonText.color = UnityEngine.Color.black;
			buttonText.fontSize = 17;
			bgImage.color = UnityEngine.Color.white;
		}

		public override void OnTapped ()
		{
			base.OnTapped ();
			spawnerTool.SendDataToCMS();
			ChallengeManager.Instance.SelectSpawner(null, true, true, false);
		}
	}
}
