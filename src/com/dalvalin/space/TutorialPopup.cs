using System;
using UnityEngine;
using UnityEngine.UI;

namespace com.dalvalin.space
{
    /// <summary>
    /// The tutorial's dialog box, which TutorialManager shows over the cutout highlighting what to
    /// press; pressing the cutout calls cutoutDelegate. TutorialManager, not PopupManager, owns it.
    /// Closing it also hides the cutout, unless persistDialog is still set once OnCloseFinished has
    /// run, as when another box follows.
    /// </summary>
    public class TutorialPopup : PopupBase
    {
        public TutorialCutout cutoutButton;
        public Text titleLabel;
        public Text bodyLabel;
        public GenericButton[] buttons;

        public Action cutoutDelegate;
        public bool persistDialog;

        private TutorialStep mData;

        /// <summary>
        /// Shows the step's text, and one button per data; the other buttons are hidden.
        /// </summary>
        public void SetData(TutorialStep step, GenericButton.Data[] buttonDatas)
        {
            mData = step;
            SafeSet.SetText(titleLabel, step.title);
            SafeSet.SetText(bodyLabel, step.text);
            for (int i = 0; i < buttons.Length; i++)
            {
                if (i < buttonDatas.Length)
                {
                    buttons[i].SetData(buttonDatas[i]);
                }
                else
                {
                    buttons[i].gameObject.SetActive(false);
                }
            }
        }

        public override object GetData()
        {
            return mData;
        }

        public GenericButton.Data CloseButtonData(string label)
        {
            return new GenericButton.Data(label, OnExitPressed);
        }

        /// <summary>
        /// Highlights target through the cutout and puts the box offset from it; without a target
        /// the box sits offset from the centre and nothing is highlighted.
        /// </summary>
        public void Follow(RectTransform target, Vector3 offset)
        {
            cutoutButton.Follow(target);
            if (target != null)
            {
                transform.position = target.position;
                transform.localPosition += offset;
            }
            else
            {
                transform.localPosition = offset;
            }
        }

        /// <summary>
        /// Closes the box after cutoutDelegate, unless the delegate has shown the next step's box.
        /// </summary>
        public void OnCutoutPressed()
        {
            TutorialStep step = mData;
            if (cutoutDelegate != null)
            {
                cutoutDelegate();
            }
            if (mData == step)
            {
                StartDismiss();
            }
        }

        public override void OnExitPressed()
        {
            StartDismiss();
        }

        public override void OnDismissEnded()
        {
            gameObject.SetActive(false);
            OnClose();
            if (OnCloseFinished != null)
            {
                OnCloseFinished();
            }
            if (!persistDialog)
            {
                TutorialManager.Instance.HideDialog();
            }
        }
    }
}
