/*
 * Handles each game client connection: registers and unregisters the channel with UserRegistry,
 * greets new clients with ServerInfo, decodes each JSON frame into a ReceivableMessage and
 * dispatches it through MessageCenter while timing it, and closes idle or failing channels. Every
 * entry point except ExceptionCaught closes the entity manager in a finally block, so database
 * state is released after each event.
 */
using System;
using System.Threading;
using io.netty.bootstrap;
using io.netty.channel;
using io.netty.handler.codec;
using platform.message;
using platform.message.server;
using platform.model.entity;
using platform.service;
using platform.util;

namespace platform.game {
	internal class GameServerHandler : ChannelInboundHandlerAdapter {
		public override void ChannelActive( ChannelHandlerContext ctx ) {
			try {
				base.ChannelActive( ctx );
				UserRegistry.OnConnect( ctx.Channel() );
				MessageCenter.Write( new ServerInfo(), ctx.Channel() );
			} finally {
				Dao.CloseEntityManager();
			}
		}

		public override void ChannelInactive( ChannelHandlerContext ctx ) {
			try {
				UserRegistry.OnDisconnect( ctx.Channel() );
				base.ChannelInactive( ctx );
			} finally {
				Dao.CloseEntityManager();
			}
		}

		public override void UserEventTriggered( ChannelHandlerContext ctx, object evt ) {
			if( evt is IdleStateEvent ) {
				ChannelIdle( ctx );
			}
		}

		public void ChannelIdle( ChannelHandlerContext ctx ) {
			try {
				// Sends a Timeout failure and closes the channel once that write completes; if
				// Write returns no future the channel is closed at once.
				var future = MessageCenter.Write( new Fail( "Timeout" ), ctx.Channel() );
				LogUtil.game.Warn( "A client timed out (no data on channel for a while). ", ctx.Channel() );
				// Make sure to close the client connection after it has been idle for a while
				if( future != null )
					future.AddListener( ChannelFutureListener.CLOSE );
				else
					ctx.Channel().Close();
			} finally {
				Dao.CloseEntityManager();
			}
		}

		public override void ChannelRead( ChannelHandlerContext ctx, object msg ) {
			try {
				// The channel is stored thread-locally while the message is handled, so handling
				// code can reach the sender's channel; it is removed even if handling throws.
				ReceivableMessage.SetChannelLocal( ctx.Channel() );
				MessageReceived( ctx, (string)msg );
			} finally {
				ReceivableMessage.RemoveChannelLocal();
			}
		}

		private void MessageReceived( ChannelHandlerContext ctx, string msgContent ) {
			try {
				ReceivableMessage msg = JsonMessageDecoder.Decode( msgContent );
				msg.Init();

				if( MessageCenter.ShouldLog( msg ) ) {
					MessageCenter.LogFullMsg( msgContent, ctx.Channel() );
				}

				try {
                    // Timed under the message type name; GameServer.timer aggregates count and
                    // milliseconds for the /performance/messages page.
                    GameServer.timer.Start( msg.GetType().Name );
					MessageCenter.Receive( msg );
				} finally {
					GameServer.timer.Stop();
				}
				//Continue pipeline even if unhandled MessageCenter is received
			} catch( DataFormatException e ) {
				// A DataFormatException whose text names one of these message types is only logged
				// as a warning; any other is rethrown. That rethrow skips the rollback below,
				// since a sibling catch clause does not see exceptions thrown from another catch.
				string s = e.Message;
				if( s.Contains( "DeckList" ) || s.Contains( "LibraryView" ) || s.Contains( "DeckListLimited" ) || s.Contains( "GetTowerInfo" ) || s.Contains( "RoomExit" ) || s.Contains( "SpectateGetPermission" ) || s.Contains( "SpectateListGames" ) || s.Contains( "GetStoreItems" ) || s.Contains( "SetAcceptTrades" ) ) {
					LogUtil.game.Warn( "The message is not allowed.", e );
				} else {
					throw;
				}
			} catch( Exception ) {
				// Other failures roll back the transaction before propagating.
				Dao.Rollback();
				throw;
			} finally {
				Dao.CloseEntityManager();
			}
		}

		public override void ExceptionCaught( ChannelHandlerContext ctx, Exception e ) {
			Channel ch = ctx.Channel();
			try {
				if( ch.IsActive() ) {
					// Active channels get a FatalFail with the exception text, except for a
					// DecoderException mentioning readerIndex; the write waits up to 20 and errors
					// from it are swallowed so the exception is still logged and the channel
					// closed.
					if( !( e is DecoderException ) || e.Message == null || !e.Message.Contains( "readerIndex" ) ) {
						MessageCenter.Write( new FatalFail( e.ToString() ), ch )?.Await( 20 );
					}
				}
			} catch( Exception ) {
			}
			LogUtil.game.LogException( "Unhandled exception", e, ch );
			ch.Close();
		}
	}
}
