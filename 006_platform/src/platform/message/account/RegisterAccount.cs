/*
 * Creates an account from a client message without prior authentication, after checking a per-IP
 * throttle, the username pattern, a minimum password length and case-insensitive name uniqueness.
 * Handle runs under a lock on the shared timestamp map, so the check and save of one registration
 * do not interleave with another handled here. Success saves the profile, then an AccountEntity
 * for it holding the password, and only then records the time for the throttle, so failed attempts
 * do not count.
 */
using com.google.common.collect;
using java.lang;
using java.util;
using platform.model.entity;
using platform.model.entity.account;
using platform.service;
using platform.util;

namespace platform.message.account {
	public class RegisterAccount : ReceivableMessage, AuthenticationNotRequired {
		private const int ThrottleCount = 5;
		private const int ThrottleIntervalMilliseconds = 3600000;
		private static readonly JavaHashMap<string, EvictingQueue<long>> millisecondTimestampsForLastRegistrations = new JavaHashMap<string, EvictingQueue<long>>();

		internal string password;
		internal string username;

		public override Message Handle() {
			lock( millisecondTimestampsForLastRegistrations ) {
			if( IsThrottled() )
				return Fail( "You must wait before creating additional accounts." );

			username = username.Trim();
			password = password.Trim();
			if( !new NamePatternValidator().Validate( username ) )
				return Fail( "Invalid username. Username must be 3-16 characters. Valid characters are letters, digits and  _." );
			// Length is counted after trimming, so leading or trailing spaces do not count toward
			// the 8.
			if( password.IsEmpty() || password.Length < 8 )
				return Fail( "Password can't be shorter than 8 characters." );
			Profile existing = Profile.FindByNameIgnoreCase( username );
			if( existing != null )
				return Fail( "Username already exists." );

			var profile = new Profile( username, username, username ) {created = new GregorianCalendar()};
			profile.created.SetTimeInMillis( Time.DatabaseNow() );
			profile.loginDate = new GregorianCalendar();
			profile.loginDate.SetTimeInMillis( Time.DatabaseNow() );
			new AccountEntity( profile.Save(), password ).Save();

			MarkThrottle();
			return Ok();
			}
		}

		private bool IsThrottled() {
			EvictingQueue<long> queue = millisecondTimestampsForLastRegistrations.Get( UserRegistry.IpFor( channel ) );
			if( queue == null )
				return false;

			// The queue keeps the five latest registration times; when full, the oldest is
			// compared, so five registrations from time 0 block a sixth at 30 minutes because
			// 1,800,000 ms is under 3,600,000.
			if( queue.Size() == ThrottleCount ) {
				return JavaSystem.CurrentTimeMillis() - queue.Peek() < ThrottleIntervalMilliseconds;
			}
			return false;
		}

		private void MarkThrottle() {
			string ip = UserRegistry.IpFor( channel );
			EvictingQueue<long> queue = millisecondTimestampsForLastRegistrations.Get( ip );
			if( queue == null ) {
				queue = EvictingQueue<long>.Create( ThrottleCount );
				millisecondTimestampsForLastRegistrations.Put( ip, queue );
			}
			queue.Add( JavaSystem.CurrentTimeMillis() );
		}
	}
}
