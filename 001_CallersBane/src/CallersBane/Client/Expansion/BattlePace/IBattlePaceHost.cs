using System.Linq;

namespace CallersBane.Client.Expansion.BattlePace
{
	/// <summary>What the driver needs from the client it runs inside, and nothing more.
	/// "Now" is the clock the game animates on and is the one used for scheduling; "real"
	/// is the one the pace clock is kept on.</summary>
	public interface IBattlePaceHost
	{
		/// <summary>
		/// Now drives parking, waits and watchdogs. RealNow is used only for the idle grace, so a
		/// raised clock speed does not shorten it.
		/// </summary>
		float Now { get; }
		float RealNow { get; }

		/// <summary>The effect currently running, or null.</summary>
		EffectMessage Current { get; }

		/// <summary>Begins the effect.  An effect that did not run is observable as Current
		/// still being something else afterwards.</summary>
		void Run(EffectMessage effect);

		/// <summary>Lets go of the current effect while its animation plays on.</summary>
		void EndCurrent();

		/// <summary>The unit at the tile, or null.</summary>
		object UnitAt(TilePosition tile);

		/// <summary>Gives up on an attack whose callback is overdue.</summary>
		void Abandon(object unit);

		/// <summary>Shows the damage that follows a parked attack when its unit is hit.</summary>
		void PlayFakeHit(EMDamageUnit damage);

		/// <summary>
		/// Seconds on the Now clock; the driver adds it to Now to get the wait's end.
		/// </summary>
		float DelaySeconds(EMDelay delay);

		/// <summary>Sets the speed of the animation clock.</summary>
		void SetClockSpeed(float speed);
		}
}
