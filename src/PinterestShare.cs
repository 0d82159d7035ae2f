using UnityEngine;

/// <summary>
/// Shares a design from the photo booth to Pinterest.
/// Creates a pin on a user's board with all the items from a design.
/// </summary>
public class PinterestShare : MonoBehaviour 
{
	/// <summary>
	/// The design info prefab to render.
	/// </summary>
	public GameObject designInfoImagePrefab;
	/// <summary>
	/// Set through SetData before the button is pressed; the render setup passes it straight on.
	/// </summary>
	private com.dalvalin.space.EntryData data;
	private int imageSize;

	/// <summary>
	/// The share button only shows when a PinterestManager instance exists at start.
	/// </summary>
	void Start () 
	{
		// Hide the button if Pinterest is not initialized.
		if (com.dalvalin.space.PinterestManager.instance != null)
		{
			this.gameObject.SetActive(true);
		}
		else 
		{
			this.gameObject.SetActive(false);
		}
	}

	public void SetData(com.dalvalin.space.EntryData data, int size)
	{
		this.data = data;
		imageSize = size;
	}
	
	/// <summary>
	/// When not yet authorized, the render is deferred until login succeeds, so the same picture is
	/// built on either path.
	/// </summary>
	public void OnButtonPressed ()
	{
		// Check whether Pinterest is authorized.
		if (com.dalvalin.space.PinterestManager.instance.IsAuthorized())
		{
			// Render the texture.
			PopupManager.Instance.OpenLoading(10);
			com.dalvalin.space.RenderPrefabToTexture.Setup(designInfoImagePrefab, data, 750, imageSize);
			// Subscribed after Setup; the handler unsubscribes itself once it has pinned, so each
			// press pins at most once.
			com.dalvalin.space.RenderPrefabToTexture.OnRenderReady += ShareToPinterestWhenReady;
		}
		else {
			// Listen for the authorization success.
			com.dalvalin.space.PinterestManager.OnPinterestLoginSuccess += CreateTextureThenShareToPinterest;
			com.dalvalin.space.PinterestManager.Login();
		}
	}
	
	/// <summary>
	/// Shares the image to pinterest when the render is ready.
	/// </summary>
	private void ShareToPinterestWhenReady () 
	{
		// Get the rendered texture.
		Texture2D finalImageTexture = com.dalvalin.space.RenderPrefabToTexture.Result;
		// The result is read before CleanUp so the texture reference survives the cleanup.
		com.dalvalin.space.RenderPrefabToTexture.CleanUp();

		// Encode to JPG.
		byte[] bytes = null;
		// A missing render still pins, with null bytes and a null texture.
		if (finalImageTexture != null)
		{
			bytes = finalImageTexture.EncodeToJPG(100);
		}

		// Pin.
		com.dalvalin.space.PinterestManager.PinItButton(
			"Created with Design Home!",
			bytes,
			data.pinterestUrl,
			finalImageTexture
		);
		
		// Unsubscribed only after pinning, so a second OnRenderReady during the pin call would run
		// this again.
		com.dalvalin.space.RenderPrefabToTexture.OnRenderReady -= ShareToPinterestWhenReady;
	}

	private void CreateTextureThenShareToPinterest ()
	{
		// Render the texture.
		PopupManager.Instance.OpenLoading(10);
		com.dalvalin.space.RenderPrefabToTexture.Setup(designInfoImagePrefab, data, 750, imageSize);
		com.dalvalin.space.RenderPrefabToTexture.OnRenderReady += ShareToPinterestWhenReady;
		// One-shot listener: removed here so a later login does not start another render.
		com.dalvalin.space.PinterestManager.OnPinterestLoginSuccess -= CreateTextureThenShareToPinterest;
	}
}
