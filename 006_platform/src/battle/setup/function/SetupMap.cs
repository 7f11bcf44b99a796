/*
 * Binds the gameplay SetupMap to the shared card database and to a PlatformSetupServices built
 * from the same setup code. Because the services get no second profile, aiProfileId is always null
 * there, so robot checks depend on a game being set. The extension methods adapt gameplay setup
 * calls from platform Profile and CustomGameEntity objects to the plain ids those calls take.
 */
using System;
using System.Collections.Generic;
using CallersBane.Gameplay;
using platform.model.entity;
using platform.model.entity.challanges;
using platform.model.entity.customgame;
using platform.model.entity.setup;
using CardType = platform.model.entity.card.CardType;
using GameplaySetup = CallersBane.Gameplay.SetupMap;

namespace battle.setup.function {

    public class SetupMap : GameplaySetup {

        /// <summary>
        /// Needs a non-null setupPipeId; .Value on a null int? throws InvalidOperationException.
        /// </summary>
        public SetupMap(int? setupPipeId) : this(SetupPipeEntity.Find(setupPipeId.Value).Code()) { }

        /// <summary>
        /// The base receives "" for null code, while the services receive the original value; null
        /// skips function parsing there.
        /// </summary>
        public SetupMap(string setupCode) : base(setupCode ?? "", GameplayCards.Cards(),
                new PlatformSetupServices(setupCode, null)) { }
    }

    public static class SetupMapExtensions {
        /// <summary>
        /// Example: if only p2 cannot afford the bet, the result is one line beginning "- " plus
        /// p2's name and ending in a newline. If both can afford it, the result is the empty
        /// string.
        /// </summary>
        public static string GetErrors(this BetSetup bet, Profile p1, Profile p2) {
            string str = "";
            if (!bet.CanAfford(p1.Id().Value)) str += "- " + p1.name + " doesn't have enough gold for the bet.\n";
            if (!bet.CanAfford(p2.Id().Value)) str += "- " + p2.name + " doesn't have enough gold for the bet.\n";
            return str;
        }

        public static List<string> EvaluateErrors(this CustomGamePrecondition precondition,
                CustomGameEntity cge, Profile profile) {
            // Passes the custom game's id and the profile's id to the gameplay precondition.
            return precondition.EvaluateErrors(cge.id, profile.Id().Value);
        }

        public static Deck GetDeck(this DeckSetup deckSetup, Profile profile, String deckName) {
            // Looks the deck up by the profile's id, so the profile must already have an id.
            return deckSetup.GetDeck(profile.Id().Value, deckName);
        }

    }

}
