/*
 * Caches images by id in a process-wide concurrent dictionary, loading misses through Image.Find.
 * Only found images are cached, so unknown ids are looked up again each time; an ArgumentException
 * from Find is logged and yields null.
 */
using System;
using System.Collections.Concurrent;
using platform.model.entity;
using platform.util;

namespace platform.http {
	public class ImageRetriever {
		private static ConcurrentDictionary<long, Image> cache = new ConcurrentDictionary<long, Image>();

		public static Image Get( long? id ) {
			Image cachedImage;
			if( cache.TryGetValue( (long)id, out cachedImage ) ) {
				return cachedImage;
			}
			try {
				Image gotImage = Image.Find( id );
				if( gotImage != null ) {
					cache[(long)id] = gotImage;
				}
				return gotImage;
			} catch( ArgumentException e ) {
				LogUtil.http.Info( e.Message );
				return null;
			}
		}
	}
}
