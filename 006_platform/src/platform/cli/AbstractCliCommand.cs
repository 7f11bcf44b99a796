using System;
using System.Collections.Generic;
using java.lang;
using platform.message.chat;
using platform.model.entity;
using platform.service;
using platform.util;

namespace platform.cli {
	/**
	 * An abstract class that is used for storing the instructions on how to handle a clis chat command,
	 * so that all commands can be used from the same Chat message and yet be easily added to the system.
	 */
	public abstract class AbstractCliCommand : CliCommand {
		/**
		 * 
		 * @return true if the cli can be handled by this metod.
		 */
		public virtual bool RespondsTo( string action ) {
			// Matching ignores case, so "Help" and "help" both match.
			bool has = action.ToLowerCase().Equals( GetAction().ToLowerCase() );
			return has;
		}

		public abstract CliResponse Handle( Profile sender, List<string> args, List<string> argsUnchanged );

		/// <summary>
		/// By default a command is usable only in the lobby.
		/// </summary>
		public virtual bool UsableInLocation( Cli.UserLocation location ) {
			return location == Cli.UserLocation.Lobby;
		}

		/**
		 * Returns all the arguments as a String combined into one with a single space in between.
		 * @return
		 */
		protected static string GetRemainingAsOne( List<string> args, int start ) {
			string fullStr = "";
			for( int i = start; i < args.Count; i++ ) {
				fullStr = fullStr + args[i];
				if( i < args.Count - 1 )
					fullStr = fullStr + " ";
			}
			return fullStr;
		}

		/// <summary>
		/// Accepts only "0" or "1"; anything else throws.
		/// </summary>
		protected static bool ParseBoolean( string s ) {
			if( s.Equals( "0" ) ) {
				return false;
			}
			if( s.Equals( "1" ) ) {
				return true;
			}
			throw new ArgumentException( "Illegal argument" );
		}

		public abstract string GetAction();
		public abstract string Usage();
		public abstract string Description();
		public abstract bool UsableBy( Profile.AdminRole adminRole );
	}
}
