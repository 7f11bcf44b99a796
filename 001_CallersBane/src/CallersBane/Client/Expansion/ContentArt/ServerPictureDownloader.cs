using System;
using UnityEngine;

namespace CallersBane.Client.Expansion.ContentArt {
    // Fetches card pictures through the game's TextureFetcher, running its coroutines on the given behaviour.
    public sealed class ServerPictureDownloader : ICardPictureDownloader {
        private readonly MonoBehaviour coroutines;

        public ServerPictureDownloader(MonoBehaviour coroutines) {
            this.coroutines = coroutines;
        }

        public void Fetch(string imageId, Action<Texture2D> done, Action failed) {
            // The fetcher runs its coroutines on the given behaviour, so a download can't outlive
            // that behaviour's coroutines.
            new TextureFetcher(coroutines, delegate (Texture2D picture) {
                done(picture);
            }, failed).fetch(imageId);
        }
    }
}
