/*
 * Answers a request for adventure maps by building a new AdventureMapList with one MapInfo per map
 * entity, holding its name, width as w and height as h. The received instance stays empty; only
 * the returned one carries the list.
 */
using System.Collections.Generic;
using adventure;
using platform.model.entity.adventure;

namespace platform.message.adventure {
	/**
	 *   ACTIVE:
	 *    AdventureMapList gives the client a list of currently available adventure maps
	 */
	public class AdventureMapList : AdventureMessage {
		internal List<MapInfo> maps;

		internal AdventureMapList() {
		}

		internal AdventureMapList( List<MapInfo> mi ) {
			maps = mi;
		}

		public override Message Handle() {
			var maps = new List<MapInfo>();
			foreach( AdventureMapEntity m in AdventureMapEntity.All() )
				maps.Add( new MapInfo( m ) );
			return new AdventureMapList( maps );
		}

		internal class MapInfo {
			internal int h;
			internal string name;
			internal int w;

			public MapInfo( AdventureMapEntity am ) {
				name = am.name;
				w = am.width;
				h = am.height;
			}
		}
	}
}
