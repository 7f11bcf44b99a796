using System.Collections;
using System.IO;
using CallersBane.Client.Expansion.OfflinePlay;
using CallersBane.Offline;
using UnityEngine;

/// <summary>
/// Offline play: the game's own server (CallersBane.Offline) started on this machine from the seed
/// under the streaming assets (offline/), with its data under the player's folder (offline/).
/// </summary>
public static class Unity6Offline
{
    /// <summary>True once a sign in to the offline server has begun.</summary>
    public static bool Playing { get; private set; }

    public static string SeedFolder => Path.Combine(Application.streamingAssetsPath, "offline");

    public static string DataFolder => Path.Combine(Application.persistentDataPath, "offline");

    /// <summary>Starts the server, waits until it runs, makes sure of the offline account, and hands back the port.</summary>
    internal static IEnumerator Start(System.Action<int, string> ready)
    {
        Directory.CreateDirectory(DataFolder);
        OfflineServer.Start(DataFolder, SeedFolder, null);
        // At least one frame passes first: a start that fails at once must not answer inside the
        // Login's click, before it marks the offline start as begun.
        do
        {
            yield return null;
        }
        while (OfflineServer.Status == OfflineServer.State.Starting);
        if (OfflineServer.Status != OfflineServer.State.Running)
        {
            ready(0, OfflineServer.Error);
            yield break;
        }
        OfflineCaller.Ensure();
        Playing = true;
        ready(OfflineServer.Port, null);
    }
}

public partial class Login
{
    partial void StartOffline(ref bool started)
    {
        started = true;
        StartCoroutine(Unity6Offline.Start((port, error) => OfflineReady(port, error, OfflineCaller.Name, OfflineCaller.Password)));
    }
}
