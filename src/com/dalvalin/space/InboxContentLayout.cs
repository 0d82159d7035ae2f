/*
 * Full view of one mail: the subject, body text split across labels at image markers, a reward
 * list built from the mail's transactions, and an optional web image sized for the view. SetData
 * fills everything, rebuilds the layout and enables vertical scrolling only when the content is
 * taller than the viewport. When the image loader reports a new image, the image is resized to its
 * aspect ratio and the layout is rebuilt again.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using System.Text;

namespace com.dalvalin.space {
  public class InboxContentLayout : MonoBehaviour {
    /// <summary>
    /// Format for offer timer labels; {0} receives the timer text.
    /// </summary>
    public const string kTimerString = "Limited Time Offer - <color=#045869FF>{0}</color>";

    // Public Inspector Properties
    public ImageLoader image;
    public UnityEngine.UI.Text subjectLabel;
   
    public UnityEngine.UI.Text youEarned;
    public List<UnityEngine.UI.Text> bodyLabels;
    public List<UnityEngine.UI.Text> rewardLabels;
    public GameObject rewardGroup;
    public GameObject imageGroup;
    public UnityEngine.UI.ScrollRect scrollRect;
    public UnityEngine.UI.Button imageButton;

    // Private Properties
    protected MailData mData;
    [HideInInspector]
    public InboxPanel inboxPanel;
   
    private void Awake() {
      if (image != null) {
        image.OnImageChanged += HandleOnImageLoaded;
      }
    }

    private void OnDestroy() {
      if (image != null) {
        image.OnImageChanged -= HandleOnImageLoaded;
      }
    }

    public virtual void SetData(object o) {
        mData = o as MailData;

        if (mData == null) {
            Debug.LogError("no message Data");
            return;
        }

        StringBuilder sb = new StringBuilder(mData.content);
        // Bracketed placeholders become single private-use characters before splitting.
        sb.Replace("[diamond icon]", "\uE024");
        sb.Replace("[key icon]", "\uE400");
        sb.Replace("[cash icon]", "\uE020");

        // The split count caps the parts at the label count, so the last label keeps the remainder
        // along with any further markers: with 2 labels, "a[image]b[image]c" gives "a" and
        // "b[image]c". Labels with no part are hidden.
        string[] strings = sb.ToString().Split(new string[] {"[image]"}, bodyLabels.Count, System.StringSplitOptions.None);
        SafeSet.SetText(subjectLabel, mData.subject);

        for (int i=0; i < bodyLabels.Count; i++) {
            SafeSet.SafeSetActive(bodyLabels[i], i < strings.Length);
            if (!bodyLabels[i].gameObject.activeSelf) continue;
            SafeSet.SetText(bodyLabels[i], strings[i].ToString());
        }
        SetRewardGroup();
        SetImageGroup();

      if (imageButton != null) {
        // The image button reacts only when the mail has a link.
        imageButton.enabled = mData.link != null;
      }

      // The rebuild comes first so the content height compared below is current.
      LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
      scrollRect.vertical = scrollRect.content.rect.height > scrollRect.viewport.rect.height;
    }

    private void SetImageGroup() {
      // The last four characters are taken as the extension and the chosen size is inserted before
      // them, so "pic.png" at size 512 becomes "pic_512.png". Names of four characters or fewer
      // show no image.
      bool active = !string.IsNullOrEmpty(mData.image) && mData.image.Length > 4;
      SafeSet.SafeSetActive(imageGroup, active);
      if (image != null && active) {
        this.image.gameObject.SetActive(active);
        int maxSize = Util.GetImageHeight(image.GetImageWidth(), Constants.INBOX_IMAGE_SIZES);
        string imageFile = mData.image.Insert(mData.image.Length - 4, "_" + maxSize);
        this.image.SetData(imageFile, DownloadType.WWW);
      }
    }

    public virtual void SetRewardGroup() {
        // we have no rewards at all for this mail
        if (mData.transaction == null || mData.transaction.Length == 0) {
            SafeSet.SafeSetActive(rewardGroup, false);
            return;
        }

        // Daily allowance and gift mails show the earned heading and use 36 point reward text
        // instead of 28.
        bool containsTitle = mData.MessageType == MailData.Type.daily_allowance || mData.MessageType == MailData.Type.gift;
        SafeSet.SafeSetActive(youEarned, containsTitle);

        int rewardCount = mData.transaction.Length;
        // Extra labels are cloned from the first one, which must exist, until each transaction has
        // a label; labels beyond the count are hidden.
        while (rewardLabels.Count < rewardCount) {
            var temp = Util.AddChild(rewardGroup, rewardLabels[0].gameObject).GetComponent<UnityEngine.UI.Text>();
            rewardLabels.Add(temp);
        }

        for (int x = 0; x < rewardLabels.Count; x++) {
            var lab = rewardLabels[x];
            SafeSet.SafeSetActive(lab, x < rewardCount);
            if (x >= rewardCount) continue;
            int mSize = containsTitle ? 36 : 28;
            lab.fontSize = mSize;
            SafeSet.SetTextTruncated(lab, GetRewardString(mData.transaction[x]));
        }

        SafeSet.SafeSetActive(rewardGroup, true);
    }

    public virtual void SetCurrencyLabel(UnityEngine.UI.Text label, int count, CurrencyCode code) {
      SafeSet.SafeSetActive(label, count > 0);
      if (count > 0) {
        SafeSet.SetText(label, TextFormat.Currency(count, code));
      }
    }

    /// <summary>
    /// Items show the furniture display name, or an empty string when the item id is unknown; other
    /// types show the formatted currency count.
    /// </summary>
    public String GetRewardString(TransactionItem t) {
        string reward = string.Empty;
        if (t.type == CurrencyCode.Item) {

            FurnitureData data = ItemManager.GetByItemID(t.item_id);
            if (data != null) {
                reward = data.displayName;
            }

        } else {
            reward = TextFormat.Currency(t.count_i, t.type);
        }

        return reward;
    }

    private void HandleOnImageLoaded() {
          // set the image width to match the texture's aspect ratio
        LayoutElement layoutElement = imageGroup.GetComponent<LayoutElement>();
        Texture2D texture = image.image.texture as Texture2D;
        if (texture != null) {
          // Width is the layout element's minimum height times width over height, so an 800 by 400
          // texture with min height 200 gets width 400.
          var viewport = new Vector2(texture.width, texture.height);
          var scale = viewport.x / viewport.y;
          image.image.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, layoutElement.minHeight * scale);
       
      }
     LayoutRebuilder.ForceRebuildLayoutImmediate(transform as RectTransform);

    }

    public void OnImagePressed() {
      if (inboxPanel != null) {
        inboxPanel.OnLinkPressed();
      }
    }
  }
}
