// Stand-in for Prime31's FacebookManager: the static events through which the Facebook plug-in
// answers (see FacebookAndroid).
using System;
using System.Collections.Generic;

namespace Prime31 {
	public static class FacebookManager {
		public static event Action sessionOpenedEvent;
		public static event Action<P31Error> loginFailedEvent;
		public static event Action<string> dialogCompletedWithUrlEvent;
		public static event Action<P31Error> dialogFailedEvent;
		public static event Action<Dictionary<string, object>> shareDialogSucceededEvent;
		public static event Action<P31Error> shareDialogFailedEvent;

		internal static void sessionOpened() {
			if (sessionOpenedEvent != null) sessionOpenedEvent();
		}

		internal static void loginFailed(P31Error error) {
			if (loginFailedEvent != null) loginFailedEvent(error);
		}

		internal static void dialogCompletedWithUrl(string url) {
			if (dialogCompletedWithUrlEvent != null) dialogCompletedWithUrlEvent(url);
		}

		internal static void dialogFailed(P31Error error) {
			if (dialogFailedEvent != null) dialogFailedEvent(error);
		}

		internal static void shareDialogSucceeded(Dictionary<string, object> response) {
			if (shareDialogSucceededEvent != null) shareDialogSucceededEvent(response);
		}

		internal static void shareDialogFailed(P31Error error) {
			if (shareDialogFailedEvent != null) shareDialogFailedEvent(error);
		}
	}
}
