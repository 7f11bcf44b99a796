/*
 * Turns game events into achievement progress for the profiles involved. OnEvent checks the event
 * type and handles resource sacrifices, Bunny units, large idol hits and game ends. Played cards
 * are ignored. A game end with no winner is skipped. Otherwise the winner and the loser are
 * processed separately, and system profiles get nothing.
 */
#pragma warning disable
using @event.game;
using battle;
using platform.model.entity;
using platform.model.entity.card;
using platform.service.achievement;
using CallersBane.Gameplay;
using Game = battle.Game;
using GameUtil = battle.GameUtil;


namespace @event.consumer;

public class AchievementConsumer : EventConsumer
{
    public void OnEvent(Event ev)
    {
        if (ev is SacrificeForResourceEvent)
        {
            var esFor = (SacrificeForResourceEvent) ev;
            // Passes the largest per-type value in the event's max snapshot, plus one; a max of 3
            // and 4 gives 5.
            Achievements.Resources(esFor.player.profile, CountMaxResources(esFor.resources.max) + 1);
        }
        else if (ev is CardPlayedEvent) { }
        else if (ev is CreateUnitEvent)
        {
            var evCreateUnit = (CreateUnitEvent) ev;
            // Checks that the new unit is a Bunny and that the owner's board then holds at least
            // six Bunny units.
            if (evCreateUnit.unit.Card.Type.Id == CardTypeCache.Bunny.Id().Value
                && evCreateUnit.player.board.UnitFilter().CardType(evCreateUnit.game.Core.Cards.ById((int) CardTypeCache.Bunny.Id().Value)).Units().Count >= 6)
                Achievements.SixBunnies(evCreateUnit.player.profile, evCreateUnit.game);
        }
        else if (ev is DamageIdolEvent)
        {
            var evDamageIdol = (DamageIdolEvent) ev;
            // Needs at least 10 damage from a known source card, and credits the owner of that
            // card, not the idol's owner.
            if (evDamageIdol.damage >= 10 && evDamageIdol.sourceCard != null)
                Achievements.Dmg10hpIdol(GameUtil.PlayerFor(evDamageIdol.game, evDamageIdol.sourceCard.Owner).profile, evDamageIdol.game);
        }
        else if (ev is GameEndEvent)
        {
            var g = ((GameEndEvent) ev).game;
            if (g.Winner() == null) return;
            ProcessGameEndWinner(g);
            ProcessGameEndLoser(g);
        }
    }

    void ProcessGameEndLoser(Game g)
    {
        // In ranked games the loser also unlocks PlayRanked.
        var p = g.Loser().profile;
        if (p.IsSystemProfile()) return;
        if (g.GetGameType() == Game.GameType.MP_RANKED)
            Achievements.PlayRanked.Unlock(p);
    }

    void ProcessGameEndWinner(Game g)
    {
        var p = g.Winner().profile;
        if (p.IsSystemProfile()) return;
        if (g.GetGameType() == Game.GameType.MP_RANKED)
        {
            Achievements.PlayRanked.Unlock(p);
            Achievements.WonRanked(p, GamePlayerStat.GamesWon(p, Game.GameType.MP_RANKED));
        }

        // A win by surrender does not count as destroying all the idols.
        if (g.Loser().board.CountRemainingIdols() == 0 && !g.IsSurrender())
            Achievements.WinDestroy5Idols(p, g);

        var surrenderBeforeTurn20 = g.IsSurrender() && g.GetTurn() < 20;
        Achievements.WonMatch(p, GamePlayerStat.GamesWon(p));
        // A tutorial win returns here, so none of the later win conditions are checked.
        if (g.GetGameType() == Game.GameType.SP_TUTORIAL)
        {
            Achievements.TutorialComplete.Unlock(p);
            return;
        }

        // Wins by surrender before turn 20 skip all the remaining checks.
        if (!surrenderBeforeTurn20)
        {
            // Counts the resource types in the winner's deck: exactly one gives the
            // single-resource achievement.
            if (g.Winner().deck.GetResources().Count == 1)
                Achievements.WinWithOneResource.Unlock(p);
            else
                Achievements.WinWithMultiResource.Unlock(p);
            if (CountMaxResources(g.Winner().resourcesOutput) <= 5)
                Achievements.AtMost5Resources.Unlock(p);
            // Halves the turn counter, rounding up: turn 7 and turn 8 both give 4.
            Achievements.WinLessTurns(p, g, (g.GetTurn() + 1) / 2);
            if (g.Winner().board.CountDestroyedIdols() == 2)
                Achievements.Lose2IdolsWin.Unlock(p);
            // Needs the winner's longest recorded turn to be under 10 seconds.
            if (PlayerStatsRegistry.Get(g.Core, g.Winner().Core).MaxTimeMs < 10000)
                Achievements.Less10sec(p, g);
            if (g.GetGameType() != Game.GameType.MP_UNRANKED)
            {
                var cardInfos = new CardInfos(g.Loser().deck.GetCards());
                // Passes the first entry of the order that CardInfos builds from the loser's deck;
                // this is skipped in unranked games.
                Achievements.WinAgainstResource(p, cardInfos.GetOrder()[0]);
            }
        }
    }

    /// <summary>
    /// Returns the highest count across all resource types, or 0 if every type is 0.
    /// </summary>
    int CountMaxResources(Resources r)
    {
        var max = 0;
        foreach (var type in ResourceTypes.All)
            max = System.Math.Max(max, r.Get(type));
        return max;
    }
}
