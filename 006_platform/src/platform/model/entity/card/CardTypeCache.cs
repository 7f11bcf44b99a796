/*
 * Loads card lists and a fixed set of named cards once, when the class is first used, and hands
 * out the same list objects afterwards. Static fields initialize in textual order, so both lists
 * load before the name lookups. FindByName throws for a missing name, which makes the whole class
 * fail to initialize.
 */
using System.Collections.Generic;
using battle.setup;

namespace platform.model.entity.card
{
    public class CardTypeCache {

        static readonly List<CardType> publicCardTypes = CardType.AllPublicNoCache();
        static readonly List<CardType> allCardTypes = CardType.All();
        
        public static readonly CardType BeastRat = CardType.FindByName("Beast Rat");
        public static readonly CardType GunAutomaton = CardType.FindByName("Gun Automaton");
        public static readonly CardType Husk = CardType.FindByName("Husk");
        public static readonly CardType Illtorn = CardType.FindByName("Illthorn");
        public static readonly CardType MangyRat = CardType.FindByName("Mangy Rat");
        public static readonly CardType MireShambler = CardType.FindByName("Mire Shambler");
        public static readonly CardType Monstrosity = CardType.FindByName("Monstrosity");
        public static readonly CardType Owl = CardType.FindByName("Owl");
        public static readonly CardType RaggedWolf = CardType.FindByName("Ragged Wolf");
        public static readonly CardType SisterOfTheOwl = CardType.FindByName("Sister of the Owl");
        public static readonly CardType Bunny = CardType.FindByName("Bunny");
        public static readonly CardType Revenant = CardType.FindByName("Revenant");
        public static readonly CardType Nog = CardType.FindByName("Nog");
        public static readonly CardType LocklingBrood = CardType.FindByName("Lockling Brood");
        public static readonly CardType Echomaton = CardType.FindByName("Echomaton");
        public static readonly CardType ScoutAutomaton = CardType.FindByName("Scout Automaton");

        /// <summary>
        /// Callers receive the shared cached lists themselves, so any change one caller makes to a
        /// list is seen by every later caller.
        /// </summary>
        public static List<CardType> AllPublic() => publicCardTypes;
        public static List<CardType> All() => allCardTypes;
    }
}
