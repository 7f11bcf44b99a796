/*
 * Handles client requests to start a game. Each message checks the sender and the chosen deck.
 * Multiplayer limited, quick and ranked games then put the sender in a matchmaking queue.
 * Single-player games instead pick a robot opponent and deck, prepare a battle through
 * ClusterService.Prepare and answer with a BattleRedirect to that server's address and port. The
 * shared base supplies FailIfInvalid, which the deck-based handlers call after confirming the deck
 * exists. Single-player handlers pass a setup pipe, found by name or id, plus an optional setup
 * code string such as a lab entry, tower level or custom game id.
 */
using System;
using System.Collections.Generic;
using adventure;
using battle;
using battle.setup.function;
using CallersBane.Gameplay;
using java.lang;
using platform.message.tournament;
using platform.model.entity;
using platform.model.entity.adventure;
using platform.model.entity.challanges;
using platform.model.entity.customgame;
using platform.model.entity.deck;
using platform.model.entity.lab;
using platform.model.entity.limited;
using platform.model.entity.setup;
using platform.service;
using platform.service.lab;
using platform.service.matching;
using platform.service.moderator;
using platform.service.server;
using platform.util;
using DeckEntity = platform.model.entity.deck.DeckEntity;
using DeckUtil = platform.util.DeckUtil;
using Game = battle.Game;
using SetupMap = battle.setup.function.SetupMap;

namespace platform.message.play
{
    using Server = platform.model.entity.Server;
    /**
     * Messages requesting the start of a new game.
     */
    public abstract class PlayGameMessage : ReceivableMessage
    {
        /// <summary>
        /// Returns null when the deck passes validation so the caller can go on. Otherwise it marks
        /// the deck invalid for its owner and returns a failure that quotes only the first
        /// validation error. Every caller here checks that the deck exists before calling this.
        /// </summary>
        public Message FailIfInvalid(Profile owner, String deckName)
        {
            List<DeckUtil.ValidationError> validationErrors = DeckUtil.Validate(owner, deckName);
            if (validationErrors.Count == 0)
            {
                return null;
            }

            //we don't want the user to keep having a invalid deck selected
            DeckEntity.SetInvalid(owner, deckName);

            return Fail("The deck " + deckName + " is not valid. " + validationErrors[0].msg);
        }
    }

    /// <summary>
    /// Queues the sender for a multiplayer limited game, using the limited entry found for the
    /// sender and the requested deck.
    /// </summary>
    public class PlayMultiPlayerLimited : PlayGameMessage
    {
        public string deck;

        public override Message Handle()
        {
            // The moderation and tournament checks come first, so a restricted player, or one
            // still in the weekly tournament, is refused before any deck lookup.
            if (ModeratorService.IsRestricted(sender))
            {
                return RestrictedFail();
            }

            if (TournamentMessage.IsBusy(sender))
            {
                return Fail("You are still in the weekly tournament: your match can begin at any moment.");
            }

            LimitedEntity limitedEntity = LimitedEntity.FindUnclaimed(sender, deck);

            if (limitedEntity == null)
            {
                return Fail($"Unknown deck");
            }

            // An entry with zero or fewer games left counts as completed; only entries with at
            // least one game left are queued.
            if (limitedEntity.gamesLeft.Value <= 0)
            {
                return Fail($"This tournament is completed");
            }

            // The reply is a plain Ok rather than a redirect, unlike the single-player handlers,
            // which prepare the battle at once.
            MatchService.AddToQueue(Game.GameType.MP_LIMITED, sender, deck);
            return Ok();
        }
    }

    /// <summary>
    /// Runs the shared rating-based flow with the MP_QUICKMATCH type; its Handle adds nothing of
    /// its own.
    /// </summary>
    public class PlayMultiPlayerQuickMatch : PlayRatingBasedGameMessage
    {
        public PlayMultiPlayerQuickMatch() : base(Game.GameType.MP_QUICKMATCH)
        {
        }

        public override Message Handle()
        {
            return base.Handle();
        }
    }

    /// <summary>
    /// Runs the shared rating-based flow with the MP_RANKED type; its Handle adds nothing of its
    /// own.
    /// </summary>
    public class PlayMultiPlayerRankedMatch : PlayRatingBasedGameMessage
    {
        public PlayMultiPlayerRankedMatch() : base(Game.GameType.MP_RANKED)
        {
        }

        public override Message Handle()
        {
            return base.Handle();
        }
    }

    /// <summary>
    /// Shared flow for queued games whose type is fixed by the subclass constructor. It runs the
    /// moderation, tournament, deck existence and deck validity checks in that order, then adds the
    /// sender to the queue for that type.
    /// </summary>
    public abstract class PlayRatingBasedGameMessage : PlayGameMessage
    {
        public string deck;
        /// <summary>
        /// Marked NonSerialized and set only in the constructor, so the game type comes from the
        /// concrete message class.
        /// </summary>
        [NonSerialized] private Game.GameType gameType;

        protected PlayRatingBasedGameMessage(Game.GameType gameType)
        {
            this.gameType = gameType;
        }

        public override Message Handle()
        {
            if (ModeratorService.IsRestricted(sender))
            {
                return RestrictedFail();
            }

            if (TournamentMessage.IsBusy(sender))
            {
                return Fail("You are still in the weekly tournament: your match can begin at any moment.");
            }

            if (!DeckEntity.Exists(sender, deck))
            {
                return Fail("Unknown deck");
            }

            Message invalidResponse = FailIfInvalid(sender, deck);
            if (invalidResponse != null)
            {
                return invalidResponse;
            }

            MatchService.AddToQueue(gameType, sender, deck);
            return Ok();
        }
    }

    /// <summary>
    /// Starts a single-player lab match: the sender's deck plays against the custom deck of a
    /// random lab entry, with the hard robot profile as opponent.
    /// </summary>
    public class PlaySinglePlayerLabMatch : PlayGameMessage
    {
        public string deck;

        public PlaySinglePlayerLabMatch()
        {
        }

        /// <summary>
        /// Sets sender directly, for building this message in code rather than receiving it.
        /// </summary>
        public PlaySinglePlayerLabMatch(Profile sender, String deck)
        {
            this.sender = sender;
            this.deck = deck;
        }

        public override Message Handle()
        {
            if (sender.IsDemo())
            {
                return DemoFail();
            }

            // The sender leaves every queue before the deck checks run, so even a failed request
            // leaves them unqueued.
            QueueService.RemoveFromAllQueues(sender);

            Profile profile1 = sender;

            if (!DeckEntity.Exists(profile1, deck))
            {
                return Fail("Deck not found");
            }

            Message invalidResponse = FailIfInvalid(profile1, deck);
            if (invalidResponse != null)
            {
                return invalidResponse;
            }

            Profile profile2 = ProfileUtil.FindRobotHard();

            LabEntryEntity labEntry = LabService.GetRandomEntry();

            if(labEntry == null)
            {
                // With no lab entry available, the request fails before any server is prepared.
                return Fail("Could not find any active deck.");
            }

            CustomDeckEntity deck2 = CustomDeckEntity.FindById(labEntry.customDeckId);


            SetupPipeEntity setupPipe = SetupPipeEntity.Find("lab");

            // The setup code "labEntry(<id>);" passes the chosen entry's id to the battle setup,
            // alongside the "lab" setup pipe.
            Server redirectServer = ClusterService.Prepare(Game.GameType.SP_LABMATCH, profile1, profile2,
                                                           deck, deck2.Name(), setupPipe,
                                                           "labEntry(" + labEntry.Id().ToString() + ");");

            // The client is sent to the prepared server's IP and port to play the battle.
            return new cluster.BattleRedirect(redirectServer.Ip(), redirectServer.port);
        }
    }

//play against the computer opponent
    public class PlaySinglePlayerQuickMatch : PlayGameMessage
    {
        public string deck;
        public string robotName;
        /// <summary>
        /// NonSerialized, so a request from a client leaves it null and Handle picks a random robot
        /// deck; only the four-argument constructor can name a specific one.
        /// </summary>
        [NonSerialized] private string robotDeckName;

        public PlaySinglePlayerQuickMatch()
        {
        }

        public PlaySinglePlayerQuickMatch(Profile sender, String deck, String robotName, String robotDeckName)
        {
            this.sender = sender;
            this.deck = deck;
            this.robotName = robotName;
            this.robotDeckName = robotDeckName;
        }

        /// <summary>
        /// Unlike the lab match, the demo check comes after the robot is known, because only HARD
        /// robots are closed to demo accounts.
        /// </summary>
        public override Message Handle()
        {
            QueueService.RemoveFromAllQueues(sender);

            Profile profile1 = sender;

            if (!DeckEntity.Exists(profile1, deck))
            {
                return Fail("Deck not found");
            }

            Message invalidResponse = FailIfInvalid(profile1, deck);
            if (invalidResponse != null)
            {
                return invalidResponse;
            }

            // The robot name picks the opponent profile and, through AiUtil, its difficulty.
            Profile profile2 = ProfileUtil.FindSystemProfile(robotName);

            AiDifficulty aiDiff = AiUtil.GetRobotDifficulty(robotName);

            if (sender.IsDemo() && aiDiff == AiDifficulty.HARD)
            {
                return DemoFail();
            }

            // The value can still be null after this if the robot profile has no decks.
            if (robotDeckName == null)
            {
                robotDeckName = GetRandomDeck(profile2);
            }

            // The setup pipe is found by name from the difficulty, e.g. HARD gives "hard_ai".
            SetupPipeEntity setupPipe = SetupPipeEntity.Find(JavaEnums.Name(aiDiff).ToLowerInvariant() + "_ai");

            Server redirectServer = ClusterService.Prepare(Game.GameType.SP_QUICKMATCH, profile1, profile2,
                                                           deck, robotDeckName, setupPipe, null);

            return new cluster.BattleRedirect(redirectServer.Ip(), redirectServer.port);
        }

        /// <summary>
        /// Picks a random deck name of the profile, or null when it has none. For example, with 3
        /// decks and a random value of 0.7, 0.7*3 = 2.1 converts to index 2.
        /// </summary>
        private String GetRandomDeck(Profile profile)
        {
            List<String> allDecks = DeckEntity.FindNamesFor(profile);
            if (allDecks.Count == 0)
            {
                return null;
            }
            else
            {
                return allDecks[JavaMath.D2I(JavaRandoms.MathRandom()*allDecks.Count)];
            }
        }
    }

    /// <summary>
    /// Starts a tower level against the tower robot. The level decides the setup pipe, the robot's
    /// deck and which levels demo accounts may play.
    /// </summary>
    public class PlaySinglePlayerTowerMatch : PlayGameMessage
    {
        public string deck;
        public int levelId;

        public override Message Handle()
        {
            QueueService.RemoveFromAllQueues(sender);

            TowerLevelEntity levelEntity = TowerLevelEntity.Find(levelId);
            if (levelEntity == null)
            {
                return Fail("Could not find tower level with id " + levelId);
            }

            // Tutorial tower levels are refused here.
            if (levelEntity.IsTutorial())
            {
                return Fail("You requested a tutorial tower id " + levelId);
            }
            
            new SetupMap(levelEntity.SetupPipeId()).GetDeckSetup(Target.P1).GetDeck(sender, deck);

            // Demo accounts may play only levels that are neither medium nor hard.
            if (sender.IsDemo())
            {
                if (levelEntity.IsMedium() || levelEntity.IsHard())
                {
                    return DemoFail();
                }
            }

            Profile towerRobot = ProfileUtil.FindRobotTower();
            // A level with no fixed deck name uses a random deck of the tower robot.
            String deckName = levelEntity.DeckName() == null ? GetRandomDeck(towerRobot) : levelEntity.DeckName();

            SetupPipeEntity setupPipe = SetupPipeEntity.Find(levelEntity.SetupPipeId().Value);

            // The setup code carries the level id, e.g. levelId 7 gives "towerLevel(7);".
            Server redirectServer = ClusterService.Prepare(Game.GameType.SP_TOWERMATCH, sender, towerRobot,
                                                           deck, deckName, setupPipe, "towerLevel(" + levelId + ");");

            return new cluster.BattleRedirect(redirectServer.Ip(), redirectServer.port);
        }

        /// <summary>
        /// Uses the same random pick as the quick match and returns null for a profile with no
        /// decks.
        /// </summary>
        private String GetRandomDeck(Profile profile)
        {
            List<String> allDecks = DeckEntity.FindNamesFor(profile);
            if (allDecks.Count == 0)
            {
                return null;
            }
            else
            {
                return allDecks[JavaMath.D2I(JavaRandoms.MathRandom()*allDecks.Count)];
            }
        }
    }

    /// <summary>
    /// Starts the adventure's current encounter against the adventure robot, using the deck named
    /// by the mob's type.
    /// </summary>
    public class PlaySinglePlayerAdventureMatch : PlayGameMessage
    {
        public string deck;

        public override Message Handle()
        {
            QueueService.RemoveFromAllQueues(sender);

            // A sender already found in a running server game, looked up by name, is refused so
            // they cannot start a second battle.
            var info = ServerGameRegistry.GetServerGameInfo(sender.name);
            if (info != null)
            {
                return Fail("It seems like the player already is in a battle.");
            }

            Adventure an = AdventureService.GetAdventure(sender);
            if (an == null)
            {
                return Fail("Could not find the adventure for a profile when starting battle.");
            }

            // The encounter supplies the mob to fight; without one there is nothing to start.
            AdventureMobEntity mob = an.FindEncounter();


            if (mob == null)
            {
                return Fail("Trying to start an adventure match without any encounter.");
            }

            Profile profile1 = sender;

            if (!DeckEntity.Exists(profile1, deck))
            {
                return Fail("Players deck was not found.");
            }

            Message invalidResponse = FailIfInvalid(profile1, deck);
            if (invalidResponse != null)
            {
                return invalidResponse;
            }


            // The mob type names the robot deck; GetDeck falls back to a random deck of the robot
            // when that name is null.
            AdventureMobTypeEntity mobType = AdventureMobTypeService.Get(mob.MobTypeId());
            Profile profile2 = ProfileUtil.FindRobotAdventureProfile();
            DeckEntity deck2 = GetDeck(profile2, mobType.deck);
            // Throws a SystemException instead of returning a Fail message like the other checks.
            if (deck2 == null)
            {
                throw new platform.util.SystemException("Could not get a adventure robot deck (not created?): " + mobType.deck);
            }

            SetupPipeEntity setupPipe = SetupPipeEntity.Find("adventure");

            Server redirectServer = ClusterService.Prepare(Game.GameType.SP_ADVENTUREMATCH,
                                                           profile1, profile2,
                                                           deck, deck2.Name(), setupPipe, null);

            return new cluster.BattleRedirect(redirectServer.Ip(), redirectServer.port);
        }

        /// <summary>
        /// Finds the named deck, or a random deck of the profile when deckName is null. It returns
        /// null when the profile has no decks.
        /// </summary>
        private DeckEntity GetDeck(Profile profile, String deckName)
        {
            if (deckName != null)
            {
                return DeckEntity.FindFor(profile, deckName);
            }

            List<String> allDecks = DeckEntity.FindNamesFor(profile);
            if (allDecks.Count == 0)
            {
                return null;
            }

            String name = allDecks[JavaMath.D2I(JavaRandoms.MathRandom()*allDecks.Count)];
            return DeckEntity.FindFor(profile, name);
        }
    }

    /// <summary>
    /// Starts a single-player custom game against the hard robot. The stored game's setup code,
    /// optionally prefixed with a difficulty, is checked for preconditions and decides whether the
    /// player brings a deck.
    /// </summary>
    public class PlaySinglePlayerCustomQuickmatch : PlayGameMessage
    {
        public string deck;
        /// <summary>
        /// Nullable, so a request without an id can be reported instead of being read as 0.
        /// </summary>
        public int? customGameId;

        /// <summary>
        /// Used only when the custom game allows choosing the difficulty.
        /// </summary>
        public AiDifficulty? difficulty;

        public PlaySinglePlayerCustomQuickmatch(Profile sender, int customGameId, string deck)
        {
            this.sender = sender;
            this.deck = deck;
            this.customGameId = customGameId;
        }

        public PlaySinglePlayerCustomQuickmatch()
        {
        }

        public override Message Handle()
        {
            if (sender.IsDemo())
            {
                return DemoFail();
            }
            
            if (customGameId == null)
            {
                return Fail("Missing the custom game code id.");
            }

            //Retrieve the game setup
            CustomGameEntity customGame = CustomGameEntity.Find((int) customGameId);
            if (customGame == null)
            {
                return Fail("Trying to play a single player custom game that doesn't exist, id: " + customGameId);
            }
            if (!customGame.isSinglePlayer)
            {
                return Fail("Trying to play a multiplayer game.");
            }
            String code = customGame.code;

            //Add difficulty by request
            if (difficulty != null && customGame.chooseDifficulty)
            {
                code = "difficulty(" + JavaEnums.ToString(difficulty.Value) + ");" + code;
            }

            //find the errors in the game setup the user have to fix
            SetupMap setupMap = new SetupMap(code);
            // Every precondition error is reported at once, one per line.
            List<String> precondtionErrors = setupMap.GetCustomGamePrecondition().EvaluateErrors(customGame, sender);
            if (precondtionErrors.Count != 0)
            {
                return Fail(string.Join("\n", precondtionErrors));
            }


            // When the setup does not let P1 choose a deck, the requested deck is cleared so no
            // player deck is passed to the battle.
            if (setupMap.ShouldChooseDeck(Target.P1))
            {
                //lets verify the deck
                Message deckErrorMsg = VerifyChosenDeck();
                if (deckErrorMsg != null)
                    return deckErrorMsg;
            }
            else
            {
                deck = null;
            }



            Profile opponent = ProfileUtil.FindRobotHard();

            // Queues are left only after every check passes, unlike the other single-player
            // handlers.
            QueueService.RemoveFromAllQueues(sender);

            SetupPipeEntity setupPipe = SetupPipeEntity.Find("custom_game");

            // The code passed on is prefixed with "customGameId(<id>);". The robot side gets a
            // random deck of the hard robot.
            Server redirectServer = ClusterService.Prepare(Game.GameType.SP_QUICKMATCH, sender, opponent,
                                                           deck, GetRandomDeck(ProfileUtil.FindRobotHard()), setupPipe,
                                                           "customGameId(" + customGameId + ");" + code);

            return new cluster.BattleRedirect(redirectServer.Ip(), redirectServer.port);
        }

        /// <summary>
        /// Returns null when the chosen deck is named, exists and is valid; otherwise it returns
        /// the matching failure.
        /// </summary>
        private Message VerifyChosenDeck()
        {
            if (deck == null)
            {
                return Fail("Deck name is missing.");
            }

            Profile owner = sender;
            if (!DeckEntity.Exists(owner, deck))
            {
                return Fail("Deck not found");
            }

            return FailIfInvalid(owner, deck);
        }

        /// <summary>
        /// Uses the same random pick as the other handlers and returns null when the profile has no
        /// decks.
        /// </summary>
        private String GetRandomDeck(Profile profile)
        {
            List<String> allDecks = DeckEntity.FindNamesFor(profile);
            if (allDecks.Count == 0)
            {
                return null;
            }
            else
            {
                return allDecks[JavaMath.D2I(JavaRandoms.MathRandom() * allDecks.Count)];
            }
        }
    }
}
