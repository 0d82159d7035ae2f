using UnityEngine;
using UnityEngine.UI;

public class HelpShiftBadge : BadgeBase
{
	public override int GetCount()
	{
		// Shows only when a HelpShiftManager exists; 10 always selects the pill background.
		if (com.dalvalin.space.HelpShiftManager.instance == null)
		{
			return 0;
		}
		// Always show the number in badge irrespective of what the count is.
		return 10;
	}
}
