/// <summary>
/// Holds the delegate type for events that carry a UIRowBase row.
/// </summary>
public static class SerializedEvents
{
	public delegate void ObjectEvent(UIRowBase row);
}
