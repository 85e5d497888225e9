/*
 * Keeps a static coin balance, spends and awards coins, and runs Google Play in-app purchases for
 * coin packs and content items. Server settings supply the product ids that are queried for
 * prices. Those prices go to a web-view store page, or are attached to content items. A store
 * selection from the web view starts a purchase. On success, coins are awarded and the product is
 * consumed. Every outcome ends in payFailed, which clears pending purchase data and hides the web
 * view a frame later. The static balance and callback are shared across all instances.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using System.Collections;

public class CurrencyManager : MonoBehaviour
{

  [NonSerialized]
  private static int _currentBalance = -1;

  [NonSerialized]
  public static Boo.Lang.ICallable _callback;
  private bool billingSupported;
  /// <summary>
  /// Built once in onSettingsFromServer; a non-null value blocks rebuilding on later settings
  /// messages.
  /// </summary>
  private String[] productIds;
  /// <summary>
  /// The pending fields describe the coin pack picked in the store; resetPendingVars restores their
  /// empty values.
  /// </summary>
  private String pendingProductId;
  private float pendingAmount;
  private String pendingCurrencyCode;
  private float pendingPrice;

  public CurrencyManager() {
    // -1 marks no pending purchase; onPurchaseSuccessful only awards coins when this differs from
    // -1.
    pendingAmount = -1;
  }

  /// <summary>
  /// Subscriptions are made here, before GoogleIAB.init, so billing support events raised during
  /// init are received.
  /// </summary>
  public virtual void Awake()
  {
    EventManager.subscribe("gotSettingsFromServer", this.onSettingsFromServer, this);
    EventManager.subscribe("currentBalance", this.onBalanceFromWeb, this);
    EventManager.subscribe("coinPackSelected", this.onStoreSelection, this);
    EventManager.subscribe("storeCanceled", this.payFailed, this);   // hack for webViewObject not informing us that transaction was cancelled - causes tutorial/replay to freeze

    GoogleIABManager.billingSupportedEvent += googleBillingSupported;
    GoogleIABManager.billingNotSupportedEvent += googleBillingUnsupported;
    GoogleIABManager.queryInventorySucceededEvent += onProductListReceivedEvent;
    GoogleIABManager.queryInventoryFailedEvent += onProductListRequestFailedEvent;
    GoogleIABManager.purchaseSucceededEvent += onPurchaseSuccessful;
    GoogleIABManager.purchaseFailedEvent += onPurchaseFailed;
    GoogleIABManager.consumePurchaseSucceededEvent += onConsumeSuccess;
    GoogleIABManager.consumePurchaseFailedEvent += onConsumeFailure;

    GoogleIAB.init("YOUR_GOOGLE_PLAY_PUBLIC_KEY");
  }

  /// <summary>
  /// Removes exactly the Google handlers added in Awake so callbacks don't reach a destroyed
  /// object.
  /// </summary>
  public virtual void OnDestroy()
  {
    GoogleIABManager.billingSupportedEvent -= googleBillingSupported;
    GoogleIABManager.billingNotSupportedEvent -= googleBillingUnsupported;
    GoogleIABManager.queryInventorySucceededEvent -= onProductListReceivedEvent;
    GoogleIABManager.queryInventoryFailedEvent -= onProductListRequestFailedEvent;
    GoogleIABManager.purchaseSucceededEvent -= onPurchaseSuccessful;
    GoogleIABManager.purchaseFailedEvent -= onPurchaseFailed;
    GoogleIABManager.consumePurchaseSucceededEvent -= onConsumeSuccess;
    GoogleIABManager.consumePurchaseFailedEvent -= onConsumeFailure;
  }

  public virtual void googleBillingSupported()
  {
    billingSupported = true;
  }

  public virtual void googleBillingUnsupported(String reason)
  {
    UnityEngine.Debug.LogWarning("Google returned billing not supported: " + reason);
  }

  public virtual void onBalanceFromWeb(JSONNode messageObject)
  {
    Debug.Log("got balance from JS, messageObject = " + messageObject.ToString());
    // The web side sends the balance under "data"; save(false) refreshes labels without sending a
    // balance analytics event.
    _currentBalance = messageObject["data"].AsInt;
    save(false);
  }

  public static string getCurrencyCode()
  {
    return "$";
  }

  public static int getCurrentBalance()
  {
    // Outside the tutorial, an unknown balance is still returned as -1 after the warning.
    if (_currentBalance == -1)
    {
      if (((Config) FindObjectOfType(typeof(Config))).tutorial)
      {
        return 0;
      }
      // Not on title screen, so we expect to have a balance
      Debug.LogWarning("trying to getCurrentBalance. _currentBalance = " + _currentBalance + " and were not in tutorial");
    }
    return _currentBalance;
  }

  public static void sendToServer(int gainedCoins)
  {
    WebViewObject.send("gainedCoins", new JSONData(gainedCoins));
  }

  public static void save()
  {
    save(true);
  }

  public static void save(bool sendBalance)
  {
    // The balance event is sent only when asked for and once the push permission key exists; the
    // update event below always fires, and CurrencyLabel listens for it.
    if (sendBalance && PlayerPrefs.HasKey("pushPermissionRequested"))
    {
      // wwe got back the user's balance from the server, record it for anayltics 
      AnalyticsWrapper.sendEvent("balance", _currentBalance);
    }

    EventManager.trigger("currencyBalanceUpdated");
  }

  public static void pay(int coinAmount, String itemType, System.Delegate callback)
  {
    pay(coinAmount, itemType, new CallableHandler(callback));
  }

  public static void pay(int coinAmount, String itemType, Boo.Lang.ICallable callback)
  {
    // Only a positive cost above the balance opens the store. For example, with a balance of 30
    // and a cost of 50, the insufficientCoins value is 20. A cost of 0 takes the else branch,
    // leaves the balance unchanged and skips the balance analytics.
    if (coinAmount > 0 && coinAmount > _currentBalance)
    {
      AnalyticsWrapper.sendEvent("insufficientCoins", JSON.Parse(
                                             "{\"sendToMixpanel\": true, \"sendToServer\": true, " +
                                             "\"value\": " + (coinAmount - _currentBalance) + "}"
                                         ).AsObject);

      // Only the latest stored callback is kept; payFailed calls it and then clears it.
      _callback = callback;
      showStore();
    }
    else
    {
      // The server gets the negative amount as a gained-coins delta, matching the local deduction.
      _currentBalance -= coinAmount;
      sendToServer(-coinAmount);
      save(coinAmount != 0);

      AnalyticsWrapper.sendEvent("coinSpend:" + itemType, JSON.Parse(
                                       "{\"sendToMixpanel\": true, \"sendToServer\": true, " +
                                       "\"value\": " + coinAmount + "}"
                                   ).AsObject);

      callback.Call(new object[] { true });
    }
  }

  public static void showStore()
  {
    // Marks the game as waiting on the store and switches the screen phase before the web view is
    // shown.
    TimeManager.setWaitingFor("store", true);
    FlowManager.setScreenPhase("goToStore");
    WebViewObject.send("showStore");
    WebViewObject.setViewVisibility(true);
  }

  [NonSerialized]
  public static Boolean waitingToHideWebView;

  public virtual void onStoreSelection(JSONNode message)
  {
    // Stores the selection so the success, failure and consume handlers, which only receive
    // Google's data, know which pack and amount are involved.
    int coinAmount = message["data"]["coinsAmount"].AsInt;
    pendingProductId = message["data"]["productId"];
    pendingAmount = coinAmount;
    pendingPrice = message["data"]["price"].AsFloat;
    pendingCurrencyCode = message["data"]["currencyCode"];

    AnalyticsWrapper.sendEvent("store:itemSelected:" + coinAmount + "coinPack");


    Debug.Log("trying to purchase product with productId = " + pendingProductId + " and coin amount of =" + coinAmount);
    Config config = (Config) FindObjectOfType(typeof(Config));
    // When the skipPurchase economy setting is true, the purchase is treated as successful with an
    // empty GooglePurchase and no store call.
    if (config && config.economySettings != null && config.economySettings["skipPurchase"].AsBool)
    {
      onPurchaseSuccessful(new GooglePurchase(new System.Collections.Generic.Dictionary<string, object>()));
    }
    else
    {
      GoogleIAB.purchaseProduct(pendingProductId);
    }

  }

  public IEnumerator hideCoroutine()
  {
    Debug.Log("CurrencyManager.hideCoroutine");
    yield return null; // wait for other stuff to finish, e.g. so user still sees pull-response before return to menu
    WebViewObject.setViewVisibility(false);
    FlowManager.setScreenPhase("ready");
  }

  public static void award(int amount)
  {
    // Goes through getCurrentBalance, so an unknown balance in the tutorial counts as 0; awarding
    // 10 then gives 10.
    _currentBalance = getCurrentBalance() + amount;
    if (PlayerPrefs.HasKey("pushPermissionRequested")) sendToServer(amount);
    save(amount != 0);
  }

  public virtual void payFailed()
  {
    UnityEngine.Debug.Log("payFailed");
    // This is the shared teardown path for cancels, errors and successful purchases; it reports
    // false to any stored callback before clearing it.
    if (_callback != null) _callback.Call(new object[] { false });
    _callback = null;
    TimeManager.setWaitingFor("store", false);
    waitingToHideWebView = true;
    resetPendingVars();
  }

  public virtual void Update()
  {
    if (waitingToHideWebView)
    {
      waitingToHideWebView = false;
      StartCoroutine(hideCoroutine());
    }
  }

  public virtual bool canMakePayments()
  {
    return billingSupported;
  }

  public virtual void onSettingsFromServer()
  {
    int i = 0;
    Config config = (Config) FindObjectOfType(typeof(Config));
    if (config && config.economySettings != null)
    {
      if (productIds != null) Debug.LogWarning("Already have productIds from previous login, ignoring gotSettingsFromServer");
      else if (canMakePayments())
      {
        // The array is sized for coin packs plus content items, and it is filled in that order
        // with a running index.
        int size = config.economySettings["coinPacks"].Count + config.economySettings["contentExposureItems"].Count;
        productIds = new String[size];
        foreach (JSONNode coinPack in config.economySettings["coinPacks"].Childs)
        {
          productIds[i] = coinPack["productId"].Value;
          Debug.Log("this.productIds[" + i + "] = " + productIds[i]);
          i++;
        }
        foreach (JSONNode contentItem in config.economySettings["contentExposureItems"].Childs)
        {
          // Content products use the id "content." plus the lowercased item id. The
          // received-inventory handler strips this prefix to match items again.
          productIds[i] = "content." + contentItem["id"].Value.ToLower();
          Debug.Log("this.productIds[" + i + "] = " + productIds[i]);
          i++;
        }

        GoogleIAB.queryInventory(productIds);
      }
      else
      {
        AnalyticsWrapper.sendEvent("store:purchaseUnavailable");
        Debug.LogError("This user cannot make purchases according to apple/google");
      }
    }

  }


  public virtual void onProductListReceivedEvent(System.Collections.Generic.List<GooglePurchase> purchases, System.Collections.Generic.List<GoogleSkuInfo> skus)
  {
    Debug.Log("onProductListReceivedEvent");

    // compatibility with IAB2 format of product details
    int i = 0;
    JSONClass coinPackJson = new JSONClass();
    coinPackJson["what"] = "productListReceived";
    coinPackJson["data"] = new JSONArray();
    Dictionary<string, JSONClass> contentProducts = new Dictionary<string, JSONClass>();
    string currentContentProductId = null;

    JSONClass coinPack = null;
    foreach (GoogleSkuInfo sku in skus)
    {
      Debug.Log("product #" + i + ": " + sku + "\n");
      coinPack = new JSONClass();
      coinPack["productId"] = new JSONData(sku.productId);
      // Google reports prices in micros, so 990000 becomes 0.99.
      coinPack["price"] = new JSONData(((float) 0 + sku.price_amount_micros) / 1000 / 1000);
      coinPack["currencyCode"] = new JSONData(sku.price_currency_code);
      coinPack["formatedPrice"] = new JSONData(sku.price);
      Debug.Log("productDetails #" + i + ": " + coinPack + "\n");
      // Only ids starting with "coinpack." go to the web store list. Every other sku is indexed by
      // its id with "content." removed; Replace removes every occurrence of it.
      if (coinPack["productId"].Value.StartsWith("coinpack."))
      {
        coinPackJson["data"].Add(coinPack);
      }
      else
      {
        currentContentProductId = coinPack["productId"].Value.Replace("content.", string.Empty);
        contentProducts[currentContentProductId] = coinPack;
      }
      i++;
    }

    WebViewObject.send(coinPackJson);

    // Attaches price details to each content item whose lowercased id matches an indexed sku;
    // other items are left unchanged.
    ContentManager.iterateItems(true, delegate(JSONClass contentItem)
    {
      currentContentProductId = contentItem["id"].Value.ToLower();
      if (contentProducts.ContainsKey(currentContentProductId))
      {
        contentItem["productDetails"] = contentProducts[currentContentProductId];
      }
    });

    Debug.Log("ContentManager.items = " + ContentManager.getAllItems());
  }

  public virtual void onProductListRequestFailedEvent(string error)
  {
    Debug.LogError("We were unable to get the product list from IAP vendor, error was:" + error);
    AnalyticsWrapper.sendEvent("store:purchaseUnavailable");
  }


  public virtual void onPurchaseSuccessful(GooglePurchase transaction)
  {
    Debug.Log("purchased product: " + transaction);

    // Skipped when no selection is pending, so a success without a store selection awards nothing.
    if (pendingAmount != -1)
    {
      AnalyticsWrapper.sendEvent("coinPurchased:age:<age>");
      AnalyticsWrapper.sendEvent("coinPurchased:locale:<locale>");
      AnalyticsWrapper.sendEvent("coinPurchased:gender:<gender>");
      AnalyticsWrapper.sendPaymentEvent("purchase:" + pendingAmount + "coinPack:<source>", pendingCurrencyCode, pendingPrice);
      AnalyticsWrapper.sendEvent("coinPurchased", JSON.Parse(
                                         "{\"sendToServer\": true, \"sendToMixpanel\": true, \"value\": " + pendingAmount + "}"
                                     ).AsObject);

      award((int) pendingAmount);
      EventManager.trigger("coinsPurchased", pendingAmount);
      // Consumption, which lets the same pack be bought again, runs only outside the one bundle
      // identifier tested here.
      if (CurrentBundleVersion.bundleIdentifier != "com.valrotra.LooniesTesting")
      {
        consumeProduct();
      }
    }

    // Runs after a success as well, clearing the callback, the store wait and the pending values,
    // and scheduling the web view hide.
    payFailed();
  }

  public virtual void consumeProduct()
  {
    GoogleIAB.consumeProduct(pendingProductId);
  }

  public virtual void onConsumeSuccess(GooglePurchase purchase)
  {
    // this will be the purchase if we get called after a new-item purchase
    if (pendingProductId == purchase.productId)
    {
      GoogleIAB.purchaseProduct(pendingProductId);
    }
  }

  public virtual void onConsumeFailure(string error)
  {
    Debug.LogError("Google returned error when trying to consume " + pendingProductId + ": " + error);
  }


  public virtual void onPurchaseCancelled(String error)
  {
    Debug.Log("purchase cancelled with error: " + error);
    AnalyticsWrapper.sendEvent("store:purchaseFailure:cancel");
    payFailed();
  }

  public virtual void onPurchaseFailed(String error)
  {
    // Matching is done on lowercased error text. The already-owned branch consumes and retries
    // without calling payFailed, so the pending selection survives until the retry.
    if (error.ToLower().Contains("cancel"))
    {
      // Google does not return specied data on purchase cancel as it does on other failures?
      onPurchaseCancelled(error);
    }
    else
    if (error.ToLower().Contains("already owned)"))
    {
      // try to consume so we can buy next time around
      Debug.Log("Product not consumed successfully on last purchase, consume and retry:");
      consumeProduct();
    }
    else
    {
      Debug.LogError("purchase failed with error: " + error);
      AnalyticsWrapper.sendEvent("store:purchaseFailure:error");
      payFailed();
    }
  }

  public virtual void resetPendingVars()
  {
    // Resetting to -1 disables the award in onPurchaseSuccessful until a new store selection is
    // made.
    pendingProductId = String.Empty;
    pendingAmount = -1;
    pendingCurrencyCode = null;
    pendingPrice = -1;
  }

}
