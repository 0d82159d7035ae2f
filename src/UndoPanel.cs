/*
 * Drives the undo and redo buttons of the room design screen and replays undo events back into the
 * UI. ConfigureUIElements decides whether undo is shown, then subscribes to the undo service's
 * button-state and SelectItem events. RemoveUndoHandlers runs before subscribing, so repeated
 * configuration does not add handlers twice, and runs again on destroy. Button-state callbacks
 * toggle interactivity, label alpha and shadow, and play a scale bounce when a button becomes
 * enabled. SelectItem callbacks are dispatched by event type, either to reselect spawner, item and
 * borrowed friend or to restore search filters.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class UndoPanel : MonoBehaviour
{
    public GameObject hoveringPanel;
    public MultiImageButton undoButton;
    public Text undoButtonText, undoButtonText2;
    public GameObject undoButtonShadow;
    public MultiImageButton redoButton;
    public Text redoButtonText, redoButtonText2;
    public GameObject redoButtonShadow;
    public RoomDesignScreen roomDesignScreen;
    public bool showUndo = false;

    public void ConfigureUIElements()
    {
        // An OverrideUndo PlayerPrefs key takes precedence over the FEATURE_UNDO config flag: a
        // stored 1 shows undo and any other stored value hides it.
        showUndo = PlayerPrefs.HasKey("OverrideUndo") ? PlayerPrefs.GetInt("OverrideUndo") == 1 : Util.GetBool(com.dalvalin.space.Engine.GameData.config, "FEATURE_UNDO");
        // Challenges for which IsChallengeNUF returns true hide undo whatever the override says.
        if (ChallengeManager.Instance.CurrentChallenge != null && com.dalvalin.space.ChallengeUtilities.IsChallengeNUF(ChallengeManager.Instance.CurrentChallenge)) showUndo = false;
        bool showBonus = Util.GetBool(com.dalvalin.space.Engine.GameData.config, "FEATURE_BONUSES");
        SafeSet.SafeSetActive(undoButton.gameObject, showUndo);
        SafeSet.SafeSetActive(redoButton.gameObject, showUndo);

        RemoveUndoHandlers();
        if (showUndo)
        {
            ChallengeManager.Instance.undoService.UndoButtonEnabled += SetUndoButtonEnabledState;
            ChallengeManager.Instance.undoService.RedoButtonEnabled += SetRedoButtonEnabledState;
            ChallengeManager.Instance.undoService.SelectItem += OnUndoEvent;
            // This is called after the handlers are attached, so any state it reports reaches them
            // right away.
            ChallengeManager.Instance.undoService.RefreshVisualState();
        }
    }

    private void OnDestroy()
    {
        RemoveUndoHandlers();
    }

    private void RemoveUndoHandlers()
    {
        // The guard lets this run during teardown, when the manager or its undo service may
        // already be gone.
        if (ChallengeManager.Instance == null || ChallengeManager.Instance.undoService == null)
            return;
        ChallengeManager.Instance.undoService.UndoButtonEnabled -= SetUndoButtonEnabledState;
        ChallengeManager.Instance.undoService.RedoButtonEnabled -= SetRedoButtonEnabledState;
        ChallengeManager.Instance.undoService.SelectItem -= OnUndoEvent;
    }

    private void SetUndoButtonEnabledState(bool enabled)
    {
		// The bounce plays only on a disabled-to-enabled change. It is keyed by the tag
		// UndoBounceAnim, and CancelWith(gameObject) ties the coroutine to this panel's object.
		if ( enabled && !undoButton.interactable )
		{
            MovementEffects.Timing.RunCoroutineSingleton(_BounceTransform(undoButton.transform, 15.0f, 1.2f).CancelWith(gameObject), "UndoBounceAnim", true);
		}
		
        undoButton.interactable = enabled;
        undoButton.targetGraphic.raycastTarget = enabled;
        Color colorCopy = undoButtonText.color;
        // A disabled button hides both labels by setting alpha to zero while keeping their RGB
        // colour.
        colorCopy.a = enabled ? 1.0f : 0.0f;
        undoButtonText.color = colorCopy;
        undoButtonText2.color = colorCopy;
        undoButtonShadow.SetActive(enabled);
    }

    private void SetRedoButtonEnabledState(bool enabled)
    {
		if ( enabled && !redoButton.interactable )
		{
            MovementEffects.Timing.RunCoroutineSingleton(_BounceTransform(redoButton.transform, 15.0f, 1.2f).CancelWith(gameObject), "RedoBounceAnim", true);
		}

        redoButton.interactable = enabled;
        redoButton.targetGraphic.raycastTarget = enabled;
        Color colorCopy = redoButtonText.color;
        colorCopy.a = enabled ? 1.0f : 0.0f;
        redoButtonText.color = colorCopy;
        redoButtonText2.color = colorCopy;
        redoButtonShadow.SetActive(enabled);
    }
    
    /// <summary>
    /// Scales the transform up to amplitude, then undershoots, then settles at one. Each stage
    /// lerps by speed * DeltaTime per frame until the squared magnitudes are within a shrinking
    /// tolerance. With amplitude 1.2 the undershoot target is 1 - 0.2 * 0.5 = 0.9, so the scale
    /// runs 1, 1.2, 0.9, 1.
    /// </summary>
    IEnumerator<float> _BounceTransform(Transform objTransform, float speed, float amplitude)
    {
        Vector3 target = Vector3.one * amplitude;

        // Squared magnitudes are compared: a uniform scale of 1.2 gives 3 * 1.44 = 4.32, and this
        // stage ends once the live value is within 0.1 of that.
        while (ValuesAreNotClose(objTransform.localScale.sqrMagnitude, target.sqrMagnitude, 0.1f))
        {
            objTransform.localScale = Vector3.Lerp(objTransform.localScale, target, speed * MovementEffects.Timing.DeltaTime);
            yield return 0;
        }

        target = Vector3.one * (1.0f - ((amplitude - 1.0f) * 0.5f));

        while (ValuesAreNotClose(objTransform.localScale.sqrMagnitude, target.sqrMagnitude, 0.04f))
        {
            objTransform.localScale = Vector3.Lerp(objTransform.localScale, target, speed * MovementEffects.Timing.DeltaTime);
            yield return 0;
        }

        target = Vector3.one;

        while (ValuesAreNotClose(objTransform.localScale.sqrMagnitude, target.sqrMagnitude, 0.01f))
        {
            objTransform.localScale = Vector3.Lerp(objTransform.localScale, Vector3.one, speed * MovementEffects.Timing.DeltaTime);
            yield return 0;
        }

        // The lerp stops within tolerance rather than at the target, so the scale is snapped to
        // exactly one.
        objTransform.localScale = Vector3.one;
    }

    /// <summary>
    /// Returns true while the values differ by at least tolerance. For example, 4.25 against 4.32
    /// with tolerance 0.1 returns false, which ends a bounce stage.
    /// </summary>
    private static bool ValuesAreNotClose(float value1, float value2, float tolerance)
    {
        if (value1 < value2)
        {
            return value1 + tolerance <= value2;
        }
        else
        {
            return value1 - tolerance >= value2;
        }
    }
    
    /// <summary>
    /// state is passed on as animateSelection for selection events and as goingForward for filter
    /// events.
    /// </summary>
    void OnUndoEvent(com.dalvalin.space.UndoService.UndoEvent undoEvent, bool state)
    {
        if (undoEvent == null)
            return;

        if (undoEvent is com.dalvalin.space.UndoService.SelectionEvent)
        {
            OnUndoSelectionEvent(undoEvent as com.dalvalin.space.UndoService.SelectionEvent, state);
        }
        else if (undoEvent is com.dalvalin.space.UndoService.FilterEvent)
        {
            OnUndoFilterEvent(undoEvent as com.dalvalin.space.UndoService.FilterEvent, state);
        }
        else
        {
            Debug.LogError("Unrecognized undo event type!");
        }
    }

    void OnUndoSelectionEvent(com.dalvalin.space.UndoService.SelectionEvent selection, bool animateSelection)
    {
        // RestorePreviewItem events only put the item back on the furniture grid and skip all the
        // reselection below.
        if (selection.SpecialHandling == com.dalvalin.space.UndoService.Handling.RestorePreviewItem)
        { //restore highlighted item to the furniture grid so the user can undo its removal
            ChallengeManager.Instance.RoomData.RestoreRemovedPreviewItem(selection.Spawner, selection.Item);
            return;
        }
        
        if (selection.Spawner != ChallengeManager.Instance.CurrentSpawner)
            ChallengeManager.Instance.SelectSpawner(selection.Spawner, true, false);
        ChallengeManager.Instance.SelectItem(selection.Item, false, false);

        // A null BorrowedUser clears the friend and closes the borrow panel. Otherwise the panel
        // is opened before the friend and the borrowed item are selected.
        if (selection.BorrowedUser == null)
        {
            ChallengeManager.Instance.SelectFriend(null);
            roomDesignScreen.mBorrowPanel.Close();
        }
        else
        {
            roomDesignScreen.mBorrowPanel.Open();
            ChallengeManager.Instance.SelectFriend(selection.BorrowedUser);
            ChallengeManager.Instance.SelectBorrowedItem(selection.Item, selection.BorrowedUser, false);
        }

        if (selection.Item != null && animateSelection)
        {
            roomDesignScreen.furnitureGrid.ScrollToDataAnimated(selection.Item, 48f, 0.5f, 3000f);
        }
    }

    void OnUndoFilterEvent(com.dalvalin.space.UndoService.FilterEvent filterEvent, bool goingForward)
    {
        // Checkmarks are cleared first because RestoreSeedList rebuilds the filter buttons, and
        // each rebuilt button is reattached to the filter menu through the callback.
        if (roomDesignScreen.searchBar.dropdown != null)
            roomDesignScreen.searchBar.dropdown.ClearCheckmarks();

        // Going forward applies the filters as they were after the change (FiltersEnd); going back
        // applies them as they were before it (FiltersStart).
        if (goingForward)
        {
            roomDesignScreen.searchBar.RestoreSeedList(filterEvent.FiltersEnd, (newButton) =>
            {
                roomDesignScreen.searchBar.AttachButtonToFilterMenu(newButton);
            });
        }
        else
        {
            roomDesignScreen.searchBar.RestoreSeedList(filterEvent.FiltersStart, (newButton) =>
            {
                roomDesignScreen.searchBar.AttachButtonToFilterMenu(newButton);
            });
        }
    }

    public void OnUndoPressed()
    {
        ChallengeManager.Instance.undoService.Undo();
    }
    public void OnRedoPressed()
    {
        ChallengeManager.Instance.undoService.Redo();
    }
}
