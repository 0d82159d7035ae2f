/*
 * Shows the current challenge's requirements as one RequirementButton each, and redraws the list
 * whenever the room data raises OnDataChanged. Data comes either from SetData or, on enable, from
 * ChallengeManager.Instance. Both paths move the OnDataChanged subscription to the new room data
 * and then run HandleOnRoomDataChanged once. That handler grows the button list by cloning the
 * first button and hides buttons past the requirement count. It also switches the bubble info
 * labels and the title for the no-requirements case.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class RequirementsPanel : MonoBehaviour
{
    public RectTransform requirementsContainer;
    public Text titleLabel;
    public GameObject[] bubbleInfoLabels;
    public HorizontalLayoutGroup purpleBubbleGroup;
    /// <summary>
    /// The first entry is the template cloned for extra requirements, so the inspector list needs
    /// at least one button. The list only grows; surplus buttons are hidden, not removed.
    /// </summary>
    public List<RequirementButton> requirementButtons;
    private com.dalvalin.space.RoomData mRoomData;
    private com.dalvalin.space.ChallengeData mChallengeData;

    public void SetData(com.dalvalin.space.RoomData roomData, com.dalvalin.space.ChallengeData challengeData)
    {
        // Unsubscribing from the previous room data first stops the replaced object from calling
        // back into this panel.
        if (mRoomData != null)
        {
            mRoomData.OnDataChanged -= HandleOnRoomDataChanged;
        }
        mRoomData = roomData;
        mRoomData.OnDataChanged += HandleOnRoomDataChanged;

        mChallengeData = challengeData;

        requirementsContainer.gameObject.SetActive(challengeData.Requirements.Length > 0);

        HandleOnRoomDataChanged();
    }

    void OnDestroy()
    {
		if ( mRoomData != null )
            mRoomData.OnDataChanged -= HandleOnRoomDataChanged;
    }

    void OnEnable()
    {
        // With no ChallengeManager, the panel keeps whatever SetData last supplied.
        if (ChallengeManager.Instance == null)
        {
            return;
        } //ChallengeManager should be instatiated

        if (mRoomData != null)
            mRoomData.OnDataChanged -= HandleOnRoomDataChanged;
        mRoomData = ChallengeManager.Instance.RoomData;
        mRoomData.OnDataChanged += HandleOnRoomDataChanged;

        mChallengeData = ChallengeManager.Instance.CurrentChallenge;

        HandleOnRoomDataChanged();
    }

    private void HandleOnRoomDataChanged()
    {
        if (mChallengeData == null || mRoomData == null)
        {
            return;
        } //ChallengeData should not be null

        if (requirementButtons.Count < 1)
        {
            Debug.LogError("missing requirementButton in inspector");
            return;
        }

        var targetItemCount = mChallengeData.Requirements != null ? mChallengeData.Requirements.Length : 0;
        var hasNoRequirements = targetItemCount == 0;
        for (var labelIndex = 0; labelIndex < bubbleInfoLabels.Length; labelIndex++)
        {
            SafeSet.SafeSetActive(bubbleInfoLabels[labelIndex], hasNoRequirements);
        }
        if(purpleBubbleGroup != null)
            purpleBubbleGroup.padding.bottom = com.dalvalin.space.Engine.device.isTablet() ? 30 : 60;

        var startCountTracker = requirementButtons.Count;
        while (requirementButtons.Count < targetItemCount)
        {            
            var buttonGo = requirementsContainer.AddChild(requirementButtons[0].gameObject);
            requirementButtons.Add(buttonGo.GetComponent<RequirementButton>());
            startCountTracker++;
        }
        // Example: three requirements and five buttons shows buttons 0 to 2 with data and hides 3
        // and 4. Zero requirements hides every button and shows the bubble info labels instead.
        for (var btnIndex = 0; btnIndex < requirementButtons.Count; btnIndex++)
        {
            requirementButtons[btnIndex].gameObject.SetActive(btnIndex < targetItemCount);
            if (btnIndex < targetItemCount)
            {
                requirementButtons[btnIndex].SetData(mChallengeData.Requirements[btnIndex]);
            }
        }

        if (titleLabel != null)
        {
            titleLabel.text = targetItemCount <= 0 ? "BLUE BUBBLES ARE REQUIRED \nIN ORDER TO ENTER YOUR DESIGN. \nPURPLE BUBBLES ARE OPTIONAL." : "REQUIREMENTS FOR THIS CHALLENGE:" ;

            titleLabel.transform.parent.gameObject.SetActive(targetItemCount > 0);
        }
    }

}
