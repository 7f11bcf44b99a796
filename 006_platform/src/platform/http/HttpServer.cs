/*
 * Starts and stops the HTTP resource server on the same bind address as the game server, with a
 * new HttpServerHandler per channel and request content capped at
 * HttpServerPipelineFactory.MaxContentLength. Stop tolerates a server that was never started and
 * clears the bootstrap so LocalEndPoint becomes null.
 */
using System.Net;
using io.netty.handler.codec.http;
using platform.game;
using platform.util;

namespace platform.http {
	public class HttpServer {
		private static HttpServerBootstrap bootstrap;

		public static void Main( string[] args ) {
			Start( 8082 );
		}

		public static void Start( int port ) {
			LogUtil.http.Info( "Starting resources server..." );
			bootstrap = new HttpServerBootstrap( HttpServerPipelineFactory.InitChannel, HttpServerPipelineFactory.MaxContentLength ).Bind( GameServer.BindAddress(), port );
			LogUtil.http.Info( "Server started, port " + port );
		}

		public static IPEndPoint LocalEndPoint => bootstrap?.LocalEndPoint;

		public static void Stop() {
			LogUtil.http.Info( "Stopping resources server..." );
			if (bootstrap != null) {
				bootstrap.Stop();
			}
			bootstrap = null;
		}
	}
}
