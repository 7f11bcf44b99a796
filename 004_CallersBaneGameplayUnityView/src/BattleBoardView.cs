using System;
using System.Collections.Generic;
using System.Linq;
using CallersBane.Gameplay;
using CallersBane.Gameplay.Client;
using UnityEngine;

namespace CallersBane.Gameplay.UnityView
{
    /// <summary>
    /// The board of a battle. It takes the game's effects (as effects or in their wire form),
    /// plays them one after another through the client effect queue, and keeps a unit object on
    /// every tile the effects put a unit on: summoned, moved, teleported, removed.
    ///
    /// With UseArt each unit is a UnitView with its art from ArtLibrary; an attack, an ability or
    /// a summon then holds the queue until the unit reaches its effect point (the queue's watchdog
    /// ends a wait that never does). Without art a unit is a bare object and each effect takes
    /// only its queue time.
    /// </summary>
    public sealed class BattleBoardView : MonoBehaviour
    {
        public bool UseArt;

        /// <summary>The units shown, by tile ("white 1,2": colour, then "row,column").</summary>
        public IReadOnlyDictionary<string, GameObject> Units => units.ToDictionary(u => u.Key, u => u.Value.Go);

        /// <summary>True while an effect plays or waits in the queue.</summary>
        public bool IsBusy => queue != null && (queue.Current != null || queue.Pending.Count > 0);

        private sealed class Piece
        {
            public GameObject Go;
            public UnitView View;
        }

        private sealed class Slide
        {
            public Transform Unit;
            public Vector3 From, To;
            public float Elapsed;
        }

        private readonly Dictionary<string, Piece> units = new Dictionary<string, Piece>();
        private readonly Dictionary<string, int> idols = new Dictionary<string, int>();
        private readonly List<Slide> slides = new List<Slide>();
        private ClientEffectQueue queue;
        private CardDatabase cards;
        private string leftColor;

        // The effect held until its unit reports the effect point, and that unit.
        private QueuedEffect awaited;
        private UnitView awaitedUnit;

        /// <summary>
        /// <paramref name="playerColor"/> is the side drawn on the left (bottom), as the player
        /// whose view this is; the seats of a game are profiles 1 (white) and 2 (black). The game id
        /// only names the game the effects come from.
        /// </summary>
        public void Init(string playerColor, bool singlePlayer, CardDatabase cards, long gameId)
        {
            this.cards = cards;
            leftColor = playerColor;
            queue = new ClientEffectQueue(playerColor, playerColor == "black" ? 2 : 1, singlePlayer);
            // Effects the queue leaves open (no duration) are held only while a unit animates them.
            queue.Duration = e => ClientEffectQueue.DefaultDuration(e) ?? (e == awaited ? (float?)null : 0f);
            queue.Started += Play;
        }

        public void Receive(IReadOnlyList<Effect> effects)
        {
            ReceiveWire(effects.Select(e => e.ToWire()).ToList());
        }

        public void ReceiveWire(List<Dictionary<string, object>> effects)
        {
            queue.ReceiveNewEffects(effects);
        }

        /// <summary>An idol's hit points as the effects last told them.</summary>
        public int IdolHp(string color, int position)
        {
            return idols.TryGetValue(color + " " + position, out int hp) ? hp : IdolDisplay.DefaultHp;
        }

        private void Update()
        {
            if (queue == null) return;
            float dt = Time.deltaTime;
            for (int i = slides.Count - 1; i >= 0; i--)
            {
                Slide s = slides[i];
                s.Elapsed += dt;
                float t = Mathf.Clamp01(s.Elapsed / MotionConstants.MoveTweenSeconds);
                if (s.Unit != null) s.Unit.position = Vector3.Lerp(s.From, s.To, t);
                if (t >= 1f || s.Unit == null) slides.RemoveAt(i);
            }
            queue.Update(dt);
            queue.FixedUpdate();
        }

        private void Play(QueuedEffect e)
        {
            awaited = null;
            awaitedUnit = null;
            Dictionary<string, object> d = e.Data;
            switch (e.Type)
            {
                case "SummonUnit":
                    Summon(e, Tile(d["target"]), cards.ById(Convert.ToInt32(((Dictionary<string, object>)d["card"])["typeId"])));
                    break;
                case "MoveUnit":
                    Move(Tile(d["from"]), Tile(d["to"]));
                    break;
                case "TeleportUnits":
                    // All pieces are lifted first, so units that swap tiles don't overwrite each other.
                    var pairs = ((List<object>)d["units"]).Cast<Dictionary<string, object>>()
                        .Select(p => (piece: Lift(Tile(p["from"])), to: Tile(p["to"]))).ToList();
                    foreach (var (piece, to) in pairs)
                        if (piece != null) Put(piece, to, false);
                    break;
                case "UnitAttackTile":
                    Attack(e, Tile(d["source"]), UnitSpot(Tile(d["target"])), MotionConstants.AttackTileZOffset);
                    break;
                case "SiegeAttackTiles":
                    Attack(e, Tile(d["source"]), UnitSpot(Tile(((List<object>)d["targets"])[0])), MotionConstants.AttackTileZOffset);
                    break;
                case "UnitAttackIdol":
                    Dictionary<string, object> attacker = Tile(d["attacker"]);
                    Attack(e, attacker, SpriteNode.V(BoardLayout.IdolPosition(!Left(attacker), Convert.ToInt32(d["idol"]))),
                        MotionConstants.AttackIdolZOffset);
                    break;
                case "UnitAttackDone":
                    View(Tile(d["source"]))?.AttackDone();
                    break;
                case "DamageUnit":
                case "TerminateUnit":
                    View(Tile(d["targetTile"]))?.PlayAnimation("Damage");
                    break;
                case "HealUnit":
                    View(Tile(d["target"]))?.Heal();
                    break;
                case "EnchantUnit":
                    View(Tile(d["target"]))?.PlayEnchantmentAnim(((List<object>)d["enchantTags"]).Select(t => (string)t));
                    break;
                case "UnitActivateAbility":
                    if (!ClientEffectQueue.IsMoveLike(e.Field("name")))
                        Await(e, View(Tile(d["unit"])), u => u.PlayAnimation("ActivateAbility"));
                    break;
                case "UnitPlayAnimation":
                    if (e.Field("animation") == "HIT") View(Tile(d["tile"]))?.PlayAnimation("Damage");
                    else Await(e, View(Tile(d["tile"])), u => u.PlayAnimation("ActivateAbility"));
                    break;
                case "RemoveUnit":
                    Destroy(Lift(Tile(d["tile"]))?.Go);
                    break;
                case "UnsummonUnit":
                    Destroy(Lift(Tile(d["target"]))?.Go);
                    break;
                case "DamageIdol":
                case "HealIdol":
                case "IdolUpdate":
                    var idol = (Dictionary<string, object>)d["idol"];
                    idols[idol["color"] + " " + idol["position"]] = Convert.ToInt32(idol["hp"]);
                    break;
                case "SurrenderIdolEffect":
                    idols[e.Color + " " + e.IdolId] = 0;
                    break;
                case "TurnBegin":
                    foreach (Piece p in units.Values) p.View?.AttackFullyCompleted();
                    break;
            }
        }

        private void Summon(QueuedEffect e, Dictionary<string, object> tile, CardType card)
        {
            var piece = new Piece { Go = new GameObject(card.Name) };
            piece.Go.transform.parent = transform;
            Position p = Position.Parse((string)tile["position"]);
            piece.Go.transform.position = SpriteNode.V(BoardLayout.UnitSpawnPosition(Left(tile), p.Row, p.Column));
            units[Key(tile)] = piece;
            if (!UseArt) return;
            piece.View = piece.Go.AddComponent<UnitView>();
            piece.View.EffectDonePoint += Reached;
            Await(e, piece.View, u => u.Init(card, Left(tile), p.Row, p.Column));
            // A unit without summon effects stands at once and reports nothing.
            if (piece.View.SummonDone) Reached(piece.View);
        }

        private void Move(Dictionary<string, object> from, Dictionary<string, object> to)
        {
            Piece piece = Lift(from);
            if (piece != null) Put(piece, to, true);
        }

        private void Put(Piece piece, Dictionary<string, object> tile, bool slide)
        {
            units[Key(tile)] = piece;
            Position p = Position.Parse((string)tile["position"]);
            Vector3 to = UnitSpot(tile);
            if (piece.View != null)
            {
                piece.View.StopTweens();
                piece.View.SetTilePosition(p.Row, p.Column, to.z);
            }
            if (slide) slides.Add(new Slide { Unit = piece.Go.transform, From = piece.Go.transform.position, To = to });
            else piece.Go.transform.position = to;
        }

        private void Attack(QueuedEffect e, Dictionary<string, object> source, Vector3 target, float zOffset)
        {
            // The shot aims zOffset short of the target, on the attacker's side.
            Await(e, View(source), u => u.UnitAttack(target, -u.DirectionMod * zOffset));
        }

        /// <summary>Holds the effect until the unit reports its effect point (it may do so at once).</summary>
        private void Await(QueuedEffect e, UnitView unit, Action<UnitView> act)
        {
            if (unit == null) return;
            awaited = e;
            awaitedUnit = unit;
            act(unit);
        }

        private void Reached(UnitView unit)
        {
            if (unit != awaitedUnit) return;
            awaited = null;
            awaitedUnit = null;
        }

        private Piece Lift(Dictionary<string, object> tile)
        {
            string key = Key(tile);
            if (!units.TryGetValue(key, out Piece piece)) return null;
            units.Remove(key);
            return piece;
        }

        private UnitView View(Dictionary<string, object> tile)
        {
            return units.TryGetValue(Key(tile), out Piece piece) ? piece.View : null;
        }

        private Vector3 UnitSpot(Dictionary<string, object> tile)
        {
            Position p = Position.Parse((string)tile["position"]);
            return SpriteNode.V(BoardLayout.UnitMoveTarget(Left(tile), p.Row, p.Column, BoardLayout.UnitY));
        }

        private bool Left(Dictionary<string, object> tile) => (string)tile["color"] == leftColor;

        private static Dictionary<string, object> Tile(object wire) => (Dictionary<string, object>)wire;

        private static string Key(Dictionary<string, object> tile) => tile["color"] + " " + tile["position"];
    }
}
