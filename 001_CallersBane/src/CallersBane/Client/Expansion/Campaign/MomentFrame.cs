namespace CallersBane.Client.Expansion.Campaign
{
    /// <summary>
    /// Everything the stage draws in one frame, as fractions: each element
    /// reads its own value.
    /// </summary>
    public sealed class MomentFrame
    {
        /// <summary>Opacity of the field's cover outside the frame.</summary>
        public float Dim { get; set; }
        /// <summary>The picture's own presence.</summary>
        public float Picture { get; set; }
        /// <summary>How large the picture stands.</summary>
        public float PictureScale { get; set; } = 1f;
        /// <summary>The rays' presence.</summary>
        public float Rays { get; set; }
        /// <summary>Turning of the rays.</summary>
        public float Spin { get; set; }
        /// <summary>
        /// Strength of the flash.
        /// </summary>
        public float Flash { get; set; }
        /// <summary>
        /// Presence of the headline.
        /// </summary>
        public float Title { get; set; }
        /// <summary>The cast-off card over the field.</summary>
        public float Ghost { get; set; }
        /// <summary>How large the cast-off card stands.</summary>
        public float GhostScale { get; set; } = 1f;
        /// <summary>The prize's presence.</summary>
        public float Prize { get; set; }
        /// <summary>How large the prize stands.</summary>
        public float PrizeScale { get; set; } = 1f;
        /// <summary>The transformed card in flight.</summary>
        public float Flight { get; set; }
        /// <summary>The outgoing card's burn.</summary>
        public float Burn { get; set; }
        /// <summary>The embers from the burned scroll.</summary>
        public float Ashes { get; set; }
        /// <summary>
        /// Presence of the caption.
        /// </summary>
        public float Caption { get; set; }
        /// <summary>How large the headline stands.</summary>
        public float TitleScale { get; set; } = 1f;
        /// <summary>
        /// Progress of the gold tally.
        /// </summary>
        public float Tally { get; set; }
        /// <summary>
        /// Progress of the exit.
        /// </summary>
        public float Out { get; set; }
    }
}
