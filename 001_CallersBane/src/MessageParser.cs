using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

/// <summary>
/// Cuts the server's text stream into messages: each one ends with a blank line.
/// </summary>
internal class ServerMessageSplitter : IServerMessageSplitter {
    private const string End = "\n\n";
    private readonly StringBuilder buffer = new StringBuilder();

    public void clear() {
        buffer.Clear();
    }

    public void feed(string s) {
        buffer.Append(s);
    }

    /// <summary>The next whole message, or null until one has arrived in full.</summary>
    public string getNextMessage() {
        while (true) {
            string text = buffer.ToString();
            int end = text.IndexOf(End, StringComparison.Ordinal);
            if (end < 0) {
                return null;
            }
            buffer.Remove(0, end + End.Length);
            string message = text.Substring(0, end).Trim();
            // Blank lines between messages carry nothing.
            if (message.Length > 0) {
                return message;
            }
        }
    }
}

/// <summary>
/// Turns the server's text into message objects and message objects into the text the server
/// reads: a JSON object with "msg" and the message's public fields by name.
/// </summary>
public class MessageParser : IMessageParser {
    private static readonly JsonSerializer json = JsonSerializer.Create(new JsonSerializerSettings {
        ContractResolver = new FieldsResolver(),
        Converters = { new StringEnumConverter() },
        NullValueHandling = NullValueHandling.Ignore,
        DateParseHandling = DateParseHandling.None,
    });

    /// <summary>Every message class of the client by its wire name.</summary>
    private static readonly Dictionary<string, Type> types = typeof(Message).Assembly.GetTypes()
        .Where(t => typeof(Message).IsAssignableFrom(t) && !t.IsAbstract)
        .ToDictionary(t => Message.getName(t));

    private readonly IServerMessageSplitter splitter = new ServerMessageSplitter();
    private readonly LinkedList<Message> parsed = new LinkedList<Message>();

    public void feed(string data) {
        splitter.feed(data);
        for (string text = splitter.getNextMessage(); text != null; text = splitter.getNextMessage()) {
            Message message = parse(text);
            if (message != null) {
                parsed.AddLast(message);
            }
        }
    }

    /// <summary>The oldest message not yet taken, or null.</summary>
    public Message nextMessage() {
        if (parsed.Count == 0) {
            return null;
        }
        Message message = parsed.First.Value;
        parsed.RemoveFirst();
        return message;
    }

    /// <summary>Puts messages back in front of those waiting, in their order.</summary>
    public void pushMessages(List<Message> messages) {
        for (int i = messages.Count - 1; i >= 0; i--) {
            parsed.AddFirst(messages[i]);
        }
    }

    /// <summary>
    /// The message the text holds, or null for a kind the client has no class for (it is logged
    /// and dropped) or for text that is no message.
    /// </summary>
    public static Message parse(string text) {
        JObject obj;
        try {
            obj = JObject.Parse(text);
        }
        catch (JsonException e) {
            Log.error("Unreadable message from the server: " + e.Message + ": " + text);
            return null;
        }
        string name = (string)obj["msg"];
        Type type;
        if (name == null || !types.TryGetValue(name, out type)) {
            Log.verbose("No client message for: " + name);
            return null;
        }
        obj.Remove("msg");
        return (Message)obj.ToObject(type, json);
    }

    public static string serialize(Message message) {
        JObject obj = JObject.FromObject(message, json);
        obj.AddFirst(new JProperty("msg", message.getName()));
        return obj.ToString(Formatting.None);
    }

    /// <summary>
    /// Public instance fields only; a field marked ServerToClient is read but never sent.
    /// </summary>
    private sealed class FieldsResolver : DefaultContractResolver {
        protected override List<MemberInfo> GetSerializableMembers(Type objectType) {
            return objectType.GetFields(BindingFlags.Public | BindingFlags.Instance).Cast<MemberInfo>().ToList();
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization) {
            JsonProperty property = base.CreateProperty(member, memberSerialization);
            if (member.IsDefined(typeof(ServerToClientAttribute), true)) {
                property.ShouldSerialize = _ => false;
            }
            return property;
        }
    }
}
