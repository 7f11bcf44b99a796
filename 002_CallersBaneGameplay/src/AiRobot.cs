/*
 * A computer player that plays its main phase through a configured AiModules chain and may add one
 * chat effect to effect lists it is asked to respond to. Its random generator is seeded from the
 * game id in SetGame and pushed onto RandomUtil for both the main-phase run and effect responses.
 * A pending surrender replaces the next main-phase run entirely.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay;

public class AiRobot : Robot
{
    private readonly AiDifficulty difficulty;

    private readonly AiModules aiModules;

    private readonly ChatAi _chatAi;

    private bool surrenderNextTurn;

    private JavaRandom robotRandom;

    public AiRobot(int profileId, string name, AiDifficulty difficulty, AiModules aiModules)
        : base(profileId, name)
    {
        this.difficulty = difficulty;
        this.aiModules = aiModules;
        _chatAi = new ChatAi(this);
    }

    public static AiRobot Create(int profileId, AiDifficulty difficulty)
    {
        return new AiRobot(profileId, AiUtil.GetRobotFromDifficulty(difficulty), difficulty, new DefaultAiFactory().Create(difficulty));
    }

    public override void SetGame(Game game)
    {
        base.SetGame(game);
        // The seed is the game id times 17 as a long, e.g. game 3 gives 51. SetGame must run
        // before MainState or RespondTo, because robotRandom is null until then.
        robotRandom = new JavaRandom(game.GameId * 17L);
    }

    public JavaRandom RobotRandom => robotRandom;

    protected override void MainState(Message msg)
    {
        if (!(msg is NewPhase))
        {
            return;
        }

        AiLog.SetName(Name);
        // Once SurrenderNextTurn has been called, a main-phase NewPhase message surrenders for
        // this robot's seat instead of thinking.
        if (surrenderNextTurn)
        {
            Act(new Surrender(GetGame(), GetGame().SeatOf(this), Surrender.SurrenderState.SYSTEM));
            return;
        }

        try
        {
            // Pop sits in finally, so the shared random stack stays balanced even when a module
            // throws.
            RandomUtil.Push(robotRandom);
            AiLog.Fine("######################## SIMULATION BEGIN ########################## Please be quiet thinking..");
            AiLog.ResetPerf();
            long start = AiLog.CurrentTimeMillis();
            aiModules.Execute(GetGame());
            long took = AiLog.CurrentTimeMillis() - start;
            AiLog.Fine("######################## SIMULATION ENDS  ########################## Thinking time (ms): " + took);
            AiLog.DumpPerformance();
        }
        finally
        {
            RandomUtil.Pop();
        }
    }

    public void SurrenderNextTurn()
    {
        surrenderNextTurn = true;
    }

    public AiDifficulty GetDifficulty()
    {
        return difficulty;
    }

    public long ThinkingMs => aiModules.TotalMs();

    public override List<Effect> RespondTo(List<Effect> effects)
    {
        try
        {
            RandomUtil.Push(robotRandom);
            return GetResponse(effects);
        }
        finally
        {
            RandomUtil.Pop();
        }
    }

    private List<Effect> GetResponse(List<Effect> effects)
    {
        Game game = GetGame();
        // Custom and campaign games get the effects back unchanged, with no chat.
        if (game.SetupPipe().GetCustomGameId() != null || game.SetupPipe().GetEndSetup() is CampaignEndSetup)
        {
            return effects;
        }

        // Adds at most one chat effect per call, right after the effect that prompted it, and also
        // posts it to spectators when the game has a platform.
        bool hasChatted = false;
        var list = new List<Effect>();
        foreach (Effect effect in effects)
        {
            list.Add(effect);
            if (!hasChatted)
            {
                Effect chatEf;
                if ((chatEf = _chatAi.RespondTo(game, effect)) != null)
                {
                    list.Add(chatEf);
                    hasChatted = true;
                    game.Platform?.SpectatePost(game, [chatEf]);
                }
            }
        }

        return list;
    }
}
