using System.Collections.Generic;
using System.Linq;

namespace CallersBane.Client.Expansion.Campaign {

/// <summary>
/// Which talk one road answers to: the words are data (the voice book), the saying is
/// here — in rules order, and a line is read once, whenever you next come in sight of it.
/// The box that shows the lines is separate.
/// </summary>
public sealed class DialogueDirector {
	private readonly VoiceBook book;
	private readonly ISeenLines seen;
	private readonly Queue<SpokenLine> queue = new Queue<SpokenLine>();
	private CampaignRoad previous;

	public DialogueDirector(VoiceBook book, ISeenLines seen) {
		// A missing book is replaced by one parsed from null, so Lines can be read without a null
		// check.
		this.book = book ?? VoiceBook.Parse(null);
		this.seen = seen;
	}

	/// <summary>The line on the box this frame, or null.</summary>
	public SpokenLine Current => queue.Count > 0 ? queue.Peek() : null;

	/// <summary>How many lines are left to say.</summary>
	public int Waiting => queue.Count;


	public void Dismiss() {
		if (queue.Count == 0) return;
		// A line is marked seen only when it is dismissed. One still queued when the director is
		// dropped comes back next time.
		seen.Mark(queue.Dequeue().Key);
	}


	/// <summary>
	/// Queue what the latest state of the road brought, comparing it with the road seen before.
	/// </summary>
	public void Observe(CampaignState state) {
		CampaignRoad road = state?.road;
		CampaignRoad before = previous;
		// previous is stored before the null check, so leaving the road and coming back counts as
		// fresh.
		previous = road;
		if (road == null) return;
		// fresh means a new road or the first look; every state line then fires as if the state
		// had just been entered.
		bool fresh = before == null || before.id != road.id;
		CampaignPatron maker = state.patrons?.FirstOrDefault(p => p.id == road.patron);
		Moment moment = new Moment(road, maker);

		// What has come to pass on the road, in the order it did.
		foreach (CampaignEntry said in (road.story?.log ?? new CampaignEntry[0]).OrderBy(e => e.seq))
			for (int i = 0; said.lines != null && i < said.lines.Length; i++)
				Queue(Told(road, maker, said, i));

		if (road.state == "GIFT") {
			if (fresh || before.state != "GIFT") Say(moment, "gift");
		}
		if (road.state == "STOP" && road.stop != null) {
			if (fresh || before.state != "STOP") Say(moment.With(road.stop.kind, null), "stop");
		}
		if (road.state == "FIGHT" && road.battle != null) {
			if (fresh || before.state != "FIGHT") {
				// The brief is said once per fight, before the first deal of it.
				string key = RoadKey(road, "brief:" + road.battle.title);
				if (!string.IsNullOrEmpty(road.battle.text))
					Queue(new SpokenLine(key, maker?.name, maker?.cardTypeId ?? 0, null, road.battle.text, "neutral"));
				if (!string.IsNullOrEmpty(road.battle.twist))
					Queue(new SpokenLine(key + ":twist", maker?.name, maker?.cardTypeId ?? 0, null, road.battle.twist, "stern"));
				if (!string.IsNullOrEmpty(road.battle.allies))
					Queue(new SpokenLine(key + ":allies", null, 0, null, road.battle.allies, "neutral"));
				Say(moment.With(road.battle.kind, road.battle.opponent), "briefing");
			}
		}
		if (road.state == "PICK" && road.reward != null) {
			if (fresh || before.state != "PICK") {
				// The opponent is taken from the road before this one, which still held the fight
				// that was just won.
				CampaignBattle battled = before?.battle;
				string last = road.reward?.lastWord;
				if (!string.IsNullOrEmpty(last)) {
					string who = battled?.opponent ?? road.reward.title;
					// A named speaker only when the words themselves open on a quote mark.
					bool named = last.TrimStart().StartsWith("\"");
					Queue(new SpokenLine(RoadKey(road, "last:" + road.reward.title),
						named ? who : null, 0, who, Unquote(last), "defeated"));
				}
				if (!string.IsNullOrEmpty(road.reward?.parting))
					Queue(new SpokenLine(RoadKey(road, "parting:" + road.reward.title), null, 0, null, road.reward.parting, "neutral"));
				Say(moment.With(battled?.kind, battled?.opponent), "wonBattle");
			}
		}
		// Low-idol lines fire when the road first drops to the threshold.
		foreach (VoiceLine line in book.Lines.Where(l => l.When == "lowIdols" && Matches(l, moment)))
			if (Low(road, line.Below) && (fresh || !Low(before, line.Below))) Queue(Spoken(line, moment));
		if (!fresh) {
			int gained = road.relics?.Length ?? 0;
			if (gained > (before.relics?.Length ?? 0)) Say(moment, "relic");
		}
		if (fresh || before.state != road.state) {
			if (road.state == "WON") Say(moment, "fulfilled");
			else if (road.state == "LOST") Say(moment, "lost");
			else if (road.state == "ABANDONED") Say(moment, "broken");
		}
	}


	/// <summary>Every line of this moment, once each.</summary>
	private void Say(Moment moment, string when) {
		foreach (VoiceLine line in book.Lines.Where(l => l.When == when && Matches(l, moment)))
			Queue(Spoken(line, moment));
	}


	private static bool Matches(VoiceLine line, Moment moment) {
		if (line.Patron != null && line.Patron != moment.Road.patron) return false;
		if (line.Land != null && line.Land != moment.Road.nodes?.FirstOrDefault(n => n.current)?.land) return false;
		if (line.Kind != null && line.Kind != moment.Kind) return false;
		if (line.Opponent != null && line.Opponent != moment.Opponent) return false;
		// A line for the opponent needs an opponent in this moment.
		return line.Speaker != "opponent" || !string.IsNullOrEmpty(moment.Opponent);
	}


	private static SpokenLine Spoken(VoiceLine line, Moment moment) {
		// A line said once per road has the road id in its key, so a new road hears it again;
		// other lines are heard once ever.
		string key = line.OncePerRoad ? RoadKey(moment.Road, line.Id) : line.Id;
		if (line.Speaker == "opponent")
			return new SpokenLine(key, moment.Opponent, 0, moment.Opponent, line.Text, line.Mood ?? "taunt");
		return new SpokenLine(key, moment.Patron?.name, moment.Patron?.cardTypeId ?? 0, null, line.Text, line.Mood ?? "neutral");
	}


	/// <summary>One recorded line of the road's story, as it is heard.</summary>
	private static SpokenLine Told(CampaignRoad road, CampaignPatron patron, CampaignEntry entry, int index) {
		CampaignLine said = entry.lines[index];
		string key = RoadKey(road, "story:" + entry.seq + ":" + index);
		if (string.IsNullOrEmpty(said.speaker))
			return new SpokenLine(key, null, 0, null, said.text, "neutral");
		// Only the patron gets card art; any other named speaker is looked up by portrait name.
		bool maker = patron != null && said.speaker == patron.name;
		return new SpokenLine(key, said.speaker, maker ? patron.cardTypeId : 0,
			maker ? null : said.speaker, said.text, string.IsNullOrEmpty(said.mood) ? "neutral" : said.mood);
	}


	private void Queue(SpokenLine line) {
		// A line is skipped when already seen or already waiting.
		if (!seen.Seen(line.Key) && !queue.Any(q => q.Key == line.Key)) queue.Enqueue(line);
	}
	private static bool Low(CampaignRoad road, int below) =>
		below > 0 && road?.idols != null && road.idols.Any(h => h <= below);


	/// <summary>A line once per road is once per walk through it.</summary>
	private static string RoadKey(CampaignRoad road, string what) => "road:" + road.id + ":" + what;

	/// <summary>Trims the text, drops a trailing credit (from the first line starting with
	/// "- " on) and the quote marks around the whole. Internal line breaks stay.</summary>
	public static string Unquote(string text) {
		string body = text.Trim();
		// The credit cut applies only to a "- " that begins a line after the first; a leading "- "
		// is kept.
		int credit = body.IndexOf("\n- ", System.StringComparison.Ordinal);
		if (credit >= 0) body = body.Substring(0, credit).Trim();
		if (body.Length >= 2 && body[0] == '"' && body[body.Length - 1] == '"')
			body = body.Substring(1, body.Length - 2);
		return body;
	}

	private sealed class Moment {
		public Moment(CampaignRoad road, CampaignPatron patron, string kind = null, string opponent = null) {
			Road = road; Patron = patron; Kind = kind; Opponent = opponent;
		}
		public CampaignRoad Road { get; }
		public CampaignPatron Patron { get; }
		public string Kind { get; }
		public string Opponent { get; }
		public Moment With(string kind, string opponent) => new Moment(Road, Patron, kind, opponent);
	}
}
}
