/*
 * Turns messages into wire traffic. Receive runs an incoming message's handler, commits the
 * database work and writes any reply back to the sender's channel. The Post overloads fan a
 * message out to profiles: Robot profiles handle it in process and human profiles get it on their
 * channel from UserRegistry. Write and Broadcast encode to JSON, append a blank-line terminator
 * and send UTF-8 bytes without a byte-order mark.
 */
using System;
using System.IO;
using System.Text;
using battle.ai.profile;
using com.google.gson.stream;
using io.netty.channel;
using io.netty.channel.group;
using platform.message;
using platform.message.account;
using platform.message.card;
using platform.message.profile;
using platform.message.server;
using platform.model.entity;
using platform.util;

using static java.lang.JavaSystem;

namespace platform.service
{
	public abstract class MessageCenter
	{
		/// <summary>
		/// Two newlines mark the end of each message on the stream.
		/// </summary>
		private static string MSG_END = "\n\n";
		public static System.Text.Encoding OutgoingCharset = new System.Text.UTF8Encoding(false);
		
		public static void Receive(ReceivableMessage msg)
		{
			Message reply;
			
			// Starting from the negated time and adding the end time later leaves the elapsed
			// milliseconds.
			long ts = -CurrentTimeMillis();
			try
			{
				reply = msg.Handle();
			}
			catch (IllegalActionException e)
			{
				// An IllegalActionException rolls back the handler's work and becomes a Fail
				// reply, and the Commit below still runs; any other exception propagates with
				// neither commit nor reply.
				Dao.Rollback();
				reply = new Fail(msg, e.Message);
			}
			Dao.Commit();
			if (reply != null)
			{
				Write(reply, msg.channel);
			}

			ts += CurrentTimeMillis();
			if (ShouldLog(msg))
			{
				LogUtil.game.Info("time: " + ts + " " + msg.GetType().Name);
			}
		}
		
		public static void  Post(Message msg, battle.Player player)
		{
			Post(msg, player.profile);
		}
		
		public static void  Post<T>(System.Collections.Generic.ICollection<T> msgs, Profile profile) where T: Message
		{
			foreach (T msg in msgs)
			{
				Post(msg, profile);
			}
		}
		
		public static void  Post(Message msg, Profile profile)
		{
			// Robots receive the message object directly and never touch a channel.
			Robot robot = profile as Robot;
			if (robot != null)
			{
				robot.Handle(msg);
				return;
			}
			Write(msg, UserRegistry.ChannelFor(profile));
		}
		
		public static void Post(Message msg, Profile[] profiles)
		{
			foreach(var profile in profiles)
			{
				Post(msg, profile);
			}
		}
		
		public static void Post(Message msg, Profile profile1, Profile profile2)
		{
			Post(msg, profile1);
			Post(msg, profile2);
		}
		
		public static void  Post<T>(System.Collections.Generic.ICollection<T> msgs, System.Collections.Generic.List<Profile> profiles) where T: Message
		{
			foreach (T msg in msgs)
			{
				Post(msg, profiles);
			}
		}
		
		public static void  Post(Message msg, System.Collections.Generic.List<Profile> profiles)
		{
			foreach(var profile in profiles)
			{
				Post(msg, profile);
			}
		}
		
		public static void Post(Message msg, Room room)
		{
			foreach(var profile in RoomRegistry.ProfilesFor(room))
			{
				Post(msg, profile);
			}
		}
		
		public static ChannelGroupFuture Broadcast(Message msg)
		{
			// Encoded once and written to every active channel in one group write.
			string encoded = JsonMessageEncoder.Encode(msg) + MSG_END;
			return UserRegistry.ActiveChannels().Write(OutgoingCharset.GetBytes(encoded));
		}
		
		public static ChannelFuture Write(Message msg, Channel channel)
		{
			if (msg is RelayWrapperMessage)
			{
				// Relay wrapper messages have to go through the relay service, so passing one here
				// throws instead of being ignored.
				throw new System.InvalidOperationException("Relay wrapper messages must go via the relay service.");
			}
			// A null message, a null or inactive channel, and any ServerInternalMessage all return
			// null without sending anything.
			if (msg != null && channel != null && channel.IsActive())
			{
				if (msg is ServerInternalMessage)
					return null;
				
				StringWriter str = new StringWriter(System.Globalization.CultureInfo.InvariantCulture);
				JsonWriter writer = new JsonWriter(str);
				JsonMessageEncoder.Encode(msg, writer);
				string encoded = str.ToString();
				if (ShouldLog(msg))
				{
					LogFullMsg(encoded, channel);
				}
				return channel.WriteAndFlush(OutgoingCharset.GetBytes(encoded + MSG_END));
			}
			return null;
		}
		
		public static void LogFullMsg(string encoded, Channel channel)
		{
			LogUtil.game.Info("\n" + encoded + "\n   -->  channel.id=" + channel);
		}

		public static bool ShouldLog(Message m)
		{
			if (!LogUtil.game.IsInfoEnabled())
				return false;

			// Logging needs info level and skips the listed types, among them pings, bulk type
			// catalogues and the account and password messages.
			return !(m is Ping || m is ProfileDataInfo ||
			         m is CardTypes || m is platform.message.locale.MappedStrings ||
			         m is AvatarTypes || m is Connect || m is RegisterAccount || m is SetPassword || m is ResetPassword ||
			         m is RelayWrapperMessage);
		}
	}
}
