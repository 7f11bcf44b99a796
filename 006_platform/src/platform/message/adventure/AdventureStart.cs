/*
 * Starts an adventure on a named map for the sender, failing on a missing name or unknown map; an
 * ArgumentException from AdventureService is printed and returned as a Fail with the exception
 * text.
 */
using System;
using platform.model.entity.adventure;
using platform.service;

namespace platform.message.adventure {
	public class AdventureStart : AdventureMessage {
		public string mapName;

		public override Message Handle() {
			if( mapName == null )
				return Fail( "mapName can't be null" );
			AdventureMapEntity map = AdventureMapEntity.Find( mapName );
			if( map == null )
				return Fail( "Map not found! " + mapName );
			try {
				AdventureService.StartAdventure( sender, map );
			} catch( ArgumentException e ) {
				Console.Error.WriteLine( e );
				return Fail( e.ToString() );
			}
			return Ok();
		}
	}
}
