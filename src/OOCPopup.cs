/*
 * Out-of-currency popup for a Transaction that the wallet cannot cover. SetData finds the first
 * cost the wallet falls short on. SetMissingTransactionItem then decides between two groups: the
 * conversion group, when diamonds on hand can buy the missing currency, or the IAP group, filled
 * with suggested store items, when the player must buy diamonds first. Both paths end by retrying
 * the original transaction through UserManager.TryPurchase. Its OnFinished handler dismisses the
 * popup on success, or clears the pending state and spinner on failure. isPending blocks button
 * presses and exit while a purchase or conversion is in flight, and spinner refers to whichever
 * spinner the current action started.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using com.dalvalin.space;

public class OOCPopup : PopupBase
{
    /// <summary>
    /// Each {0} takes a currency code name: upper-cased in the header, lower-cased in buyMoreLabel,
    /// and unchanged in remainingLabel.
    /// </summary>
    const string kOutOfCurrency = "NOT ENOUGH {0}";

    const string kBuyMore = "Buy more {0} to complete this purchase";
    const string kMissing = "You are missing";
    const string kRemaining = "Buy the remaining {0} for";
    const string kNeedMoreKeys = "You need more {0} to enter this challenge";
    const string kNeedMoreCurrency = "You need more {0} to complete this purchase";

    public Text header;
    public Text buyMoreLabel;
    public Text missingLabel;
    public Text remainingLabel;

    public Text missingAmountLabel;
    public Text remainingAmountLabel;

    public GameObject footnoteLabel;

    public ImageLoader currencyImage;

    public GameObject storeItemPrefab;

    public Button buyButton;
    public Button toVotingButton;


    public RectTransform itemGrid;

    public RectTransform conversionGroup;
    public RectTransform IAPGroup;

    /// <summary>
    /// Pool of spawned store buttons reused across SetupCurrencyScroll calls; it only grows, and
    /// surplus buttons are hidden.
    /// </summary>
    private List<StoreButton> suggestedItems = new List<StoreButton>();

    public GameObject endBlock;
    public CanvasGroupFade conversionSpinner;
    /// <summary>
    /// Spinner of the action in progress, either conversionSpinner or the pressed store button's
    /// spinner; Finish and the failure branch turn it off.
    /// </summary>
    private CanvasGroupFade spinner;

    //data
    private TransactionItem mFailedTransaction;
    /// <summary>
    /// Transaction that lacked funds; it is retried after a purchase or conversion and cancelled on
    /// exit.
    /// </summary>
    private Transaction mTransactionData;

    //state
    private bool isPending;

    void OnEnable()
    {
        // Puts the conversion spinner into its off state each time the popup is enabled.
        conversionSpinner.SetState(false, true, 0);
    }

    public override void Awake()
    {
        base.Awake();
    }

    public override void SetData(object o)
    {
        mTransactionData = o as Transaction;

        // A non-Transaction argument leaves the popup unconfigured, and the rest of SetData does
        // not run.
        if (mTransactionData == null)
        {
            Debug.LogError("Data is null " + this);
            return;
        }

        // Only the first short cost is used, e.g. costs of 50 coins and 10 keys against a wallet
        // of 100 coins and 3 keys select the keys item.
        for (int i = 0; i < mTransactionData.costs.Count; ++i)
        {
            TransactionItem c = mTransactionData.costs[i];

            int div = UserManager.GetWalletValue(c.type);

            if (div < c.count_i)
            {
                SetMissingTransactionItem(c);
                break;
            }
        }

        // Added with += so other OnFinished subscribers stay. Success closes the popup; failure
        // keeps it open but clears isPending and turns off the active spinner, so the buttons
        // respond again.
        mTransactionData.OnFinished += t  =>
            {
                if (t.IsSuccess)
                {
                    Finish();
                    return;
                }
                else
                {
                    isPending = false;

                    if (spinner != null)
                    {
                        spinner.SetState(false, false, .4f);
                    }

                }
            };


    }

    private void SetMissingTransactionItem(TransactionItem fail)
    {
        mFailedTransaction = fail;

        // Worked example: a cost of 30 keys with 10 in the wallet gives missingAmount 20. At a
        // rate of 5 that is 100 diamonds. With 60 diamonds held, neededDiamonds becomes 40, so the
        // IAP group shows 40 diamonds. With 150 diamonds held it becomes -50, so the conversion
        // group shows 20 keys.
        int missingAmount = mFailedTransaction.count_i - UserManager.GetWalletValue(mFailedTransaction.type);
        int convRate = StoreManager.Instance.GetConversionRate(mFailedTransaction.type);
        int neededDiamonds = missingAmount * convRate;

        //if the currency isn't diamonds, add additional diamonds needed
        if (mFailedTransaction.type != CurrencyCode.Diamonds)
        {
            neededDiamonds -= UserManager.GetWalletValue(CurrencyCode.Diamonds);
        }

        // Conversion is offered only when the short currency is not diamonds and the diamonds held
        // cover the whole conversion cost.
        bool needDiamonds = mFailedTransaction.type == CurrencyCode.Diamonds || neededDiamonds > 0;

        SafeSet.SafeSetActive(conversionGroup.gameObject, !needDiamonds);
        SafeSet.SafeSetActive(IAPGroup.gameObject, needDiamonds);

        // neededDiamonds is the diamond shortfall, used to pick store items big enough to cover
        // it.
        SetupCurrencyScroll(needDiamonds, neededDiamonds);

        CurrencyCode ccode = mFailedTransaction.type;

        SafeSet.SetText(missingLabel, kMissing);

        if (needDiamonds)
        {
            SafeSet.SetText(missingAmountLabel, TextFormat.Currency(neededDiamonds, CurrencyCode.Diamonds));
        }
        else
        {
            SafeSet.SetText(missingAmountLabel, TextFormat.Currency(missingAmount, ccode));
        }

        SafeSet.SetText(remainingLabel, string.Format(kRemaining, ccode.ToString()));
        // The conversion price is the full diamond cost (missingAmount * convRate), not the
        // shortfall left after diamonds already held.
        SafeSet.SetText(remainingAmountLabel, TextFormat.Currency(missingAmount * convRate, CurrencyCode.Diamonds));

        string sprName = StoreManager.Instance.StoreIconKey(ccode);

        currencyImage.SetData(sprName, DownloadType.WWW);
        SafeSet.SetText(header, string.Format(kOutOfCurrency, ccode.ToString().ToUpper()));


        // Must run after remainingLabel and remainingAmountLabel are filled, because the keys case
        // appends the amount text to remainingLabel.
        SetBuyText(ccode);

    }

    private void SetBuyText(CurrencyCode currencyCode)
    {
        string t;

        if (currencyCode == CurrencyCode.Keys)
        {
            t = kNeedMoreKeys;
        }
        else if (currencyCode == CurrencyCode.Diamonds)
        {
            t = kBuyMore;
        }
        else
        {
            t = kNeedMoreCurrency;
        }

        SafeSet.SetText(buyMoreLabel, string.Format(t, currencyCode.ToString().ToLower()));

        // Only the keys case merges the amount into one label and shows the footnote and the
        // voting button; other currencies restore the separate amount label.
        if (currencyCode == CurrencyCode.Keys)
        {
            footnoteLabel.SetActive(true);

            //move keys amount next to keys value
            remainingLabel.text = remainingLabel.text + " " + remainingAmountLabel.text;
            remainingAmountLabel.gameObject.SetActive(false);

            toVotingButton.gameObject.SetActive(true);
        }
        else
        {
            footnoteLabel.SetActive(false);
            remainingAmountLabel.gameObject.SetActive(true);
            toVotingButton.gameObject.SetActive(false);
        }
    }


    /// <summary>
    /// Returns at once on the conversion path, where the IAP group holding the grid is hidden;
    /// missingAmount here is the diamond shortfall.
    /// </summary>
    private void SetupCurrencyScroll(bool needDiamonds, int missingAmount)
    {
        if (!needDiamonds)
        {
            return;
        }
        //eligible items: IAP items that are not bundles
        List<StoreData> eligibleData = StoreManager.Instance.GetAvailable(
            (x) => { return x.IsIAP && !x.IsBundle; }
        );

        //find all IAP items with reward >= missing amounts
        List<StoreData> suggData = eligibleData.FindAll((StoreData storeData) => { return storeData.MainReward.count_i >= missingAmount; });

        //no results found. default to last item if nothing is availabel
        if (suggData.Count == 0 && eligibleData.Count > 0)
        {
            // Every non-bundle IAP item whose main reward is at least the shortfall is suggested.
            // If none is large enough, only the last eligible item is offered, and with no
            // eligible items the list stays empty.
            suggData.Add(eligibleData[eligibleData.Count - 1]);
        }


        //populate with buttons for each data available
        for (int i = suggestedItems.Count; i < suggData.Count; ++i)
        {
            // Buttons are spawned only for slots beyond the existing pool, e.g. a pool of 2 and 3
            // suggestions spawns one more.
            suggestedItems.Add(Util.AddChild(itemGrid, storeItemPrefab).GetComponent<StoreButton>());

            suggestedItems[i].OnPressed = OnStoreButtonPressed;
        }

        for (int i = 0; i < suggestedItems.Count; ++i)
        {
            // Surplus pooled buttons are hidden rather than destroyed, and only visible ones get
            // new data.
            suggestedItems[i].gameObject.SetActive(i < suggData.Count);

            if (i < suggData.Count)
            {
                suggestedItems[i].SetData(suggData[i]);
            }
        }

        // endBlock is shown only for an odd count, e.g. 3 items, and is moved to the end of the
        // grid's children so it follows every button.
        SafeSet.SafeSetActive(endBlock, suggData.Count % 2 == 1);
        endBlock.transform.SetAsLastSibling();
    }

    /// <summary>
    /// Starts the IAP with three callbacks, each logged to the crash and analytics logs. On
    /// success, a non-diamond shortfall still needs converting, so ConvertFromDiamonds runs; a
    /// diamond shortfall is now covered, so the original transaction is retried. Fail and cancel
    /// clear isPending before calling OnExitPressed, which would otherwise return early, so the
    /// original transaction is cancelled and the popup closes.
    /// </summary>
    public void OOCPurchase(StoreData storeData)
    {
        Action success = () =>
            {
                CrashManager.Log("[OOCPopup] - OnSuccess() - ProductID: " + storeData.productID
                + " Uptime:" + Time.realtimeSinceStartup + " seconds");
                PixlogManager.Instance.LogIAPEvent("iap_event_completed", storeData.productID);

                if (mFailedTransaction.type != CurrencyCode.Diamonds)
                {
                    ConvertFromDiamonds();
                }
                else
                {
                    UserManager.TryPurchase(mTransactionData);
                }
            };

        Action fail = () =>
        {
            CrashManager.Log("[OOCPopup] - OnFail() - ProductID: " + storeData.productID);
            PixlogManager.Instance.LogIAPEvent("iap_event_error", storeData.productID);
            isPending = false;
            OnExitPressed();
            PopupManager.Instance.Message("PURCHASE ERROR",
                "There was an error, please try again later");
        };

        Action cancel = () =>
        {
            CrashManager.Log("[OOCPopup] - OnCancel() - ProductID: " + storeData.productID);
            PixlogManager.Instance.LogIAPEvent("iap_event_cancel", storeData.productID);
            isPending = false;
            OnExitPressed();
        };

        CrashManager.Log("[OOCPopup] - OOCPurchase() - ProductID: " + storeData.productID);
        PixlogManager.Instance.LogIAPEvent("iap_event_start", storeData.productID);
        StoreManager.Instance.TryPurchaseIAP(storeData, success, fail, cancel);
    }

    /// <summary>
    /// Builds a one-off transaction that spends diamonds for exactly the shortfall, recomputed from
    /// the current wallet, e.g. 20 missing keys at rate 5 cost 100 diamonds and reward 20 keys.
    /// Success retries the original transaction; failure cancels it and calls Finish.
    /// </summary>
    private void ConvertFromDiamonds()
    {
        int currencyHave = UserManager.GetWalletValue(mFailedTransaction.type);
        int failedVal = mFailedTransaction.count_i - currencyHave;

        TransactionItem diaCost = new TransactionItem(CurrencyCode.Diamonds, 2, failedVal * StoreManager.Instance.GetConversionRate(mFailedTransaction.type));

        TransactionItem newCurrency = new TransactionItem(mFailedTransaction.type, (int)mFailedTransaction.type, failedVal);

        Transaction conversionTransaction = new Transaction()
        {
            rewards = new List<TransactionItem>() { newCurrency },
            costs = new List<TransactionItem>() { diaCost }
        };

        conversionTransaction.OnFinished = (t) =>
            {
                if (t.IsSuccess)
                {
                    UserManager.TryPurchase(mTransactionData);
                }
                else
                {
                    mTransactionData.Cancel();
                    Finish();
                }
            };

        conversionTransaction.ServerValidation = TransactionUtilities.Validation.BuyConversion(conversionTransaction);

        // If the wallet cannot fund the conversion, all popups are dismissed, and the conversion
        // is still submitted afterwards.
        if (!UserManager.CheckFunds(conversionTransaction))
        {
            PopupManager.Instance.DismissAll();
        }
        UserManager.TryPurchase(conversionTransaction);
    }

    /// <summary>
    /// The isClosing and isPending guard stops a second tap from starting another conversion; the
    /// spinner is turned on by a coroutine on this popup.
    /// </summary>
    public void OnConversionButtonPressed()
    {
        if (isClosing || isPending)
        {
            return;
        }

        isPending = true;

        spinner = conversionSpinner;
        base.StartCoroutine(spinner.SetWithDelay(true, 1f));
        ConvertFromDiamonds();
    }

    /// <summary>
    /// This button is visible only in the keys case. OnExitPressed cancels the original transaction
    /// before every popup is dismissed and the screen changes.
    /// </summary>
    public void OnGoToVotingButtonPressed()
    {
        if (isPending)
        {
            return;
        }

        OnExitPressed();

        PopupManager.Instance.DismissAll();
        ScreenManager.Instance.Transition("VoteStartScreen");
    }

    /// <summary>
    /// Ignores presses while closing or pending, and presses on buttons without store data. The
    /// pressed button's own spinner becomes the one Finish later turns off.
    /// </summary>
    public void OnStoreButtonPressed(StoreButton storeButton)
    {
        if (isClosing || isPending)
        {
            return;
        }

        StoreData d = storeButton.GetData();

        if (d == null)
        {
            return;
        }

        isPending = true;

        spinner = storeButton.spinner;
        base.StartCoroutine(spinner.SetWithDelay(true, 1f));
        OOCPurchase(d);
    }

    /// <summary>
    /// Shared by a successful original transaction and a failed conversion: clears the pending
    /// state, turns off the current spinner, then asks PopupManager to dismiss this popup.
    /// </summary>
    private void Finish()
    {
        isPending = false;

        if (spinner != null)
        {
            spinner.SetState(false, false, .4f);
        }
        Dismiss();
    }

    public void Dismiss()
    {
        PopupManager.Instance.DismissPopup(this);
    }

    /// <summary>
    /// Exit is refused while a purchase or conversion is pending; otherwise the original
    /// transaction is cancelled before the base close logic runs.
    /// </summary>
    public override void OnExitPressed()
    {
        if (isPending)
        {
            return;
        }

        mTransactionData.Cancel();

        base.OnExitPressed();
    }
}
