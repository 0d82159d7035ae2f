/*
 * Automates voting: it presses every VoteButton under the overlay, starts a vote from the start
 * screen, then, while the vote screen is active, presses the first VoteButton found under Screens
 * once per VotePanel, logging panels whose room image is missing.
 */
using System.Collections;
using System.Collections.Generic;
using MovementEffects;
using UnityEngine;
using UnityEngine.UI;
using com.dalvalin.space;

namespace Automation
{
    public class AutomationVoting : MonoBehaviour
    {

        private AutomationMethods methods = new AutomationMethods();

        public IEnumerator<float> Voting()
        {
            // Does nothing unless both the Screens and Overlay objects are present.
            if (methods.FindGameobject("Screens") && methods.FindGameobject("Overlay"))
            {
                GameObject canvasObject = GameObject.Find("Overlay");
                Transform[] vote = canvasObject.GetComponentsInChildren<Transform>();

                // Every transform named VoteButton under Overlay is clicked, with no wait between
                // clicks.
                foreach (var c in vote)
                {
                    if (c.name == "VoteButton")
                    {
                        c.GetComponent<Button>().onClick.Invoke();
                    }
                }
                yield return Timing.WaitUntilTrue(() => methods.FindGameobject("VoteStartScreen"));

                GameObject Screens = GameObject.Find("Screens");
                VoteStartScreen voteStartScreen = Screens.GetComponentInChildren<VoteStartScreen>();
                yield return Timing.WaitForSeconds(0.8f);
                voteStartScreen.OnVotePressed();

                yield return Timing.WaitUntilTrue(() => methods.FindGameobject("VoteScreen"));
                int count = 0;
                VoteScreen voteScreen = Screens.GetComponentInChildren<VoteScreen>();
                var tmp = voteScreen.gameObject.name;
                Debug.LogError(tmp);
                // The screen's active state is read again on every pass; the loop ends once the
                // vote screen is deactivated.
                while (voteScreen.gameObject.activeSelf)
                {
                    // Looked up again on each pass; only the first VoteButton found under Screens
                    // is clicked, once per panel.
                    VoteButton voteImage = Screens.GetComponentInChildren<VoteButton>();
                    Button voteImageButton = voteImage.GetComponent<Button>();
                    Transform[] votePanels = GameObject.Find("VotePanels").GetComponentsInChildren<Transform>();
                    foreach (Transform v in votePanels)
                    {
                        if (v.name == "VotePanel")
                        {
                            // A panel without a room image logs the texture key of its image
                            // loader; the vote is still cast.
                            if (v.GetComponent<VotePanel>().roomImage == null)
                            {
                                Debug.LogError("IMAGE NOT LOADING");
                                var ImageURL = v.GetComponentInChildren<ImageLoader>().textureWrapper.key;
                                Debug.LogError("Missing image URL : " + ImageURL);
                            }                               
                            

                            if (voteImageButton)
                            {
                                voteImageButton.onClick.Invoke();
                            }

                            // Counts votes across all panels. Each vote restarts voting from the
                            // start screen after 3.8 seconds while fewer than 50 votes are counted.
                            count++;
                            if (count < 50)
                            {
                                yield return Timing.WaitForSeconds(3.0f);
                                voteStartScreen.OnVotePressed();
                                yield return Timing.WaitForSeconds(0.8f);
                            }

                        }
                    }

                    // Waits one frame before checking the vote screen again.
                    yield return 0f;
                }
            }
        }
    }
}
