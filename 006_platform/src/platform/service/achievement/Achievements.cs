/*
 * Defines the game's achievements as static instances keyed by type id, together with the entry
 * points that game services call when events happen. Tiered families are lists ordered from the
 * hardest tier to the easiest. UpdateGEQ and UpdateLEQ walk such a list, unlock every tier the
 * value meets, and stop at the first Unlock that returns false. Mode-bound families hold one
 * variant per game mode, and UpdateType unlocks only the first variant whose mode check passes.
 * Each Achievement looks up its type row when it is built, so the class's static initialization
 * needs every listed id in the database and throws if one is missing.
 */
using System.Collections.Generic;
using CallersBane.Gameplay;
using platform.model.entity;
using platform.model.entity.achievement;
using platform.model.entity.card;
using platform.model.entity.message;
using platform.service.achievement.impl;
using platform.util;
using battle;
using platform.model.entity.challanges;
using Card = platform.model.entity.card.Card;
using Game = battle.Game;

namespace platform.service.achievement
{
    /// <summary>
    /// Holds only static state; callers pass a Profile and, for mode-bound families, the Game that
    /// decides which variant applies.
    /// </summary>
    public class Achievements
    {
        // ------------------------------------
        // Unlocked on events
        // ------------------------------------
        /// <summary>
        /// Wins based on total wins
        /// </summary>
        private static readonly List<GreaterEqualAchievement> Wins = new List<GreaterEqualAchievement>
        {
            new GreaterEqualAchievement(6, 100), // 100Wins
            new GreaterEqualAchievement(5, 50), // 50Wins
            new GreaterEqualAchievement(4, 20), // 20Wins
            new GreaterEqualAchievement(3, 10), // 10Wins
            new GreaterEqualAchievement(2, 5), // 5Wins
            new GreaterEqualAchievement(1, 1), // FirstWin
        };

        /// <summary>
        /// Single achievements such as this one have no tiers, and callers unlock them directly
        /// with Unlock.
        /// </summary>
        public static readonly Achievement TutorialComplete = new Achievement(11);

        public static readonly Achievement DeckSave = new Achievement(12);

        public static readonly Achievement LimitedDeckSave = new Achievement(13);

        public static readonly Achievement TradeComplete = new Achievement(14);

        public static readonly Achievement AvatarSave = new Achievement(15);

        /// <summary>
        /// The 50-trial tier uses id 111, out of sequence with the others; the order of the list,
        /// not the id, sets the order of the checks. With a total of 12, the 50 and 20 tiers fail
        /// and ids 18, 17 and 16 are unlocked.
        /// </summary>
        private static readonly List<GreaterEqualAchievement> Trials = new List<GreaterEqualAchievement>
        {
            new GreaterEqualAchievement(111, 50), // 50 Trials
            new GreaterEqualAchievement(19, 20), // 20 Trials
            new GreaterEqualAchievement(18, 10), // 10 Trials,
            new GreaterEqualAchievement(17, 5), // 5 Trials,
            new GreaterEqualAchievement(16, 1) // 1 Trial,
        };

        /// <summary>
        /// Fed by ContractsFulfilled; a total of 4 unlocks ids 121 and 120.
        /// </summary>
        private static readonly List<GreaterEqualAchievement> Contracts = new List<GreaterEqualAchievement>
        {
            new GreaterEqualAchievement(124, 20), // 20 Contracts
            new GreaterEqualAchievement(123, 10), // 10 Contracts
            new GreaterEqualAchievement(122, 5), // 5 Contracts
            new GreaterEqualAchievement(121, 3), // 3 Contracts
            new GreaterEqualAchievement(120, 1) // 1 Contract
        };

        /// <summary>
        /// Play a Ranked MP or ELO match with no gold bet
        /// </summary>
        public static readonly Achievement PlayRanked = new Achievement(22);

        /// <summary>
        /// Fed by WonRanked with the caller's running count of ranked wins.
        /// </summary>
        private static readonly List<GreaterEqualAchievement> RankedWon = new List<GreaterEqualAchievement>
        {
            new GreaterEqualAchievement(28, 200), // 200 ELO Won
            new GreaterEqualAchievement(27, 100), // 100 ELO Won 
            new GreaterEqualAchievement(26, 50), // 50 ELO Won
            new GreaterEqualAchievement(25, 20), // 20 ELO Won
            new GreaterEqualAchievement(24, 10), // 10 ELO Won
            new GreaterEqualAchievement(23, 1) // First ELO Won
        };

        /// <summary>
        /// Card Back
        /// </summary>
        public static readonly Achievement BuyFaceDown = new Achievement(29);

        /// <summary>
        /// Buy starter packs
        /// </summary>
        public static readonly Achievement BuyScrollPack = new Achievement(30);

        /// <summary>
        /// Buy Resource packs
        /// </summary>
        public static readonly Achievement BuyResourceScroll = new Achievement(31);

        /// <summary>
        /// Bought Card Front
        /// </summary>
        public static readonly Achievement BuyFaceUp = new Achievement(32);

        /// <summary>
        /// Bought Avatar
        /// </summary>
        public static readonly Achievement BuyAvatar = new Achievement(34);

        /// <summary>
        /// Has no entry point here, so it is unlocked directly by callers.
        /// </summary>
        public static readonly Achievement BuyIdol = new Achievement(119);

        /// <summary>
        /// Craft a card 1 lvl1 common
        /// </summary>
        public static readonly Achievement CraftLvl1 = new Achievement(35);

        /// <summary>
        /// Craft a card lvl2 uncommon
        /// </summary>
        public static readonly Achievement CraftLvl2 = new Achievement(36);

        /// <summary>
        /// Unique card achievements
        /// </summary>
        private static readonly List<GreaterEqualAchievement> UniqueCardTypes = new List<GreaterEqualAchievement>
        {
            new GreaterEqualAchievement(118, 360),
            new GreaterEqualAchievement(117, 300),
            new GreaterEqualAchievement(41, 240), // 240 unique cards
            new GreaterEqualAchievement(40, 180), // 180 unique cards
            new GreaterEqualAchievement(39, 120), // 120 unique cards
            new GreaterEqualAchievement(38, 60) // 60 unique cards

        };

        /// <summary>
        /// Rating Achievement Achievements
        /// </summary>
        private static readonly List<GreaterEqualAchievement> Rating = new List<GreaterEqualAchievement>
        {
            new GreaterEqualAchievement(47, 2000), // 2000 elo player other. 
            new GreaterEqualAchievement(46, 1900), // 1900 elo player other. 
            new GreaterEqualAchievement(45, 1800), // 1800 elo player other. 
            new GreaterEqualAchievement(44, 1700), // 1700 elo player other. 
            new GreaterEqualAchievement(43, 1600), // 1600 elo player other. 
            new GreaterEqualAchievement(42, 1500), // 1500 elo player other 
        };

        /// <summary>
        /// A lower rank number is better, so these tiers use LessEqual: rank 40 meets the 50 tier
        /// and every larger one (ids 54 down to 48) but not the 10 or 1 tiers.
        /// </summary>
        private static readonly List<LessEqualAchievement> Ranking = new List<LessEqualAchievement>
        {
            new LessEqualAchievement(56, 1), // #1 player ever.                 
            new LessEqualAchievement(55, 10), // top 10 player ever.  
            new LessEqualAchievement(54, 50), // top 50 player ever. 
            new LessEqualAchievement(53, 100), // top 100 player ever. 
            new LessEqualAchievement(52, 500), // top 500 player ever. 
            new LessEqualAchievement(51, 1000), // top 1000 player ever. 
            new LessEqualAchievement(50, 2000), // top 2000 player ever. 
            new LessEqualAchievement(49, 5000), // top 5000 player ever. 
            new LessEqualAchievement(48, 10000) // top 10000 player ever. 
        };

        /// <summary>
        /// Fed by WonLimited; the count is compared as given, so a value of 3 unlocks ids 60, 59
        /// and 58.
        /// </summary>
        private static readonly List<GreaterEqualAchievement> LimitedWon = new List<GreaterEqualAchievement>
        {
            new GreaterEqualAchievement(62, 5), // 5 matches in limited       
            new GreaterEqualAchievement(61, 4), // 4 matches in limited    
            new GreaterEqualAchievement(60, 3), // 3 matches in limited    
            new GreaterEqualAchievement(59, 2), // 2 matches in limited    
            new GreaterEqualAchievement(58, 1), // 1 matche in limited    
        };

        /// <summary>
        /// Three variants of one feat; TypeAchievement.CanUnlock matches the game's mode to each
        /// variant's part type and picks which one unlocks.
        /// </summary>
        private static readonly List<TypeAchievement> DmgIdol10Hp = new List<TypeAchievement>
        {
            new TypeAchievement(63),
            new TypeAchievement(82),
            new TypeAchievement(83)
        };

        /// <summary>
        /// Same variant scheme as DmgIdol10Hp, unlocked through WinDestroy5Idols.
        /// </summary>
        private static readonly List<TypeAchievement> WinDestroy5IdolsAchievements = new List<TypeAchievement>
        {
            new TypeAchievement(64),
            new TypeAchievement(84),
            new TypeAchievement(85)
        };

        /// <summary>
        /// Same variant scheme, unlocked through SixBunnies.
        /// </summary>
        private static readonly List<TypeAchievement> SixBunniesAchievements = new List<TypeAchievement>
        {
            new TypeAchievement(65),
            new TypeAchievement(86),
            new TypeAchievement(87)
        };

        /// <summary>
        /// say GL ,HF
        /// </summary>
        public static readonly Achievement GLHF = new Achievement(67);

        /// <summary>
        ///  SAY GG afer win
        /// </summary>
        public static readonly Achievement GG = new Achievement(68);

        /// <summary>
        /// Spectate once
        /// </summary>
        public static readonly Achievement Spectate = new Achievement(69);

        /// <summary>
        /// Spectatr unlock Achievement. 
        /// </summary>
        private static readonly List<GreaterEqualAchievement> SpectatorsAchievements = new List<GreaterEqualAchievement>
        {
            new GreaterEqualAchievement(89, 20), // 20 spectators
            new GreaterEqualAchievement(88, 10), // 10 spectators
            new GreaterEqualAchievement(70, 5) // 5 spectators
        };

        /// <summary>
        /// Win With Starting only One Resource (not finding any new resource in battle.)
        /// </summary>
        public static readonly Achievement WinWithOneResource = new Achievement(71);

        /// <summary>
        /// WIn with Starting a multiple Resources (not finding any new resource in battle.)
        /// </summary>
        public static readonly Achievement WinWithMultiResource = new Achievement(72);

        /// <summary>
        /// Fed by Resources with the number of resources made in a game; 16 unlocks ids 90 and 73.
        /// </summary>
        private static readonly List<GreaterEqualAchievement> GetResources = new List<GreaterEqualAchievement>
        {
            new GreaterEqualAchievement(91, 20), // 20 resource made in game
            new GreaterEqualAchievement(90, 15), // 15 Resources
            new GreaterEqualAchievement(73, 10), // 10 Resources
        };

        /// <summary>
        /// Has no entry point here and is unlocked directly by callers.
        /// </summary>
        public static readonly Achievement AtMost5Resources = new Achievement(74);

        /// <summary>
        /// Fewer turns are better; the game is passed in, so the mode check applies as well. A win
        /// in 12 turns fails the 10 tier and unlocks ids 92 and 76.
        /// </summary>
        private static readonly List<LessEqualAchievement> WinMPTurns = new List<LessEqualAchievement>
        {
            new LessEqualAchievement(93, 10),
            new LessEqualAchievement(92, 15),
            new LessEqualAchievement(76, 20),
        };

        /// <summary>
        /// Mode-bound variants unlocked through Less10sec.
        /// </summary>
        private static readonly List<TypeAchievement> Less10SecPerTurn = new List<TypeAchievement>
        {
            new TypeAchievement(77),
            new TypeAchievement(94),
            new TypeAchievement(95)
        };

        /// <summary>
        /// Progress is not a stored win count; WinAgainstResource derives it from how many
        /// achievements in the deck's group are already unlocked.
        /// </summary>
        private static readonly List<GreaterEqualAchievement> OrderStarterDeck = new List<GreaterEqualAchievement>
        {
            new GreaterEqualAchievement(100, 5),
            new GreaterEqualAchievement(99, 4),
            new GreaterEqualAchievement(98, 3),
            new GreaterEqualAchievement(97, 2),
            new GreaterEqualAchievement(96, 1)
        };

        private static readonly List<GreaterEqualAchievement> EnergyStarterDeck = new List<GreaterEqualAchievement>
        {
            new GreaterEqualAchievement(103, 3),
            new GreaterEqualAchievement(102, 2),
            new GreaterEqualAchievement(101, 1)
        };

        /// <summary>
        /// The longest starter-deck chain, with seven tiers, so its template deck is given on the
        /// seventh qualifying win.
        /// </summary>
        private static readonly List<GreaterEqualAchievement> DecayStarterDeck = new List<GreaterEqualAchievement>
        {
            new GreaterEqualAchievement(110, 7),
            new GreaterEqualAchievement(109, 6),
            new GreaterEqualAchievement(108, 5),
            new GreaterEqualAchievement(107, 4),
            new GreaterEqualAchievement(106, 3),
            new GreaterEqualAchievement(105, 2),
            new GreaterEqualAchievement(104, 1)
        };

        /// <summary>
        /// Win with 2 or more Idols remaining, but your opponent won by giving Doom.
        /// </summary>
        public static readonly Achievement Lose2IdolsWin = new Achievement(79);

        
        /// <summary>
        /// Unlocked directly by callers, like SellBlackMarket.
        /// </summary>
        public static readonly Achievement BuyBlackMarket = new Achievement(112);

        
        public static readonly Achievement SellBlackMarket = new Achievement(113);
        
        /// <summary>
        /// The three daily achievements are picked by difficulty in DailyComplete.
        /// </summary>
        public static readonly Achievement EasyDaily = new Achievement(114);
        public static readonly Achievement MediumDaily = new Achievement(115);
        public static readonly Achievement HardDaily = new Achievement(116);
        
        /// <summary>
        /// Any difficulty other than EASY or MEDIUM, including HARD, unlocks HardDaily.
        /// </summary>
        public static void DailyComplete(Profile winner, TowerLevelEntity.Difficulty difficulty)
        {
            if(difficulty == TowerLevelEntity.Difficulty.EASY) {EasyDaily.Unlock(winner); }
            else if(difficulty == TowerLevelEntity.Difficulty.MEDIUM) {MediumDaily.Unlock(winner); }
            else {HardDaily.Unlock(winner);}
        }
        
        
        /// <summary>
        /// totalWon is the caller's cumulative count; the game passed on is null, so no mode check
        /// applies.
        /// </summary>
        public static void WonMatch(Profile p, int totalWon)
        {
            UpdateGEQ(p, null,totalWon, Wins);
        }
        
        public static void TrailComplete(Profile p, int totalCompleted)
        {
            UpdateGEQ(p, null, totalCompleted, Trials);
        }

        public static void ContractsFulfilled(Profile p, int totalFulfilled)
        {
            UpdateGEQ(p, null, totalFulfilled, Contracts);
        }

        public static void WonRanked(Profile p, int totalWon)
        {
            UpdateGEQ(p, null, totalWon, RankedWon);
        }
        
        /// <summary>
        /// A rating of 1750 unlocks the 1700, 1600 and 1500 tiers (ids 44, 43, 42); a later drop in
        /// rating does not take them back here.
        /// </summary>
        public static void UpdateRating(Profile p, int newRating)
        {
            UpdateGEQ(p, null, newRating, Rating);
        }

        /// <summary>
        /// Uses the less-or-equal walk because a smaller ranking is better.
        /// </summary>
        public static void UpdateRanking(Profile p, int newRanking)
        {
            UpdateLEQ(p, null, newRanking, Ranking);
        }
        
        public static void WonLimited(Profile p, int totalWon)
        {
            UpdateGEQ(p, null, totalWon, LimitedWon);
        }
        
        /// <summary>
        /// Passes the game so that only the variant for its mode unlocks.
        /// </summary>
        public static void Dmg10hpIdol(Profile p, Game g)
        {
            UpdateType(p, g, DmgIdol10Hp);
        }
        
        public static void WinDestroy5Idols(Profile p, Game g)
        {
            UpdateType(p, g, WinDestroy5IdolsAchievements);
        }
        
        public static void SixBunnies(Profile p, Game g)
        {
            UpdateType(p, g, SixBunniesAchievements);
        }

        /// <summary>
        /// size is the spectator count; 12 unlocks ids 88 and 70 but not 89.
        /// </summary>
        public static void Spectators(Profile profile, int size)
        {
            UpdateGEQ(profile, null, size, SpectatorsAchievements);
        }

        public static void Resources(Profile profile, int size)
        {
            UpdateGEQ(profile, null, size, GetResources);
        }

        /// <summary>
        /// turns is the number of turns the win took; the game is passed so the mode of each tier
        /// is checked.
        /// </summary>
        public static void WinLessTurns(Profile profile, Game g, int turns)
        {
            UpdateLEQ(profile, g, turns, WinMPTurns);
        }

        public static void Less10sec(Profile profile, Game game)
        {
            UpdateType(profile, game, Less10SecPerTurn);
        }

        private static void UpdateType(Profile p, Game g, List<TypeAchievement> achievements)
        {
            // Returns after the first variant whose check passes, whatever Unlock returns, so at
            // most one variant is unlocked per call. A variant with no part type passes for any
            // game, so whichever passing variant comes first in the list wins.
            foreach (TypeAchievement achievement in achievements)
            {
                if (achievement.CanUnlock(g))
                {
                    achievement.Unlock(p);
                    return;
                }
            }
        }

        public static void AddedCard(Profile p)
        {
            // The unique-card count is read again from the database on every call, so the caller
            // passes no total.
            int count = Card.CountUnique(p);
            UpdateGEQ(p, null, count, UniqueCardTypes);
        }

        public static void WinAgainstResource(Profile profile, ResourceType rt)
        {
            // Group ids 35, 34 and 36 go with the Order, Energy and Decay chains; any other
            // resource type does nothing.
            if (rt == ResourceType.ORDER)
            {
                WinAgainstResource(profile, MessageEntity.Type.ORDER_START_DECK, 35, OrderStarterDeck, "Order Starter");
            }
            else if (rt == ResourceType.ENERGY)
            {
                WinAgainstResource(profile, MessageEntity.Type.ENERGY_START_DECK, 34, EnergyStarterDeck, "Energy Starter");
            }
            else if (rt == ResourceType.DECAY)
            {
                WinAgainstResource(profile, MessageEntity.Type.DECAY_START_DECK, 36, DecayStarterDeck, "Decay Starter");
            }
        }

        private static void WinAgainstResource(Profile profile, MessageEntity.Type messageType,
            short groupId, List<GreaterEqualAchievement> whichOne, string deckName)
        {
            // The count is read before anything is unlocked; at or past the chain length the
            // method returns early, so the deck reward cannot repeat.
            long numUnlocked = AchievementUnlockEntity.CountUnlocked(profile, groupId);
            if (numUnlocked >= whichOne.Count)
            {
                return;
            }

            // For the Energy chain with 1 already unlocked, total 2 fails id 103 and unlocks ids
            // 102 and 101; no deck is given, since 1 is not 2. With 2 unlocked, total 3 reaches
            // the final tier.
            UpdateGEQ(profile, null,(int) numUnlocked + 1, whichOne);
            // Compared with the count taken before this unlock, so Count - 1 means this call
            // completed the chain and earns the template deck and its message.
            if (numUnlocked == whichOne.Count - 1)
            {
                DeckCreationUtil.GiveTemplateDeck(profile, deckName, false);
                new MessageEntity(profile, messageType).Save();
            }
        }

        private static void UpdateGEQ(Profile p, Game g, int total, List<GreaterEqualAchievement> achievements)
        {
            // The list goes from the highest threshold to the lowest; the walk stops at the first
            // Unlock that returns false, so lower tiers after it are not tried in that call.
            foreach (GreaterEqualAchievement achievement in achievements)
            {
                if (achievement.CanUnlock(g, total))
                {
                    if (!achievement.Unlock(p)) break;
                }
            }
        }
        
        private static void UpdateLEQ(Profile p, Game g, int total, List<LessEqualAchievement> achievements)
        {
            // Same walk as UpdateGEQ, except a tier passes when the value is at or below its
            // threshold.
            foreach (LessEqualAchievement achievement in achievements)
            {
                if (achievement.CanUnlock(g, total))
                {
                    if (!achievement.Unlock(p)) break;
                }
            }
        }
    }
}
