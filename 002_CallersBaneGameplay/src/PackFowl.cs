/*
 * Gives the owner 2 special output while the owner holds dominion, and follows changes through a
 * DominionChanged subscription. hasGivenResource keeps adding and removing paired, so repeated
 * events cannot give or take the bonus twice. Removing the enchantment takes the bonus back and
 * unsubscribes.
 */
using System;
using System.Collections.Generic;

namespace CallersBane.Gameplay {
    public class PackFowl : EnchantmentRule, IBattleEventConsumer {
        private bool hasGivenResource;
        private const int Amount = 2;
        
        protected override List<Effect> Enchant(Unit unit) {
            // Grants the bonus at once if the unit already holds dominion when enchanted.
            if (Dominion.IsDominion(unit))
                AddResources();
            Game.EventSystem.Register(typeof(DominionChanged), this);
            return new List<Effect>();
        }
        
        public override void OnRemove() {
            base.OnRemove();
            RemoveResources();
            Game.EventSystem.Unregister(typeof(DominionChanged), this);
        }

        private void AddResources() {
            if (!hasGivenResource) {
                Player().Output.Inc(ResourceType.SPECIAL, Amount);
                hasGivenResource = true;
            }
        }

        private void RemoveResources() {
            
            if (hasGivenResource) {
                Player().Output.Dec(ResourceType.SPECIAL, Amount);
                
                // After output drops, any available special above output is cut by up to 2. For
                // example, with available 5 and output 2 the delta is 3, so 2 is removed and 3 is
                // left.
                var availableDelta = Player().Available.Get(ResourceType.SPECIAL) 
                    - Player().Output.Get(ResourceType.SPECIAL);
                
                if (availableDelta > 0) {
                    Player().Available.Dec(ResourceType.SPECIAL, Math.Min(availableDelta, Amount));
                }
                
                hasGivenResource = false;
            }
        }

        public void OnEvent(BattleEvent battleEvent) {
            var dominionChanged = (DominionChanged) battleEvent;
            // Dominion events for other players are ignored.
            if (dominionChanged.Player != Player())
                return;
            if (dominionChanged.IsActive)
                AddResources();
            else
                RemoveResources();
        }
    }
}
