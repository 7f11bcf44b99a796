/*
 * Defines a base event class and one event, DominionChanged, which carries a player and an
 * IsActive flag.
 */
namespace CallersBane.Gameplay {
public class BattleEvent
{
    public BattleEvent() { }
}

public sealed class DominionChanged : BattleEvent {
    public readonly Player Player;
    public readonly bool IsActive;

    public DominionChanged(Player player, bool isActive)
    {
        Player = player;
        IsActive = isActive;
    }
}
}
