using System;
using System.Collections;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Fetches a picture by its image id from the server's resource port: /img/ID over HTTP, one port above the game port
/// the client is connected to. It runs as a coroutine of the given behaviour; done hears the picture, failed a fetch
/// that gave none.
/// </summary>
public class TextureFetcher {
    private static readonly HttpClient http = new HttpClient();
    private readonly MonoBehaviour runner;
    private readonly Action<Texture2D> done;
    private readonly Action failed;

    public TextureFetcher(MonoBehaviour runner, Action<Texture2D> done, Action failed) {
        this.runner = runner;
        this.done = done;
        this.failed = failed;
    }

    public void fetch(string imageId) {
        runner.StartCoroutine(fetch(imageId, "http://" + App.Communicator.Host + ":" + (App.Communicator.Port + 1) + "/img/" + imageId));
    }

    private IEnumerator fetch(string imageId, string url) {
        Task<byte[]> download = http.GetByteArrayAsync(url);
        while (!download.IsCompleted) {
            yield return null;
        }
        Texture2D picture = new Texture2D(1, 1, TextureFormat.RGBA32, false) { name = "card " + imageId };
        if (download.Status == TaskStatus.RanToCompletion && picture.LoadImage(download.Result)) {
            done(picture);
        }
        else {
            Log.warning("Could not fetch the picture " + url + (download.Exception == null ? "" : ": " + download.Exception.GetBaseException().Message));
            failed();
        }
    }
}
