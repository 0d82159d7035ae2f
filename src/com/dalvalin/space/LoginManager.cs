/*
 * Runs server-sent actions after a successful login. The response's "actions" list is walked, and
 * each entry whose "method" names a handler in actionMap is passed to that handler.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace com.dalvalin.space {
public class LoginManager : MonoBehaviour {
  public static LoginManager Instance;
  Dictionary<string, Action<Dictionary<string,object>>> actionMap;

  public void Awake() {
    // Maps method names to handlers; entries with a missing or unknown method are skipped.
    actionMap = new Dictionary<string, Action<Dictionary<string, object>>>() {
      {"toaster", PushToaster},
    };

    // Subscribed here and removed in OnDestroy, so every live instance handles each login.
    EventManager.AddListener(GameEvent.OnLogin, HandleOnLogin);
  }

  public void OnDestroy() {
    EventManager.RemoveListener(GameEvent.OnLogin, HandleOnLogin);
  }

  void HandleOnLogin(object arg) {
    WebResponseData responseData = arg as WebResponseData;

    if (responseData == null || !responseData.success) {
      return;
    }

    PerformLoginActions(Util.GetList(responseData.data, "actions"));
  }

  void PerformLoginActions(List<object> actions) {
    if (actions == null) {
      return;
    }

    for (int i = 0; i < actions.Count; i++) { 
      var action = actions[i] as Dictionary<string, object>;

      if (action == null) {
        continue;
      }

     Action<Dictionary<string,object>> handler = GetHandler(action);

     if (handler != null) {
       handler(action);
     }
    }
  }

  Action<Dictionary<string,object>> GetHandler(Dictionary<string, object> actionData) {
    string method = Util.GetString(actionData, "method", string.Empty);

    Action<Dictionary<string,object>> act = null;

    if (actionMap.TryGetValue(method, out act)) {
      return act;
    } 

    return null;
  }

  static void PushToaster(Dictionary<string, object> data) {
    // Falls back to the GenericToaster layout when the entry gives none; the whole entry is passed
    // on as toaster data.
    string layout = Util.GetString(data, "layout", "GenericToaster");
    ToasterManager.PushToaster(layout, data);
  }
}
}
