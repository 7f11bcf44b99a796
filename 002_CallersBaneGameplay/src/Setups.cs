using System;
using System.Collections.Generic;
using System.Linq;

namespace CallersBane.Gameplay
{
    public class CodedAvatarSetup : AvatarSetup, TargetSetup, Setup
    {
        private readonly Target target;
        private readonly int head;
        private readonly int body;
        private readonly int leg;
        private readonly int armBack;
        private readonly int armFront;

        public CodedAvatarSetup(Target target, int head, int body, int leg, int armBack, int armFront)
        {
            this.target = target;
            this.head = head;
            this.body = body;
            this.leg = leg;
            this.armBack = armBack;
            this.armFront = armFront;
        }

        public bool IsFor(Target target)
        {
            return this.target == target;
        }

        public AvatarEntity GetAvatar(int profileId)
        {
            return new AvatarEntity(profileId, head, body, leg, armBack, armFront);
        }
    }


    public class DefaultAvatarSetup : AvatarSetup, TargetSetup, Setup
    {
        private readonly ISetupServices services;

        public DefaultAvatarSetup(ISetupServices services = null)
        {
            // Without services, NoSetupServices.Instance is used, so services is never null.
            this.services = services ?? NoSetupServices.Instance;
        }

        public bool IsFor(Target target)
        {
            // For either player.
            return true;
        }

        public AvatarEntity GetAvatar(int profileId)
        {
            return services.FindOrCreateAvatar(profileId);
        }
    }


    /// <summary>
    /// A cosmetic avatar put on from a named outfit, falling back to the
    /// player's default avatar when the outfit is not found.
    /// </summary>
    public sealed class OutfitAvatarSetup : AvatarSetup, TargetSetup, Setup
    {
        private readonly Target target;
        private readonly string name;
        private readonly ISetupServices services;

        public OutfitAvatarSetup(Target target, string name, ISetupServices services)
        {
            this.target = target;
            this.name = name;
            this.services = services ?? NoSetupServices.Instance;
        }

        public bool IsFor(Target target)
        {
            return this.target == target;
        }

        public AvatarEntity GetAvatar(int profileId)
        {
            // If no outfit is found, the player's own avatar is used.
            return services.FindOutfit(profileId, name) ?? services.FindOrCreateAvatar(profileId);
        }
    }


    /// <summary>
    /// What one campaign battle left: the player's idols, however damaged, and
    /// how the battle ended. Read off the finished game.
    /// </summary>
    public sealed class CampaignBattleResult
    {
        public CampaignBattleResult(int profileId, CampaignBattleOutcome outcome, IReadOnlyList<int> idols)
        {
            if (idols == null)
            {
                throw new ArgumentNullException("idols");
            }
            if (idols.Count != 5)
            {
                throw new ArgumentException("A result has the health of " + 5
                    + " idols.", "idols");
            }

            this.ProfileId = profileId;
            this.Outcome = outcome;
            // The idols are copied, so later changes to the caller's list do not affect the
            // result.
            this.Idols = idols.ToArray();
        }

        /// <summary>
        /// The profile id the result belongs to.
        /// </summary>
        public int ProfileId
        {
            get;
        }

        /// <summary>
        /// Whether the battle was won, lost, or abandoned.
        /// </summary>
        public CampaignBattleOutcome Outcome
        {
            get;
        }

        /// <summary>
        /// Each idol's health at the end of the battle, in row order, at least
        /// zero.
        /// </summary>
        public IReadOnlyList<int> Idols
        {
            get;
        }


        /// <summary>
        /// The result of a finished battle, read off the board.
        /// </summary>
        public static CampaignBattleResult Of(Game game)
        {
            if (game == null)
            {
                throw new ArgumentNullException("game");
            }

            Player player = game.SetupPipe().GetPlayer(Target.P1);
            // Idol health is clamped at zero, because a result never holds negative health.
            // CampaignBattleResult needs exactly five idols.
            int[] idols = player.Board.Idols.Select(i => Math.Max(0, i.Hp)).ToArray();
            CampaignBattleOutcome outcome;
            if (game.Winner != null && game.Winner.ProfileId == player.ProfileId)
            {
                outcome = CampaignBattleOutcome.Won;
            }
            else if (player.GetSurrenderState() == Surrender.SurrenderState.SYSTEM)
            {
                outcome = CampaignBattleOutcome.Abandoned;
            }
            else
            {
                outcome = CampaignBattleOutcome.Lost;
            }
            return new CampaignBattleResult(player.ProfileId, outcome, idols);
        }
    }


    /// <summary>
    /// Records a campaign battle's result when the battle ends.
    /// </summary>
    public sealed class CampaignEndSetup : EndSetup
    {
        private readonly ISetupServices services;

        public CampaignEndSetup(long roadId, int battle, ISetupServices services = null)
        {
            this.RoadId = roadId;
            this.Battle = battle;
            this.services = services ?? NoSetupServices.Instance;
        }

        /// <summary>
        /// The road the battle is on.
        /// </summary>
        public long RoadId
        {
            get;
        }

        /// <summary>
        /// The battle's number on its road.
        /// </summary>
        public int Battle
        {
            get;
        }

        public override Rewards Handle(Game game, bool sendEffects)
        {
            if (game == null)
            {
                throw new ArgumentNullException("game");
            }
            // Games of type OTHER record nothing.
            if (game.Type == Game.GameType.OTHER)
            {
                return Rewards.NoReward;
            }

            services.RecordCampaignBattle(RoadId, Battle, CampaignBattleResult.Of(game));
            return Rewards.NoReward;
        }
    }


    public abstract class CardPlayedSetup : Setup
    {
        private readonly Target target;
        public abstract List<Effect> OnCardPlayed(Game game, Card card);

        protected CardPlayedSetup(Target target)
        {
            this.target = target;
        }


        public Target GetTarget()
        {
            return target;
        }


        protected Player GetPlayer(Game game)
        {
            return game.SetupPipe().GetPlayer(target);
        }
    }


    /// <summary>
    /// Wins the battle for the targeted player once the champion has fallen
    /// twice.
    /// </summary>
    public sealed class ChampionEndCondition : EndCondition
    {
        private readonly Target target;
        private readonly string championName;
        private readonly ChampionState state;
        private Player appliesToPlayer;

        public ChampionEndCondition(Target target, string championName, ChampionState state)
        {
            this.target = target;
            this.championName = championName ?? throw new ArgumentNullException("championName");
            this.state = state ?? throw new ArgumentNullException("state");
        }


        public override Target GetTarget()
        {
            return target;
        }


        public override void OnInit()
        {
            // The placement runs before this and must have crowned the champion. Without it, no
            // fall could ever be counted.
            if (this.state.Current == null)
            {
                throw new InvalidOperationException("champion: " + this.championName + " was not placed on the board.");
            }
            this.appliesToPlayer = game.SetupPipe().GetPlayer(target);
        }


        public override void CheckGameOver()
        {
            // The fall is counted here too, so the end condition does not rely on ChampionReturn
            // having run first. Update counts each removal only once, because it clears Current.
            this.state.Update();
            // A second fall wins for the targeted player, who is the champion owner's opponent in
            // ChampionSetup. This stays true even with a nemesis that would come back again.
            if (this.state.Deaths >= 2)
            {
                SetWinner(this.appliesToPlayer);
            }
        }


        public override bool IsFinal()
        {
            return true;
        }


        public override string Describe(bool fromYourPerspective)
        {
            return EndCondition.YouWinBy(fromYourPerspective) + "defeating " + this.championName + " twice (it returns once)";
        }
    }


    /// <summary>
    /// Places a battle's champion at its home before the first turn and
    /// crowns it with its boss buff.
    /// </summary>
    public sealed class ChampionPlacement : InitSetup
    {
        private readonly CardType cardType;
        private readonly Position home;
        private readonly int apBuff;
        private readonly int hpBuff;
        private readonly ChampionState state;

        public ChampionPlacement(Target target, CardType cardType, Position home, int apBuff, int hpBuff, ChampionState state) : base(target)
        {
            this.cardType = cardType ?? throw new ArgumentNullException("cardType");
            this.home = home ?? throw new ArgumentNullException("home");
            this.apBuff = apBuff;
            this.hpBuff = hpBuff;
            this.state = state ?? throw new ArgumentNullException("state");
        }


        public override List<Effect> OnInit(Game game)
        {
            if (game == null)
            {
                throw new ArgumentNullException("game");
            }

            List<Effect> effects = new List<Effect>(AddUnit(game, this.cardType, this.home));
            Unit unit = GetPlayer(game).Board.GetUnit(this.home);
            // Placement is a first appearance, so Returns is not counted.
            effects.AddRange(this.state.Crown(unit, this.apBuff, this.hpBuff, false));
            return effects;
        }


        public string Describe()
        {
            return "champion " + this.cardType.Name;
        }
    }


    /// <summary>
    /// A champion that comes back, a few turns after it falls, on an empty
    /// tile near its home. Only once, or after every fall, stronger each time.
    /// </summary>
    public sealed class ChampionReturn : MainBeginSetup
    {
        private readonly CardType cardType;
        private readonly Position home;
        private readonly int rounds;
        private readonly int apBuff;
        private readonly int hpBuff;
        private readonly ChampionState state;
        private readonly bool everyFall;
        private readonly int firstAp;
        private readonly int firstHp;

        public ChampionReturn(Target target, CardType cardType, Position home, int rounds, int apBuff, int hpBuff, ChampionState state)
            : this(target, cardType, home, rounds, apBuff, hpBuff, state, false, 0, 0)
        {
        }


        public ChampionReturn(Target target, CardType cardType, Position home, int rounds, int apBuff, int hpBuff, ChampionState state, bool everyFall, int firstAp, int firstHp) : base(target)
        {
            if (rounds < 1)
            {
                throw new ArgumentOutOfRangeException("rounds", rounds, "The champion returns after at least 1 turn.");
            }

            this.cardType = cardType ?? throw new ArgumentNullException("cardType");
            this.home = home ?? throw new ArgumentNullException("home");
            this.rounds = rounds;
            this.apBuff = apBuff;
            this.hpBuff = hpBuff;
            this.state = state ?? throw new ArgumentNullException("state");
            this.everyFall = everyFall;
            this.firstAp = firstAp;
            this.firstHp = firstHp;
        }


        public override List<Effect> OnMainBegin(Game game)
        {
            if (game == null)
            {
                throw new ArgumentNullException("game");
            }

            // Update must run before Current and Deaths are read, or a champion removed since the
            // last check would still look alive.
            this.state.Update();
            Player player = game.SetupPipe().GetPlayer(GetTarget());
            // Returns happen only on the targeted player's own turn, and only while the champion
            // is down after at least one fall. In once mode they happen only after the first fall
            // and only if it has not come back yet. So with the default constructor a second fall
            // leaves it gone for good.
            if (player != game.ActivePlayer || this.state.Current != null
                || this.state.Deaths == 0 || (!this.everyFall && (this.state.Deaths != 1 || this.state.HasReturned)))
            {
                return new List<Effect>();
            }

            // Turns away are counted only here, on the owner's turns that pass the checks above.
            // With rounds = 2 the champion comes back at the start of the owner's second turn
            // after it falls.
            this.state.CountTurnAway();
            if (this.state.TurnsAway < this.rounds)
            {
                return new List<Effect>();
            }

            // If no tile is free, TurnsAway stays at or above rounds. The champion then comes back
            // on the first later turn that has a free tile, with no further wait.
            Tile tile = FreeTile(player.Board, this.home);
            if (tile == null)
            {
                // Nowhere to stand: it tries again next turn.
                return new List<Effect>();
            }

            // The token is crowned through Crowning when it is created. Crown sets Current, so the
            // check above stops a second return until the next fall.
            List<Effect> effects = game.Rules.EvalEventRules(UnitUtil.CreateToken(game, this.cardType, player.ProfileId, tile, new Crowning(this)));
            effects.AddRange(game.Rules.ProcessChanges());
            return effects;
        }


        public override string Describe()
        {
            if (!this.everyFall)
            {
                return "- " + this.cardType.Name + " returns once, " + this.rounds
                    + (this.rounds == 1 ? " turn" : " turns") + " after falling";
            }
            return "- " + this.cardType.Name + " returns after every fall, " + this.rounds
                + (this.rounds == 1 ? " turn" : " turns") + " later, stronger each time";
        }


        /// <summary>
        /// The free tile nearest the home: the nearest row first, then the
        /// nearest column, then the lowest index.
        /// </summary>
        public static Tile FreeTile(Board board, Position home)
        {
            if (board == null)
            {
                throw new ArgumentNullException("board");
            }
            if (home == null)
            {
                throw new ArgumentNullException("home");
            }

            // Ties in row distance go to the nearer column, and further ties to the lower index,
            // so the choice is fixed. It returns null when the board has no empty tile.
            return board.EmptyTiles()
                .OrderBy(t => Math.Abs(t.Position.Row - home.Row))
                .ThenBy(t => Math.Abs(t.Position.Column - home.Column))
                .ThenBy(t => t.Position.Index)
                .FirstOrDefault();
        }


        private sealed class Crowning : IUnitCreated
        {
            private readonly ChampionReturn owner;

            public Crowning(ChampionReturn owner)
            {
                this.owner = owner;
            }


            public List<Effect> OnUnitCreated(Unit unit)
            {
                if (!this.owner.everyFall)
                {
                    return this.owner.state.Crown(unit, this.owner.apBuff, this.owner.hpBuff, true);
                }
                // Returns is still the count before this return, so crown is 1 on the first
                // return, 2 on the second, and so on. With firstAp 2 and apBuff 1 the returns get
                // +3, then +4 Attack; the same holds for Health.
                int crown = this.owner.state.Returns + 1;
                return this.owner.state.Crown(unit, this.owner.firstAp + this.owner.apBuff * crown,
                    this.owner.firstHp + this.owner.hpBuff * crown, true);
            }


            public bool CanCreate(Unit unit)
            {
                return true;
            }
        }
    }


    /// <summary>
    /// A whole champion bundle: where it stands, how it comes back, and
    /// winning by defeating it twice.
    /// </summary>
    public sealed class ChampionSetup : ICompositeSetup, Setup
    {
        private readonly List<Setup> parts;

        public ChampionSetup(Target target, string name, int row, int col, int apBuff, int hpBuff, int rounds, int returnAp, int returnHp, CardDatabase cards)
        {
            if (cards == null)
            {
                throw new ArgumentNullException("cards");
            }

            CardType card = cards.FindByName(name);
            Position home = Position.Get(row, col);
            ChampionState state = new ChampionState();
            this.parts = new List<Setup> {
                new ChampionPlacement(target, card, home, apBuff, hpBuff, state),
                new ChampionReturn(target, card, home, rounds, returnAp, returnHp, state),
                new ChampionEndCondition(Targets.Other(target), card.Name, state),
                new DestroyIdolsEndCondition(Targets.Other(target), 3)
            };
        }

        public IEnumerable<Setup> Parts()
        {
            return this.parts;
        }
    }


    /// <summary>
    /// One champion's falls and comings back over a battle, shared by the
    /// setups that place it, return it and end the battle on it.
    /// </summary>
    public sealed class ChampionState
    {
        /// <summary>
        /// The champion standing on the board, or null while it is down --
        /// between falling and coming back.
        /// </summary>
        public Unit Current
        {
            get;
            set;
        }

        /// <summary>
        /// How many times it has fallen over the battle.
        /// </summary>
        public int Deaths
        {
            get;
            private set;
        }

        /// <summary>
        /// The turns counted since its last fall.
        /// </summary>
        public int TurnsAway
        {
            get;
            private set;
        }

        /// <summary>
        /// How many times it has come back.
        /// </summary>
        public int Returns
        {
            get;
            private set;
        }

        public bool HasReturned
        {
            get { return Returns > 0; }
        }

        /// <summary>
        /// Counts a fall once the current champion has been removed from the
        /// board.
        /// </summary>
        public void Update()
        {
            // Only a removed current champion counts. Calling this again while the champion is
            // down, or while it stands, changes nothing.
            if (Current == null || !Current.IsRemoved())
            {
                return;
            }

            Current = null;
            Deaths++;
            TurnsAway = 0;
        }


        /// <summary>
        /// Counts one more turn away.
        /// </summary>
        public void CountTurnAway()
        {
            TurnsAway++;
        }


        /// <summary>
        /// Crowns a champion: marks it as the boss and gives it its boss buff,
        /// counting a return when it comes back.
        /// </summary>
        public List<Effect> Crown(Unit unit, int apBuff, int hpBuff, bool returning)
        {
            if (unit == null)
            {
                throw new ArgumentNullException("unit");
            }

            // Current is replaced by the new unit. A crown on a unit that is not the champion
            // would redirect every later check.
            this.Current = unit;
            if (returning)
            {
                this.Returns++;
            }
            unit.SetBoss(true);
            return EnchantmentRule.StartbuffUnit(new Boss(apBuff, hpBuff, true), unit);
        }

    }


    /// <summary>
    /// Draws a number of scrolls for the targeted player when the battle opens.
    /// </summary>
    public sealed class DrawCardsSetup : InitSetup
    {
        private readonly int count;

        public DrawCardsSetup(Target target, int count) : base(target)
        {
            if (count < 1)
            {
                // The count must be at least 1. Zero or a negative value throws here.
                throw new ArgumentOutOfRangeException("count", count, "At least 1 scroll.");
            }
            this.count = count;
        }


        /// <summary>
        /// How many scrolls are drawn.
        /// </summary>
        public int Count
        {
            get
            {
                return this.count;
            }
        }


        public override List<Effect> OnInit(Game game)
        {
            if (game == null)
            {
                throw new ArgumentNullException("game");
            }
            return GetPlayer(game).DrawCards(this.count);
        }
    }


    /// <summary>
    /// Applies its inner unit setup to the first <c>count</c> non-token units
    /// created for the targeted player, optionally only those of a kind or a
    /// sub type.
    /// </summary>
    public sealed class FirstUnitsSetup : UnitSetup
    {
        private readonly int count;
        private readonly SubType? subType;
        private readonly CardKind? kind;
        private readonly UnitSetup inner;
        private int applied;

        public FirstUnitsSetup(Target target, int count, string subType, UnitSetup inner)
            : base(Targets.UnitFilter(target))
        {
            if (count < 1)
            {
                throw new ArgumentOutOfRangeException("count", count, "At least 1 unit.");
            }
            this.count = count;
            // One string picks either a kind or a sub type. 'creature' and 'structure' are read as
            // kinds first. Anything else must be a sub type or 'any', or the constructor throws.
            this.kind = ParseKind(subType);
            this.subType = this.kind == null ? ParseSubType(subType) : (SubType?)null;
            this.inner = inner ?? throw new ArgumentNullException("inner");
        }


        public override List<Effect> OnUnitCreated(Unit unit)
        {
            if (unit == null)
            {
                throw new ArgumentNullException("unit");
            }
            // Only a unit the inner setup accepts, and which is not a token, can use up one of the
            // count slots. A rejected unit never uses one.
            if (this.applied >= this.count || unit.Card.IsToken() || !this.inner.CanApplyTo(unit))
            {
                return new List<Effect>();
            }
            if (this.subType != null && !unit.Card.IsSubType((SubType)this.subType))
            {
                return new List<Effect>();
            }
            if (this.kind != null && unit.Card.Type.Kind != (CardKind)this.kind)
            {
                return new List<Effect>();
            }

            // The slot is counted before the inner setup runs, so count is never exceeded, even if
            // the inner setup fails partway.
            this.applied++;
            return this.inner.OnUnitCreated(unit);
        }


        /// <summary>
        /// A 'kind' is 'creature' or 'structure'; anything else is none.
        /// </summary>
        public static CardKind? ParseKind(string name)
        {
            string value = name?.Trim();
            if (string.Equals(value, "creature", StringComparison.OrdinalIgnoreCase))
            {
                return CardKind.CREATURE;
            }
            if (string.Equals(value, "structure", StringComparison.OrdinalIgnoreCase))
            {
                return CardKind.STRUCTURE;
            }
            return null;
        }


        /// <summary>
        /// A sub type's name, or 'any' for all of them. Case is ignored.
        /// </summary>
        public static SubType? ParseSubType(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("A sub type or 'any' is needed.", "name");
            }
            if (string.Equals(name.Trim(), "any", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            SubType parsed;
            // IsDefined rejects the numbers and flag mixes that TryParse accepts, such as "7".
            if (Enum.TryParse(name.Trim(), true, out parsed) && Enum.IsDefined(typeof(SubType), parsed))
            {
                return parsed;
            }
            throw new ArgumentException("Unknown sub type '" + name + "'.", "name");
        }
    }


    /// <summary>
    /// The battle's ground: a flood that sweeps a line of tiles away at the
    /// turn's end, a rockfall that strikes a few tiles, a fire that burns a
    /// lane, or a blessing that favours a tile. It acts on the player whose
    /// turn it is.
    /// </summary>
    public sealed class GroundSetup : MainBeginSetup
    {
        /// <summary>
        /// The kinds of ground a battle can have.
        /// </summary>
        public const string Flood = "flood";
        public const string Rockfall = "rockfall";
        public const string Fire = "fire";
        public const string Blessing = "blessing";

        private readonly string kind;
        private readonly int every;
        private readonly int min;
        private readonly int max;
        private readonly int amount;
        private int turnsBegun;
        // The tiles warned at the turn's opening, struck at its end.
        private List<Tile> warned = new List<Tile>();

        /// <summary>
        /// The target is fixed at P1, but the ground acts on the active player's board, so both
        /// sides are affected.
        /// </summary>
        public GroundSetup(string kind, int every, int min, int max, int amount) : base(Target.P1)
        {
            if (kind != Flood && kind != Rockfall && kind != Fire && kind != Blessing)
            {
                throw new ArgumentException("A battle's ground is flood, rockfall, fire or blessing: " + kind, "kind");
            }
            if (every < 1)
            {
                throw new ArgumentOutOfRangeException("every", every, "The ground acts every 1st turn or less often.");
            }
            if (kind == Rockfall && (min < 0 || max < 1 || min > max || amount < 1))
            {
                throw new ArgumentException("A rockfall strikes from min (0 or more) to max (1 or more, not below min) tiles for at least 1 damage.");
            }
            if (kind == Fire && amount < 1)
            {
                throw new ArgumentOutOfRangeException("amount", amount, "A fire deals at least 1 damage.");
            }
            if (kind == Blessing && amount < 1)
            {
                throw new ArgumentOutOfRangeException("amount", amount, "A blessing gives at least +1/+1.");
            }

            this.kind = kind;
            this.every = every;
            this.min = min;
            this.max = max;
            this.amount = amount;
        }


        public override List<Effect> OnMainBegin(Game game)
        {
            if (game == null)
            {
                throw new ArgumentNullException("game");
            }

            // Each player's turn counts.
            this.turnsBegun++;
            // The old warning is dropped before the skip check. A turn on which the ground does
            // not act therefore leaves nothing for OnMainEnd to strike.
            this.warned = new List<Tile>();
            // turnsBegun counts both players' turns, so (turnsBegun + 1) / 2 is the round number:
            // turns 1 and 2 are round 1, turns 3 and 4 round 2. With every = 2 the ground acts in
            // rounds 2, 4, 6, so on turns 3, 4, 7, 8, and each player's side is hit once in each
            // of those rounds.
            if ((this.turnsBegun + 1) / 2 % this.every != 0)
            {
                return new List<Effect>();
            }


            Board board = game.ActivePlayer.Board;
            // The first column of every row for the flood; a random row for a
            // fire; a random tile for a blessing; else a random handful.
            if (this.kind == Flood)
            {
                // The flood always takes column 0 of all five rows.
                this.warned = Enumerable.Range(0, 5).Select(row => board.TileFor(row, 0)).ToList();
            }
            else if (this.kind == Fire)
            {
                this.warned = board.TilesForRow(RandomUtil.Rnd(5)).ToList();
            }
            else if (this.kind == Blessing)
            {
                this.warned = board.Tiles().Sample(1);
            }
            else
            {
                // The count falls between min and max, both ends included: Rnd(max - min + 1)
                // gives 0 to max - min. With min 1 and max 3 that is 1, 2 or 3 tiles. With min 0
                // the turn may warn no tiles at all, and no effect is sent.
                this.warned = board.Tiles().Sample(this.min + RandomUtil.Rnd(this.max - this.min + 1));
            }
            return this.warned.Count == 0
                ? new List<Effect>()
                : new List<Effect>() { new GroundTiles(this.kind, this.warned, false) };
        }


        public override List<Effect> OnMainEnd(Game game)
        {
            if (game == null)
            {
                throw new ArgumentNullException("game");
            }

            if (this.warned.Count == 0)
            {
                return new List<Effect>();
            }

            // The warned list is swapped out before any unit is struck. A second OnMainEnd in the
            // same turn then finds it empty and does nothing.
            List<Tile> struck = this.warned;
            this.warned = new List<Tile>();
            List<Effect> hits = new List<Effect>();
            // The units are copied with ToList before the loop. The flood removes units from their
            // tiles while the loop runs, and the copy keeps those removals from changing what is
            // iterated. Units already destroyed are skipped.
            foreach (Unit unit in struck.Where(t => t.IsOccupied).Select(t => t.Unit).Where(u => !u.IsDestroyed()).ToList())
            {
                if (this.kind == Blessing)
                {
                    // A blessing favours the unit standing there -- it never harms.
                    unit.ModifyAp(this.amount);
                    unit.ModifyHp(this.amount);
                }
                else if (this.kind == Flood)
                {
                    // The flood removes the unit; a card that is not a token goes to the graveyard.
                    Player player = unit.Player();
                    Tile tile = unit.Tile();
                    // RemoveUnit is given hits to add its effects to. UnsummonUnit is added after
                    // it, so the removal's own effects come before the unsummon.
                    Card card = tile.RemoveUnit(hits).Card;
                    if (!card.IsToken())
                    {
                        player.Graveyard.Push(card);
                    }
                    hits.Add(new UnsummonUnit(tile));
                }
                else
                {
                    hits.AddRange(unit.Damage(AttackType.UNDEFINED, DamageType.PHYSICAL, this.amount, null));
                }
            }


            // Changes are processed after every unit has been struck, so units that die are
            // cleared at once. The strike effect goes first in the returned list, and the
            // evaluated hits follow it.
            hits.AddRange(game.Rules.ProcessChanges());
            List<Effect> effects = new List<Effect>() { new GroundTiles(this.kind, struck, true) };
            effects.AddRange(game.Rules.EvalEventRules(hits));
            return effects;
        }


        public override string Describe()
        {
            string when = "- Every " + SpellAtMainBeginSetup.GetOrdinal(this.every) + "turn";
            if (this.kind == Flood)
            {
                return when + " the river floods the front line of the side whose turn it is: at the turn's end it sweeps away every unit there";
            }
            if (this.kind == Fire)
            {
                return when + " fire runs down a lane of the side whose turn it is, marked at its start: at its end each unit there takes " + this.amount + " damage";
            }
            if (this.kind == Blessing)
            {
                return when + " the ground blesses a tile of the side whose turn it is, marked at its start: at its end the unit there gets +" + this.amount + " Attack and +" + this.amount + " Health";
            }
            return when + " rocks fall on "
                + (this.min == this.max ? this.min.ToString(System.Globalization.CultureInfo.InvariantCulture) : this.min + " to " + this.max)
                + (this.max == 1 ? " tile" : " tiles") + " of the side whose turn it is, marked at its start: at its end each unit there takes " + this.amount + " damage";
        }
    }


    /// <summary>
    /// The tiles a piece of ground acts on: a warning at the turn's opening,
    /// a strike at its end.
    /// </summary>
    public sealed class GroundTiles : Effect
    {
        /// <summary>
        /// "flood", "rockfall", "fire" or "blessing" -- what to draw it as.
        /// </summary>
        public readonly string Kind;

        /// <summary>
        /// Where the ground is.
        /// </summary>
        public readonly System.Collections.Generic.List<Tile> Tiles;

        /// <summary>
        /// True when the ground strikes these tiles now, false when it warns.
        /// </summary>
        public readonly bool Strike;

        public GroundTiles(string kind, System.Collections.Generic.IEnumerable<Tile> tiles, bool strike)
        {
            Kind = kind;
            // Tiles is a copy, so later changes to the setup's list do not reach the effect.
            Tiles = tiles.ToList();
            Strike = strike;
        }


        protected override void Fields(System.Collections.Generic.Dictionary<string, object> o)
        {
            o["kind"] = Kind;
            o["tiles"] = TilesJson(Tiles);
            o["strike"] = Strike;
        }
    }


    /// <summary>
    /// Sets the starting health of the targeted player's idol in a row,
    /// no higher than its maximum.
    /// </summary>
    public sealed class IdolHpSetup : InitSetup
    {
        private readonly int row;
        private readonly int hp;

        public IdolHpSetup(Target target, int row, int hp) : base(target)
        {
            if (row < 0 || row >= 5)
            {
                throw new ArgumentOutOfRangeException("row", row, "An idol's row is 0 to " + 4 + ".");
            }
            if (hp < 1)
            {
                throw new ArgumentOutOfRangeException("hp", hp, "An idol starts a battle with at least 1 health.");
            }

            this.row = row;
            this.hp = hp;
        }


        public int Row
        {
            get
            {
                return this.row;
            }
        }

        public int Hp
        {
            get
            {
                return this.hp;
            }
        }

        public override List<Effect> OnInit(Game game)
        {
            if (game == null)
            {
                throw new ArgumentNullException("game");
            }

            Idol idol = GetPlayer(game).Board.Idols[this.row];
            // Health above the maximum is lowered to the maximum: hp 15 with MaxHp 10 gives 10.
            idol.SetHp(Math.Min(this.hp, idol.MaxHp));
            return new List<Effect>();
        }
    }


    /// <summary>
    /// A whole legend bundle: a champion that is placed and returns once,
    /// without an end condition of its own.
    /// </summary>
    public sealed class LegendSetup : ICompositeSetup, Setup
    {
        private readonly List<Setup> parts;

        public LegendSetup(Target target, string name, int row, int col, int apBuff, int hpBuff, int rounds, int returnAp, int returnHp, CardDatabase cards)
        {
            if (cards == null)
            {
                throw new ArgumentNullException("cards");
            }

            CardType card = cards.FindByName(name);
            Position home = Position.Get(row, col);
            ChampionState state = new ChampionState();
            // There is no end condition here, and the champion returns only once, because the
            // short constructor sets everyFall to false.
            this.parts = new List<Setup> {
                new ChampionPlacement(target, card, home, apBuff, hpBuff, state),
                new ChampionReturn(target, card, home, rounds, returnAp, returnHp, state)
            };
        }

        public IEnumerable<Setup> Parts()
        {
            return this.parts;
        }
    }


    /// <summary>
    /// A whole nemesis bundle: a champion who comes back after every fall,
    /// tougher each time (the return buff stacking on, not replacing, the
    /// base).
    /// </summary>
    public sealed class NemesisSetup : ICompositeSetup, Setup
    {
        private readonly List<Setup> parts;

        public NemesisSetup(Target target, string name, int row, int col, int apBuff, int hpBuff, int rounds, int returnAp, int returnHp, CardDatabase cards)
        {
            if (cards == null)
            {
                throw new ArgumentNullException("cards");
            }

            CardType card = cards.FindByName(name);
            Position home = Position.Get(row, col);
            ChampionState state = new ChampionState();
            this.parts = new List<Setup> {
                new ChampionPlacement(target, card, home, apBuff, hpBuff, state),
                new ChampionReturn(target, card, home, rounds, returnAp, returnHp, state, true, apBuff, hpBuff)
            };
        }

        public IEnumerable<Setup> Parts()
        {
            return this.parts;
        }
    }


    /// <summary>
    /// The first creature the targeted player calls that is destroyed in a
    /// battle comes back once.
    /// </summary>
    public sealed class ReviveFirstSetup : UnitSetup
    {
        /// <summary>
        /// The name of the second wind's enchantment.
        /// </summary>
        public const string BuffName = "Second wind";

        /// <summary>
        /// What the second wind says.
        /// </summary>
        public const string BuffDescription = "The first creature you called that is destroyed this battle comes back once.";

        public ReviveFirstSetup(Target target) : base(Targets.UnitFilter(target))
        {
        }


        /// <summary>
        /// True once the creature has come back.
        /// </summary>
        public bool IsSpent
        {
            get;
            private set;
        }

        public override List<Effect> OnUnitCreated(Unit unit)
        {
            if (unit == null)
            {
                throw new ArgumentNullException("unit");
            }
            // Creatures only, and no tokens.
            if (IsSpent || !unit.Card.IsCreature() || unit.Card.IsToken())
            {
                return new List<Effect>();
            }
            return EnchantmentRule.BuffUnit(new ReviveEnchantment(this), unit, unit.Card);
        }


        /// <summary>
        /// Spends the second wind: true once, when it is not spent yet.
        /// </summary>
        public bool Spend()
        {
            if (IsSpent)
            {
                return false;
            }
            IsSpent = true;
            return true;
        }


        /// <summary>
        /// Stands on the enchanted creature, watching for its destruction.
        /// </summary>
        [SetupClass]
        private sealed class ReviveEnchantment : EnchantmentRule
        {
            private readonly ReviveFirstSetup source;

            public ReviveEnchantment(ReviveFirstSetup source)
            {
                this.source = source;
            }


            protected override List<Effect> Enchant(Unit unit)
            {
                ReviveOnDeath watch = new ReviveOnDeath(source);
                watch.Init(unit);
                Add(watch);
                return new List<Effect>();
            }


            public override EnchantmentInfo GetEnchantmentInfo()
            {
                return new EnchantmentInfo(new DescBuilder().Replace(ReviveFirstSetup.BuffName), new DescBuilder().Replace(ReviveFirstSetup.BuffDescription), EnchantmentType.BUFF);
            }
        }
    }


    /// <summary>
    /// When the enchanted creature is destroyed, brings it back on its empty
    /// tile and spends the second wind.
    /// </summary>
    [SetupClass]
    public sealed class ReviveOnDeath : UnitDestroyedRule
    {
        private readonly ReviveFirstSetup source;

        public ReviveOnDeath(ReviveFirstSetup source)
        {
            this.source = source ?? throw new ArgumentNullException("source");
        }


        public override bool IsTrigger(RemoveUnit e)
        {
            // The revive fires only on an empty tile, and only while not spent. Every creature
            // called before the first death carries the watch, and the first one destroyed takes
            // it.
            return base.IsTrigger(e) && !this.source.IsSpent && e.Tile.IsEmpty;
        }


        protected override List<Effect> Eval(RemoveUnit e)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }
            // The revived unit is a token of the destroyed unit's card type, so it does not get
            // the second wind again, and a flood would not send it to the graveyard.
            return UnitUtil.CreateToken(Game, e.Unit.Card.Type, Unit().Card.Owner, e.Tile, new Revival(this.source));
        }


        private sealed class Revival : IUnitCreated
        {
            private readonly ReviveFirstSetup source;

            public Revival(ReviveFirstSetup source)
            {
                this.source = source;
            }


            public bool CanCreate(Unit unit)
            {
                // The check is made again at creation. If two watched creatures die in the same
                // pass, only one of them is revived.
                return !this.source.IsSpent;
            }


            public List<Effect> OnUnitCreated(Unit unit)
            {
                // Spending happens on creation, not on the trigger, so a revive that fails to
                // create a unit leaves the second wind in place.
                this.source.Spend();
                return new List<Effect>();
            }
        }
    }
}
