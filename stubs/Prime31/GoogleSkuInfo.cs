// Stand-in for Prime31's GoogleSkuInfo: one product of the Google Play store as an inventory query
// reports it.
public class GoogleSkuInfo {
	public string productId;
	public string price;
	public long price_amount_micros;
	public string price_currency_code;

	public GoogleSkuInfo(string productId, string price, long priceAmountMicros, string currencyCode) {
		this.productId = productId;
		this.price = price;
		price_amount_micros = priceAmountMicros;
		price_currency_code = currencyCode;
	}

	public override string ToString() {
		return "GoogleSkuInfo " + productId + " " + price + " (" + price_amount_micros + " " + price_currency_code + " micros)";
	}
}
