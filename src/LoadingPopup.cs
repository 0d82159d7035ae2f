/*
 * Runs a loading popup that may close itself after a given number of seconds. If the timer closes
 * it and no other popup is left, an error message is shown.
 */
using System.Collections;

public class LoadingPopup : PopupBase
{
	UnityEngine.Coroutine closeCoroutine;

	bool manualDismissed;

	public override void SetData(object o)
	{
		manualDismissed = false;
		if(o == null){
			return;
		}

		float secondsToClose = (float)o;

		// Stopping the old timer first means only the latest duration closes the popup.
		if(closeCoroutine != null)
		{
			StopCoroutine(closeCoroutine);
		}

		closeCoroutine = StartCoroutine(WaitThenCloseLoadingPopup(secondsToClose));
	}
	
	IEnumerator WaitThenCloseLoadingPopup(float secondsToClose)
	{
		yield return new UnityEngine.WaitForSeconds(secondsToClose);

		manualDismissed = true;
		PopupManager.Instance.DismissPopup();
	}

	public override object GetData()
	{
		return null;
	}

	public override void OnDismissEnded()
	{
		base.OnDismissEnded();

		// Only the timer sets this flag, so closing the popup any other way shows no error.
		if(manualDismissed)
		{
			if(!PopupManager.PopupExists)
			{
				PopupManager.Instance.Message("ERROR", string.Empty, "There was an error. Please try again!", PopupManager.Instance.CloseAll);
			}
			manualDismissed = false;
		}
	}
}
