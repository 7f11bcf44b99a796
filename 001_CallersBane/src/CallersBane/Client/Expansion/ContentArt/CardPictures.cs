using System;
using System.Collections.Generic;
using UnityEngine;

namespace CallersBane.Client.Expansion.ContentArt {
    // Card pictures by image id: the game's built-in ones where it has them, and otherwise downloaded once and cached.
    public sealed class CardPictures {
        public const int FirstContentCardId = 9000;

        private readonly Func<string, Texture2D> builtIn;
        private readonly ICardPictureDownloader downloader;
        private readonly Dictionary<string, Texture2D> pictures = new Dictionary<string, Texture2D>();
        private readonly HashSet<string> failed = new HashSet<string>();

        public CardPictures(Func<string, Texture2D> builtIn, ICardPictureDownloader downloader) {
            this.builtIn = builtIn;
            this.downloader = downloader;
        }

        // The card's picture, or null until a download of it has arrived. A picture the game lacks is asked for the first time it is requested.
        public Texture2D Get(string imageId) {
            Texture2D cached;
            // A stored null still counts as a hit, so a missing picture is requested only once,
            // not on every frame.
            if (pictures.TryGetValue(imageId, out cached)) {
                return cached;
            }
            Texture2D builtIn = this.builtIn(imageId);
            // Stores the built-in result, null included, before downloading, so the download
            // callback can overwrite it.
            pictures[imageId] = builtIn;
            if (builtIn == null) {
                Download(imageId);
            }
            return pictures[imageId];
        }

        // Asks for the given pictures ahead of drawing them; ones whose download failed are tried again.
        public void Prefetch(IEnumerable<string> imageIds) {
            foreach (string imageId in imageIds) {
                // Remove returns true only for a failed id, so each retry goes out once and the id
                // is left out of the failed set until it fails again.
                if (failed.Remove(imageId)) {
                    Download(imageId);
                } else {
                    Get(imageId);
                }
            }
        }

        private void Download(string imageId) {
            downloader.Fetch(imageId, delegate (Texture2D fetched) {
                // Replaces the null entry, so later Get calls return the picture.
                pictures[imageId] = fetched;
            }, delegate {
                failed.Add(imageId);
            });
        }
    }
}
