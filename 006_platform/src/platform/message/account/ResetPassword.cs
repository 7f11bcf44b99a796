/*
 * Lets an admin set the password of any account found by case-insensitive username; non-admins,
 * unknown names and a failed update each produce a Fail reply, success an Ok.
 */
using platform.model.entity;
using platform.model.entity.account;

namespace platform.message.account {
	public class ResetPassword : ReceivableMessage {
		internal string password;
		internal string username;

		public override Message Handle() {
			if( !sender.IsAdmin() )
				return Fail( "Only admins can use this command." );
			Profile profile = Profile.FindByNameIgnoreCase( username );
			if( profile == null )
				return Fail( "Can not find user " + username );
			if( !AccountEntity.SetPassword( profile, password ) )
				return Fail( "Could not reset the password for " + profile.name + ". (This shouldn't happen. Report this to the developers!)" );
			return Ok();
		}
	}
}
