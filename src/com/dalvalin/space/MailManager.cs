/*
 * Keeps a paged local copy of the user's mailbox and claims and deletes messages through
 * MailServices. FetchMail either reloads from the start or appends the next page, removes
 * duplicates of recently cached messages and tracks the unread count. Listeners learn of changes
 * through the static received, claimed and deleted events. ReadMail opens mail that is already
 * read at once; otherwise it claims the message on the server, grants its rewards and only then
 * opens it. One fetch at a time is allowed, and one claim or open message.
 */
using com.dalvalin.space;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace com.dalvalin.space {
  public class MailManager : MonoBehaviour {
    public static MailManager Instance;
    public List<MailData> inbox = new List<MailData> ();

    int mUnreadCount;
    bool mRetrievedAllMessages;
    bool mFetchMailPending;
    /// <summary>
    /// pendingMessage is set while a claim is in flight, and openMessage until CloseCurrent; while
    /// either is set, ReadMail ignores new requests.
    /// </summary>
    MailData pendingMessage;
    MailData openMessage;

    public static event Action<MailData> OnMailDeleted;
    public static event Action OnMailReceived;
    public static event Action<MailData> OnMailClaimed;

    void RaiseOnMailDeleted (MailData mailData) {
      if (OnMailDeleted != null) {
        OnMailDeleted (mailData);
      }
    }
    static void RaiseOnMailReceived () {
      if (OnMailReceived != null) {
        OnMailReceived ();
      }
    }
    static void RaiseOnMailClaimed (MailData mailData) {
      if (OnMailClaimed != null) {
        OnMailClaimed (mailData);
      }
    }

    bool MailIsOpen {
      get {
        return openMessage != null;
      }
    }
    public bool ClaimMailPending {
      get {
        return pendingMessage != null;
      }
    }
    public bool RetrievedAllMessages {
      get {
        return mRetrievedAllMessages;
      }
    }
    public int UnreadCount {
      get {
        return mUnreadCount;
      }
    }
    public bool FetchPending {
      get {
        return mFetchMailPending;
      }
    }
    public MailData PendingMessage {
      get {
        return pendingMessage;
      }
    }
    void Awake () {
      if (Instance != null) {
        Debug.LogError ("DUPLICATE MANAGER ERROR " + this);
        return;
      }
      Instance = this;

      FetchMail (true);
    }
    void OnDestroy () {
      if (Instance != this) {
        return;
      }
      Instance = null;
      OnMailReceived = null;
    }
    public void FetchMail (bool resetCache = true) {
      // A fetch already in flight makes this call do nothing, so callers cannot overlap pages.
      if (mFetchMailPending) {
        return;
      }
      mFetchMailPending = true;

      // A reset asks for messages from offset 0; otherwise paging continues after the messages
      // already held.
      int start = resetCache ? 0 : inbox.Count;
      start = Mathf.Max (start, 0);

      int fetchAmount = Util.GetInt (Engine.GameData.config, "CLIENT_FETCH_AMOUNT", 0);


      Action<WebResponseData> actionOnLoadComplete = delegate (WebResponseData webResponse) {
        // Cleared before the success check, so a failed request does not block later fetches.
        mFetchMailPending = false;


        if (!webResponse.success || webResponse.data == null) {
          return;
        }

        // The cache is dropped only once a reset response has arrived, so a failed reload keeps
        // the old inbox.
        if (resetCache) {
          inbox = new List<MailData> ();
          mRetrievedAllMessages = false;
          mUnreadCount = 0;
        }

        List<MailData> newMail = DeserializeInbox (webResponse.data);


        // Only the last fetchAmount times two messages are checked for duplicates: with 25 held
        // and fetchAmount 10, cacheSize is 5 and messages 5 to 24 are compared.
        int cacheSize = Mathf.Max ((inbox.Count - (fetchAmount * 2)), 0);
        // fetch some extra messages in case a message was deleted server-side.  
        var cachedMessages = inbox.GetRange (cacheSize, inbox.Count - cacheSize);

        // A page shorter than fetchAmount means the end was reached; a full page has its last
        // message dropped before appending.
        mRetrievedAllMessages = newMail.Count < fetchAmount;

        if (!mRetrievedAllMessages) {
          newMail.RemoveAt (newMail.Count - 1);
        }

        // Duplicates are found with List.Contains, which uses MailData's Equals.
        newMail.RemoveAll (mail => cachedMessages.Contains (mail));

        mUnreadCount += GetUnreadCount (newMail);
        inbox.AddRange (newMail);
        RaiseOnMailReceived ();
      };

      CrashManager.Log ("[MailManager] - FetchMail() resetCache" + resetCache + " Uptime:" + Time.realtimeSinceStartup + " seconds");
      MailServices.GetUserInbox (start, fetchAmount, actionOnLoadComplete);

    }
    /// <summary>
    /// Claims a gift, adds the rewards to your player, and opens the message's popup.
    /// </summary>
    /// <param name="mailData"></param>
    public void ReadMail (MailData mailData, Action<MailData> OnOpen) {
      if (pendingMessage != null || openMessage != null) {
        return;
      }

      if (mailData.is_read) {
        openMessage = mailData;
        if (OnOpen != null) {
          OnOpen (mailData);
        }
        return;
      }

      Action<WebResponseData> actionOnLoadComplete = delegate (WebResponseData claim) {
        // Cleared first, so a failed claim lets the user try again.
        pendingMessage = null;

        if (claim.success) {

          if (mailData.transaction != null) {
            // Item rewards are multiplied by this configured factor, applied to the result of
            // Clone; with no config value the factor is 0.
            int multiplier = Util.GetInt (Engine.GameData.config, "LIMITED_ITEM_USE_MULTIPLIER", 0);

            for (int i = 0; i < mailData.transaction.Length; i++) {
              TransactionItem newTransaction = mailData.transaction [i].Clone ();

              // these rewards are LIMITED_ITEM rewards so multiply them before rewarding. 
              if (newTransaction.type == CurrencyCode.Item) {
                newTransaction.count_i *= multiplier;
              }

              UserManager.Reward (newTransaction, false);
            }
          }
          if (mailData.result != null) {
            mailData.result.firstViewing = true;
          }
          openMessage = mailData;
          mailData.is_read = true; // for convenience. 
          // The read flag and unread count are updated locally rather than by fetching again.
          mUnreadCount--;
          RaiseOnMailClaimed(mailData);
          if (OnOpen != null) {
            OnOpen (mailData);
          }
        } else {
          // A failed claim raises the claimed event with null, so listeners can tell failure from
          // success.
          RaiseOnMailClaimed(null);
        }

      };
      pendingMessage = mailData;
      MailServices.ClaimUserMessage (mailData.id, actionOnLoadComplete);

    }
    public void DeleteMail (MailData mailData) {
      if (mailData == null)
        return;
      Action<WebResponseData> actionOnLoadComplete = delegate (WebResponseData responseData) {
        DeleteMailCallback (mailData, responseData);
      };
      MailServices.DeleteMessage (mailData.id, actionOnLoadComplete);
    }
    void DeleteMailCallback (MailData mailData, WebResponseData response) {
      if (!response.success) {
        Debug.LogError ("Delete failed");
        Debug.LogError (response.originaljson);
        return;
      }
      for (int i = 0; i < inbox.Count; i++) {
        if (inbox [i].id != mailData.id)
          continue;
        // The loop stops at the first id match; Remove is then called with the passed object
        // itself.
        inbox.Remove (mailData);
        break;
      }
      // Listeners are told of the deletion even if no inbox entry matched the id.
      RaiseOnMailDeleted (mailData);
    }

    static void AddFakeMail (ChallengeData challengeData) {
      Instance.inbox.Insert (0, GenerateMailFromChallenge (challengeData));
    }

    /// <summary>
    /// Builds an unread results message from the challenge's title and prizes, stamped with the
    /// current time, and inserts it at the top of the inbox.
    /// </summary>
    static MailData GenerateMailFromChallenge (ChallengeData challengeData) {
      MailData result = new MailData ();
      result.subject = challengeData.Title + " Results are in!";
      result.from_id = "Design Home";
      result.message_type = "event_results";
      result.transaction = new TransactionItem [challengeData.Prizes.Length];

      for (int i = 0; i < challengeData.Prizes.Length; i++) {
        result.transaction [i] = challengeData.Prizes [i].Transaction;
      }
      result.is_read = false;
      result.sent_ts = CSTime.Now;

      Instance.inbox.Insert (0, result);
      return result;
    }

    int GetUnreadCount (List<MailData> list) {
      int count = 0;
      for (int i = 0, imax = list.Count; i < imax; i++) {
        if (list [i].is_read == false) {
          count++;
        }
      }
      return count;
    }

    public void CloseCurrent () {
      openMessage = null;
    }


    /// <summary>
    /// Each entry of the response's inbox list becomes a MailData; a missing list yields an empty
    /// result.
    /// </summary>
    List<MailData> DeserializeInbox (Dictionary<string, object> dict) {
      List<object> newInbox = Util.GetList (dict, "inbox");
      List<MailData> list = new List<MailData> ();
      if (newInbox != null) {
        for (int i = 0; i < newInbox.Count; i++) {
          MailData data = new MailData (newInbox [i] as Dictionary<string, object>);
          list.Add (data);
        }
      }

      return list;
    }
  }
}
