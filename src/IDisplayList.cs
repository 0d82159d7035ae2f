/// <summary>
/// The untyped view of DisplayList&lt;T&gt; that containers read rows from.
/// </summary>
public interface IDisplayList
{
	int Count { get; }
	object this[int i] { get; }
	void SetRow(UIRowBase row, int index);
	void Filter(object predicate);
	void Sort(object comparison);
}
