// Stand-in for the GameAnalytics SDK's GA_Error: only its severity levels, which the game passes
// to GA.API.Error.NewEvent.
public class GA_Error {
	public enum SeverityType {
		critical,
		info
	}
}
