/*
 * Holds the GameObject names the automation coroutines look up, as public string fields with
 * defaults. Each user creates its own instance, so changing a value on one instance does not
 * affect another.
 */
using UnityEngine;

public class AutomationParams
{
    // Scene Info

    public string parameter;
    /// <summary>
    /// parameter, challengeItem and variable have no default and stay null until assigned.
    /// </summary>
    public string challengeItem;
    public string variable;
    public string tutorial = "Tutorial";
    public string tutorialpopup = "TutorialPopup";
    public string challengelayout = "ChallengeLayout";
    public string challengeinfopopup = "ChallengeInfoPopup";
    public string enterbutton = "EnterButton";
    public string content = "Content";
    public string searchbar = "SearchBar";
    public string infobutton = "InfoButton";
    public string buttongroup = "ButtonGroup";
    public string container = "Container";
    public string buybutton = "BuyButton";
    public string button0 = "Button0";
    public string finishbutton = "FinishButton";
    public string requirementbutton = "RequirementButton";
    public string submitbutton = "SubmitButton";
    public string continuebutton = "ContinueButton";
    /// <summary>
    /// Holds the same name as ChallengeFeedFirstHeader, so both fields find the same object.
    /// </summary>
    public string challengefeed = "ChallengeFeedFirstHeader";
    public string ChallengeFeedHeader = "ChallengeFeedHeader";
    public string ChallengeFeedFirstHeader = "ChallengeFeedFirstHeader";
    public string RoomDesignScreen = "RoomDesignScreen";
}
