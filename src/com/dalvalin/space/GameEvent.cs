namespace com.dalvalin.space
{
    /// <summary>
    /// Keys of EventManager. TutorialManager parses step names from tutorialData into these, so
    /// renaming a value breaks the tutorial.
    /// </summary>
    public enum GameEvent
    {
        OnGameBooted,
        OnGameRestarting,
        OnGameLoadingEnded,
        OnGameLoaded,
        OnGamePaused,
        OnLogin,
        OnViewChallenge,
        OnItemPreviewed,
        OnInventoryChanged,
        OnPopupOpened,
        OnScreenChanged,
        OnSharingCompleted
    }
}
