/*
 * Base class for the actions a player can send during a battle, together with their text form.
 * Handle runs the permission check, tells the game an action is being handled, then runs the
 * subclass's DoHandle. Any IllegalActionException is turned into a rejection notice and a false
 * result. Parse turns space-separated text such as "sift 42" into a concrete action with Game and
 * Sender set, and each subclass's ToString writes the matching text. Game and Sender must be set
 * before Handle() is called, whether by Parse, by Handle(Game) or directly.
 */
using System;
using System.Globalization;

namespace CallersBane.Gameplay
{
    public abstract class BattleAction
    {
        public Game Game;
        public Player Sender;

        protected abstract void DoHandle();

        public abstract override string ToString();

        /// <summary>
        /// The order matters: CheckAllowed and OnActionHandling run before DoHandle, so a failed
        /// check never reaches the game state. Only IllegalActionException is caught; any other
        /// exception propagates to the caller.
        /// </summary>
        public bool Handle()
        {
            try
            {
                CheckAllowed();
                Game.OnActionHandling(this);
                DoHandle();
                return true;
            }
            catch (IllegalActionException e)
            {
                Game.OnActionRejected(this, e.Message);
                return false;
            }
        }

        /// <summary>
        /// MemberwiseClone copies fields only, so the copy shares Game, Sender and any DataMap or
        /// Card references with the original.
        /// </summary>
        public BattleAction ShallowCopy()
        {
            return (BattleAction) MemberwiseClone();
        }

        /// <summary>
        /// Sets the sender to the game's current active player. This replaces any sender chosen
        /// earlier, such as the explicit color Parse sets for "ready" or "surrender".
        /// </summary>
        public bool Handle(Game game)
        {
            this.Game = game;
            this.Sender = game.ActivePlayer;

            return Handle();
        }

        /// <summary>
        /// The default passes false for all three allowances. Subclasses override this to set one
        /// of them to true.
        /// </summary>
        protected virtual void CheckAllowed()
        {
            Game.CheckAllowedFor(allowUncontestedSender: false, allowOtherForAction: false, allowMulligan: false);
        }

        /// <summary>
        /// Appends each non-null target with a leading space: two targets give " p1 p2", and a null
        /// map gives "". The result can therefore be appended straight onto the rest of an action's
        /// text.
        /// </summary>
        internal static string Targets(DataMap data)
        {
            if (data == null)
            {
                return "";
            }

            var ret = "";

            foreach (var p in new[] {data.Pos1(), data.Pos2()})
            {
                if (p != null)
                {
                    ret += " " + p;
                }
            }

            return ret;
        }

        internal static string ColorName(Player p)
        {
            return p.Color == PlayerColor.BLACK ? "black" : "white";
        }

        /// <summary>
        /// A failed lookup raises ArgumentException, not IllegalActionException, so malformed text
        /// is not reported through OnActionRejected. Missing parts cause an index exception.
        /// </summary>
        public static BattleAction Parse(Game game, string action)
        {
            var parts = action.Split(' ');
            BattleAction act;
            var player = game.ActivePlayer;
            switch (parts[0])
            {
                case "ready":
                    act = EndPhase.NewInit();
                    // "ready" names its sender explicitly because either player can signal
                    // readiness, not only the active one.
                    player = parts[1] == "white" ? game.White : game.Black;
                    break;
                case "end":
                    // The phase is taken from the game's current phase, so EndPhase.CheckAllowed
                    // finds a match.
                    act = game.PhaseType == GamePhaseType.PreMain ? EndPhase.NewPreMain() : EndPhase.NewMain();
                    break;
                case "play":
                    // The card id is parsed with the invariant culture. The optional third and
                    // fourth parts are the target tiles.
                    act = new PlayCard(game.ActivePlayer.Hand.Get(long.Parse(parts[1], CultureInfo.InvariantCulture)) ??
                                       throw new ArgumentException("Card not in hand: " + action),
                        parts.Length > 2 ? game.TileAt(parts[2]) : null,
                        parts.Length > 3 ? game.TileAt(parts[3]) : null);
                    break;
                case "sac":
                    var card = game.ActivePlayer.Hand.Get(long.Parse(parts[1], CultureInfo.InvariantCulture)) ??
                               throw new ArgumentException("Card not in hand: " + action);
                    // Enum.Parse with no ignore-case flag is case-sensitive, so the text must
                    // match an enum member name exactly.
                    var sac = (SacrificeType) Enum.Parse(typeof(SacrificeType), parts[2]);
                    act = sac == SacrificeType.CARDS
                        ? SacrificeCard.ForCards(card)
                        : SacrificeCard.ForResource(card, sac.ToResource());
                    break;
                case "ability":
                    // The unit is given as "row,column" on the active player's board.
                    var p = parts[1].Split(',');
                    var unit = game.ActivePlayer.Board.TileFor(int.Parse(p[0], CultureInfo.InvariantCulture),
                                   int.Parse(p[1], CultureInfo.InvariantCulture))
                               .Unit ?? throw new ArgumentException("No unit: " + action);
                    var ability = unit.AbilityRule(parts[2]) ??
                                  throw new ArgumentException("No ability: " + action);
                    if (parts.Length == 3)
                    {
                        act = new ActivateAbility(ability, unit);
                    }
                    else
                    {
                        var ab = new ActivateAbility(ability, unit, game.TileAt(parts[3]));
                        if (parts.Length > 4)
                        {
                            // With a second target, the DataMap is rebuilt to hold both tiles. It
                            // replaces the single-target map the constructor made.
                            ab.Data = new DataMap(game.TileAt(parts[3]), game.TileAt(parts[4]));
                        }
                        
                        act = ab;
                    }
                    break;
                case "sift":
                    act = new SiftCard(long.Parse(parts[1], CultureInfo.InvariantCulture));
                    break;
                case "mulligan":
                    act = new Mulligan();
                    break;
                case "surrender":
                    // An optional color chooses who surrenders; if it is missing or is any other
                    // word, the active player surrenders.
                    player = parts.Length > 1 && parts[1] == "black" ? game.Black : 
                        parts.Length > 1 && parts[1] == "white" ? game.White : game.ActivePlayer;
                    act = new Surrender(game, player, Surrender.SurrenderState.USER);
                    break;
                default:
                    throw new ArgumentException("Unknown action " + action);
            }

            // Every parsed action gets its game and sender here, even a Surrender whose
            // constructor already set them.
            act.Game = game;
            act.Sender = player;
            return act;
        }
    }
}
