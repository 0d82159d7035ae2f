#undef UNITY_EDITOR
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using com.dalvalin.space;

/// <summary>
/// Popup that shows a pin image, lists the player's boards sorted by name and lets the player
/// create a new board and pin to it.
/// </summary>
public class PinterestBoardsPopup : PopupBase
{
	public UIRowBase boardLayout;
	public UIScroll uiScroll;
	public RawImage pinImage; // this is the pin image that we're displaying
	public RectTransform createBoardPanel;
	public InputField inputField;
	public Text headerText;
	public Text imageText;
	public GenericButton createBoardButton;
	public Text errorText;
	public RectMask2D boardPanelMask;
	public ScrollRect imageScrollRect;
	public RectMask2D imageMask;

	// pin information that needs to be passed to this panel after any click events
	PinInfo pinInfo;

	void Start()
	{
		createBoardPanel.gameObject.SetActive(false);
		boardPanelMask.enabled = false;
	}

	//Sets the data: called before transition
	public override void SetData(object o)
	{
		pinInfo = o as PinInfo;

		// Set text
		this.headerText.text = pinInfo.header;
		this.imageText.text = pinInfo.imageText;

		// check if we need the scrolling or not
		float ratio = (float)pinInfo.pinTex.height / (float)pinInfo.pinTex.width;
		// Gap between the image rect height and the height the texture needs at the rect's width;
		// for a 400 wide rect, 300 high, and a 200x400 texture, ratio is 2 and the gap is 300 -
		// 800 = -500.
		float heightDiff = this.pinImage.rectTransform.rect.size.y - this.pinImage.rectTransform.rect.size.x * ratio;
		// Only height changes, grown or shrunk by the gap so the image keeps the texture's aspect
		// ratio; the -500 gap above becomes a sizeDelta of +500.
		Vector2 newSize = new Vector2(0, -heightDiff);

		if (this.pinImage.rectTransform.rect.size.x * ratio > this.pinImage.rectTransform.rect.size.y)
		{
			// tall image: everything set by default to be scrollable
			this.imageMask.enabled = true;
			// The ScrollRect is enabled only after the delay in MoveScrollerToTop.
			StartCoroutine(MoveScrollerToTop());
		}
		else
		{
			// short image: set ScrollRect component false
			this.imageScrollRect.enabled = false;
			this.imageMask.enabled = true;
		}
		this.pinImage.rectTransform.sizeDelta = newSize;
		SafeSet.SetTexture(this.pinImage, pinInfo.pinTex);

		this.SetCreateNewBoardButton(pinInfo.buttonData);

		// sort boards alphabetically
		pinInfo.listOfBoards.Sort((PinterestBoard x, PinterestBoard y) => { return x.name.CompareTo(y.name); });
		// set new write-in order based on list
		for (int i = 0; i < pinInfo.listOfBoards.Count; i++)
		{
			// Boards are numbered by their sorted position, so order follows the A–Z list shown.
			PinterestBoard board = pinInfo.listOfBoards[i];
			board.order = i;
		}
		// The list is built after a short delay rather than during SetData.
		StartCoroutine(this.CreateScrollContent());
		this.errorText.text = string.Empty;
	}

	/// <summary>
	/// Waits 0.2 seconds, then resets the scroll and fills it with the sorted boards.
	/// </summary>
	IEnumerator CreateScrollContent()
	{
		yield return new WaitForSeconds(0.2f);
		this.uiScroll.Init();
		this.uiScroll.AddList(pinInfo.listOfBoards, boardLayout);
	}

	IEnumerator MoveScrollerToTop()
	{
		yield return new WaitForSeconds(0.2f);
		this.imageScrollRect.enabled = true;
	}

	//Gets the data: called after transition
	public override object GetData()
	{
		return pinInfo;
	}

	public override void OnExitPressed()
	{
		base.OnExitPressed();

		PinterestManager.instance.ClearTexture();
		// The popup destroys the pin texture on exit, so PinInfo must not be reused after this.
		Destroy(pinInfo.pinTex);
		pinInfo.pinTex = null;
		Destroy(pinImage.mainTexture);
		SafeSet.SetTexture(pinImage, null);
	}

	void SetCreateNewBoardButton(GenericButton.Data buttonInfo)
	{
		this.createBoardButton.SetData(buttonInfo);
		// Clears earlier listeners so repeated SetData calls do not stack several create handlers
		// on the button.
		createBoardButton.button.onClick.RemoveAllListeners();
		createBoardButton.button.onClick.AddListener(() =>
		{
			OnCreateNewBoardPressed();
		});
	}

	#region Create New Board
	public void OnCreateNewBoardPressed()
	{
		if (createBoardPanel)
		{
			createBoardPanel.gameObject.SetActive(true);
		}
		StartCoroutine(MoveCreateBoard());
	}

	IEnumerator MoveCreateBoard()
	{
		boardPanelMask.enabled = true;
		// Starts the panel 775 units below its resting place and slides it up 80 units a frame, so
		// it arrives in about ten frames.
		Vector2 newVector = new Vector2(this.createBoardPanel.anchoredPosition.x, -775);
		this.createBoardPanel.anchoredPosition = newVector;
		// Loops until y reaches 0; MoveTowards never passes the target, so the loop ends.
		while (this.createBoardPanel.anchoredPosition.y < 0)
		{
			this.createBoardPanel.anchoredPosition = Vector2.MoveTowards(this.createBoardPanel.anchoredPosition, Vector2.zero, 80);
			// waiting till next frame
			yield return null;
		}
	}

	public void OnCancelPressed()
	{
		if (createBoardPanel)
		{
			createBoardPanel.gameObject.SetActive(false);
		}
		boardPanelMask.enabled = false;
		this.inputField.text = string.Empty;
		this.errorText.text = string.Empty;
	}

	public void OnCreatePressed()
	{
		// this is the name of the new board we want to create
		string inputName = this.inputField.text;

		if (!string.IsNullOrEmpty(inputName))
		{
			// check for duplicate
			bool valid = IsValidName(inputName);
			if (valid)
			{
				// Handlers are static events, subscribed per request and removed in whichever
				// handler fires; both are removed there so neither outlives the request.
				PinterestManager.OnCreateBoardSuccess += HandleCreateBoardSuccess;
				PinterestManager.OnCreateBoardFail += HandleCreateBoardFail;
				PinterestManager.CreateBoard(inputName, string.Empty);
				// Closes the create panel and clears input right away, before the request result
				// arrives.
				OnCancelPressed();
			}
			else
			{
				this.errorText.text = "ERROR! This board already existed. Please enter different name";
			}
		}
		else
		{
			this.errorText.text = "ERROR! Please enter the board name";
		}
	}

	bool IsValidName(string name)
	{
		bool valid = true;
		// check each element of listOfBoards and compare name
		for (int i = 0; i < pinInfo.listOfBoards.Count; i++)
		{
			// Exact, case-sensitive match, so names differing only in case are accepted.
			if (name == pinInfo.listOfBoards[i].name)
			{
				valid = false;
				break;
			}
		}
		return valid;
	}

	void HandleCreateBoardSuccess(string boardId, string boardName)
	{
		Debug.Log("New Board Created: " + boardId);
		Debug.Log("New Board Name: " + boardName);
		// create board object
		PinterestBoard newBoard = new PinterestBoard(boardId, boardName);

		// Put at the front of the manager's list rather than in A–Z order.
		PinterestManager.instance.userBoards.Insert(0, newBoard);

		// then create new pin to the newly created board
		PinterestManager.CreatePin(boardId, boardName);

		// then unsubscribe both delegates
		PinterestManager.OnCreateBoardSuccess -= HandleCreateBoardSuccess;
		PinterestManager.OnCreateBoardFail -= HandleCreateBoardFail;
		PopupManager.Instance.DismissPopup();
	}

	void HandleCreateBoardFail(string message)
	{
		// we need to show error message
		Debug.Log("Create Board Failed: " + message);
		PopupManager.Instance.Message("Error", "There was an error. Please try again");

		// then unsubscribe both delegates
		PinterestManager.OnCreateBoardSuccess -= HandleCreateBoardSuccess;
		PinterestManager.OnCreateBoardFail -= HandleCreateBoardFail;
		PopupManager.Instance.DismissPopup();
	}
	#endregion
	void OnDisable()
	{
		SafeSet.SetTexture(pinImage, null);
	}

	public class PinInfo
	{
		public string imageText;
		public string header;
		public Texture2D pinTex;
		public GenericButton.Data buttonData;
		public List<PinterestBoard> listOfBoards;
	}
}
