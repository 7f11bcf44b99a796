/*
 * Caches animation bundles by id in a process-wide concurrent dictionary, loading misses through
 * AnimationBundle.Find. Only found bundles are cached, so unknown ids reach the database on every
 * request; an ArgumentException from Find is logged and yields null. The id must not be null, as
 * the cast to long throws for null.
 */
using System;
using System.Collections.Concurrent;
using platform.model.entity;
using platform.util;

namespace platform.http {
	public class AnimationBundleRetriever {
		private static ConcurrentDictionary<long, AnimationBundle> cache = new ConcurrentDictionary<long, AnimationBundle>();

		public static AnimationBundle Get( long? id ) {
			AnimationBundle cachedBundle;
			if( cache.TryGetValue( (long)id, out cachedBundle ) ) {
				return cachedBundle;
			}
			try {
				AnimationBundle gotBundle = AnimationBundle.Find( id );
				if( gotBundle != null ) {
					cache[(long)id] = gotBundle;
				}
				return gotBundle;
			} catch( ArgumentException e ) {
				LogUtil.http.Info( e.Message );
				return null;
			}
		}
	}
}
