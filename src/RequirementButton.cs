using UnityEngine;
using UnityEngine.UI;
using com.dalvalin.space;

/// <summary>
/// One requirement of the current challenge: its description, checked once the room meets it,
/// counting previewed items. Pressing it raises ChallengeManager.OnRequirementButtonPressed.
/// </summary>
public class RequirementButton : MonoBehaviour
{
    public Button button;
    public Text label;
    public GameObject checkmark;

    private RuleData mData;

    void Awake()
    {
        button.onClick.AddListener(() => ChallengeManager.RaiseOnRequirementButtonPressed(mData));
    }

    public void SetData(int ruleId)
    {
        mData = ChallengeManager.Instance.GetRuleByID(ruleId);
        SafeSet.SetText(label, Util.CapitalizeFirstLetter(mData.desc));
        SafeSet.SafeSetActive(checkmark, IsChecked());
    }

    public RuleData GetData()
    {
        return mData;
    }

    public bool IsChecked()
    {
        return RuleEvaluation.Check(ChallengeManager.Instance.RoomData, mData, true);
    }
}
