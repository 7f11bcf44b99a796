using System;
using System.Globalization;

namespace CallersBane.Gameplay.Client
{
    /// <summary>A plain value type for a unit's preview scale and offset.</summary>
    public struct ScalePos
    {
        public float Scale;
        public float OffsetX;
        public float OffsetY;

        public ScalePos(float scale, float x, float y) { Scale = scale; OffsetX = x; OffsetY = y; }

        public override string ToString() => "ScalePos(" + Scale + ", " + OffsetX + ", " + OffsetY + ")";
    }

    /// <summary>
    /// The data behind the card artwork: where a card's images and animation bundles
    /// live, and what scale each image is shown at.
    /// </summary>
    public static class CardArt
    {
        public const int CardDownloadPort = 8082;
        public const string CardImagePath = "cardImages/";
        public const string AnimationPreviewPath = "img/";
        public const string AnimationBundleZipPath = "anim/";
        public const string AnimationBundleUnzipPath = "bundles/";
        public const string DownloadDataFolder = "/download-data/";

        /// <summary>The fallback card-image position.</summary>
        public const float CardImageFallbackX = -300f;
        public const float CardImageFallbackY = 0f;

        public const float UnitBaseScale = 1f / 7f;
        public const float UnitRenderScaleFactor = 1.1f;
        /// <summary>
        /// The low 24 bits set, one byte per colour channel.
        /// </summary>
        public const uint DummyTintMask = 16777215u;

        /// <summary>The default scale-and-align for a preview image.</summary>
        public static readonly ScalePos DefaultPreview = new ScalePos(4f, -200f, 260f);

        public static string CardDownloadUrl(string host) =>
            "http://" + host + ":" + CardDownloadPort + "/";

        public static string CardImagePathFor(long id) => CardImagePath + id;
        public static string PreviewPathFor(long id) => AnimationPreviewPath + id;
        public static string BundleZipPathFor(long id) => AnimationBundleZipPath + id;
        public static string BundleUnzipPathFor(long id) => AnimationBundleUnzipPath + id;

        public static string CardImageUrl(string host, long cardImageId) =>
            CardDownloadUrl(host) + AnimationPreviewPath + cardImageId;

        /// <summary>The scale-and-align of an image from its "animationPreviewInfo" string.</summary>
        public static ScalePos PreviewModifier(string animationPreviewInfo)
        {
            if (animationPreviewInfo == null)
                return DefaultPreview;
            // Expected as "x,y,divisor" with invariant-culture numbers; fewer parts or bad numbers
            // throw. Example: "100,50,2" gives scale 0.5 and offset (-50, -25).
            string[] parts = animationPreviewInfo.Split(new[] { ',' });
            // A divisor of 0 yields an infinite scale rather than an exception.
            float scale = 1f / float.Parse(parts[2], CultureInfo.InvariantCulture);
            float x = -scale * float.Parse(parts[0], CultureInfo.InvariantCulture);
            float y = -scale * float.Parse(parts[1], CultureInfo.InvariantCulture);
            return new ScalePos(scale, x, y);
        }

        /// <summary>The scale/offset a unit is rendered at.</summary>
        public static ScalePos UnitModifier(CardType t)
        {
            if (UsesDummyAnimationBundle(t))
                return new ScalePos(1f, 0f, 0f);
            // Missing or unparsable tags fall back independently to 1 scale and 0 offsets.
            return new ScalePos(TagFloat(t, "unit_scale", 1f), TagFloat(t, "unit_offsetx", 0f),
                TagFloat(t, "unit_offsety", 0f));
        }

        /// <summary>True when a card has no animation bundle and so uses the dummy unit model.</summary>
        public static bool UsesDummyAnimationBundle(CardType t) =>
            t.AnimationBundleId == null || t.AnimationBundleId.Value == 0;

        /// <summary>The dummy unit model for a card with no bundle of its own.</summary>
        public static string DummyBundleName(CardType t) =>
            t.IsStructure ? "defaultunit_structure" : "defaultunit_forward";

        /// <summary>The card id in an image filename's trailing path element ("cardImages/1264.png" -> 1264).</summary>
        public static int IdFromFilename(string fn)
        {
            int start = fn.LastIndexOf("/", StringComparison.Ordinal);
            int end = fn.LastIndexOf(".", StringComparison.Ordinal);
            // A name with no "/" returns -1 even if it is otherwise a bare number.
            if (start < 0)
                return -1;
            // With no extension, or a "." only in an earlier directory, the id runs to the end of
            // the string.
            if (end < 0 || end < start)
                end = fn.Length;
            return int.TryParse(fn.Substring(start + 1, end - start - 1), out int id) ? id : -1;
        }

        private static float TagFloat(CardType t, string key, float fallback) =>
            float.TryParse(t.Tags.TryGetValue(key, out string v) ? v : null,
                NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : fallback;
    }
}
