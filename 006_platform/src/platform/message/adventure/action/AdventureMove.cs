using adventure;
using platform.service;

namespace platform.message.adventure.action {
	/**
	 * CLIENT -> SERVER:
	 *  AdventureMove will (attempt to) move the player to specified x and y coordinates on his adventure map.
	 */
	public class AdventureMove : AdventureAction {
		internal int? targetX;
		internal int? targetY;

		/// <summary>
		/// Both coordinates must be present before the adventure is looked up.
		/// </summary>
		public override Message Handle() {
			if( targetX == null )
				return Fail( "You must specify targetX." );
			if( targetY == null )
				return Fail( "You must specify targetY." );
			global::adventure.Adventure adventure = AdventureService.GetAdventure( sender );
			if( adventure == null )
				return Fail( "Could not find the adventure for a move operation." );
			adventure.Move( sender, new Pos( (int)targetX, (int)targetY ) );
			// No direct reply; Move is left to answer the sender itself.
			return null;
		}
	}
}
