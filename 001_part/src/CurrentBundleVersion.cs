/// <summary>
/// Holds the app's bundle identifier as a constant and a version string.
/// </summary>
public class CurrentBundleVersion{
	public static readonly string bundleIdentifier = "com.valrotra.loonies";
	public string version = "0.48.0.0";
}
