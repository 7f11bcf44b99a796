using System.Collections.Generic;

namespace CallersBane.Gameplay {
	/// <summary>
	/// Common superclass for <see cref="Setup"/>s that are to be called at the
	/// beginning of each main phase.
	/// </summary>
	public abstract class MainBeginSetup : Setup {
		/// <summary>
		/// The player this setup acts for, read back by callers through GetTarget.
		/// </summary>
		private readonly Target target;

		protected MainBeginSetup(Target target) {
			this.target = target;
		}

		public Target GetTarget() {
			return target;
		}

		public abstract List<Effect> OnMainBegin(Game game);

		/// <summary>
		/// Defaults to no effects so subclasses only override it when they act at main end.
		/// </summary>
		public virtual List<Effect> OnMainEnd(Game game) {
			return new List<Effect>();
		}

		public abstract string Describe();
	}
}
