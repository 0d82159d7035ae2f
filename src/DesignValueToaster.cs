/*
 * Shows a toast with a user's design value going from an old amount to a new one, along with the
 * level and the progress toward the next level. SetData reads both amounts, looks up the current
 * and next level for the old amount, and shows the starting state. OnOpenFinished then animates
 * the progress bar and starts a coroutine that counts the new label up or down. Both steps read
 * the same amount and level fields, so SetData must run before the open animation finishes.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

using com.dalvalin.space;

public class DesignValueToaster : Toaster {
	public Text levelLabel;
	public Text previousLabel;
	public Text newLabel;
	public UIProgressBar progressBar;

	private ToasterData mData;
	private Coroutine currencyAnimation;

	private int previousAmount;
	private int newAmount;
	private UserLevelData previousLevel;
	private UserLevelData nextLevel;

	public class ToasterData {
		public int previousValue;
		public int newValue;
	}

	#region implemented abstract members of Toaster

	/// <summary>
	/// Null data closes the toast at once. Otherwise the data is cast with "as", so any object that
	/// is not a ToasterData leaves mData null.
	/// </summary>
	protected override void SetData(object data) {
		base.SetData(data);
		if(data == null) {
			Close();
			return;
		}
		mData = data as ToasterData;

		previousAmount = mData.previousValue;
		newAmount = mData.newValue;

		// The index comes from the old amount, so the level bounds stay fixed for the whole toast
		// even if the new amount falls in another level.
		int nextIndex = UserLevelManager.Instance.GetLevelIndex(previousAmount);
		previousLevel = UserLevelManager.Instance.GetLevelFromIndex(nextIndex);
		nextLevel = UserLevelManager.Instance.GetLevelFromIndex(nextIndex + 1);

		progressBar.Set(UserLevelManager.Instance.GetProgress(previousAmount, previousLevel, nextLevel));

		// Both labels start as "was X". newLabel is overwritten only when AnimateAmount runs after
		// the open animation.
		previousLabel.text = "was " + TextFormat.DesignValue(previousAmount);
		newLabel.text = previousLabel.text;
		SafeSet.SetText(levelLabel, previousLevel.level);
	}

	public override void OnOpenFinished() {
		base.OnOpenFinished();

		// Stops an earlier count-up so that two coroutines never write newLabel at once.
		if(currencyAnimation != null) {
			StopCoroutine(currencyAnimation);
		}
		// Both progress values use the bounds taken from the old amount. This lets the bar animate
		// over one fixed range in 0.5 seconds, the same length as the label count.
		float previousProgress = UserLevelManager.Instance.GetProgress(previousAmount, previousLevel.designValue, nextLevel.designValue);
		float newProgress = UserLevelManager.Instance.GetProgress(newAmount, previousLevel.designValue, nextLevel.designValue);
		progressBar.SetAnimated(previousProgress, newProgress, 0.5f);
		currencyAnimation = StartCoroutine(AnimateAmount());
	}

	IEnumerator AnimateAmount() {
		float beginTime = Time.time;
		float duration = 0.5f;
		float endTime = beginTime + duration;
		while(Time.time < endTime) {
			// The fraction is elapsed time over 0.5 s. For example, from 100 to 200, at 0.25 s the
			// value is 150, and the int cast truncates any fraction. The line after the loop
			// writes the exact final amount, because the last frame usually stops short of it.
			float value = Mathf.Lerp(previousAmount, newAmount, (Time.time - beginTime)/duration);
			newLabel.text = TextFormat.DesignValue((int)value);
			yield return 0;
		}
		newLabel.text = TextFormat.DesignValue(newAmount);
	}
	#endregion
}
