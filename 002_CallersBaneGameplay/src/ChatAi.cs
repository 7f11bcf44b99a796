/*
 * Chooses chat lines for a robot opponent in reaction to game effects. AiChatTables holds rule
 * rows and response rows parsed from JSON. For each rule row, ChatRuleFactory builds a
 * ResponseGroup that pairs a ChatRule subclass, chosen by the row's effect name and configured
 * from its criteria, with this robot's matching responses. When an effect arrives, ChatAi keeps
 * the groups whose rule accepts it, draws one weighted by probability, rolls again against that
 * probability, and returns a ChatEffect with a line it has not used yet. Its random generator is
 * seeded from the game id, so choices depend on the game and the call order rather than on time.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CallersBane.Gameplay
{
    public sealed class AiChatTables
    {
        /// <summary>
        /// Read when a ChatAi is constructed; while it is null, every ChatAi built has no responses
        /// and never chats.
        /// </summary>
        public static AiChatTables Default;

        public readonly List<RuleRow>  Rules  = new List<RuleRow>();
        public readonly List<GroupRow> Groups = new List<GroupRow>();

        public sealed class RuleRow
        {
            public string Effect;
            public string Criteria;
            public double Probability;
            public string GroupId;
        }

        /// <summary>
        /// One response line; rows sharing an Id form a group, and a null RobotName lets the row
        /// serve every robot in Find.
        /// </summary>
        public sealed class GroupRow
        {
            public string Id;
            public string Response;
            public string RobotName;      // null == NULL column
        }

        /// <summary>
        /// Each argument must be a JSON array of objects with the listed keys; a missing key throws
        /// from the dictionary indexer. Probability uses the invariant culture, so a string value
        /// such as "0.25" parses the same under any locale.
        /// </summary>
        public static AiChatTables FromJson(string rulesJson, string groupsJson)
        {
            var t = new AiChatTables();
            foreach (var row in Rows(rulesJson))
            {
                t.Rules.Add(new RuleRow
                {
                    Effect      = (string)row["effect"],
                    Criteria    = (string)row["criteria"],
                    Probability = Convert.ToDouble(row["probability"],
                                      System.Globalization.CultureInfo.InvariantCulture),
                    GroupId     = (string)row["group_id"],
                });
            }
            foreach (var row in Rows(groupsJson))
            {
                t.Groups.Add(new GroupRow
                {
                    Id        = (string)row["id"],
                    Response  = (string)row["response"],
                    RobotName = row["robot_name"] as string,
                });
            }
            return t;
        }

        private static IEnumerable<Dictionary<string, object>> Rows(string json)
        {
            // The top-level value is cast to a list and each element to a dictionary, so any other
            // shape fails with a cast exception.
            foreach (object r in (List<object>)Json.Parse(json))
                yield return (Dictionary<string, object>)r;
        }

        /// <summary>
        /// Returns a copy, so a caller iterating it is unaffected by later additions to Rules.
        /// </summary>
        public List<RuleRow> All() => new List<RuleRow>(Rules);

        /// <summary>
        /// A row matches when its Id equals groupId and it is either robot-agnostic (null
        /// RobotName) or names this robot; rows keep their table order.
        /// </summary>
        public List<GroupRow> Find(string groupId, string robotName)
        {
            var found = new List<GroupRow>();
            foreach (GroupRow row in Groups)
            {
                if (!SqlEquals(row.Id, groupId)) continue;
                if (row.RobotName == null || SqlEquals(row.RobotName, robotName))
                    found.Add(row);
            }
            return found;
        }

        /// <summary>
        /// Trailing spaces and letter case are ignored, and a null on either side never matches;
        /// e.g. "Intro " equals "INTRO", but a row with a null Id is never found.
        /// </summary>
        private static bool SqlEquals(string column, string value)
        {
            return column != null && value != null && string.Equals(
                column.TrimEnd(' '), value.TrimEnd(' '), StringComparison.OrdinalIgnoreCase);
        }
    }

    public class ChatAi
	{
		private readonly Robot profile;
		/// <summary>
		/// Trigger names of all built rules, which let RespondTo drop unrelated effects before
		/// evaluating any rule.
		/// </summary>
		private readonly HashSet<string> _listenTo = new HashSet<string>();
		/// <summary>
		/// Remembers (group, index) pairs already spoken, so each response line is used at most
		/// once per ChatAi instance.
		/// </summary>
		private readonly HashSet<(ResponseGroup, int)> alreadySaid = new HashSet<(ResponseGroup, int)>();
		private readonly List<ResponseGroup> _responses;
		private JavaRandom random;

		public  ChatAi(Robot profile)
		{
			this.profile = profile;
			_responses   = _BuildRules(profile);
			foreach (ResponseGroup r in _responses)
				_listenTo.Add(r.Rule.GetTriggerClass());
		}

		public Effect RespondTo(Game game, Effect e)
		{
			if (!_listenTo.Contains(e.Name))
				return null;
			// Created on first use because the constructor has no game to take the seed from.
			if (random == null)
				random = new JavaRandom(game.GameId);
			var matchingRules = new List<ResponseGroup>();
			foreach (ResponseGroup group in _responses)
			{
				if (group.Rule.CanUse(game, profile, e))
					matchingRules.Add(group);
			}
			return GetChatEffect(matchingRules);
		}

		private Effect GetChatEffect(List<ResponseGroup> groups)
		{
			// A group's Probability serves twice: as its weight in GetGroup and, just below, as
			// the chance that it speaks at all.
			ResponseGroup chosenGroup = GetGroup(groups);
			// Nothing chosen
			if (chosenGroup == null)
				return null;
			// Chance to not chat despite a rule match:
			if (random.NextDouble() > chosenGroup.Probability)
				return null;
			// Starts at a random index and wraps around, taking the first unused line; e.g. with 3
			// lines and a start of 2, it tries 2, 0, 1. Returns null when all three have been
			// said.
			int responseId = random.NextInt(chosenGroup.Responses.Count);
			for (int i = 0; i < chosenGroup.Responses.Count; i++)
			{
				int position = (responseId + i) % chosenGroup.Responses.Count;
				if (!alreadySaid.Add((chosenGroup, position)))
					continue;
				return new ChatEffect(profile.Name, chosenGroup.Responses[position]);
			}
			return null;
		}

		/// <summary>
		/// Roulette-wheel draw weighted by Probability: with weights 0.2 and 0.6 the total is 0.8,
		/// and a roll of 0.5 passes the first band [0, 0.2) and lands in [0.2, 0.8), choosing the
		/// second group. An empty list or an all-zero total returns null.
		/// </summary>
		private ResponseGroup GetGroup(List<ResponseGroup> groups)
		{
			double total = 0;
			foreach (ResponseGroup group in groups)
				total += group.Probability;
			double rnd = total * random.NextDouble();
			total = 0;
			foreach (ResponseGroup group in groups)
			{
				if (rnd < total + group.Probability)
					return group;
				total += group.Probability;
			}
			return null;
		}

		/// <summary>
		/// Rule rows with an unknown effect name, or with no responses for this robot, come back
		/// null from the factory and are skipped.
		/// </summary>
		private static List<ResponseGroup> _BuildRules(Robot profile)
		{
			List<ResponseGroup> responses = new List<ResponseGroup>();
			AiChatTables chatRules = AiChatTables.Default;
			if (chatRules == null)
				return responses;
			foreach (AiChatTables.RuleRow ruleSet in chatRules.All())
			{
				ResponseGroup group = ChatRuleFactory.Create(chatRules, ruleSet, profile);
				if (group != null)
					responses.Add(group);
			}
			return responses;
		}
	}

	public static class ChatRuleFactory
	{
		/// <summary>
		/// Criteria are parsed and the rule is constructed before the switch returns, so malformed
		/// criteria throw here. An unrecognised effect name yields null.
		/// </summary>
		public static ResponseGroup Create(AiChatTables tables, AiChatTables.RuleRow rule, Robot profile)
		{
			Dictionary<string, RuleSpec> criteria = ParseCriteria(rule.Criteria);
			List<AiChatTables.GroupRow> grouped = tables.Find(rule.GroupId, profile.Name);
			List<string> responses = new List<string>();
			foreach (AiChatTables.GroupRow response in grouped)
				responses.Add(response.Response);
			if (responses.Count == 0)
				return null;
			switch (rule.Effect)
			{
				case "EndGame":
					return new ResponseGroup(new EndGameChatRule(criteria), rule.Probability, responses);
				case "TurnBegin":
					return new ResponseGroup(new TurnBeginChatRule(criteria), rule.Probability, responses);
				case "DamageUnit":
					return new ResponseGroup(new DamageUnitChatRule(criteria), rule.Probability, responses);
				case "CardPlayed":
					return new ResponseGroup(new CardPlayedChatRule(criteria), rule.Probability, responses);
				case "UnitActivateAbility":
					return new ResponseGroup(new UnitActivateAbilityChatRule(criteria), rule.Probability, responses);
				case "CardSacrificed":
					return new ResponseGroup(new CardSacrificedChatRule(criteria), rule.Probability, responses);
			}
			return null;
		}

		/// <summary>
		/// Keyed by spec name; if a name repeats, the later spec overwrites the earlier one.
		/// </summary>
		private static Dictionary<string, RuleSpec> ParseCriteria(string criteria)
		{
			List<RuleSpec> parsedCriteria = RuleSpec.ParseList(criteria);
			Dictionary<string, RuleSpec> criteriaMap = new Dictionary<string, RuleSpec>();
			foreach (RuleSpec ruleSpec in parsedCriteria)
				criteriaMap[ruleSpec.Name] = ruleSpec;
			return criteriaMap;
		}
	}

	public class ResponseGroup
	{
		public readonly ChatRule Rule;
		public readonly double Probability;
		public readonly List<string> Responses;

		public ResponseGroup(ChatRule rule, double probability, List<string> responses)
		{
			this.Rule = rule;
			this.Probability = probability;
			this.Responses = responses;
		}
	}

	public class CardPlayedChatRule : ChatRule
	{
		/// <summary>
		/// null ignores ownership; true or false requires that the played card's owner is, or is
		/// not, the robot's profile.
		/// </summary>
		private readonly bool? me;
		private readonly string card;
		private readonly string kind;

		public CardPlayedChatRule(Dictionary<string, RuleSpec> criteria) : base("CardPlayed", criteria)
		{
			me = criteria.ContainsKey("me") ? ArgAsBool(criteria["me"], 0) : (bool?)null;
			card = criteria.ContainsKey("card")
				? ArgAsString(criteria["card"], 0) : null;
			kind = criteria.ContainsKey("kind")
				? ArgAsString(criteria["kind"], 0) : null;
		}

		protected override bool CanRespond(Game game, Robot robot, Effect e)
		{
			CardPlayed effect = (CardPlayed)e;
			if (me != null && ((effect.Card.Owner == robot.ProfileId) != me))
			{
				return false;
			}
			// Compared case-insensitively against the name of the card kind's enum value.
			if (kind != null && !string.Equals(effect.Card.Type.Kind.ToString(), kind,
					StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}
			// The card name must match exactly, case included.
			return card == null || (effect.Card.Type.Name == card);
		}
	}

	public class CardSacrificedChatRule : ChatRule
	{
		private readonly bool? me;
		private readonly string sacrificeType;

		public CardSacrificedChatRule(Dictionary<string, RuleSpec> criteria) : base("CardSacrificed", criteria)
		{
			me = criteria.ContainsKey("me") ? ArgAsBool(criteria["me"], 0) : (bool?)null;
			sacrificeType = criteria.ContainsKey("sacType")
				? ArgAsString(criteria["sacType"], 0) : null;
		}

		protected override bool CanRespond(Game game, Robot robot, Effect e)
		{
			CardSacrificed effect = (CardSacrificed)e;
			if (me != null)
			{
				// Counts as the robot's own sacrifice only when the White player's robot is this
				// robot and the sacrifice was made by White.
				bool isPlayer = game.RobotFor(game.White) == robot && effect.Color == PlayerColor.WHITE;
				if (me != isPlayer)
				{
					return false;
				}
			}
			// sacType is compared case-insensitively to ResourceTypes.JavaName of the sacrificed
			// resource.
			return sacrificeType == null || string.Equals(
				ResourceTypes.JavaName(effect.Resource), sacrificeType, StringComparison.OrdinalIgnoreCase);
		}
	}

	public abstract class ChatRule
	{
		/// <summary>
		/// Matched exactly against Effect.Name, both here and through GetTriggerClass in ChatAi's
		/// listen set.
		/// </summary>
		private readonly string triggerOn;
		/// <summary>
		/// Optional "setupId" criterion that limits the rule to games whose setup pipe has this id.
		/// </summary>
		private readonly int? setupPipeId;

		protected ChatRule(string triggerOn, Dictionary<string, RuleSpec> criteria)
		{
			this.triggerOn = triggerOn;
			setupPipeId = criteria.ContainsKey("setupId") ? ArgAsInt(criteria["setupId"], 0) : (int?)null;
		}

		public bool CanUse(Game game, Robot robot, Effect effect)
		{
			if (triggerOn != effect.Name)
			{
				return false;
			}
			// In tutorial games, only rules that carry a setupId can fire; in other games, a
			// setupId still narrows the rule when present.
			if (IsTutorialGame(game) && setupPipeId == null)
			{
				return false;
			}
			if (setupPipeId != null && SetupPipeIdOf(game) != (int)setupPipeId)
			{
				return false;
			}
			return CanRespond(game, robot, effect);
		}

		protected virtual bool CanRespond(Game game, Robot robot, Effect effect)
		{
			return true;
		}

		public string GetTriggerClass()
		{
			return triggerOn;
		}

		protected static bool IsTutorialGame(Game game)
		{
			return game.Type == Game.GameType.SP_TUTORIAL;
		}

		protected static int SetupPipeIdOf(Game game)
		{
			return game.SetupPipe().GetSetupPipeId();
		}

		/// <summary>
		/// A criterion given with too few arguments throws here, which surfaces when the rule is
		/// constructed.
		/// </summary>
		protected static string ArgAsString(RuleSpec f, int i)
		{
			if (i >= f.Args.Count)
				throw new ArgumentException(
					"Function '" + f.Name + "': Too few arguments supplied.");
			return f.Args[i];
		}

		protected static int ArgAsInt(RuleSpec f, int i)
		{
			string val = ArgAsString(f, i);
			// Only a leading sign is allowed: "-2" and "+3" parse, while " 3" or "3.0" throw.
			if (!int.TryParse(val, System.Globalization.NumberStyles.AllowLeadingSign,
					System.Globalization.CultureInfo.InvariantCulture, out int intVal))
				throw new ArgumentException(
					"Function '" + f.Name + "': Expected integer. Got '" + val + "'");
			return intVal;
		}

		protected static bool ArgAsBool(RuleSpec f, int i)
		{
			// Any value other than "true" in some letter case reads as false, so "yes" or "1" are
			// false.
			return ArgAsString(f, i).ToLowerInvariant() == "true";
		}
	}

	public class DamageUnitChatRule :ChatRule
	{
		private readonly bool own;
		private readonly bool? kill;
		private readonly string source;
		private readonly string target;
		private readonly DamageType? damageType;

		public DamageUnitChatRule(Dictionary<string, RuleSpec> criteria) : base("DamageUnit", criteria)
		{
			// "me" is required for this rule; if it is absent, the dictionary indexer throws while
			// the rule is being built.
			own = ArgAsBool(criteria["me"], 0);
			kill = criteria.ContainsKey("kill") ? ArgAsBool(criteria["kill"], 0) : (bool?)null;
			source = criteria.ContainsKey("source")
				? ArgAsString(criteria["source"], 0) : null;
			target = criteria.ContainsKey("target")
				? ArgAsString(criteria["target"], 0) : null;
			// The argument is upper-cased and parsed as a DamageType member name; an unknown name
			// throws.
			damageType = criteria.ContainsKey("damageType")
				? (DamageType) Enum.Parse(typeof(DamageType),
					ArgAsString(criteria["damageType"], 0).ToUpperInvariant())
				: (DamageType?) null;
		}

		protected override bool CanRespond(Game game, Robot robot, Effect e)
		{
			DamageUnit effect = (DamageUnit)e;
			// Zero or negative damage never triggers this rule.
			if (effect.Amount <= 0)
			{
				return false;
			}
			if (kill != null && effect.Kill != kill)
			{
				return false;
			}
			// The null-conditional makes sourceless damage yield a null name, so it fails any
			// "source" criterion.
			if (source != null && (effect.SourceCard?.Type.Name != source))
			{
				return false;
			}
			if (target != null && effect.TargetUnit.Card.Type.Name != target)
			{
				return false;
			}
			if (damageType != null && damageType != effect.DamageType)
				return false;
			Player targetPlayer = effect.TargetUnit.Player();
			// Damage from a card owned by the damaged unit's own player is ignored.
			if (effect.SourceCard != null && effect.SourceCard.Owner == targetPlayer.ProfileId)
			{
				return false;
			}
			// With own true, the rule fires only when the damaged unit belongs to this robot's
			// player; with false, only when it belongs to the other player.
			return (game.RobotFor(targetPlayer) == robot) == own;
		}
	}

	public class EndGameChatRule :ChatRule
	{
		private readonly bool? win;

		public EndGameChatRule(Dictionary<string, RuleSpec> criteria) : base("EndGame", criteria)
		{
			win = criteria.ContainsKey("win") ? ArgAsBool(criteria["win"], 0) : (bool?)null;
		}

		protected override bool CanRespond(Game game, Robot robot, Effect effect)
		{
			// null fires on any game end; otherwise, whether the winner's robot is this robot must
			// equal win.
			return win == null || (game.RobotFor(game.Winner) == robot) == win;
		}
	}

	public class TurnBeginChatRule :ChatRule
	{
		private readonly int? turn;

		public TurnBeginChatRule(Dictionary<string, RuleSpec> criteria) : base("TurnBegin", criteria)
		{
			turn = criteria.ContainsKey("turn")
				? ArgAsInt(criteria["turn"], 0) : (int?)null;
		}

		protected override bool CanRespond(Game game, Robot robot, Effect effect)
		{
			// Fires only on the exact turn number when "turn" is given.
			return turn == null || game.Turn == turn;
		}
	}

	public class UnitActivateAbilityChatRule :ChatRule
	{
		private readonly bool? me;
		private readonly string name;

		public UnitActivateAbilityChatRule(Dictionary<string, RuleSpec> criteria) : base("UnitActivateAbility", criteria)
		{
			me = criteria.ContainsKey("me") ? ArgAsBool(criteria["me"], 0) : (bool?)null;
			name = criteria.ContainsKey("name")
				? ArgAsString(criteria["name"], 0) : null;
		}

		protected override bool CanRespond(Game game, Robot robot, Effect e)
		{
			UnitActivateAbility effect = (UnitActivateAbility)e;
			if ((me != null) && me.Value)
			{
				return false;
			}
			// null matches any ability; otherwise the ability name must match, ignoring case.
			return name == null || string.Equals(name, effect.AbilityName, StringComparison.OrdinalIgnoreCase);
		}
	}
}
