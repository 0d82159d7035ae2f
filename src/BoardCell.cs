/*
 * Shows one Pinterest board as a scroll-list row. SetData fills in the name, a striped background
 * chosen by the board's order, and either the board image or the loader's default. GetSize widens
 * the row with the screen's aspect ratio. A press passes the board's id and name to
 * PinterestManager.CreatePin.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Board cell.
/// </summary>
public class BoardCell : UIRowBase 
{
	private PinterestBoard boardData;
	public Button button;
	public Text nameText;
	public com.dalvalin.space.ImageLoader boardImage;
	public Image cellImage;

	// Sizes.
	private float baseWidth = 344f;
	private float baseHeight = 70f;
	private float baseRatio = 0.667f;
	
	void  Start () 
	{
		// Clearing first leaves this press handler as the only runtime listener.
		button.onClick.RemoveAllListeners();
		button.onClick.AddListener(() => {
			OnBoardPressed();
		});
	}
	
	protected override void SetData (object o) 
	{
		boardData = o as PinterestBoard;
		nameText.text = boardData.name;

		// Even orders get a light grey (246/255 ≈ 0.965) and odd orders get white, so neighbouring
		// rows alternate.
		if (boardData.order % 2 == 0)
		{
			cellImage.color = new Color(246f/255f, 246f/255f, 246f/255f, 1f);
		}
		else
		{
			cellImage.color = new Color(1f, 1f, 1f, 1f);
		}
		
		// With no image URL, the loader shows its default texture instead.
		if (!string.IsNullOrEmpty(boardData.imageURL))
		{
			boardImage.SetData(boardData.imageURL, com.dalvalin.space.DownloadType.ServerRender);
		}
		else 
		{
			boardImage.image.SafeSetTexture(boardImage.defaultImage);
		}
	}

	void OnEnable()
	{
	}

	public override Vector2 GetSize(object o = null, com.dalvalin.space.UIScroll scroll = null)
	{
		// For example, a 1080x1920 screen gives a ratio of 0.5625 and a multiplier of about 0.843,
		// so the width is about 290 while the height stays 70.
		float ratio = (float)Screen.width / (float)Screen.height;
		float multiplier = ratio / baseRatio;

		Vector2 size = new Vector2(baseWidth* multiplier, baseHeight);

		return size;
	}

	protected override object GetData()
	{
		return boardData;
	}

	/// <summary>
	/// Raises the board pressed event.
	/// </summary>
	private void OnBoardPressed () 
	{
		com.dalvalin.space.PinterestManager.CreatePin(boardData.id, boardData.name);
	}
}
