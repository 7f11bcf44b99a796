using System;
using com.google.gson;
using java.util;
using platform.message;
using platform.service.server;
using platform.util;


namespace platform.service.relay
{
	public class RelayDecoder
	{
		private static readonly JavaHashMap<string, Type> messageTypes = new JavaHashMap<string, Type>();

		public static Message Decode(string encoded)
		{
			try
			{
				// The message type comes from the "msg" field. Syntax errors become
				// DataFormatException.
				JsonObject jo = (JsonObject) (object) parser.Parse(encoded);
				Type type = FindMessageType(jo);
				return (Message) gson.FromJson(jo, type);
			}
			catch (JsonSyntaxException)
			{
				throw new DataFormatException("Malformed json in relay message: " + encoded);
			}
		}

		private static Type FindMessageType(JsonObject jo)
		{
			JsonElement msgNameField = jo.Get("msg");
			if (msgNameField != null && msgNameField.IsJsonPrimitive())
			{
				Type msgType = messageTypes.Get(msgNameField.GetAsString());
				if (msgType != null)
				{
					return msgType;
				}
			}
			// Also reached when "msg" is missing, not a primitive, or names an unregistered class.
			throw new DataFormatException("Unknown relay message type: " + (msgNameField == null ? "null" : msgNameField.ToString()));
		}
		
		private static void RegisterRelayMessage(Type c)
		{
			if (!typeof(Message).IsAssignableFrom(c))
			{
				throw new platform.util.SystemException("Could not register relay message.");
			}
			// Keyed by the short type name. Two classes with the same name in different namespaces
			// collide and throw.
			if (messageTypes.Put(c.Name, c) != null)
			{
				throw new platform.util.SystemException("Relay message name collision:" + c.Name);
			}
		}

		private static void RegisterRelayMessage(string fullName)
		{
			Type c = typeof(RelayDecoder).Assembly.GetType(fullName, false);
			if (c == null)
			{
				// A missing class is only logged. Messages with that name then fail as unknown.
				LogUtil.game.Warn("   relay message " + fullName + " has no message class");
				return;
			}
			RegisterRelayMessage(c);
		}

		private static readonly Gson gson = new Gson();
		private static readonly JsonParser parser = new JsonParser();

		static RelayDecoder()
		{
			// Static field initializers run before this body, so gson and parser are already set
			// although they are declared below.
			RegisterRelayMessage("platform.message.chat.Whisper");
			RegisterRelayMessage("platform.message.friend.FriendUpdate");
            RegisterRelayMessage("platform.service.spectate.UpdateSpectatableGames");
			RegisterRelayMessage(typeof(UpdateActiveServerGames));
			RegisterRelayMessage(typeof(RegisterServerGame));
            RegisterRelayMessage("platform.message.server.AnnounceMessage");
		}
	}
}
