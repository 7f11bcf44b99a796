/*
 * Turns decoded JSON text into a typed ReceivableMessage. It looks up the object's "msg" field in
 * a name-to-type table, then binds the object to that type with Gson. The static constructor
 * creates the parser and a Gson instance with converters for Position and PositionColor. It fills
 * the table once, based on the roles of the server this process is configured as. Registration
 * scans whole packages or single named classes and keeps only concrete ReceivableMessage types,
 * keyed by simple class name, so names must be unique across everything registered. Init is empty;
 * calling it only forces the static constructor to run.
 */
using System;
using System.Collections.Generic;
using com.google.gson;
using CallersBane.Gameplay;
using platform.util;
using platform.model.entity;
using SystemException = platform.util.SystemException;

namespace platform.message
{
  using Server = platform.model.entity.Server;
  public abstract class JsonMessageDecoder
  {
    /// <summary>
    /// Malformed JSON and an unknown or missing "msg" both surface as DataFormatException. A cast
    /// failure, such as a non-object top level, is rethrown unchanged.
    /// </summary>
    public static ReceivableMessage Decode(string encoded)
    {
      try {
        JsonObject json = (JsonObject) jsonParser.Parse(encoded);
        Type c = DoFindMessageType(json);
        return (ReceivableMessage) gson.FromJson((JsonElement) json, c);
      }
      catch (JsonSyntaxException) {
        throw new DataFormatException("Malformed json: " + encoded);
      }
      catch (InvalidCastException) {
        throw;
      }
    }

    private static Type DoFindMessageType(JsonObject jo)
    {
      // Example: {"msg":"Foo"} resolves to the type registered under the simple name Foo, matched
      // case-sensitively. A missing field, an object or an array all fall through to the
      // exception.
      JsonElement msgTypeElement = jo.Get("msg");
      Type c;
      if (msgTypeElement != null && msgTypeElement.IsJsonPrimitive() && messageTypes.TryGetValue(msgTypeElement.GetAsString(), out c)) {
        return c;
      }
      else {
        throw new DataFormatException("Unknown message type: " + (msgTypeElement == null ? "null" : msgTypeElement.ToString()));
      }
    }

    /// <summary>
    /// A server that has only the lookup role registers only lookup messages. Lobby and game roles
    /// each add their own sets. The closing shared packages apply to every server except a
    /// lookup-only one.
    /// </summary>
    private static void RegisterMessages()
    {
      LogUtil.game.Info("Registering messages");
      Server self = Server.FindByConfigId();

      if (self.HasRole(Server.ServerRole.LOOKUP)) {
        RegisterMessagesInPkg("platform.message.lookup");

        if (self.Roles().Size() == 1)
          return;
      }

      if (self.HasRole(Server.ServerRole.LOBBY)) {
        RegisterMessagesInPkg("platform.message.card");
        RegisterMessagesInPkg("platform.message.deck");
        RegisterMessagesInPkg("platform.message.challenge");
        RegisterMessagesInPkg("platform.message.match");
        RegisterMessagesInPkg("platform.message.room");
        RegisterMessagesInPkg("platform.message.store");
        RegisterMessagesInPkg("platform.message.trade");
        RegisterMessagesInPkg("platform.message.play");
        RegisterMessagesInPkg("platform.message.lobby");
        RegisterMessagesInPkg("platform.message.tower");
        RegisterMessagesInPkg("platform.message.chat");
        RegisterMessagesInPkg("platform.message.friend");
        RegisterMessagesInPkg("platform.message.limited");
        RegisterMessagesInPkg("platform.message.marketplace");
        RegisterMessagesInPkg("platform.message.customgame");
        RegisterMessagesInPkg("platform.message.account");
        RegisterMessagesInPkg("platform.message.tournament");
        RegisterMessagesInPkg("platform.message.campaign");
        RegisterMessage("platform.message.spectate.SpectateUserRequest");
        RegisterMessage("platform.message.spectate.SpectateGameRequest");
        RegisterMessage("platform.message.spectate.SpectateListGames");
        RegisterMessage("platform.message.spectate.SpectateSetPermission");
        RegisterMessage("platform.message.spectate.SpectateGetPermission");
        RegisterMessage("platform.message.hint.DidYouKnow");
        RegisterMessage("platform.message.message.RemoveMessage");
        RegisterMessage("platform.message.stats.GameStats");
        RegisterMessage("platform.message.replay.ReplayListGames");
      }

      if (self.HasRole(Server.ServerRole.GAME)) {
        RegisterMessagesInPkg("platform.message.battle.server");
        RegisterMessagesInPkg("platform.message.battle.action");
        RegisterMessagesInPkg("platform.message.battle");
        // Chat and GetCardStats are already registered through the lobby packages, and registering
        // them twice would throw a name collision.
        if (!self.HasRole(Server.ServerRole.LOBBY)) {
          RegisterMessagesInPkg("platform.message.chat");
          RegisterMessage("platform.message.card.GetCardStats");
        }
        RegisterMessage("platform.message.spectate.SpectateGame");
        RegisterMessage("platform.message.spectate.SpectateLeaveGame");
        RegisterMessage("platform.message.spectate.SpectateGetSpectators");
        RegisterMessage("platform.message.replay.GetReplayLog");
      }

      RegisterMessagesInPkg("platform.message.server");
      RegisterMessagesInPkg("platform.message.cluster");
      RegisterMessagesInPkg("platform.message.profile");
      RegisterMessagesInPkg("platform.message.achievement");
      RegisterMessagesInPkg("platform.message.adventure.action");
      RegisterMessagesInPkg("platform.message.adventure");
    }

    /// <summary>
    /// Any failure other than a platform SystemException is wrapped in one.
    /// </summary>
    private static void RegisterMessagesInPkg(string pkg)
    {
      LogUtil.game.Info("Registering from package " + pkg);
      try {
        foreach (Type c in ReflectionUtil.GetClasses(pkg)) {
          RegisterMessage(c);
        }
      }
      catch (Exception ex) when (!(ex is SystemException)) {
        throw new SystemException(ex);
      }
    }

    /// <summary>
    /// Resolves the name within this assembly. A missing class is logged and skipped instead of
    /// failing registration.
    /// </summary>
    private static void RegisterMessage(string fullName)
    {
      Type c = typeof(JsonMessageDecoder).Assembly.GetType(fullName, false);
      if (c == null) {
        LogUtil.game.Warn("   " + fullName + " has no message class");
        return;
      }

      RegisterMessage(c);
    }

    /// <summary>
    /// Abstract and non-ReceivableMessage types are skipped silently, so packages may contain other
    /// classes.
    /// </summary>
    private static void RegisterMessage(Type c)
    {
      if (c.IsAbstract) {
        return;
      }

      if (!typeof(ReceivableMessage).IsAssignableFrom(c)) {
        return;
      }

      LogUtil.game.Info("   " + c.Name);

      bool contains = messageTypes.ContainsKey(c.Name);
      messageTypes[c.Name] = c;

      // A collision throws inside the static constructor, which turns it into an unrecoverable
      // error and leaves the class uninitialized.
      if (contains) {
        throw new SystemException("Message name collision:" + c.Name);
      }
    }

    /// <summary>
    /// Returns a read-only view of the live table, not a copy.
    /// </summary>
    public static IReadOnlyDictionary<string, Type> MessageTypes()
    {
      Init();
      return messageTypes;
    }

    public static void Init()
    {}

    private static readonly Dictionary<string, Type> messageTypes;

    private static readonly JsonParser jsonParser;
    private static readonly Gson gson;

    private class PositionDecoder : JsonDeserializer<Position>
    {
      public Position Deserialize(JsonElement json, Type typeOfT, JsonDeserializationContext context)
      {
        return Position.Parse(json.GetAsString());
      }
    }

    /// <summary>
    /// Expects text whose first character is W or B. The second character is skipped and the
    /// remainder is parsed as a Position. Any other side letter throws ArgumentException, and text
    /// shorter than two characters makes Substring throw.
    /// </summary>
    private class PositionColorDecoder : JsonDeserializer<PositionColor>
    {
      public PositionColor Deserialize(JsonElement json, Type typeOfT, JsonDeserializationContext context)
      {
        string pos = json.GetAsString();
        string side = pos.Substring(0, 1);
        Position position = Position.Parse(pos.Substring(2));

        if (side.Equals("W")) {
          return new PositionColor(position, PlayerColor.WHITE);
        } else if (side.Equals("B")) {
          return new PositionColor(position, PlayerColor.BLACK);
        } else {
          throw new ArgumentException("side must be either W or B");
        }
      }
    }

    static JsonMessageDecoder()
    {
      // Ordinal comparison makes message names exact, case-sensitive matches.
      messageTypes = new Dictionary<string, Type>(StringComparer.Ordinal);
      try {
        jsonParser = new JsonParser();
        GsonBuilder gsonBuilder = new GsonBuilder();
        gsonBuilder.RegisterTypeAdapter(typeof(Position), new PositionDecoder());
        gsonBuilder.RegisterTypeAdapter(typeof(PositionColor), new PositionColorDecoder());
        gson = gsonBuilder.Create();

        lock (messageTypes) {
          if (messageTypes.Count == 0) {
            RegisterMessages();
          }
        }
      }
      catch (Exception ex) {
        LogUtil.game.Error("Init of message decoder failed!", ex);
        Console.Error.WriteLine(ex);
        throw new SystemException("Unrecoverable error");
      }
    }
  }
}
