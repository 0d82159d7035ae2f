using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using MovementEffects;
using UnityEngine.UI;

namespace com.dalvalin.space
{
	/// <summary>
	/// A prefab to gather data about a design and build its image to share.
	/// Holds some information on the design (name, user name) and the preview room photo.
	/// <para>
	/// Also creates a list that displays the items from a design, based on <seealso cref="FurnitureGroup"/>.
	/// </para>
	/// </summary>
	public class DesignInfoImage : MonoBehaviour
	{
		/// <summary>
		/// The number of rows of furniture groups to display.
		/// </summary>
		private const float NumberOfRows = 3;

		/// <summary>
		/// The main photobooth image to use.
		/// </summary>
		public RawImage roomImage;

		/// <summary>
		/// The label to display the design title.
		/// </summary>
		public Text titleLabel;

		/// <summary>
		/// The label to display the user name.
		/// </summary>
		public Text userNameLabel;

		/// <summary>
		/// The label to display the design's score.
		/// </summary>
		public Text scoreLabel;

		/// <summary>
		/// The label to show the design's number of stars.
		/// </summary>
		public Text likesLabel;

		/// <summary>
		/// The grid to populate items into.
		/// </summary>
		public UIGrid itemGrid;

		/// <summary>
		/// The component that resizes the image layout.
		/// </summary>
		public ImageLayoutElement imageLayout;

		/// <summary>
		/// The vertical group to base the item grid off of.
		/// </summary>
		public VerticalLayoutGroup infoGroup;

		/// <summary>
		/// The layout element for the info group to set the height.
		/// </summary>
		public LayoutElement infoLayoutElement;

		/// <summary>
		/// The content group that holds the info and items, for rebuilding layout.
		/// </summary>
		public RectTransform contentGroup;

		/// <summary>
		/// The grid layout group that holds the furniture groups.
		/// </summary>
		public GridLayoutGroup gridLayoutGroup;

		/// <summary>
		/// The container for the top part of the image.
		/// </summary>
		public RectTransform topImageContainer;

		/// <summary>
		/// The prefab to use for creating a furniture group.
		/// </summary>
		public GameObject inventoryPrefab;

		/// <summary>
		/// The placeholder to add depending on the number of items in the image.
		/// </summary>
		public GameObject placeholderPrefab;

		/// <summary>
		/// Set by SetData; Refresh and PopulateItems assume it is not null.
		/// </summary>
		private EntryData mData;
		private int imageSize;

		/// <summary>
		/// The internal list of screen textures need to hold a reference count.
		/// </summary>
		private List<TextureWrapper> screenTextures = new List<TextureWrapper>();

		/// <summary>
		/// Raises the destroy event.
		/// Goes through screenTextures and decrements the reference counting of all textures.
		/// </summary>
		void OnDestroy()
		{
			foreach (TextureWrapper screenTexture in screenTextures)
			{
				screenTexture.referenceCount--;
				// Callbacks are cleared so a late download cannot write into the destroyed image.
				screenTexture.callback = null;
			}
		}

		public void SetData(object o)
		{
			mData = o as EntryData;

			if (mData == null)
			{
				Engine.log.LogInvalidArgument(GetType(), o, typeof(EntryData));
				return;
			}

			Refresh();
		}

		public void SetSize(object sizeObj)
		{
			// Throws if sizeObj is not a boxed int.
			int size = (int)(sizeObj as int?);
			imageSize = size;
		}

		/// <summary>
		/// Crafts the image out of existing prefabs.
		/// Populates all the fields and layout elements.
		/// </summary>
		private void Refresh()
		{
			ChallengeData challenge = ChallengeManager.Instance.GetChallengeByID (mData.challenge.id);

			// Image
			string url = mData.image_resize_url;
			
			if (!string.IsNullOrEmpty(url))
			{
				// The resize URL takes the size as its {0} placeholder, e.g. 750 fills it in as
				// 750.
				url = string.Format(url, imageSize);
			}
			
			TextureWrapper screenTexture = AssetManager.GetTexture(url, DownloadType.ServerRender);
			screenTexture.referenceCount ++;
			screenTextures.Add(screenTexture);
			
			if (screenTexture.texture != null)
			{
				roomImage.texture = screenTexture.texture;
			}
			else
			{
				// If the texture is still downloading, it is assigned when it arrives;
				// _WatchForReady waits on isPending for the same wrapper.
				screenTexture.callback = delegate( Texture tex ) {
					roomImage.texture = tex;
				};
			}
			
			// Text
			if (titleLabel != null)
			{
				titleLabel.SafeSetText(challenge.Title);
			}

			// Build item grid. Delayed to let texts and layouts settle.
			itemGrid.top = infoGroup.preferredHeight;
			// Zero delay pushes population to a later frame so text and layouts have settled
			// first.
			Timing.CallDelayed(0f, PopulateItems);
		}

		/// <summary>
		/// Wait until all the textures are loaded.
		/// Then force the layout to update. Wait one more frame.
		/// And now you're ready to be rendered.
		/// </summary>
		private IEnumerator<float> _WatchForReady()
		{
			bool someoneIsNotReady = true;

			while (someoneIsNotReady)
			{
				// Yields before checking, so at least one frame always passes.
				yield return 0;

				someoneIsNotReady = false;

				foreach (TextureWrapper texture in screenTextures)
				{
					if (texture.isPending)
					{
						someoneIsNotReady = true;
					}
				}
			}

			// Extra settle time after all textures arrive, before measuring.
			yield return Timing.WaitForSeconds(0.1f);

			// This renders the layout to the fullest.
			// Removing it causes scrolling issues.
			LayoutRebuilder.ForceRebuildLayoutImmediate(topImageContainer);
			LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)gridLayoutGroup.transform);

			// The render height is top section plus grid, measured only after both forced
			// rebuilds.
			float totalHeight = topImageContainer.rect.height + ((RectTransform)gridLayoutGroup.transform).rect.height;
			RenderPrefabToTexture.SetHeight(totalHeight);
			
			// Runs once all textures are ready and the height is set; PinterestShare pins from
			// this event.
			RenderPrefabToTexture.TriggerOnRenderReady();
		}

		/// <summary>
		/// Populates all items in the design.
		/// Determines the proper size for each one. Do this here because populating
		/// the prefab with layout values causes issues.
		/// Each furniture group is parsed and modified to remove visuals that are unnecessary.
		/// </summary>
		private void PopulateItems()
		{
			// Size grid based off prefab and # of columns.
			float cellWidth = (RenderPrefabToTexture.RenderCanvas.GetComponent<CanvasScaler>().referenceResolution.x / NumberOfRows);
			// Keeps the prefab's aspect; with a reference width of 1500 each cell is 500 wide.
			float inventoryRatio = (inventoryPrefab.transform as RectTransform).rect.height / (inventoryPrefab.transform as RectTransform).rect.width;

			// Set the cell size. Must do before setting parent transform since setting the height causes some weird offset issues.
			gridLayoutGroup.cellSize = new Vector2(cellWidth, cellWidth * inventoryRatio);

			var items = new List<FurnitureData>(); 
			var itemNameSet = new HashSet<int>(); 

			// Duplicate item ids are dropped so each piece shows once; unknown ids are skipped.
			foreach (var itemIndex in mData.items)
			{
				if (itemNameSet.Contains(itemIndex))
				{
					continue;
				}

				var data = ItemManager.GetByItemID(itemIndex);
				
				if (data != null)
				{
					items.Add(data);
					itemNameSet.Add(data.id);
				}
			}
			
			// Instantiate
			for (int i = 0; i < items.Count; i++)
			{
				var go = GameObject.Instantiate(inventoryPrefab) as GameObject;
				go.transform.SetParent(gridLayoutGroup.transform);
				go.transform.localScale = Vector3.one;

				// Setup data and remove unnecessary visuals for screenshot.
				go.SendMessage("SetData", items[i]);
				FurnitureGroup groupData = go.GetComponent<FurnitureGroup>();

				if (groupData != null)
				{
					groupData.iconImage.mFadeDuration = 0;
					groupData.inventoryBadge.gameObject.SetActive(false);

					groupData.priceLabel.enabled = false;
					groupData.nameLabel.color = Color.black;
					groupData.brandLabel.color = Color.black;

					// Icon wrappers are counted and watched too, so the render waits for icons as
					// well.
					groupData.iconImage.textureWrapper.referenceCount ++;
					screenTextures.Add(groupData.iconImage.textureWrapper);
				}

				var plus = go.GetComponent<InventoryItemButton>();
				if (plus != null)
				{
					plus.newIcon.SetActive(false);
					plus.prizeIcon.SetActive(false);
				}
			}

			// Add a placeholder depending on how many items we instantiated. The grid only supports
			// a number of rows, and doesn't put a placeholder in the first position (to the left) of a row.
			//
			// Because of this we need to check the number we instantiated and add something based on it.
			if (items.Count % NumberOfRows == 2) 
			{
				var go = GameObject.Instantiate(placeholderPrefab) as GameObject;
				go.transform.SetParent(gridLayoutGroup.transform);
				go.transform.localScale = Vector3.one;
			}
			else if (items.Count % NumberOfRows == 1)
			{
				// Two Placeholders
				var go = GameObject.Instantiate(placeholderPrefab) as GameObject;
				go.transform.SetParent(gridLayoutGroup.transform);
				go.transform.localScale = Vector3.one;
			
				// The Anchors are different in the prefab because the image can't be squished
				// Adjust RectTransform to recenter
				var go0Button = go.GetComponent<InventoryPlaceholderButton>();
				Vector2 position = go0Button.placeholderImage.rectTransform.anchoredPosition;
				// Moves the visible image half a cell right so it sits centred across the two
				// remaining cells.
				position.x += (go.transform as RectTransform).rect.width / 2f;
				go0Button.placeholderImage.rectTransform.anchoredPosition = position;

				// Second Placeholder (hidden image)
				var go1 = GameObject.Instantiate(placeholderPrefab) as GameObject;
				go1.transform.SetParent(gridLayoutGroup.transform);
				go1.transform.localScale = Vector3.one;

				var go1Button = go1.GetComponent<InventoryPlaceholderButton>();
				go1Button.placeholderImage.gameObject.SetActive(false);
			}
			else if (items.Count % NumberOfRows == 0)
			{
				// Technically you can have up to 3 design items in You Are Here.
				// When you have zero you can't fit any info in the second row.
				// Three Placeholders

				var go0 = GameObject.Instantiate(placeholderPrefab) as GameObject;
				// Hidden first cell keeps the visible placeholder out of the leftmost slot.
				go0.transform.SetParent(gridLayoutGroup.transform);
				go0.transform.localScale = Vector3.one;

				var go0Button = go0.GetComponent<InventoryPlaceholderButton>();
				go0Button.placeholderImage.gameObject.SetActive(false);
				
				// 1st actual. the third one will be last.
				var go1 = GameObject.Instantiate(placeholderPrefab) as GameObject;
				go1.transform.SetParent(gridLayoutGroup.transform);
				go1.transform.localScale = Vector3.one;
				
				// 3rd, hidden
				var go2 = GameObject.Instantiate(placeholderPrefab) as GameObject;
				go2.transform.SetParent(gridLayoutGroup.transform);
				go2.transform.localScale = Vector3.one;

				var go2Button = go2.GetComponent<InventoryPlaceholderButton>();
				go2Button.placeholderImage.gameObject.SetActive(false);
			}

			// Rebuild layout once again since we added the grid.
			LayoutRebuilder.ForceRebuildLayoutImmediate(contentGroup);
			
			// Watch for the textures to be ready for processing.
			Timing.RunCoroutine(_WatchForReady().CancelWith(gameObject));
		}
	}
}
