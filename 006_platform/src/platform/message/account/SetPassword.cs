/*
 * Changes the sender's own password, but only after the current password checks out; otherwise a
 * Fail is returned.
 */
using platform.model.entity.account;

namespace platform.message.account {
	public class SetPassword : ReceivableMessage {
		internal string newPassword;
		internal string password;

		public override Message Handle() {
			if( !AccountEntity.IsCorrectPassword( sender, password ) )
				return Fail( "Current password is incorrect." );

			AccountEntity.SetPassword( sender, newPassword );

			return Ok();
		}
	}
}
