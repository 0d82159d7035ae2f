/*
 * Drives the tutorial flow from outside by simulating taps and clicks, using MEC coroutines that
 * yield float waits through Timing. NUFChallenge dismisses tutorial popups, taps decor icons whose
 * circle is active and runs a shared item-selection coroutine for each, finishes the challenge,
 * then clicks through the name-entry and reward popups. NUFVoting opens voting, keeps clicking
 * vote buttons while the vote screen stays active, then presses the tutorial cutout ring three
 * times to reach the room design screen. Both read object names from an AutomationParams instance,
 * and fixed waits between steps give the UI time to react.
 */
using System.Collections.Generic;
using MovementEffects;
using System;
using UnityEngine;
using Automation;
using UnityEngine.UI;
using com.dalvalin.space;



namespace Automation
{

public class AutomationNUF : MonoBehaviour
{
    /// <summary>
    /// Each component builds its own helpers. methods.FindGameobject is the presence check made
    /// before most GameObject.Find calls below.
    /// </summary>
    private AutomationMethods methods = new AutomationMethods();
    private AutomationParams AutoParam = new AutomationParams();
    private AutomationCoroutines AutoRoutines = new AutomationCoroutines();



    /// <summary>
    /// Must be started through Timing.RunCoroutine. If the tutorial object is absent, the coroutine
    /// ends after the first half-second wait.
    /// </summary>
    public IEnumerator<float> NUFChallenge()
    {

      yield return Timing.WaitForSeconds(.5f);

       if (methods.FindGameobject(AutoParam.tutorial))
       {

           GameObject tutorial = GameObject.Find(AutoParam.tutorial);                                       //Looking for Tutorial Object
           GameObject tutorialpopup = tutorial.GetComponentInChildren<TutorialPopup>().gameObject;          //Finding TutorialPopup Object and stores it's gameObject in a variable.
           TutorialPopup popups = tutorial.GetComponentInChildren<TutorialPopup>(true);                     //Looks for TutorialPopup within the Tutorial Object, including inactive ones.

         // The popup's button count caps the number of dismiss clicks, and the loop stops early
         // once the popup goes inactive. Example: with 3 buttons and a popup that closes after the
         // second click, two clicks happen and the third pass breaks.
         for (int i = 0; i < popups.buttons.Length; i++)
         {
           if (tutorialpopup.activeSelf)                                         //Checks if TutorialPopup is active. //It will move past any tutorial popups
           {
             // Each pass clicks the first GenericButton found under the tutorial, whether active
             // or not.
             GenericButton PopUpButtons = tutorial.GetComponentInChildren<GenericButton>(true);                //Looks for GenericButtons within the tutorial object, including inactive ones
             PopUpButtons.button.onClick.Invoke();
           }
           else
           {
             break;
           }
           yield return Timing.WaitForSeconds(.5f);                 //need to wait for other things to happen.
         }

           yield return Timing.WaitForSeconds(2f);
           Debug.Log("Found ButtonSpawner");

           GameObject ButtonSpawner = GameObject.Find(AutoParam.RoomDesignScreen);                //Loops through each one and looks for the required spawn item
           // The icon list is read once, so icons added later are not seen. SpawnerCount starts at
           // the array length and caps the number of taps.
           ButtonBase[] Spawners = ButtonSpawner.GetComponent<RoomDesignScreen>().decorIconContainer.GetComponentsInChildren<ButtonBase>();
           var SpawnerCount = Spawners.Length;
           DecorIcon SpawnerDecor = null;
           ButtonBase spawnerItemButtonBase = null;

           // Each pass clicks the first icon whose circle is active. If no active circle remains
           // while SpawnerCount is above zero, the loop stops.
           while (SpawnerCount >0)
           {
             bool tapped = false;
             foreach (var item in Spawners)                                                                          //loop thru Spawners array where the prefabs exist
             {
               SpawnerDecor =  item.GetComponent<DecorIcon>();
               // Every pass restarts the search from the first icon. An icon whose circle is still
               // active after its selection finishes would be tapped again on a later pass.
               if(SpawnerDecor.circle.activeSelf)
               {
                 spawnerItemButtonBase = item.GetComponent<ButtonBase>();
                 spawnerItemButtonBase.RaiseOnTapped();
                 spawnerItemButtonBase.RaiseOnRelease();
                 yield return Timing.WaitForSeconds(.8f);
                 // Waits for the item selection to complete before looking for the next icon, so
                 // selections never overlap.
                 yield return Timing.WaitUntilDone(Timing.RunCoroutine(AutoRoutines.ChooseRanItem_SelectItem(AutoParam.content,AutoParam.searchbar,AutoParam.buttongroup,AutoParam.container,AutoParam.buybutton,AutoParam.button0)));
                 SpawnerCount--;
                 tapped = true;
                 break;
               }
             }
             if (!tapped)
               break;
           }
           yield return Timing.WaitForSeconds(.5f);
           // Checks the popup object captured before the loop once more and dismisses it a single
           // time if it is active.
           if (tutorialpopup.activeSelf)
           {
             GenericButton PopUpButtons = tutorial.GetComponentInChildren<GenericButton>(true);                            //Looks for GenericButtons within the tutorial object, including inactive ones
             PopUpButtons.button.onClick.Invoke();
           }

           yield return Timing.WaitForSeconds(.5f);
           yield return Timing.WaitUntilDone(Timing.RunCoroutine(AutoRoutines.FinishChallenge(AutoParam.finishbutton,AutoParam.searchbar)));  //Finish challenge
           yield return Timing.WaitForSeconds(.8f);

           // The cutout is pressed only while a RoomDesignScreen object can be found.
           if(methods.FindGameobject("RoomDesignScreen"))
           {
             TutorialCutout test = tutorial.GetComponentInChildren<TutorialCutout>(true);
             test.OnButtonPressed();
           }
           yield return Timing.WaitForSeconds(.8f);

           if (methods.FindGameobject("Popups"))
           {
             GameObject PopUps = GameObject.Find("Popups");
             // Both popups are searched including inactive children, so they are found even when
             // hidden. The name entry is confirmed before the reward is closed.
             TutorialNameEntry NameEntrypopup = PopUps.GetComponentInChildren<TutorialNameEntry>(true);
             Debug.Log("Name entry object : " + NameEntrypopup.gameObject.name);
             GenericButton NamePopUpButton = NameEntrypopup.gameObject.GetComponentInChildren<GenericButton>(true);
             NamePopUpButton.button.onClick.Invoke();
             Debug.Log("Clicked name entry : " + NameEntrypopup.gameObject.name);
             yield return Timing.WaitForSeconds(.5f);

             TutorialReward TutorialRewardPopUp = PopUps.GetComponentInChildren<TutorialReward>(true);
             TutorialRewardPopUp.closeButton.onClick.Invoke();
             Debug.Log("Clicked continue : ");
             yield return Timing.WaitForSeconds(.5f);
           }
       }
    }

    /// <summary>
    /// The ring button is captured first and clicked only after ChallengeFeedScreen appears.
    /// Without a tutorial object, the flow starts at waiting for VoteStartScreen.
    /// </summary>
    public IEnumerator<float> NUFVoting()
    {
      if(methods.FindGameobject(AutoParam.tutorial))
      {
        GameObject tutorial = GameObject.Find(AutoParam.tutorial);
        TutorialCutout CutoutComponent = tutorial.GetComponentInChildren<TutorialCutout>();
        Button VoteNUF = CutoutComponent.ringGroup.gameObject.GetComponent<Button>();
        yield return Timing.WaitUntilTrue(() => methods.FindGameobject("ChallengeFeedScreen"));
        VoteNUF.onClick.Invoke();
      }

      yield return Timing.WaitUntilTrue(() => methods.FindGameobject("VoteStartScreen"));
      GameObject Screens = GameObject.Find("Screens");
      var voteStartScreen = Screens.GetComponentInChildren<VoteStartScreen>();
      yield return Timing.WaitForSeconds(.5f);

      voteStartScreen.OnVotePressed();

      yield return Timing.WaitUntilTrue(() => methods.FindGameobject("VoteScreen"));
      var voteScreen = Screens.GetComponentInChildren<VoteScreen>();
      string tmp = voteScreen.gameObject.name;
      Debug.LogError(tmp);

      // Every 6.2 seconds while the vote screen stays active, clicks the first VoteButton under
      // Screens if it carries a Button.
      while(voteScreen.gameObject.activeSelf)
      {
        VoteButton voteImage = Screens.GetComponentInChildren<VoteButton>();
        Button voteImageButton = voteImage.GetComponent<Button>();

        if (voteImageButton)
        {
            voteImageButton.onClick.Invoke();
        }
        yield return Timing.WaitForSeconds(6.2f);
      }

      Debug.LogError("Exited");
      yield return Timing.WaitUntilTrue(() => methods.FindGameobject("TutorialCutout"));
      GameObject tutorialObject = GameObject.Find(AutoParam.tutorial);
      TutorialCutout CutComponent = tutorialObject.GetComponentInChildren<TutorialCutout>();
      // CutComponent is fetched once. Each of the three clicks, 0.8 seconds apart, reads the ring
      // group's Button again, so each uses whatever ring group the cutout holds at that moment.
      Button HomeNUF = CutComponent.ringGroup.gameObject.GetComponent<Button>();
      Debug.LogError(HomeNUF.gameObject.name);
      yield return Timing.WaitForSeconds(.8f);
      HomeNUF.onClick.Invoke();

      yield return Timing.WaitForSeconds(.8f);
      Button enterButton = CutComponent.ringGroup.gameObject.GetComponent<Button>();
      enterButton.onClick.Invoke();

      yield return Timing.WaitForSeconds(.8f);
      Button enterchallengeButton = CutComponent.ringGroup.gameObject.GetComponent<Button>();
      enterchallengeButton.onClick.Invoke();

      // The coroutine completes once a RoomDesignScreen object is found.
      yield return Timing.WaitUntilTrue(() => methods.FindGameobject("RoomDesignScreen"));     //Locates room design screen
    }
}
}
