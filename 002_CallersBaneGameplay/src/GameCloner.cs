/*
 * Holds two DeepCloner instances, each built once in a static field from the same Setup chain.
 * They differ only in the whiteRobot and blackRobot fields of Game and in whether ChangeDetector
 * and AttackDone are ignored. CloneForAi and Clone each hand the game to one of them.
 */
namespace CallersBane.Gameplay;

// Deep clones of game state: one variant for AI simulations (robots nulled, change tracking ignored)
// and one for general use (robots shared with the original).
//
// USE: GameCloner.Clone(game);
public static class GameCloner
{
    /// <summary>
    /// Adds ChangeDetector and AttackDone to the ignore list on top of Setup, and marks both robot
    /// fields with NullField.
    /// </summary>
    private static readonly DeepCloner aiCloner = Setup(new DeepCloner())
        .AddIgnore(typeof(ChangeDetector))
        .AddIgnore(typeof(AttackDone))
        .NullField(typeof(Game), "whiteRobot")
        .NullField(typeof(Game), "blackRobot");

    /// <summary>
    /// Marks the robot fields with ShareField instead, and leaves ChangeDetector and AttackDone
    /// unregistered.
    /// </summary>
    private static readonly DeepCloner cloner = Setup(new DeepCloner())
        .ShareField(typeof(Game), "whiteRobot")
        .ShareField(typeof(Game), "blackRobot");

    /// <summary>
    /// Returns the same cloner it was given, so the chained calls in each field initializer keep
    /// configuring one instance. The chain mixes whole types, assignable-to types, shared fields
    /// and nulled fields.
    /// </summary>
    private static DeepCloner Setup(DeepCloner c)
    {
        return c.AddIgnore(typeof(Deck))
            .AddIgnore(typeof(Position))
            .AddIgnore(typeof(PositionColor))
            .AddIgnore(typeof(SelectableAttr))
            .AddIgnore(typeof(DefaultAvatarSetup))
            .AddIgnore(typeof(TimerFactory.WrappedTimeout))
            .AddIgnore(typeof(DeckEntity))
            .AddIgnore(typeof(RuleSpec))
            .AddIgnoreAssignableTo(typeof(Card))
            .AddIgnore(typeof(CardType))
            .AddIgnore(typeof(CardDatabase))
            .AddIgnoreAssignableTo(typeof(Robot))
            .AddIgnoreAssignableTo(typeof(ISetupServices))
            .AddIgnoreAssignableTo(typeof(IGameClock))
            .ShareField(typeof(Game), "IsConnected")
            .ShareField(typeof(Player), "DeckResources")
            .AddIgnore(typeof(Function))
            .ShareField(typeof(Game), "Timers")
            .NullField(typeof(Game), "EffectsPosted")
            .NullField(typeof(Game), "MessagePosted")
            .NullField(typeof(Game), "ActionHandling")
            .NullField(typeof(Game), "ActionRejected")
            .NullField(typeof(Game), "Platform");
    }

    /// <summary>
    /// The static initializers finish before either method first runs, so both cloners are fully
    /// configured by then.
    /// </summary>
    public static Game CloneForAi(Game game) => aiCloner.DeepClone(game);

    public static Game Clone(Game game) => cloner.DeepClone(game);
}
