/*
 * Checks setup-pipe code and builds a test game from it. Compile parses the code into functions
 * and rejects more than 50. It accepts only whitelisted names for the game's mode and creates each
 * function through a SetupFactory, collecting every failure message. When nothing failed,
 * CreateDebugGame starts a game between two fixed profile ids with empty decks, and that game's
 * setup map is checked against the difficulty rules.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CallersBane.Gameplay
{
    /// <summary>
    /// Turns setup-pipe code into a validated {@link Game}; platform reads go through
    /// {@link ISetupServices}.
    /// </summary>
    public static class SetupPipeCompiler
    {
        public class CompileInfo
        {
            public Game Game;
            public List<string> Errors = new List<string>();
        }

        public const int RobotProfileId = 40048;
        public const int RobotAdventureProfileId = 40050;

        /// <summary>
        /// Functions allowed in every game type. The two lists below copy it and add their own
        /// names: bet and timer functions are accepted only in multiplayer, and difficulty,
        /// precondition and next-game functions only in single-player.
        /// </summary>
        private static readonly List<string> whitelist = new List<string> {
            "starts", "idol", "idols", "resources", "spell", "playCard", "unit", "boss",
            "buffUnitCreated", "buffUnit", "limitlessWild", "flavor", "deck", "chooseDeck",
            "randomCards", "ecClearAll", "ecKillUnit", "ecTurns", "ecSurvive", "ecDestroyIdols",
            "hide", "background"
        };

        private static readonly List<string> whitelistMp = new List<string>(whitelist) { "bet", "timer",
            "noTimer", "gameTimer", "accumulationTimer", "bankTimer", "bronsteinTimer", "byoyomiTimer", "hourglassTimer"
        };

        private static readonly List<string> whitelistSp = new List<string>(whitelist) { "difficulty",
            "mustComplete", "nextGame", "chooseDifficulty"
        };

        /// <summary>
        /// Compiles the code. Errors lists every problem found; Game is set once all functions were
        /// created without error, even if the later AI checks add errors.
        /// </summary>
        public static CompileInfo Compile(CardDatabase cards, string setupCode, Game.GameType gameType, ISetupServices services = null)
        {
            var info = new CompileInfo();
            // Null code gives an info with no errors and no game.
            if (setupCode == null) {
                return info;
            }

            var validFunctions = GameTypes.IsMultiplayer(gameType) ? whitelistMp : whitelistSp;
            var setupFactory = new SetupFactory(cards, services);

            try {
                var functions = FunctionParserUtil.Parse(setupCode);

                if (functions.Count > 50) {
                    info.Errors.Add("Too many functions. The maximum number is 50.");
                    return info;
                }

                // An unknown name is recorded and skipped, and each creation failure is caught
                // separately, so one run reports every bad function rather than only the first.
                foreach (var function in functions) {
                    if (!validFunctions.Contains(function.Name)) {
                        info.Errors.Add("Unknown function '" + function.Name + "'.");
                        continue;
                    }

                    try {
                        setupFactory.Create(function);
                    } catch (Exception e) {
                        info.Errors.Add(e.Message);
                    }
                }

                if (info.Errors.Count == 0) {
                    // Building the game runs the setup code again through a new GameSetupPipe; an
                    // exception there reaches the outer catch and leaves Game unset.
                    var robotGame = CreateDebugGame(cards, setupCode, services);
                    info.Game = robotGame;

                    // For single-player types this errors when P2's profile setup is not an
                    // AiProfileSetup and chooseDifficulty is not used.
                    if (GameTypes.IsSingleplayer(gameType) &&
                        !(robotGame.SetupPipe().GetSetupMap().GetProfileSetup(Target.P2) is AiProfileSetup) &&
                        !robotGame.SetupPipe().GetSetupMap().ChooseDifficulty()) {
                        info.Errors.Add("AI matches need a 'difficulty' or 'chooseDifficulty' function.");
                    }

                    if (robotGame.SetupPipe().GetSetupMap().ChooseDifficulty() && robotGame.SetupPipe().GetSetupMap().Has("difficulty")) {
                        info.Errors.Add("Can't have both chooseDifficulty() and difficulty()");
                    }
                }
            } catch (Exception e) {
                info.Errors.Add(e.Message);
                return info;
            }

            return info;
        }

        private static Game CreateDebugGame(CardDatabase cards, string setupCode, ISetupServices services)
        {
            int profileId = RobotProfileId;
            int p2ProfileId = RobotAdventureProfileId;

            var setupPipe = new GameSetupPipe(cards, profileId, p2ProfileId, new Deck(new List<Card>(), 0),
                new Deck(new List<Card>(), 0), setupCode, services);
            // For a CustomDeckSetup the deck is fetched and discarded; only any exception the call
            // throws matters, and Compile reports it as an error.
            if (setupPipe.GetSetupMap().GetDeckSetup(Target.P1) is CustomDeckSetup) {
                setupPipe.GetSetupMap().GetDeckSetup(Target.P1).GetDeck(profileId, "");
            }
            if (setupPipe.GetSetupMap().GetDeckSetup(Target.P2) is CustomDeckSetup) {
                setupPipe.GetSetupMap().GetDeckSetup(Target.P2).GetDeck(p2ProfileId, "");
            }
            var game = new Game(setupPipe, Game.GameType.OTHER, 0);
            game.Start();
            // Starting the game and evaluating its init rules applies the setup functions, so the
            // setup map Compile reads afterwards reflects them.
            game.Rules.EvalInit();

            return game;
        }
    }
}
