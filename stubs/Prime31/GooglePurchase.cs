// Stand-in for Prime31's GooglePurchase: one purchase of the Google Play billing plug-in, built
// from its fields by name.
using System.Collections.Generic;

public class GooglePurchase {
	public string productId;

	public GooglePurchase(Dictionary<string, object> fields) {
		object value;
		if (fields != null && fields.TryGetValue("productId", out value)) productId = value as string;
	}

	public override string ToString() {
		return "GooglePurchase " + productId;
	}
}
