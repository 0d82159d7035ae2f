/*
 * Offer mail view that, after the base content, finds the store entry the mail links to. Its timer
 * label then shows purchased, finished, or a countdown refreshed every frame.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

namespace com.dalvalin.space {
  public class InboxOfferLayout : InboxContentLayout {
    public UnityEngine.UI.Text timerLabel;

    private StoreData storeData;

    public override void SetData(object o) {
      base.SetData(o);
      if (mData.link == null) return;

      List<StoreData> lst = StoreManager.Instance.GetAll(delegate(StoreData x) {
        return x.key == mData.link.destination;
      });
      // The link must match exactly one store entry; otherwise no timer is shown.
      if (lst.Count != 1) {
        Debug.LogError("store data not found " + mData.link.destination);
        storeData = null;
        return;
      }

      storeData = lst[0];
      bool expired = storeData.endTime < CSTime.Now;

      bool purchased = UserManager.GetPurchaseCount(storeData.key) > 0;
      if(purchased){
        SafeSet.SetText(timerLabel,string.Format(kTimerString,"Purchased"));
      } else if (expired) {
        SafeSet.SetText(timerLabel,string.Format(kTimerString,"Finished"));
      } else {
        StartCoroutine(UpdateTimer());
      }
    }

    private IEnumerator UpdateTimer() {
      while (true) {
        // On expiry or purchase the parent panel's link is refreshed and SetData reruns, which
        // writes the final label and ends this loop.
        if (storeData.endTime < CSTime.Now || UserManager.GetPurchaseCount(storeData.key) > 0) {
          InboxPanel panel = Util.FindComponentInParents<InboxPanel>(gameObject);
          if (panel != null) {
            panel.RefreshLink();
          }
          SetData(mData);
          yield break;
        }

        SafeSet.SetText(timerLabel, 
                        string.Format(kTimerString, TextFormat.TimeRemaining(storeData.endTime) + " Remaining"));
        yield return 0;
      }
    }
  }
}
