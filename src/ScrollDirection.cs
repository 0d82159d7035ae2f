/// <summary>
/// Scroll axes: vertical, horizontal or both, plus an Auto setting.
/// </summary>
public enum ScrollDirection { Vertical, Horizontal, Both, Auto }
