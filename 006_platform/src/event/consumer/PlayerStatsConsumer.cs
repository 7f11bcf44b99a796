/*
 * Feeds per-player turn, card and damage statistics into PlayerStatsRegistry, keyed by the core
 * game and core player. At game end it turns the event's two stats into GamePlayerStat records and
 * saves both, unless both sides are AI robots.
 */
#pragma warning disable
using @event.game;
using battle.ai.profile;
using platform.model.entity;
using CallersBane.Gameplay;
using AiRobot = battle.ai.profile.AiRobot;


namespace @event.consumer;

public class PlayerStatsConsumer : EventConsumer
{
    public void OnEvent(Event ev)
    {
        if (ev is BeginTurnEvent)
        {
            var beginTurnEvent = (BeginTurnEvent) ev;
            // The turn start is taken from the wall clock when the event is handled, not from the
            // event itself.
            PlayerStatsRegistry.Get(beginTurnEvent.game.Core, beginTurnEvent.player.Core).BeginTurn(java.lang.JavaSystem.CurrentTimeMillis());
        }
        else if (ev is EndTurnEvent)
        {
            var endTurnEvent = (EndTurnEvent) ev;
            // The turn length comes from the event's timePassed, not from the start time recorded
            // above.
            PlayerStatsRegistry.Get(endTurnEvent.game.Core, endTurnEvent.player.Core).EndTurn(endTurnEvent.timePassed);
        }
        else if (ev is CardPlayedEvent)
        {
            var cardPlayedEvent = (CardPlayedEvent) ev;
            PlayerStatsRegistry.Get(cardPlayedEvent.game.Core, cardPlayedEvent.player.Core).PlayCard(cardPlayedEvent.card);
        }
        else if (ev is DamageIdolEvent)
        {
            var evDamageIdol = (DamageIdolEvent) ev;
            // Damage is credited to the owner of the source card; events with no source card are
            // dropped.
            if (evDamageIdol.sourceCard != null)
                PlayerStatsRegistry.Get(evDamageIdol.game.Core, evDamageIdol.sourceCard.Owner)
                    .IdolDamageDone(evDamageIdol.damage, evDamageIdol.sourceCard, evDamageIdol.killed);
        }
        else if (ev is DamageUnitEvent)
        {
            var evDamageUnit = (DamageUnitEvent) ev;
            if (evDamageUnit.sourceCard != null)
                PlayerStatsRegistry.Get(evDamageUnit.game.Core, evDamageUnit.sourceCard.Owner)
                    .UnitDamageDone(evDamageUnit.damage, evDamageUnit.sourceCard);
        }
        else if (ev is GameEndEvent)
        {
            var evEndGame = (GameEndEvent) ev;
            var game = evEndGame.game;
            // Only games where both sides are AiRobot are skipped; if one side is human, both
            // players' stats are saved.
            if (BothPlayersAi(game)) return;
            var stat1 = GamePlayerStat.Create(game, evEndGame.stats1);
            var stat2 = GamePlayerStat.Create(game, evEndGame.stats2);
            stat1.Save();
            stat2.Save();
        }
    }

    bool BothPlayersAi(battle.Game g) => g.WhitePlayer().profile is AiRobot && g.BlackPlayer().profile is AiRobot;
}
