/*
 * Badge that re-runs Refresh on challenge-viewed and game-loaded events, subscribing in Awake and
 * unsubscribing in OnDestroy; it keeps the base GetCount.
 */
using UnityEngine;

namespace com.dalvalin.space 
{
  public class ChallengeBadge : BadgeBase 
  {
  
    void Awake() 
    {
      EventManager.AddListener(GameEvent.OnViewChallenge, EventHandler);
      EventManager.AddListener(GameEvent.OnGameLoaded, EventHandler);
    }

    void OnDestroy()
    {
      EventManager.RemoveListener(GameEvent.OnViewChallenge, EventHandler);
      EventManager.RemoveListener(GameEvent.OnGameLoaded, EventHandler);
    }
  }
}
