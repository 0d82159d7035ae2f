/*
 * Holds read-only UI text templates with composite-format placeholders such as {0} and {1}, used
 * together with string.Format-style calls.
 */
using UnityEngine;

/// <summary>
/// Defines some common strings that show up around the game
/// </summary>
public class LocStrings : MonoBehaviour
{
	/// <summary>
	/// {0} is the number of entries needed and {1} the total.
	/// </summary>
	public static readonly string SeriesPrizeString = "Enter {0} out of {1} to earn Series Prize";
	public static readonly string SeriesDesignInfo = "Series {0} - Event - {1}";
	public static readonly string TotalValue = "A \uE024 {0} Total Value";
	public static readonly string ItemsInDesign = "ITEMS IN THIS DESIGN";
	public static readonly string RoomDesignValue = "Room Design Value \uE040{0}";
	public static readonly string CashRewardEarned = "You have earned \uE020{0}";
	public static readonly string ResultsTimeRemaining = "Results will be ready in {0}.";
}
