/*
 * Decodes URL-encoded text: + becomes a space, each run of consecutive %XX escapes is collected as
 * bytes and converted with the named encoding, and other characters are copied. For example a%20b
 * decodes to "a b". A trailing incomplete escape or non-hex digits raise ArgumentException.
 */
using System;
using System.Text;

namespace platform.http {
	public static class URLDecoder {
		public static string Decode( string s, string enc ) {
			var charset = Encoding.GetEncoding( enc );

			var length = s.Length;
			var sb = new StringBuilder( length > 500 ? length / 2 : length );
			var i = 0;

			byte[] bytes = null;
			while( i < length ) {
				char c = s[i];
				if( c == '+' ) {
					sb.Append( ' ' );
					i++;
				} else if( c == '%' ) {
					try {
						// Allocated once at the first %, sized for every escape that fits in the
						// remaining text; later runs start further right, so they fit as well.
						if( bytes == null )
							bytes = new byte[( length - i ) / 3];

						int pos = 0;
						// Each pass consumes three characters; a % with fewer than two characters
						// after it ends the loop and is rejected below.
						while( i + 2 < length && c == '%' ) {
							int v = Convert.ToInt32( s.Substring( i + 1, 2 ), 16 );
							if( v < 0 )
								throw new ArgumentException( "URLDecoder: Illegal hex characters in escape (%) pattern - negative value" );
							bytes[pos++] = (byte)v;
							i += 3;
							if( i < length )
								c = s[i];
						}

						if( i < length && c == '%' )
							throw new ArgumentException( "URLDecoder: Incomplete trailing escape (%) pattern" );
						sb.Append( charset.GetString( bytes, 0, pos ) );
					} catch( FormatException e ) {
						throw new ArgumentException( "URLDecoder: Illegal hex characters in escape (%) pattern - " + e.Message );
					}
				} else {
					sb.Append( c );
					i++;
				}
			}
			return sb.ToString();
		}
	}
}
