/*
 * Wraps the gameplay library's deep cloner and registers this wrapper type as ignored at
 * construction. AddIgnore returns the wrapper, so calls can be chained.
 */
using CallersBane.Gameplay;
using System;

namespace platform.util.cloner {
	public sealed class DeepCloner {
		
		private readonly CallersBane.Gameplay.DeepCloner cloner = new CallersBane.Gameplay.DeepCloner();

		public DeepCloner() {
			AddIgnore(typeof(DeepCloner));
		}

		public DeepCloner AddIgnore(Type clazz) {
			cloner.AddIgnore(clazz);
			return this;
		}

		public T DeepClone<T>(T source) where T : class {
			return cloner.DeepClone(source);
		}
	}
}
