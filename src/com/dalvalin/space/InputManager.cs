/*
 * Polled each frame as a BaseManager. A single new touch that is not over UI is raycast into the
 * scene to change the challenge's selected spawner. Escape goes to exactly one handler, in
 * priority order: a one-time override, the tutorial, the current popup, then the open screen.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.dalvalin.space
{
    public class InputManager : BaseManager {
        
		bool toggleDebug = false;
		bool shuffle = false;
        public Action backButtonOverride = null;

        public InputManager()
		{
		}

        public override void Update() {

			// A mouse click enters this block but fails the single-touch test, so only touches
			// reach the raycast.
			if (Input.touchCount > 0 || Input.GetMouseButtonDown(0)){
                if (!IsUIObstructingTouch() && Input.touchCount == 1){
    				if (Input.GetTouch(0).phase == TouchPhase.Began){
    					checkCollision(Input.GetTouch(0).position);
                    }
    			}
		    }
		    if (Input.GetKeyDown(KeyCode.Escape)) {
		         
		        if (backButtonOverride != null) {
                    backButtonOverride();
                    // Cleared after one use, so the override must be set again for each back press
                    // it should catch.
                    backButtonOverride = null;
                }
                else if (TutorialManager.CurrentStep != null) {
                    TutorialManager.Instance.RaiseOnBackPressed();
                }else if (PopupManager.PopupExists) {
                    PopupManager.Instance.CurrentPopup.OnExitPressed();
                } else {
                    ScreenManager.Instance.OnBackPressed();
                }
            }

        }
		
        void checkCollision(Vector3 position) {

            var amountAspectRatioCutOff = CanvasLayers.imageCrop / CanvasLayers.ratio;
            position = new Vector3(position.x, position.y - amountAspectRatioCutOff, position.z);
            
            if (!ChallengeManager.ChallengeIsActive) {
                return;
            }

            Ray ray = Engine.game.GetBlindCamera().ScreenPointToRay(position);
            RaycastHit hit;
            // A sphere cast of radius 0.08 also hits objects just beside the ray. An auto-loaded
            // spawner or a miss clears the spawner selection, and the current spawner clears its
            // item selection. Another spawner becomes selected. A hit on anything without an
            // occupied spawner changes nothing.
            bool hitPlane = Physics.SphereCast(ray, 0.08f, out hit);
            if (hitPlane) {
                GameObject go = hit.transform.gameObject;
                ObjectSpawnerBehavior objSpawner = go.GetComponentInParent<ObjectSpawnerBehavior>();
                if (objSpawner != null && objSpawner.HasObject) {
                    if (objSpawner.AutoLoaded) {
                        ChallengeManager.Instance.SelectSpawner(null, true);
                    } else if (objSpawner == ChallengeManager.Instance.CurrentSpawner) {
                        ChallengeManager.Instance.SelectItem(null, true);
                    } else {
                        ChallengeManager.Instance.SelectSpawner(objSpawner, true);
                    }
                    
                }
            } else {
                ChallengeManager.Instance.SelectSpawner(null, true);
            }
        }

        public bool GetSingleTouch(out Vector3 position)
        {
            // A touch takes priority over the mouse, and position is Vector3.zero whenever false
            // is returned.
            if (Input.touchCount == 1){
                if (Input.GetTouch(0).phase == TouchPhase.Began){
                    position = Input.GetTouch(0).position;
                    return true;
                }
            }
            if (Input.GetMouseButtonDown(0)) {
                position = Input.mousePosition;
                return true;
            }
            position = Vector3.zero;
            return false;
        }

        public bool IsUIObstructingTouch() {
            // Checks pointer ids 0 and 1 for the first two touches and the default id for the
            // mouse.
            return EventSystem.current.IsPointerOverGameObject(0)
                   || EventSystem.current.IsPointerOverGameObject(1)
				       || EventSystem.current.IsPointerOverGameObject();
        }
	}
}
