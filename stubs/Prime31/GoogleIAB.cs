// Stand-in for Prime31's GoogleIAB plug-in (Google Play in-app billing). Nothing is ever charged:
// a purchase always answers with GoogleIABManager.purchaseFailedEvent, unless a test sets
// testPurchaseSucceeds right before it (one purchase only). Answers come on a later frame, as on
// a device.
using System.Collections.Generic;
using UnityEngine;
using Prime31;

public static class GoogleIAB {
	/// <summary>Test only: the next purchaseProduct succeeds. Used up by that purchase.</summary>
	public static bool testPurchaseSucceeds;
	/// <summary>The error text an unpaid purchase answers with.</summary>
	public const string purchaseFailureMessage = "purchase not made: no billing in this build";

	public static void init(string publicKey) {
		Debug.Log("GoogleIAB.init");
		P31Answers.later(() => GoogleIABManager.billingSupported());
	}

	public static void queryInventory(string[] skus) {
		Debug.Log("GoogleIAB.queryInventory " + string.Join(", ", skus));
		// Nothing has been bought and no product is known.
		P31Answers.later(() => GoogleIABManager.queryInventorySucceeded(new List<GooglePurchase>(), new List<GoogleSkuInfo>()));
	}

	public static void purchaseProduct(string sku) {
		bool pays = testPurchaseSucceeds;
		testPurchaseSucceeds = false;
		Debug.Log("GoogleIAB.purchaseProduct " + sku + (pays ? " (test: succeeds)" : " (not paid)"));
		P31Answers.later(() => {
			if (pays) GoogleIABManager.purchaseSucceeded(purchase(sku));
			else GoogleIABManager.purchaseFailed(purchaseFailureMessage);
		});
	}

	public static void consumeProduct(string sku) {
		Debug.Log("GoogleIAB.consumeProduct " + sku);
		P31Answers.later(() => GoogleIABManager.consumePurchaseSucceeded(purchase(sku)));
	}

	static GooglePurchase purchase(string sku) {
		Dictionary<string, object> fields = new Dictionary<string, object>();
		fields["productId"] = sku;
		return new GooglePurchase(fields);
	}
}
