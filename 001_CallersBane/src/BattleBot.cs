using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Plays a deck in battle by driving BattleMode's own methods through reflection, one card per
/// coroutine step.
/// </summary>
public class BattleBot : ICommListener {

	private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

	private readonly BattleMode battle;
	private CardInfoMessage info;
	private int infoCount;
	private int turnsPlayed;
	public string serverFatal;

	public BattleBot(BattleMode battle) {
		this.battle = battle;
		App.Communicator.addListener(this);
	}

	public void handleMessage(Message msg) {
		if (msg is FatalFailMessage)
			serverFatal = ((FatalFailMessage)msg).info;
		if (msg is CardInfoMessage) {
			info = (CardInfoMessage)msg;
			infoCount++;
		}
	}

	public void onConnect(OnConnectData data) { }

	private object Field(string name) {
		return typeof(BattleMode).GetField(name, Any).GetValue(battle);
	}

	/// <summary>
	/// Takes the first method with a matching name and argument count, ignoring types; when nothing
	/// matches, nothing is called.
	/// </summary>
	private void Invoke(string name, params object[] args) {
		foreach (MethodInfo m in typeof(BattleMode).GetMethods(Any))
			if (m.Name == name && m.GetParameters().Length == args.Length) {
				m.Invoke(battle, args);
				return;
			}
	}

	public bool Idle() {
		return (BattleMode.SubState)Field("subState") == BattleMode.SubState.Normal;
	}

	/// <summary>
	/// Uses real time, so the waits do not depend on Time.timeScale.
	/// </summary>
	private static IEnumerator Seconds(float s) {
		float end = Time.realtimeSinceStartup + s;
		while (Time.realtimeSinceStartup < end)
			yield return null;
	}

	/// <summary>
	/// One turn: sacrifice a card for resources, convert a spare resource to wild, then play
	/// cards over successive rounds, re-reading the hand after each play.
	/// </summary>
	public IEnumerator PlayTurn() {
		turnsPlayed++;
		yield return Seconds(2f);
		HandManager hand = (HandManager)Field("handManager");
		object sac = Field("sacrificer");
		// sacrifice the most expensive card for the resource most common in hand, or for cards
		// when the hand runs low later in the game
		List<CardView> views = hand.GetCardViewsInHand();
		if (views.Count > 0 && sac != null) {
			Dictionary<ResourceType, int> present = new Dictionary<ResourceType, int>();
			foreach (CardView v in views) {
				ResourceType r = v.getCardInfo().getCardType().getResource();
				if (r.isResource())
					present[r] = (present.ContainsKey(r) ? present[r] : 0) + 1;
			}
			// GROWTH is kept when no hand card has a real resource, since present is then empty;
			// ties go to the first type enumerated.
			ResourceType main = ResourceType.GROWTH;
			int bestN = -1;
			foreach (KeyValuePair<ResourceType, int> kv in present)
				if (kv.Value > bestN) { bestN = kv.Value; main = kv.Key; }
			// Late in the game with a thin hand, cards are drawn instead: on turn 6 with 3 cards
			// in hand the sacrifice is for CARDS.
			ResourceType sacRes = (turnsPlayed > 5 && views.Count < 4) ? ResourceType.CARDS : main;
			MethodInfo can = sac.GetType().GetMethod("canSacrifice", new Type[] { typeof(ResourceType) });
			if (can != null && (bool)can.Invoke(sac, new object[] { sacRes })) {
				// Highest cost wins, and on equal cost the earlier card stays, since only a
				// strictly greater cost replaces pick.
				CardView pick = views[0];
				foreach (CardView v in views)
					if (v.getCardInfo().getCardType().getCost() > pick.getCardInfo().getCardType().getCost())
						pick = v;
				Debug.Log("CBTEST bot: sacrifice " + pick.getCardInfo().getName() + " for " + sacRes);
				battle.sacrificeCard(pick, sacRes);
				yield return Seconds(2.5f);
			}
			// convert a spare resource to wild when any card has a generic cost
			ResourceGroup lefts = battle.battleUI.GetLeftPlayerResources();
			bool any = CardTypeManager.getInstance().getAll().Exists(t => t.costGeneric > 0);
			// A conversion needs at least two of the main resource, so one is always left after
			// it.
			if (any && lefts != null && lefts.get(main) >= 2) {
				Debug.Log("CBTEST bot: convert 1 " + main + " to wild");
				battle.resourceClicked(main);
				yield return Seconds(1f);
			}
		}
		int round = 0;
		// At most eight cards per turn; a round that plays nothing ends the turn.
		while (round < 8) {
			bool played = false;
			// Iterates a snapshot, so the hand changing mid-loop cannot break enumeration; null
			// views are skipped.
			foreach (CardView card in hand.GetCardViewsInHand().ToArray()) {
				if (card == null) continue;
				long id = card.getCardInfo().getId();
				int before = infoCount;
				this.Invoke("cardClicked", card, 0);
				float end = Time.realtimeSinceStartup + 4f;
				// Waits until a card info message newer than the click arrives for this card's id,
				// or four seconds pass; info is only dereferenced once infoCount has moved, so it
				// is non-null then.
				while ((infoCount == before || info.card == null || info.card.getId() != id) && Time.realtimeSinceStartup < end)
					yield return null;
				// No reply in time or too few resources: the second cardClicked call is made with
				// 1 instead of 0, and the loop tries the next card.
				if (infoCount == before || !info.hasEnoughResources) {
					this.Invoke("cardClicked", card, 1);
					yield return null;
					continue;
				}
				yield return null;
				object selector = Field("tileSelector");
				MethodInfo choices = selector.GetType().GetMethod("getChoiceTiles");
				MethodInfo pickedAll = selector.GetType().GetMethod("hasPickedAll");
				if (info.data.selectableTiles.Count > 0) {
					// pick tiles until the selector has everything it needs
					for (int guard = 0; guard < 6 && hand.GetSelectedCard() != null && !(bool)pickedAll.Invoke(selector, null); guard++) {
						TilePosition[] positions = (TilePosition[])choices.Invoke(selector, null);
						if (positions.Length == 0) break;
						battle.tileClicked(battle.getTile(positions[0]));
						yield return Seconds(0.3f);
					}
				} else if (hand.GetSelectedCard() != null) {
					battle.confirmPlayCard(hand.GetSelectedCard());
				}
				Debug.Log("CBTEST bot: play " + card.getCardInfo().getName());
				played = true;
				yield return Seconds(3f);
				break; // the hand just changed: re-read it
			}
			if (!played) break;
			round++;
		}
	}
}
