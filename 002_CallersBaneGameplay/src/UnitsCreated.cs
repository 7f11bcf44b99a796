/*
 * Unit-creation hooks: one passes its value to SetAc and returns the resulting effects, the other
 * adjusts hit points and returns no effects.
 */
using System;
using System.Collections.Generic;

namespace CallersBane.Gameplay {
	public class SetCountdown : UnitCreated {
		private readonly int ac;
		public SetCountdown(int ac) {
			this.ac=ac;
		}
		public override List<Effect> OnUnitCreated(Unit unit) {
			return unit.SetAc(ac);
		}
	}

	public class SetHp : UnitCreated {
		private readonly int amount;
		public SetHp(int amount) {
			this.amount=amount;
		}
		public override List<Effect> OnUnitCreated(Unit unit) {
			// Adds the gap between amount and the card type's Hp: amount 5 with type Hp 3 adds 2.
			unit.ModifyHp(amount-unit.Card.Type.Hp);
			return new List<Effect>();
		}
	}
}
