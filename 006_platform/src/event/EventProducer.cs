/*
 * Central fan-out for game statistics. Each public method builds one event from the game's current
 * state and passes it, synchronously and in registration order, to a fixed list of consumers
 * created once by the static constructor. Every method first skips simulated games and spectate
 * clones. The game start, turn, sacrifice, card play, ability and game end methods call
 * game.IncMessageId before building the event, because the GameEvent constructor reads
 * game.MessageId() into the event. The draw, mulligan, unit, damage and heal methods don't, so
 * their events carry the id as it stands.
 */
using System.Collections.Generic;
using battle;
using CallersBane.Gameplay;
using CallersBane.Server.Balance;
using CallersBane.Server.Host;
using @event.consumer;
using Game = battle.Game;
using Player = battle.Player;
namespace @event
{
    public abstract class EventProducer
    {
        /// <summary>
        /// Runs once, before EventProducer is first used. The order set here is the order in which
        /// Trigger notifies the consumers.
        /// </summary>
        static EventProducer()
        {
            consumers = new List<EventConsumer>();
            consumers.Add(new PlayerStatsConsumer());
            consumers.Add(new CardStatsConsumer());
			// The competitive consumer gets two separate clock delegates reading Java's current
			// milliseconds, one for its recorder and one for itself, plus the server build id.
			consumers.Add(new CompetitiveGamesConsumer(new CompetitiveGameRecorder(() => java.lang.JavaSystem.CurrentTimeMillis()), new CompetitiveGameStore(), () => java.lang.JavaSystem.CurrentTimeMillis(), ServerBuildSetting.Id));
            consumers.Add(new AchievementConsumer());
            // Start is called before the consumer joins the list, so no event can reach it before
            // Start has returned.
            StatsLogConsumer statsLogConsumer = new StatsLogConsumer();
            statsLogConsumer.Start();
            consumers.Add(statsLogConsumer);
        }

        public static void GameStart(Game game)
        {
            if (ShouldTriggerEvent(game)) {
                game.IncMessageId();
                Trigger(new @event.game.GameStartEvent(game));
            }
        }

        public static void BeginTurn(Game game)
        {
            if (ShouldTriggerEvent(game)) {
                game.IncMessageId();
                Trigger(new @event.game.BeginTurnEvent(game));
            }
        }

        /// <summary>
        /// CARDS yields a card-sacrifice event. Every other sacrifice type is mapped to a resource
        /// by ResourceTypes.ToResource and yields a resource-sacrifice event.
        /// </summary>
        public static void SacrificeFor(Game game, Card card, SacrificeType sacrificeType)
        {
            if (ShouldTriggerEvent(game)) {
                game.IncMessageId();
                if (sacrificeType == SacrificeType.CARDS)
                {
                    Trigger(new @event.game.SacrificeForCardsEvent(game, card)); 
                }
                else
                {
                    Trigger(new @event.game.SacrificeForResourceEvent(game, card, ResourceTypes.ToResource(sacrificeType)));
                }
            }
        }

        public static void CardDrawn(Game game, Player player, Card card)
        {
            if (ShouldTriggerEvent(game))
            {
                Trigger(new @event.game.CardDrawnEvent(game, player, card));
            }
        }

        public static void Mulligan(Game game, Player player)
        {
            if (ShouldTriggerEvent(game))
            {
                Trigger(new @event.game.MulliganEvent(game, player));
            }
        }

        public static void CardPlayed(Game game, Card card)
        {
            if (ShouldTriggerEvent(game)) {
                game.IncMessageId();
                Trigger(new @event.game.CardPlayedEvent(game, card));
            }
        }

        public static void ActivateAbility(Game game, AbilityRule ability)
        {
            if (ShouldTriggerEvent(game)) {
                game.IncMessageId();
                Trigger(new @event.game.ActivateAbilityEvent(game, ability));
            }
        }

        public static void CreateUnit(Game game, Unit unit)
        {
            if (ShouldTriggerEvent(game)) {
                Trigger(new @event.game.CreateUnitEvent(game, unit));
            }
        }

        public static void MoveUnit(Game game, Tile from, Unit unit)
        {
            if (ShouldTriggerEvent(game)) {
                Trigger(new @event.game.MoveUnitEvent(game, from, unit));
            }
        }

        /// <summary>
        /// The source tile is the attacker's tile at the time of the call, or null when there is no
        /// attacker unit. The damage is the capped amount, and the target card is read from
        /// TargetUnit, which must therefore be set.
        /// </summary>
        public static void DamageUnit(Game game, DamageUnit du)
        {
            if (ShouldTriggerEvent(game)) {
                Trigger(new @event.game.DamageUnitEvent(game, du.SourceCard, du.AttackerUnit != null ? du.AttackerUnit.Tile() : null, du.TargetUnit.Card, du.TargetTile, du.CappedDamage, du.DamageType, du.Kill));
            }
        }

        public static void DamageIdol(Game game, DamageIdol di)
        {
            if (ShouldTriggerEvent(game)) {
                Trigger(new @event.game.DamageIdolEvent(game, di.SourceCard, di.Attacker, di.Idol.Position, di.CappedDamage, di.Kill));
            }
        }

        public static void HealUnit(Game game, HealUnit hu)
        {
            if (ShouldTriggerEvent(game)) {
                Trigger(new @event.game.HealUnitEvent(game, hu.SourceCard, hu.Amount));
            }
        }

        public static void EndTurn(Game game, long timePassed)
        {
            if (ShouldTriggerEvent(game))
            {
                game.IncMessageId();
                Trigger(new @event.game.EndTurnEvent(game, timePassed));
            }
        }

        /// <summary>
        /// Stats for white and black are looked up here and handed to the event in that order,
        /// becoming its stats1 and stats2.
        /// </summary>
        public static void GameEnd(Game game, GoldReward whiteGoldReward, GoldReward blackGoldReward)
        {
            if (ShouldTriggerEvent(game)) {
                game.IncMessageId();
                PlayerStats whiteStats = PlayerStatsRegistry.Get(game.Core, game.Core.White);
                PlayerStats blackStats = PlayerStatsRegistry.Get(game.Core, game.Core.Black);
                Trigger(new @event.game.GameEndEvent(game, whiteStats, blackStats, whiteGoldReward, blackGoldReward));
            }
        }

        private static readonly List<EventConsumer> consumers;
        /// <summary>
        /// Returns false for simulated games and spectate clones, so those produce no events and no
        /// message id increments.
        /// </summary>
        private static bool ShouldTriggerEvent(Game game)
        {
            return !game.IsSimulation() && !game.IsSpectateClone();
        }

        /// <summary>
        /// Consumers run on the caller's thread. If one throws, the exception leaves Trigger and
        /// the consumers after it don't see the event.
        /// </summary>
        private static void Trigger(Event ev)
        {
            foreach (EventConsumer consumer in consumers)
            {
                consumer.OnEvent(ev);
            }
        }
    }
}
