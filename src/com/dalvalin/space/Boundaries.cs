namespace com.dalvalin.space
{
    /// <summary>
    /// The screen edge or overlay a decor icon overlaps; Bot and Side say which part of the
    /// overlay is hit.
    /// </summary>
    public enum Boundaries
    {
        None,
        Left,
        Right,
        Top,
        Bottom,
        UndoRedo,
        UndoRedoBot,
        UndoRedoSide,
        ToggleButton,
        ToggleButtonBot,
        ToggleButtonSide
    }
}
