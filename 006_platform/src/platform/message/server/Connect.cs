/*
 * Server-level session messages: signing in with name and password, the data pushed on first
 * sign-in, pings, messages relayed between server nodes, server info and settings, and signing
 * out. Connect checks the credentials and server gates in turn, evicts a stuck older session of
 * the same profile, registers the channel with UserRegistry and then calls OnSignIn, which
 * FirstConnect overrides to push lookup tables and profile state. Relay wrappers carry a
 * JSON-encoded message with a shared key that Init checks.
 */
namespace platform.message.server
{
	using System;
	using platform.model.entity;
	using PAdminRole = platform.model.entity.Profile.AdminRole;
	using Profile = platform.model.entity.Profile;
	using MappedStrings = platform.message.locale.MappedStrings;
	using CardTypes = platform.message.card.CardTypes;
	using AvatarTypes = platform.message.profile.AvatarTypes;
	using IdolTypes = platform.message.profile.IdolTypes;
	using AchievementTypes = platform.message.achievement.AchievementTypes;
	using LoginLogEntity = platform.model.entity.profile.LoginLogEntity;
	using ProfileData = platform.model.entity.ProfileData;
	using AccountEntity = platform.model.entity.account.AccountEntity;
	using Vars = platform.model.entity.vars.Vars;
	using DeckCreationUtil = platform.util.DeckCreationUtil;
	using LogUtil = platform.util.LogUtil;
	using Time = platform.util.Time;
	using MessageEntity = platform.model.entity.message.MessageEntity;
	using PMessage = platform.model.entity.message.MessageEntity.Type;
	using MessageCenter = platform.service.MessageCenter;
	using RoomChatMessage = platform.message.chat.RoomChatMessage;
	using Room = platform.service.Room;
	using ModeratorService = platform.service.moderator.ModeratorService;
	using RelayDecoder = platform.service.relay.RelayDecoder;
	using UserRegistry = platform.service.UserRegistry;
	using RoomRegistry = platform.service.RoomRegistry;
	using JString = java.lang.JString;
	using Calendar = java.util.Calendar;
	using GregorianCalendar = java.util.GregorianCalendar;
	using TimeZone = java.util.TimeZone;
	using Message = platform.message.Message;
	using ReceivableMessage = platform.message.ReceivableMessage;
	using Server = platform.model.entity.Server;
	using LobbyMessage = platform.message.lobby.LobbyMessage;
	using ChannelFuture = io.netty.channel.ChannelFuture;
	using ChannelFutureListener = io.netty.channel.ChannelFutureListener;
	using LoginNetworkLog = CallersBane.Server.Balance.LoginNetworkLog;
	using LoginNetworkStore = CallersBane.Server.Balance.LoginNetworkStore;
	using NetworkSaltSetting = CallersBane.Server.Host.NetworkSaltSetting;
	using ClientUpdateSettings = CallersBane.Server.Host.ClientUpdateSettings;
	using ServerBuildSetting = CallersBane.Server.Host.ServerBuildSetting;

	public class Connect : ServerMessage, AuthenticationNotRequired
	{
		public string email;
		public string password;

		/// <summary>
		/// Every Fail return happens before the channel is registered; success returns null because
		/// the replies are posted by OnSignIn.
		/// </summary>
		public sealed override Message Handle()
		{
			if (email == null)
			{
				return Fail(this.GetType().Name + ": Username argument is missing.");
			}
			if (password == null)
			{
				return Fail(this.GetType().Name + ": Password argument is missing.");
			}

			LogUtil.game.Info("Finding profile from credentials: " + this.email);
			Profile profile = Profile.FindByNameIgnoreCase(email);
			// The email value is looked up as a profile name ignoring case, and a wrong password
			// is folded into the not-found case so both give the same message.
			if (profile == null || !AccountEntity.IsCorrectPassword(profile, password))
			{
				profile = null;
			}

			if (profile == null)
			{
				return Fail("Incorrect username or password");
			}
			// Demo accounts are refused only when both the config and this server's entry are in
			// production test mode; the OnlyModerators var refuses any role below Moderator.
			if (Config.IsProdTestMode() && Server.IsProdTest() && profile.IsDemo())
			{
				return Fail("The test server is not open for demo users.");
			}
			if (Vars.OnlyModerators() && !profile.adminRole.IsAtLeast(PAdminRole.Moderator))
			{
				return Fail("The server is closed while it's being tested.");
			}
			// An existing session gets up to 2000 ms to disconnect; if it is still connected after
			// that, its client is sent the failure text and disconnected, and this sign-in goes
			// on.
			if (UserRegistry.IsConnected(profile) && !UserRegistry.AwaitDisconnected(profile, 2000L))
			{
				Profile otherProfile = UserRegistry.ProfileFor(profile.Id());
				MessageCenter.Post(Fail("The user is already logged in from another client."), otherProfile);
				UserRegistry.OnDisconnect(otherProfile);
			}

			UserRegistry.OnSignIn(profile, channel);
			OnSignIn(profile);

			// The login time comes from Time.DatabaseNow rather than the local clock.
			profile.loginDate = new GregorianCalendar();
			profile.loginDate.SetTimeInMillis(Time.DatabaseNow());
			profile.Save();

			return null;
		}

		/// <summary>
		/// The default reply is a single Ok; an override replaces it and must post its own Ok.
		/// </summary>
		protected virtual void OnSignIn(Profile profile)
		{
			MessageCenter.Post(Ok(), profile);
		}
		private static readonly Calendar calendar = Calendar.GetInstance(TimeZone.GetTimeZone("GMT"));
	}


	public class FirstConnect : Connect
	{
		protected override void OnSignIn(Profile profile)
		{
			MessageCenter.Post(new MappedStrings(), profile);
			MessageCenter.Post(new CardTypes(), profile);
			MessageCenter.Post(new AvatarTypes(), profile);
			MessageCenter.Post(new IdolTypes(), profile);
			MessageCenter.Post(new AchievementTypes(), profile);
			MessageCenter.Post(new ProfileInfo(profile), profile);
			MessageCenter.Post(new ServerSettings(), profile);
			MessageCenter.Post(Ok(), profile);
			MessageCenter.Post(new News(Vars.News()), profile);
			MessageCenter.Post(new ActiveGame(profile), profile);

			// System profiles skip starter decks and login logging, except those whose names start
			// with @loadtester-.
			if (!profile.IsSystemProfile() || profile.name.StartsWith("@loadtester-", StringComparison.Ordinal))
			{
				ProfileData data = ProfileData.FindOrCreate(profile);

				sbyte ver = Vars.StarterDeckVersion();
				// Each rise of the starter deck version var saves one GROWTH_START_DECK message
				// entity and stores the new version, but only a stored version of 0 gets the
				// template deck: stored 0 with var 2 gives the deck, the entity and version 2,
				// while stored 1 with var 2 gives only the entity and version 2.
				if (data.StarterDeckVersion() < ver)
				{
					if (data.StarterDeckVersion() == 0)
					{
						DeckCreationUtil.GiveTemplateDeck(profile, "Growth Starter", false);
					}
					new MessageEntity(profile, MessageEntity.Type.GROWTH_START_DECK).Save();
					data.SetStarterDeckVersion(ver);
				}

				// The network log gets the profile id, or 0 when it has no value, and the
				// channel's remote address, or null when there is no channel.
				new LoginLogEntity(profile).Save();
				new LoginNetworkLog(NetworkSaltSetting.Marker(), new LoginNetworkStore(),
					() => java.lang.JavaSystem.CurrentTimeMillis())
					.Record(profile.Id().GetValueOrDefault(), channel?.RemoteAddress());
			}
		}
	}

	public class News : Message
	{
		private readonly string news;
		public News(string news)
		{
			this.news = news;
		}
	}

	public class Ping : LobbyMessage, AuthenticationNotRequired
	{
		/// <summary>
		/// Set at construction, so the reply built in Handle carries the server's current time in
		/// milliseconds; the received value is not read.
		/// </summary>
		public long? time = java.lang.JavaSystem.CurrentTimeMillis();
		public override Message Handle()
		{
			return new Ping();
		}
	}

	//=================================================================================================================

	public class ProfileInfo : Message
	{
		private readonly Profile profile;
		private readonly string userUuid;
		private readonly string profileUuid;
		public ProfileInfo(Profile profile)
		{
			this.profile = profile;
			this.userUuid = profile.userUuid;
			this.profileUuid = profile.GetUuid();
		}
	}

	//=================================================================================================================

	public class RelayToProfileWrapperMessage : RelayWrapperMessage
	{
		private int? toProfileId;
		public RelayToProfileWrapperMessage()
		{
		}
		public RelayToProfileWrapperMessage(Message message, int? toProfileId) : base(message)
		{
			this.toProfileId = toProfileId;
		}
		public sealed override Message Handle()
		{
			// When no profile is found for the id, the wrapped message is dropped silently.
			Profile to = UserRegistry.ProfileFor(toProfileId);
			if (to == null)
			{
				return null;
			}

			MessageCenter.Post(GetWrappedMessage(), to);
			return null;
		}
	}

	/// <summary>
	/// Carries an encoded message between server components. The nodes' shared key marks wrappers
	/// created by a node of this cluster.
	/// </summary>
	public class RelayWrapperMessage : ReceivableMessage
	{
		/// <summary>
		/// The relay.key setting, the same on every node; without it the key is random per process,
		/// so only this process's own wrappers pass Init.
		/// </summary>
		private static readonly string RELAY_KEY = java.lang.JavaSystem.GetProperty("relay.key") ?? Guid.NewGuid().ToString();
		private string key;
		private string messageStr;

		public RelayWrapperMessage()
		{
		}

		public RelayWrapperMessage(Message message)
		{
			// The inner message is kept as JSON text and decoded again on each GetWrappedMessage
			// call.
			this.messageStr = JsonMessageEncoder.Encode(message);
			this.key = RELAY_KEY;
		}

		public sealed override void Init()
		{
			// Any other key, including null from the parameterless constructor, throws.
			if (RELAY_KEY.Equals(key))
			{
				return;
			}
			throw new InvalidOperationException("Received an non authorized relay wrapper message.");
		}

		protected Message GetWrappedMessage()
		{
			return RelayDecoder.Decode(messageStr);
		}

		public override Message Handle()
		{
			Message message = GetWrappedMessage();
			// The decoded message runs in place and its reply becomes this wrapper's reply; any
			// other message type throws.
			if (message is ReceivableMessage)
			{
				return ((ReceivableMessage)message).Handle();
			}
			throw new InvalidOperationException(JString.ValueOf(message) + " is not of type ReceivableMessage");
		}
	}

	//=================================================================================================================

	public class ServerInfo : Message
	{
		public const string VERSION = "3.0.0";

		public readonly string version = VERSION;
		public readonly string assetURL;
		public readonly string newsURL;
		public readonly string roles;
		public readonly string clientUpdates;
		public readonly string clientMinimum;
		public readonly string serverBuild;
		public readonly string serverVersion;

		public ServerInfo()
		{
			// Dev and stage share one pair of asset and news locations, production test mode has
			// its own, and every other mode gets the production pair.
			if (Config.IsDevMode() || Config.IsStageMode())
			{
				assetURL = "http://download.cardgame.example/assetsdev/";
				newsURL = "http://cardgame.example/news?client=dev";
			}
			else if (Config.IsProdTestMode())
			{
				assetURL = "http://download.cardgame.example/assetstest/";
				newsURL = "http://cardgame.example/news?client=test";
			}
			else
			{
				assetURL = "http://download.cardgame.example/assets/";
				newsURL = "http://cardgame.example/news";
			}
			roles = Server.FindByConfigId().roles;
			clientUpdates = ClientUpdateSettings.Url();
			clientMinimum = ClientUpdateSettings.Minimum();
			serverBuild = ServerBuildSetting.Id();
			serverVersion = ServerBuildSetting.Version();
		}
	}

	public abstract class ServerMessage : ReceivableMessage
	{
	}

	public class ServerRestart : Message
	{
	}

	public class ServerSettings : Message
	{
		/// <summary>
		/// These two flags are not assigned here and stay false; only quick match is sent as
		/// enabled.
		/// </summary>
		public readonly bool friendsListEnabled;
		public readonly bool shardsEnabled;
		public readonly bool mpQuickMatchEnabled = true;
	}

	public class SignOut : ServerMessage, AuthenticationNotRequired
	{
		public override Message Handle()
		{
			// Ok is written straight to the channel, which is closed once that write completes, or
			// at once when Write returns no future.
			UserRegistry.OnSignOut(sender);

			ChannelFuture closeFuture = MessageCenter.Write(Ok(), channel);
			if (closeFuture != null)
			{
				closeFuture.AddListener(ChannelFutureListener.CLOSE);
			}
			else
			{
				channel.Close();
			}
			return null;
		}
	}

	public class StringNotification : Message
	{
		public string header;
		public string message;
		public StringNotification(string header, string message)
		{
			this.header = header;
			this.message = message;
		}
	}
}
