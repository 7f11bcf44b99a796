/*
 * Starts the game socket server: opens the database, initializes the server, cluster and relay
 * services, binds a listener whose per-connection pipeline comes from GameServerPipelineFactory,
 * and registers a one-time shutdown hook. The static bootstrap field is shared by Start, Stop and
 * LocalEndPoint, so LocalEndPoint is null until Start has bound. Shutdown, reached from process
 * exit or Ctrl+C, deletes server profiles, closes the entity manager and broadcasts a restart
 * notice to connected clients.
 */
using System;
using System.Net;
using System.Threading;
using io.netty.bootstrap;
using java.lang;
using platform.message;
using platform.message.server;
using platform.model.entity;
using platform.service;
using platform.service.relay;
using platform.util;

namespace platform.game {
	public class GameServer {
		public static readonly PerformanceTimer timer = new PerformanceTimer();
		private static ServerBootstrap bootstrap;
		/// <summary>
		/// Both flags are set through Interlocked.Exchange: hooked makes repeated Start calls
		/// register the exit handlers once, and shutdown makes Shutdown run its body once even if
		/// both exit events fire.
		/// </summary>
		private static int shutdown;
		private static int hooked;

		public static void Main( string[] args ) {
			Start( 8081 );
		}

		public static void Start( int port ) {
			LogUtil.game.Info( "Starting game server..." );
			LogUtil.game.Info( "  init database connection" );
			Dao.EntityManager();
			LogUtil.game.Info( "  init services" );
			ServersService.Init();
			ClusterService.Init();
			RelayService.Init();
			LogUtil.game.Info( "  bootstrapping server" );
			Bootstrap( port );
			LogUtil.game.Info( "Server started, port " + port );
			if( Interlocked.Exchange( ref hooked, 1 ) == 0 ) {
				AppDomain.CurrentDomain.ProcessExit += ( s, e ) => Shutdown();
				// A failure to attach the Ctrl+C handler is ignored; the process-exit handler is
				// already registered at this point.
				try {
					Console.CancelKeyPress += ( s, e ) => Shutdown();
				} catch( System.Exception ) {
				}
			}

			// After binding, server profile rows are deleted and the entity manager opened for
			// initialization is closed.
			ServerProfile.DeleteForServer();
			Dao.CloseEntityManager();
		}

		public static IPEndPoint LocalEndPoint => bootstrap?.LocalEndPoint;

		public static void Stop() {
			LogUtil.game.Info( "Stopping game server..." );
			bootstrap?.Stop();
			bootstrap = null;
		}

		private static void Bootstrap( int port ) {
			bootstrap = new ServerBootstrap( GameServerPipelineFactory.InitChannel ).Bind( BindAddress(), port );
		}

		public static IPAddress BindAddress() {
			// Reads the server.bind system property; null or empty binds all interfaces, otherwise
			// the text must parse as an IP address. HttpServer binds with this too.
			string s = JavaSystem.GetProperty( "server.bind" );
			return string.IsNullOrEmpty( s ) ? IPAddress.Any : IPAddress.Parse( s );
		}

		private static void Shutdown() {
			if( Interlocked.Exchange( ref shutdown, 1 ) != 0 ) return;
			try {
				ServerProfile.DeleteForServer();
				Dao.CloseEntityManager();
				LogUtil.game.Info( "Broadcasting shutdown message..." );
				// Waits up to 10000 for the broadcast to finish; any failure in this block is only
				// logged.
				MessageCenter.Broadcast( new ServerRestart() ).Await( 10000 );
				LogUtil.game.Info( "Shutting down..." );
			} catch( System.Exception e ) {
				LogUtil.game.Error( "Failed to write restart message: ", e );
			}
		}
	}

	/**
	 * Provides a pipeline for the netty channel. 
	 * It defines what handlers should be used.
	 */
	internal class GameServerPipelineFactory {
		private const int NR_OF_EXECUTION_THREADS = 100;
		private const int MAX_CLIENT_IDLE_SECONDS = 20;

		/// <summary>
		/// Builds a fresh pipeline per connection: a reader idle for 20 seconds, or 300 in dev
		/// mode, triggers the idle event, and frames are JSON documents limited to 256000.
		/// </summary>
		public static Pipeline InitChannel() => new Pipeline {
				ReaderIdleSeconds = Config.IsDevMode() ? (int)TimeSpan.FromMinutes( 5 ).TotalSeconds : MAX_CLIENT_IDLE_SECONDS,
				FrameDecoder = new JsonFrameDecoder( 256000 ),
				Handler = new GameServerHandler()
			};
	}
}
