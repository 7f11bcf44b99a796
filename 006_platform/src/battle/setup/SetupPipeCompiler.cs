/*
 * Wraps the gameplay library's setup-pipe compiler for the platform. It compiles the code against
 * the shared card database using a PlatformSetupServices with no code and no game, so IsRobot
 * answers false for every profile during compilation. It copies each error string into a
 * ValidationError and, whenever a game was produced, sets the gold of both robot profiles to a
 * fixed amount. The resulting game and errors are returned together in a CompileInfo.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using com.google.gson;
using CallersBane.Gameplay;
using platform.bootstrapper;
using platform.model.entity.card;
using platform.service;
using platform.util.function;
using CardType = platform.model.entity.card.CardType;
using PlatformCard = platform.model.entity.card.Card;
using GameplaySetup = CallersBane.Gameplay.SetupMap;

namespace battle.setup {
    public class SetupPipeCompiler {

        public static CompileInfo Compile(string setupCode, Game.GameType gameType) {
            CallersBane.Gameplay.SetupPipeCompiler.CompileInfo result =
                    CallersBane.Gameplay.SetupPipeCompiler.Compile(
                            GameplayCards.Cards(), setupCode,
                            GameTypeExtensions.ToGameplay(gameType),
                            new PlatformSetupServices(null, null));
            CompileInfo info = new CompileInfo();
            foreach (string e in result.Errors) info.errors.Add(new platform.util.DeckUtil.ValidationError(e));
            // The gold reset runs only when compilation produced a game, and it happens even if
            // errors were also reported.
            if (result.Game != null) {
                platform.model.entity.ProfileData.FindOrCreate(platform.util.ProfileUtil.FindRobotProfile())
                        .SetGold(10000000);
                platform.model.entity.ProfileData.FindOrCreate(platform.util.ProfileUtil.FindRobotAdventureProfile())
                        .SetGold(10000000);
            }
            info.game = result.Game;
            return info;
        }

        /// <summary>
        /// Result holder: game is null when compilation produced none, and errors starts empty.
        /// </summary>
        public class CompileInfo {
            public CallersBane.Gameplay.Game game;
            public List<platform.util.DeckUtil.ValidationError> errors
                    = new List<platform.util.DeckUtil.ValidationError>();
        }

    }

}
