/*
 * Checks the event bus two ways. A handler subscribed from code gets trigger arguments converted
 * to its parameter types. A page that subscribes through the web view gets each later trigger as a
 * JSON message.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class EventBusTests {
	[Fact]
	public void handlerGetsTriggerArgumentsAndPageSubscriptionsAreRelayed() {
		using (Play play = new Play()) {
			Play.add<EventManager>("Config");
			List<object> got = new List<object>();
			EventManager.subscribe("coinsAward", (System.Action<int, string>)((coins, reason) => { got.Add(coins); got.Add(reason); }), new object());
			WebViewObject view = play.webView();

			// A float reaches the int handler, a missing argument comes as its default.
			EventManager.trigger("coinsAward", 250f);
			Assert.Equal(new object[] { 250, null }, got);

			// The trigger of 250 came before this subscription, so only the later trigger of 5 may
			// appear among the sent messages, once.
			view.CallFromJS("{\"what\":\"subscribe\",\"data\":{\"topic\":\"coinsAward\"}}");
			EventManager.trigger("coinsAward", 5f);
			Assert.Single(play.sent("coinsAward"));
			Assert.Contains("{\"what\":\"coinsAward\",\"data\":[5]}", play.sent("coinsAward")[0]);
		}
	}
}
