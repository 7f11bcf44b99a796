using UnityEngine;

namespace CallersBane.Client.Expansion.Campaign
{
    /// <summary>
    /// Draws one half of the stage: the back layer or the front layer, each
    /// at its own GUI depth.
    /// </summary>
    public sealed class MomentLayer : MonoBehaviour
    {
        /// <summary>Depth of the back layer.</summary>
        public const int BackDepth = 15;
        /// <summary>
        /// Lies between the back and front depths. With GUI.depth, lower values draw on top.
        /// </summary>
        public const int ScrollDepth = 14;
        /// <summary>Depth of the front layer, drawn over the back one.</summary>
        public const int FrontDepth = 13;

        internal MomentStage Stage { get; set; }
        public bool Front { get; set; }

        void OnGUI()
        {
            var stage = Stage;
            if (stage == null) return;
            // Depth is set on every call, before drawing, since GUI.depth applies to this
            // component's OnGUI.
            GUI.depth = Front ? FrontDepth : BackDepth;
            if (Front) stage.DrawFront();
            else stage.DrawBack();
        }
    }
}
