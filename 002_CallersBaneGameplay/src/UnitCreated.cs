/*
 * Base for unit-creation hooks; CanCreate permits every unit unless overridden.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {
	public abstract class UnitCreated : IUnitCreated {
		public abstract List<Effect> OnUnitCreated(Unit unit);
		public virtual bool CanCreate(Unit unit) {
			return true;
		}
	}
}
