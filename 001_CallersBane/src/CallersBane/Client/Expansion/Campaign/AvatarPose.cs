using CallersBane.Client.Expansion.Tournament;
using UnityEngine;

namespace CallersBane.Client.Expansion.Campaign {
    /// <summary>
    /// The hero's pose in a frame of his walk: how high he hops, how he leans, how his body squashes and stretches, how far his arms swing and his
    /// legs lift. The pose depends only on the stride's phase, so the same phase always gives the same pose.
    /// </summary>
    public sealed class AvatarPose {
        /// <summary>
        /// How high the body hops at the top of a step, against the figure's height.
        /// </summary>
        private const float Hop = 0.05f;
        /// <summary>How high a leg lifts, against the figure's height.</summary>
        private const float LegHop = 0.07f;
        /// <summary>How far the body leans forward into a step, and how far it rocks with each step, in degrees.</summary>
        private const float Lean = 2;
        private const float Rock = 3;
        /// <summary>How far each arm swings from the shoulder, in degrees.</summary>
        private const float ArmSwing = 16;
        /// <summary>The stretch at the height of a hop.</summary>
        private const float Stretch = 0.04f;
        // At the start of a step the body squashes by this much, and springs back over this part of the step.
        private const float Landing = 0.06f;
        private const float SpringBack = 0.25f;

        /// <summary>Standing still.</summary>
        public static readonly AvatarPose Rest = new AvatarPose(0, 0, 1, 0, 0);

        private AvatarPose(float lift, float tilt, float squash, float swing, float legLift) {
            Lift = lift;
            Tilt = tilt;
            Squash = squash;
            Swing = swing;
            LegLift = legLift;
        }

        /// <summary>The pose at <paramref name="stride"/> steps into the walk; each whole step alternates the leg that steps.</summary>
        public static AvatarPose Walking(float stride) {
            // The whole part counts steps and the fraction is the progress through the current
            // step.
            int whole = Mathf.FloorToInt(stride);
            float phase = stride - whole;
            // Half a sine wave: zero at the start and end of a step and 1 at mid-step, so every
            // pose goes back to rest between steps.
            float bounce = Mathf.Sin(phase * Mathf.PI);
            // Even steps give +1 and odd steps -1, which swaps the rocking, the arm swing and the
            // lifted leg.
            float foot = (whole & 1) == 0 ? 1 : -1;

            float lift = Hop * bounce;
            float tilt = (Lean + Rock * foot) * bounce;
            // The body stretches as it rises, and squashes as it lands after the first step.
            float squash = 1 + Stretch * bounce;
            if (whole > 0 && phase < SpringBack) {
                // The squash eases out quadratically: at phase 0 it's 1 + 0 - 0.06 = 0.94, and by
                // phase 0.25 it is gone.
                squash -= Landing * (1 - phase / SpringBack) * (1 - phase / SpringBack);
            }
            return new AvatarPose(lift, tilt, squash, ArmSwing * foot * bounce, LegHop * foot * bounce);
        }

        /// <summary>How high the hero hops, against the figure's height.</summary>
        public float Lift { get; }
        /// <summary>How far the body leans forward, in degrees.</summary>
        public float Tilt { get; }
        /// <summary>The body's height scale; its width is scaled by the inverse.</summary>
        public float Squash { get; }
        /// <summary>How far the arms swing, in degrees.</summary>
        public float Swing { get; }
        /// <summary>How far one leg is lifted, against the figure's height.</summary>
        public float LegLift { get; }

        /// <summary>Applies the squash and lean to the GUI matrix, about where his feet are standing.</summary>
        public void Bend(Vector2 feet, bool headingLeft) {
            // Scaling width by 1 / Squash keeps the area roughly the same; it is done before the
            // rotation, about the feet.
            GUIUtility.ScaleAroundPivot(new Vector2(1 / Squash, Squash), feet);
            GUIUtility.RotateAroundPivot(headingLeft ? -Tilt : Tilt, feet);
        }

        /// <summary>Draws one part of the figure: the legs each lifted in turn, the arms swung about their shoulders, and any other part as it is.</summary>
        public void DrawPart(Gui.IGui gui, AvatarPartName part, string file, Rect figure, Rect dst, Texture texture, Rect texCoords, bool headingLeft) {
            if (part == AvatarPartName.LEG && LegLift != 0) {
                // The legs' texture holds both legs side by side; each half is drawn on its own so one can be lifted.
                float lift = Mathf.Abs(LegLift) * figure.height;
                float half = texCoords.width / 2;
                // Which half gets lifted depends on the foot and the heading, so a mirrored figure
                // lifts the matching leg.
                bool near = LegLift > 0 == headingLeft;
                gui.DrawTextureWithTexCoords(new Rect(dst.x, dst.y - (near ? lift : 0), dst.width / 2, dst.height), texture, new Rect(texCoords.x, texCoords.y, half, texCoords.height));
                gui.DrawTextureWithTexCoords(new Rect(dst.center.x, dst.y - (near ? 0 : lift), dst.width / 2, dst.height), texture, new Rect(texCoords.x + half, texCoords.y, half, texCoords.height));
                return;
            }
            if ((part == AvatarPartName.ARM_FRONT || part == AvatarPartName.ARM_BACK) && Swing != 0) {
                // The arm's rotation is undone after drawing so it can't spread to later parts.
                Matrix4x4 restored = GUI.matrix;
                // The arms swing opposite ways, and the swing is mirrored again when heading left.
                float swing = (part == AvatarPartName.ARM_FRONT ? Swing : -Swing);
                GUIUtility.RotateAroundPivot(headingLeft ? swing : -swing, Shoulder(part, file, figure, headingLeft));
                gui.DrawTextureWithTexCoords(dst, texture, texCoords);
                GUI.matrix = restored;
                return;
            }
            gui.DrawTextureWithTexCoords(dst, texture, texCoords);
        }

        private static readonly Vector2 MaleBack = new Vector2(215, 290);
        private static readonly Vector2 MaleFront = new Vector2(395, 300);
        private static readonly Vector2 FemaleBack = new Vector2(215, 282);
        private static readonly Vector2 FemaleFront = new Vector2(370, 282);

        /// <summary>Where each arm is pinned, in pixels of the 567 by 991 figure art, which differs between the male and female figures.</summary>
        private static Vector2 Shoulder(AvatarPartName arm, string file, Rect figure, bool headingLeft) {
            bool female = NecklaceLayout.SetOf(file) == "FEMALE_1";
            Vector2 pin = arm == AvatarPartName.ARM_FRONT ? (female ? FemaleFront : MaleFront) : (female ? FemaleBack : MaleBack);
            // Pins are measured from the left of the art; when heading right the figure is
            // mirrored, so the x is flipped with 1 - toBow.
            float toBow = pin.x / 567;
            return new Vector2(figure.x + figure.width * (headingLeft ? toBow : 1 - toBow), figure.y + figure.height * pin.y / 991);
        }
    }
}
