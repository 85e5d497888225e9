// Stand-in for Prime31's GoogleSkuInfo: one product of the Google Play store as an inventory query
// reports it.
public class GoogleSkuInfo {
	public string productId;
	public string price;
	public long price_amount_micros;
	public string price_currency_code;

	public override string ToString() {
		return "GoogleSkuInfo " + productId + " " + price + " (" + price_amount_micros + " " + price_currency_code + " micros)";
	}
}
