/*
 * Accepts names of 3 to 16 ASCII letters, digits or underscores; \z rejects a trailing newline
 * that $ would allow.
 */
using System;
using System.Text.RegularExpressions;

namespace platform.message.account {
	internal class NamePatternValidator {
		[NonSerialized]
		private static readonly Regex VALID_NAME_PATTERN = new Regex( "^[a-zA-Z_0-9]{3,16}\\z", RegexOptions.CultureInvariant );

		public bool Validate( string name ) {
			return VALID_NAME_PATTERN.IsMatch( name );
		}
	}
}
