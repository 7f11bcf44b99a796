/*
 * Serves GET requests under four prefixes: /img/ returns a cached PNG by numeric id, /anim/
 * returns a cached zip bundle as an attachment, /api/ passes the rest of the path to ApiController
 * and returns JSON, and /performance/messages shows the game server's message timings. Requests
 * are URL-decoded first; other methods get 405, unknown paths or missing results 404. Each request
 * closes the entity manager afterwards, and the channel is closed after an error reply or when the
 * client did not ask for keep-alive.
 */
using System;
using System.Text;
using io.netty.handler.codec.http;
using java.lang;
using platform.model.entity;
using platform.util;

namespace platform.http {
	public class HttpServerHandler : IHttpHandler {
		private const string IMAGE_PATH = "/img/";
		private const string ANIMATION_PATH = "/anim/";
		private const string API_PATH = "/api/";
		private const string PERFORMANCE_PATH = "/performance/";

		public void ChannelRead( HttpChannel ctx, HttpRequest msg ) {
			try {
				HandleMessageReceived( ctx, msg );
			} finally {
				Dao.CloseEntityManager();
			}
		}

		private void HandleMessageReceived( HttpChannel ctx, HttpRequest request ) {
			if( request.GetMethod() != HttpMethod.GET ) {
				SendError( ctx, HttpResponseStatus.METHOD_NOT_ALLOWED );
				return;
			}

			// Decoding turns + into spaces and %XX runs into UTF-8 text; a malformed escape throws
			// ArgumentException out of this method.
			string path = URLDecoder.Decode( request.GetUri(), "UTF-8" );
			if( !IsValidPath( path ) ) {
				SendError( ctx, HttpResponseStatus.NOT_FOUND );
				return;
			}

			byte[] result = null;
			string contentType = null;
			string contentDisposition = null;
			int index;
			// The text after the first occurrence of the prefix is parsed as the id, so /img/42
			// asks for image 42.
			if( path.Contains( IMAGE_PATH ) && ( index = path.IndexOf( IMAGE_PATH, StringComparison.Ordinal ) ) != -1 ) {
				string value = path.Substring( index + IMAGE_PATH.Length );
				long? id = JavaNumbers.ParseLong( value );
				Image image = ImageRetriever.Get( id );
				if( image != null ) {
					result = image.data;
					contentType = "image/png";
				}
			} else if( path.Contains( ANIMATION_PATH ) && ( index = path.IndexOf( ANIMATION_PATH, StringComparison.Ordinal ) ) != -1 ) {
				string value = path.Substring( index + ANIMATION_PATH.Length );
				long? id = JavaNumbers.ParseLong( value );
				if( id == null )
					throw new ArgumentException( "Could not parse the id for an animation bundle." );
				AnimationBundle bundle = AnimationBundleRetriever.Get( id );
				if( bundle != null ) {
					result = bundle.data;
					contentType = "application/zip";
					contentDisposition = "attachment; filename=" + bundle.Id() + ".zip";
				}
			} else if( path.Contains( API_PATH ) && ( index = path.IndexOf( API_PATH, StringComparison.Ordinal ) ) != -1 ) {
				try {
					// Everything after the prefix length is handed on, so /api/foo/bar passes
					// foo/bar; a NotSupportedException leaves result null, which becomes a 404
					// below.
					string value = path.Substring( API_PATH.Length );
					result = Encoding.UTF8.GetBytes( api.ApiController.Handle( value ) );
					contentType = "application/json";
				} catch( NotSupportedException ) {
				} catch( Exception e ) {
					// Any other API failure is answered with 200 and plain text containing the
					// exception.
					result = Encoding.UTF8.GetBytes( "Call failed! \n" + e );
					contentType = "text/plain; charset=UTF-8";
				}
			} else if( path.Contains( PERFORMANCE_PATH ) && ( index = path.IndexOf( PERFORMANCE_PATH, StringComparison.Ordinal ) ) != -1 ) {
				try {
					string value = path.Substring( PERFORMANCE_PATH.Length );
					// Only the name messages, in any letter case, produces output; any other name
					// leaves result null and gets a 404.
					if( value.EqualsIgnoreCase( "messages" ) ) {
						result = Encoding.UTF8.GetBytes( "<pre>" + game.GameServer.timer + "</pre>" );
						contentType = "text/html; charset=utf-8";
					}
				} catch( NotSupportedException ) {
				} catch( Exception e ) {
					result = Encoding.UTF8.GetBytes( "Call failed! \n" + e );
					contentType = "text/plain; charset=UTF-8";
				}
			} else {
				SendError( ctx, HttpResponseStatus.NOT_FOUND );
				return;
			}

			if( result == null ) {
				SendError( ctx, HttpResponseStatus.NOT_FOUND );
				return;
			}

			HttpResponse response = new HttpResponse( HttpResponseStatus.OK );
			response.SetHeader( "Content-Type", contentType );
			if( contentDisposition != null ) {
				response.SetHeader( "Content-Disposition", contentDisposition );
			}
			response.SetContentLength( result.Length );
			ctx.Write( response, result );

			// Keep-alive requests leave the channel open for the next request.
			if( !request.IsKeepAlive() ) {
				ctx.Close();
			}
		}

		private bool IsValidPath( string path ) {
			return path != null && ( path.StartsWith( IMAGE_PATH, StringComparison.Ordinal ) || path.StartsWith( ANIMATION_PATH, StringComparison.Ordinal ) || path.StartsWith( API_PATH, StringComparison.Ordinal ) || path.StartsWith( PERFORMANCE_PATH, StringComparison.Ordinal ) );
		}

		public void ExceptionCaught( HttpChannel ctx, Exception cause ) {
			// An oversized frame gets 400; other exceptions are logged and answered with 500 while
			// the channel is still active.
			if( cause is TooLongFrameException ) {
				SendError( ctx, HttpResponseStatus.BAD_REQUEST );
				return;
			}
			Console.Error.WriteLine( cause );
			LogUtil.http.Error( "ExceptionCaught in http server: ", cause );
			if( ctx.IsActive() ) {
				SendError( ctx, HttpResponseStatus.INTERNAL_SERVER_ERROR );
			}
		}

		/// <summary>
		/// Error replies are plain text such as "Failure: " followed by the status, and the channel
		/// is closed afterwards even if the write throws.
		/// </summary>
		private void SendError( HttpChannel ctx, HttpResponseStatus status ) {
			HttpResponse response = new HttpResponse( status );
			response.SetHeader( "Content-Type", "text/plain; charset=UTF-8" );
			byte[] content = Encoding.UTF8.GetBytes( "Failure: " + status + "\r\n" );
			response.SetContentLength( content.Length );

			try {
				ctx.Write( response, content );
			} finally {
				ctx.Close();
			}
		}
	}
}
