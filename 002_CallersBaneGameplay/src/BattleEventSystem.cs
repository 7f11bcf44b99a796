/*
 * Dispatches battle events to consumers registered for the event's exact runtime type, so a
 * consumer registered for a base type receives no subclass events.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CallersBane.Gameplay {

	public sealed class BattleEventSystem {

		private readonly Dictionary<Type, List<IBattleEventConsumer>> listeners = new Dictionary<Type, List<IBattleEventConsumer>>();

		public void Register(Type eventType, IBattleEventConsumer consumer) {
			List<IBattleEventConsumer> list;
			if (!this.listeners.TryGetValue(eventType, out list)) {
				this.listeners[eventType] = list = new List<IBattleEventConsumer>();
			}
			list.Add(consumer);
		}

		public void Unregister(Type eventType, IBattleEventConsumer consumer) {
			List<IBattleEventConsumer> list;
			if (this.listeners.TryGetValue(eventType, out list)) {
				list.Remove(consumer);
			}
		}

		public void Post(BattleEvent e) {
			List<IBattleEventConsumer> list;
			if (!this.listeners.TryGetValue(e.GetType(), out list)) {
				return;
			}
			// Iterates over a copy so consumers may register or unregister during dispatch; a
			// consumer registered twice receives each event twice.
			foreach (IBattleEventConsumer current in list.ToList<IBattleEventConsumer>()) {
				current.OnEvent(e);
			}
		}
	}
}
