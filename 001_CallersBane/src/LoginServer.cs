using System;
using System.Collections.Generic;

/// <summary>
/// A server the sign in offers, from a server list: one record a line, "server NAME HOST:PORT", and
/// other records a keyword and a value ("release NAME" names the server a release pins to). The list
/// that ships with the client is the text asset "servers" (Resources/servers.txt).
/// </summary>
public class LoginServer {
    public const string ShippedList = "servers";

    public readonly string name;
    public readonly IpPort address;

    public LoginServer(string name, IpPort address) {
        this.name = name;
        this.address = address;
    }

    /// <summary>The values of the list's records of that keyword, in order.</summary>
    public static List<string> listValues(string list, string keyword) {
        List<string> values = new List<string>();
        foreach (string line in (list ?? string.Empty).Split('\n')) {
            string record = line.Trim();
            if (record.StartsWith(keyword + " ", StringComparison.Ordinal)) {
                values.Add(record.Substring(keyword.Length + 1).Trim());
            }
        }
        return values;
    }

    /// <summary>The list's servers; a record whose address does not read is left out.</summary>
    public static List<LoginServer> serverListFromString(string list) {
        List<LoginServer> servers = new List<LoginServer>();
        foreach (string value in listValues(list, "server")) {
            int space = value.LastIndexOf(' ');
            IpPort address = space > 0 ? IpPort.parse(value.Substring(space + 1)) : null;
            if (address != null) {
                servers.Add(new LoginServer(value.Substring(0, space).Trim(), address));
            }
        }
        return servers;
    }
}

/// <summary>A server's address: host and port, written "host:port".</summary>
public class IpPort {
    public readonly string ip;
    public readonly int port;

    public IpPort(string ip, int port) {
        this.ip = ip;
        this.port = port;
    }

    /// <summary>"host:port", or null when it is not one.</summary>
    public static IpPort parse(string text) {
        int colon = text.LastIndexOf(':');
        int port;
        if (colon <= 0 || !int.TryParse(text.Substring(colon + 1), out port) || port <= 0 || port > 65535) {
            return null;
        }
        return new IpPort(text.Substring(0, colon), port);
    }

    public override string ToString() {
        return ip + ":" + port;
    }
}
