/*
 * Routes gameplay effects. Post hands them to the game core unless the game is a simulation.
 * PostToPlayers logs the full batch and sends each human player only the effects allowed for their
 * profile id. Sort places removals right after the kills that caused them.
 */
using System.Collections.Generic;
using battle.ai.profile;
using battle.util;
using CallersBane.Gameplay;
using platform.message;
using platform.model.entity;
using platform.service;
using platform.util;
using Robot = battle.ai.profile.Robot;

namespace battle.update
{
    public class EffectsPoster
    {
        public static void Post(Game game, Effect effects)
        {
            if (game.IsSimulation())
            {
                return;
            }
            Post(game, new List<Effect>() { effects });
        }

        public static void Post(Game game, List<Effect> effects)
        {
            if (game.IsSimulation())
            {
                return;
            }
            game.Core.PostEffects(effects);
        }

        internal static void PostToPlayers(Game game, List<Effect> effects)
        {
            if (effects.Count != 0)
            {
                // The game log gets the uncensored batch; players get filtered copies.
                GameLog.WriteNewEffects(game, new NewEffects(effects));
            }
            // The passive player is sent its list before the active one; robots and empty lists
            // get nothing.
            Post(game.PassivePlayer().profile, CensorFor(effects, game.PassivePlayer()));
            Post(game.ActivePlayer().profile, CensorFor(effects, game.ActivePlayer()));
        }

        private static void Post(Profile profile, List<Effect> effects)
        {
            if (effects.Count != 0 && !(profile is Robot))
            {
                MessageCenter.Post(new NewEffects(effects), profile);
            }
        }

        public class NewEffects : Update
        {
            public readonly List<Effect> effects;

            public NewEffects(List<Effect> effects)
            {
                // The list is copied, so later changes to the caller's list don't alter this
                // update.
                this.effects = new List<Effect>(effects);
            }

            public NewEffects(params Effect[] effects)
            {
                this.effects = new List<Effect>(effects);
            }
        }

        /// <summary>
        /// Removals of type REMOVE are dropped. Any other removal goes right after the first
        /// killing DamageUnit on the same unit already placed, else to the end. Example: [kill u1,
        /// damage u2, removal of u1] becomes [kill u1, removal of u1, damage u2].
        /// </summary>
        public static List<Effect> Sort(List<Effect> effects)
        {
            List<Effect> sorted = new List<Effect>();
            foreach (var effect in effects)
            {
                if (effect is RemoveUnit removal)
                {
                    if (removal.RemovalType != RemovalType.REMOVE)
                    {
                        int i = sorted.FindIndex(delegate(Effect x)
                        {
                            return x is DamageUnit && ((DamageUnit)x).Kill && ((DamageUnit)x).TargetUnit == removal.Unit;
                        });
                        if (i < 0)
                        {
                            sorted.Add(removal);
                        }
                        else
                        {
                            sorted.Insert(i + 1, removal);
                        }
                    }
                }
                else
                {
                    sorted.Add(effect);
                }
            }
            return sorted;
        }

        private static List<Effect> CensorFor(List<Effect> effects, Player receiver)
        {
            List<Effect> list = new List<Effect>();
            foreach (var e in effects)
            {
                // An effect is kept only for a non-null receiver whose profile has an id the
                // effect allows; a null receiver gets an empty list.
                if (receiver != null && receiver.profile.Id().HasValue && e.AllowFor(receiver.profile.Id().Value))
                {
                    list.Add(e);
                }
            }

            return list;
        }
    }
}
