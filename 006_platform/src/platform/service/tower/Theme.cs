/*
 * Holds one random theme for a generated tower battle and uses it to pick cards and place units
 * for a target player. The constructor fixes the theme: a resource type chosen at random, plus
 * either zero or one unit subtype. The card pickers (units, spells, enchantments, subtype units)
 * all filter the public card list by that resource, where SPECIAL admits any card, and then draw
 * one at random. CreateUnit picks a card type, tries each board position on a cloned game core,
 * scores the result with the AI evaluator, and plays the card on the best tile in the live game.
 */
using System;
using System.Collections.Generic;
using java.lang;
using java.util;
using CallersBane.Gameplay;
using battle.setup;
using platform.model.entity;
using platform.model.entity.deck;
using platform.util;
using DeckEntity = platform.model.entity.deck.DeckEntity;
using DeckUtil = platform.util.DeckUtil;

namespace platform.service.tower
{
    public class Theme
    {
        /// <summary>
        /// Player side (P1 or P2) that all created units, spells and buffs belong to.
        /// </summary>
        private readonly Target target;
        private readonly JavaRandom random;
        private readonly ResourceType resourceType;
        /// <summary>
        /// AI scorer with prediction modules and fitness functions from DefaultAiFactory.
        /// GetBestTile uses it to rate each trial placement.
        /// </summary>
        private readonly ScoreEvaluator scoreEval;
        /// <summary>
        /// Cached unit type reused for non-boss units when there is no subtype theme; a boss call
        /// replaces it.
        /// </summary>
        private CardType? unitType;
        private readonly JavaHashSet<SubType> unitSubTypes = new JavaHashSet<SubType>();

        public Theme(Target target, JavaRandom random)
        {
            this.target = target;
            this.random = random;
            scoreEval = new ScoreEvaluator(10, DefaultAiFactory.CreatePredictionModules(10));
            DefaultAiFactory.AddFitnessFunctions(scoreEval);
            // Uniform index into all resource types. For example, with 5 types a roll of 0.43
            // gives 0.43 * 5 = 2.15, which becomes index 2.
            int randomIndex = JavaMath.D2I(random.NextDouble() * ResourceTypes.All!.Length);
            resourceType = ResourceTypes.All[randomIndex];
            // The count is 2.0 times a roll in [0, 1) converted to int, so it is 0 or 1. The
            // subtype set therefore ends up empty or holding one subtype.
            for (int i = 0, count = JavaMath.D2I(2.0 * random.NextDouble()); i < count; i++)
            {
                unitSubTypes.Add(GetRandomUnitSubType(resourceType)!.Value);
            }
        }

        public string Describe()
        {
            return "Target: " + JavaEnums.ToString(target) + "\nResource: " +
                   JavaEnums.ToString(resourceType) + "\nUnit sub type: " +
                   JString.ValueOf(unitSubTypes);
        }

        public Target GetTarget()
        {
            return target;
        }

        public bool HasUnitTheme()
        {
            return unitSubTypes.Count != 0;
        }

        /// <summary>
        /// Picks a random deck name among the profile's decks whose first resource matches the
        /// theme. Returns null only when the profile has no decks at all.
        /// </summary>
        public string? GetDeckName(Profile profile)
        {
            List<DeckInfo> list = DeckEntity.FindDeckInfoFor(profile);
            if (list.Count == 0)
            {
                return null;
            }
            List<DeckInfo> matching = new List<DeckInfo>();
            foreach (var deckInfo in list)
            {
                var resourcesInOrder = DeckUtil.GetResourcesInOrder(deckInfo.resources);
                // Keeps decks whose first resource matches the theme, or every deck for SPECIAL.
                // Picking from an empty list throws.
                if (resourceType == ResourceType.SPECIAL || resourcesInOrder[0] == resourceType)
                {
                    matching.Add(deckInfo);
                }
            }

            int randomIndex = JavaMath.D2I(random.NextDouble() * matching.Count);
            return matching[randomIndex].name;
        }

        /// <summary>
        /// With a subtype theme, every call draws a fresh random unit of that subtype. Otherwise
        /// unitType is drawn once and reused, so regular units repeat one type. A boss always draws
        /// a new type, and that type is then kept for later regular units. Returns null when no
        /// tile gives a placement that adds a unit.
        /// </summary>
        public Unit? CreateUnit(battle.Game game, bool boss)
        {
            CardType cardType;
            if (HasUnitTheme())
            {
                cardType = GetCardType(unitSubTypes);
            }
            else
            {
                // The single '|' evaluates both operands; since both are plain reads, the result
                // is the same as '||'.
                if (unitType == null | boss)
                {
                    unitType = GetAnyUnit();
                }
                cardType = unitType;
            }
            var bestTile = GetBestTile(game, cardType);
            if (bestTile == null)
            {
                return null;
            }
            return CreateUnit(game, bestTile, cardType);
        }

        /// <summary>
        /// Plays the card for real on the live game, not on a clone. The game state changes, and
        /// the placed unit is returned only if it is still on the tile and not destroyed after the
        /// rules engine ran.
        /// </summary>
        public Unit? CreateUnit(battle.Game game, Tile tile, CardType ct)
        {
            Player player = game.SetupPipe().GetPlayer(target);
            var card = new TokenCard(ct, player.ProfileId);
            var selectableTile = RuleFactory.CreateSelectableTileRuleFor(game.Core, card);
            var play = new PlayCard(card, tile, null);
            game.RulesEngine().EvalPlayCard(card, selectableTile, play.Data);
            if (tile.Unit == null || tile.Unit.IsDestroyed())
            {
                return null;
            }
            return tile.Unit;
        }

        /// <summary>
        /// Collects spells that use the theme resource (or any spell for SPECIAL) and whose
        /// selectable tiles, checked against the live game for the target player, do not report
        /// HasOneSelectable. It then returns one of them at random.
        /// </summary>
        public CardType GetAnySpell(battle.Game game)
        {
            var player = game.SetupPipe().GetPlayer(target);
            List<CardType> list = new List<CardType>();
            foreach (var cardType in AllPublic())
            {
                if (cardType.IsSpell && (resourceType == ResourceType.SPECIAL || cardType.Cost().Get(resourceType) != 0))
                {
                    var selectableTileRule = RuleFactory.CreateSelectableTileRuleFor(game.Core, new TokenCard(cardType, player.ProfileId));
                    if (!selectableTileRule.GetSelectableTiles().HasOneSelectable())
                    {
                        list.Add(cardType);
                    }
                }
            }
            return new List<CardType>(list)[random.NextInt(list.Count)];
        }

        /// <summary>
        /// Returns a random enchantment using the theme resource; no game state is consulted.
        /// </summary>
        public CardType GetAnyEnchantment()
        {
            List<CardType> list = new List<CardType>();
            foreach (var cardType in AllPublic())
            {
                if (cardType.IsEnchantment && (resourceType == ResourceType.SPECIAL || cardType.Cost().Get(resourceType) != 0))
                {
                    list.Add(cardType);
                }
            }
            return new List<CardType>(list)[random.NextInt(list.Count)];
        }

        private CardType GetAnyUnit()
        {
            List<CardType> list = new List<CardType>();
            foreach (var cardType in AllPublic())
            {
                if (cardType.IsUnit && (resourceType == ResourceType.SPECIAL || cardType.Cost().Get(resourceType) != 0))
                {
                    if (!cardType.IsStructure)
                    {
                        list.Add(cardType);
                    }
                }
            }
            return new List<CardType>(list)[random.NextInt(list.Count)];
        }

        /// <summary>
        /// Non-spell, non-structure cards of the theme resource that carry any of the given
        /// subtypes. A card matching several subtypes is added once per match, which raises its
        /// draw chance.
        /// </summary>
        private CardType GetCardType(ICollection<SubType>? subTypes)
        {
            List<CardType> list = new List<CardType>();
            foreach (CardType cardType in AllPublic())
            {
                if (!cardType.IsSpell && (resourceType == ResourceType.SPECIAL || cardType.Cost().Get(resourceType) != 0))
                {
                    if (!cardType.IsStructure)
                    {
                        foreach (SubType subType in subTypes!)
                        {
                            if (cardType.IsSubType(subType))
                            {
                                list.Add(cardType);
                            }
                        }
                    }
                }
            }
            return new List<CardType>(list)[random.NextInt(list.Count)];
        }

        /// <summary>
        /// Gathers the subtypes of all non-structure units that use the given resource into a set
        /// and returns one at random. Returns null when no such unit has a subtype.
        /// </summary>
        private SubType? GetRandomUnitSubType(ResourceType resourceType)
        {
            JavaHashSet<SubType> javaHashSet = new JavaHashSet<SubType>();
            foreach (var cardType in AllPublic())
            {
                if (cardType.IsUnit && (resourceType == ResourceType.SPECIAL || cardType.Cost().Get(resourceType) != 0))
                {
                    if (!cardType.IsStructure)
                    {
                        javaHashSet.AddAll(cardType.SubTypeSet);
                    }
                }
            }
            if (javaHashSet.Count == 0)
            {
                return null;
            }
            return new List<SubType>(javaHashSet)[random.NextInt(javaHashSet.Count)];
        }

        /// <summary>
        /// Tries the card on every board position. Each try uses its own clone of the core, so
        /// tries don't affect each other or the real game. A tile counts only if it is unoccupied
        /// and the play actually raised the total unit count by at least one. A structure is
        /// further limited to a row with no existing structure of that player, and never column 2.
        /// The highest AI score wins, and ties keep the earlier position.
        /// </summary>
        private Tile? GetBestTile(battle.Game game, CardType cardType)
        {
            var player = game.SetupPipe().GetPlayer(target);
            var profileId = player.ProfileId;
            var color = player.Board.Color;
            TokenCard card = new TokenCard(cardType, profileId);
            Tile? result = null;
            double bestScore = double.MinValue;
            foreach (var position in Position.All)
            {
                var clonedCore = game.Core.CloneForAi();
                var selectableTileRule = RuleFactory.CreateSelectableTileRuleFor(clonedCore, card);
                Player trialPlayer;
                // The clone has its own players, so the trial player is taken from the clone by
                // board color rather than reused from the live game.
                if (color == PlayerColor.WHITE)
                {
                    trialPlayer = clonedCore.White;
                }
                else
                {
                    trialPlayer = clonedCore.Black;
                }
                Tile tile = trialPlayer.Board.TileFor(position);
                if (!tile.IsOccupied)
                {
                    if (!cardType.IsStructure || (trialPlayer.UnitFilter().Structures().OnRow(tile.Position.Row).IsEmpty() && position.Column != 2))
                    {
                        // Units before the play plus one. A play that was rejected, or that
                        // destroyed the new unit, leaves the count below this and is skipped.
                        int unitsWanted = clonedCore.AllUnits().Count + 1;
                        var play = new PlayCard(card, tile, null);
                        clonedCore.Rules.EvalPlayCard(card, selectableTileRule, play.Data);
                        double score = scoreEval.OcillateOverwriteGame(clonedCore, color);
                        if (unitsWanted <= clonedCore.AllUnits().Count && score > bestScore)
                        {
                            result = tile;
                            bestScore = score;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Maps every public card type from the platform cache to the gameplay card definition with
        /// the same id. A new list is built on each call.
        /// </summary>
        private static List<CardType> AllPublic()
        {
            CardDatabase cardDatabase = GameplayCards.Cards();
            List<CardType> list = new List<CardType>();
            foreach (platform.model.entity.card.CardType cardType in platform.model.entity.card.CardTypeCache.AllPublic())
            {
                list.Add(cardDatabase.ById((int)cardType.Id()!.Value));
            }
            return list;
        }
    }
}
