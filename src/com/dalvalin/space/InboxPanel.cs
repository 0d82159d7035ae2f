/*
 * Shows one mail item. SetData fills the icon and sender, replaces any previous content with a
 * pooled instance of the layout prefab for the mail type, and refreshes the link row. The link
 * button dispatches on the link type to the store popup, to a screen transition with parsed
 * parameters, or to a web page. Opening and closing are animator-driven. Deactivating the object
 * runs OnDisable, which tells MailManager to close the current mail.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Layout = UnityEngine.UI.LayoutRebuilder;

namespace com.dalvalin.space
{
    public class InboxPanel : MonoBehaviour
    {
        private MailData                        mData;
        private Animator                        animator;
        private bool                            isClosing;
        private InboxContentLayout              content;

        /// <summary>
        /// Layout prefabs per mail type, loaded from Resources once in Awake; types missing from
        /// this map fall back to the message layout in SetData.
        /// </summary>
        private Dictionary<MailData.Type, GameObject> layouts;

        public ImageLoader                      icon;
        public Text                             senderLabel;
        public Text                             subjectLabel;
        public Text                             linkLabel;
        public RectTransform                    contentHolder;
        public GameObject                       linkGroup;

        public bool IsClosing
        {
            get { return isClosing; }
        }

        private void Awake()
        {
            animator = GetComponent<Animator>();

            layouts = new Dictionary<MailData.Type, GameObject>()
            {
                {
                    MailData.Type.message,
                    Resources.Load<GameObject>("UI/Prefabs/Layouts/MessageLayout")
                },
                {
                    MailData.Type.offer,
                    Resources.Load<GameObject>("UI/Prefabs/Layouts/OfferLayout")
                }
            };
        }

        private void OnEnable()
        {
            animator.Play("Open");

            // Reset on enable so a panel reused after StartDismiss reports itself as open again.
            isClosing = false;
        }

        private void OnDisable()
        {
            if (MailManager.Instance != null)
            {
                // The null check covers MailManager having no instance when the panel is disabled.
                MailManager.Instance.CloseCurrent();
            }
        }

        public void SetData(object o)
        {
            mData = o as MailData;

            if (mData == null)
            {
                Debug.LogError("no message Data");
                return;
            }

            icon.SetData(mData.IconString, DownloadType.Resources);
            SafeSet.SetText(senderLabel, mData.from_id);

            StringBuilder sb = new StringBuilder(mData.content);
            sb.Replace("[diamond icon]", "\uE024")
                .Replace("[key icon]", "\uE400")
                .Replace("[cash icon]", "\uE020");

            // The previous layout goes back to the pool before a new one is spawned, so repeated
            // SetData calls leave a single content child.
            if (content != null)
            {
                PoolManager.Remove(content.gameObject);
            }

            GameObject layoutPrefab = layouts[MailData.Type.message];

            if (layouts.ContainsKey(mData.MessageType))
            {
                layoutPrefab = layouts[mData.MessageType];
            }

            content = PoolManager.SpawnChild(contentHolder, layoutPrefab).GetComponent<InboxContentLayout>();
            content.inboxPanel = this;
            // The layout receives the raw argument, not the cast MailData.
            content.SetData(o);

            RefreshLink();

            // Forces an immediate layout pass so sizes match the new content within the same
            // frame.
            Layout.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
        }

        public void RefreshLink()
        {
            if (mData.link == null)
            {
                SafeSet.SafeSetActive(linkGroup, false);
                return;
            }

            SafeSet.SetText(linkLabel, mData.link.text);
            SafeSet.SafeSetActive(linkGroup, true);
        }

        public void OnLinkPressed()
        {
            if (mData.link == null)
            {
                return;
            }

            // The link type is matched case-insensitively; unrecognised types do nothing.
            switch (mData.link.type.ToLower())
            {
                case "iap":
                    GoToIAP(mData.link);
                    break;
                case "screen":
                    GoToScreen(mData.link);
                    break;
                case "web":
                    GoToWeb(mData.link);
                    break;
            }
        }

        public void GoToIAP(LinkData linkData)
        {
            PopupManager.Instance.QueuePopup(
                "StorePopup",
                popup => {
                    (popup as StorePopup).ScrollToKey(linkData.destination);
                });
        }

        public void GoToScreen(LinkData linkData)
        {
            if (string.IsNullOrEmpty(linkData.destination))
            {
                return;
            }

            // The destination is '#'-separated: a screen name followed by key/value pairs, e.g.
            // "VoteStartScreen#tab#2" transitions with { tab: ParseParam("2") }.
            string[] commands = linkData.destination.Split('#');
            string screenName = commands[0];
            Dictionary<string, object> parsedCommands = ParseCommands(commands);
            ScreenManager.Instance.Transition(screenName, parsedCommands);
        }

        private Dictionary<string, object> ParseCommands(string[] commands)
        {
            Dictionary<string, object> c = new Dictionary<string, object>();

            // Pairs start at index 1; a trailing key without a value is dropped, and a repeated
            // key makes Dictionary.Add throw.
            for (int i = 1; i + 1 < commands.Length; i += 2)
            {
                c.Add(
                    commands[i],
                    Util.ParseParam(commands[i + 1])
                    );
            }

            return c;
        }

        public void GoToWeb(LinkData linkData)
        {
            WebUtil.OpenWebPage(linkData.destination);
        }

        public void StartDismiss()
        {
            // Set before the animation starts, so IsClosing reads true while the close animation
            // plays.
            isClosing = true;

            if (animator != null)
            {
                animator.Play("Close");
            }
        }

        /// <summary>
        /// Deactivation runs OnDisable, which closes the current mail in MailManager.
        /// </summary>
        public void OnDismissEnded()
        {
            gameObject.SetActive(false);
        }
    }
}
