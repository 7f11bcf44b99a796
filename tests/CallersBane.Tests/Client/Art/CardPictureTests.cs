extern alias client;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;
using App = client::App;

namespace CallersBane.Tests.Client.Art
{
    /// <summary>
    /// Card pictures: the game's own first, else fetched from the resource port of the server the client is connected
    /// to (an HTTP server on loopback one port above the game port, serving /img/ID), once, and again on a prefetch
    /// after a failed fetch.
    /// </summary>
    [Collection("Engine")]
    public class CardPictureTests : IDisposable
    {
        /// <summary>A 3 by 2 PNG as far as its header goes, which is all the engine stand-in reads.</summary>
        private static readonly byte[] Png = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13, 0x49, 0x48, 0x44, 0x52, 0, 0, 0, 3, 0, 0, 0, 2 };

        private readonly string streaming = Application.streamingAssetsPath;
        private readonly string dir = Path.Combine(Path.GetTempPath(), "cardpictures-" + Guid.NewGuid().ToString("N"));
        private readonly ConcurrentQueue<string> asked = new ConcurrentQueue<string>();
        private TcpListener game;
        private HttpListener http;
        private int refusals;

        public CardPictureTests()
        {
            EngineLoop.Reset();
            Directory.CreateDirectory(Path.Combine(dir, "CallersBane", "img"));
            File.WriteAllBytes(Path.Combine(dir, "CallersBane", "img", "41.png"), Png);
            Application.streamingAssetsPath = dir;
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            Application.streamingAssetsPath = streaming;
            http?.Close();
            game?.Stop();
            Directory.Delete(dir, true);
        }

        /// <summary>A game port that takes the connection and, above it, the resource port; the first refusals fetches get 404.</summary>
        private void Serve(int refusals)
        {
            this.refusals = refusals;
            for (int tries = 0; http == null; tries++)
            {
                game = new TcpListener(IPAddress.Loopback, 0);
                game.Start();
                var listener = new HttpListener();
                listener.Prefixes.Add("http://127.0.0.1:" + (((IPEndPoint)game.LocalEndpoint).Port + 1) + "/");
                try { listener.Start(); http = listener; }
                catch (HttpListenerException) when (tries < 20) { game.Stop(); }
            }
            new Thread(() =>
            {
                try
                {
                    for (;;)
                    {
                        var context = http.GetContext();
                        asked.Enqueue(context.Request.Url.AbsolutePath);
                        if (Interlocked.Decrement(ref this.refusals) >= 0) context.Response.StatusCode = 404;
                        else context.Response.OutputStream.Write(Png, 0, Png.Length);
                        context.Response.Close();
                    }
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException) { }
            }) { IsBackground = true }.Start();
            App.Init();
            Assert.True(App.Communicator.connect("127.0.0.1", ((IPEndPoint)game.LocalEndpoint).Port));
        }

        /// <summary>Frames, 10 ms apart, until done holds (at most 30 s).</summary>
        private static bool Run(Func<bool> done) => Frames.Until(done, 3000, 10);

        private static bool Fetched(long id) => Run(() => App.AssetLoader.LoadCardImage(id).width == 3);

        [Fact]
        public void APictureTheGameLacksIsFetchedFromTheServerOnceAndTheGamesOwnIsNot()
        {
            Serve(0);

            Assert.Equal(3, App.AssetLoader.LoadCardImage(41).width);
            Assert.Equal(1, App.AssetLoader.LoadCardImage(77).width);
            Assert.True(Fetched(77));
            EngineLoop.Run(5);
            Assert.Equal(new[] { "/img/77" }, asked.ToArray());
        }

        [Fact]
        public void AFailedFetchIsTriedAgainOnlyOnAPrefetch()
        {
            Serve(1);

            App.AssetLoader.LoadCardImage(78);
            Assert.True(Run(() => asked.Count == 1));
            int frames = 0;
            Run(() => ++frames > 20);
            Assert.Equal(1, App.AssetLoader.LoadCardImage(78).width);
            Run(() => ++frames > 40);
            Assert.Single(asked);
            // The refusal may still be on its way on a busy machine: prefetch until the retry goes out.
            Assert.True(Run(() => { App.AssetLoader.PrefetchCardImages(new long?[] { 78 }); return asked.Count == 2; }));
            Assert.True(Fetched(78));
            Assert.Equal(new[] { "/img/78", "/img/78" }, asked.ToArray());
        }
    }
}
