/*
 * Defines the messages robots receive and the Robot base class that reacts to them. Handle
 * serializes messages for each robot with a lock and ends the init phase on a NewPhase. It then
 * ignores turns that belong to another robot, ends the pre-main phase automatically, and passes
 * main-phase messages to the subclass's MainState.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay;

public abstract class Message
{
}

public sealed class NewPhase : Message
{
    public readonly PlayerColor Color;

    public readonly GamePhaseType Phase;

    public NewPhase(PlayerColor color, GamePhaseType phase)
    {
        Color = color;
        Phase = phase;
    }
}

public sealed class NewEffects : Message
{
    public readonly List<Effect> Effects;

    public NewEffects(List<Effect> effects)
    {
        // Copies the list, so later changes to the caller's list do not show here.
        Effects = new System.Collections.Generic.List<Effect>(effects);
    }
}

public abstract class Robot
{
    private Game game;

    public readonly int ProfileId;

    public string Name;

    private readonly object handleLock = new();

    protected Robot(int profileId, string name)
    {
        ProfileId = profileId;
        Name = name;
    }

    protected Robot(int profileId, string name, Game game)
        : this(profileId, name)
    {
        this.game = game;
    }

    public Game GetGame()
    {
        return game;
    }

    public virtual void SetGame(Game game)
    {
        this.game = game;
    }

    public void Handle(Message msg)
    {
        lock (handleLock)
        {
            // Messages that arrive before a game is set are dropped.
            if (game == null)
            {
                return;
            }

            // Init is ended on any NewPhase during that phase, before the check for whether this
            // robot is active.
            if (game.PhaseType == GamePhaseType.Init && msg is NewPhase)
            {
                Act(EndPhase.NewInit());
            }

            if (game.RobotFor(game.ActivePlayer) != this)
            {
                return;
            }

            GamePhaseType type = game.PhaseType;
            if (type == GamePhaseType.PreMain)
            {
                Act(EndPhase.NewPreMain());
            }

            // The phase is read again after the pre-main step, so if ending PreMain moves the game
            // to Main, the same message reaches MainState.
            if (game.PhaseType == GamePhaseType.Main)
            {
                MainState(msg);
            }
        }
    }

    protected void Act(BattleAction action)
    {
        // Binds the action to this robot's game and seat before handling it.
        action.Game = game;
        action.Sender = game.SeatOf(this);
        action.Handle();
    }

    public virtual List<Effect> RespondTo(List<Effect> effects)
    {
        return effects;
    }

    public override string ToString()
    {
        return Name;
    }

    protected abstract void MainState(Message msg);
}

public sealed class SimulationRobot : Robot
{
    public const string ProfileUuid = "SimBot_1676086A-B608";

    public SimulationRobot(Game game)
        : base(0, "SimulationRobot", game)
    {
    }

    protected override void MainState(Message msg)
    {
    }
}
