/*
 * Draws vertical white lines that each slide from the right bound toward the left bound while
 * fading, then jump back to the right. Update lowers a phase per line and Render maps that phase
 * to an x position and an opacity.
 */
using Celeste;
using Celeste.Mod.Backdrops;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.Motivation.Backdrops {
    [CustomBackdrop("Ellavio_Motivation_Backdrop1")]
    public class Backdrop1 : Backdrop {
        public float time_per_line;
        public float[] lines;
        public float left;
        public float right;
        public Backdrop1(BinaryPacker.Element element) {
            left = element.AttrFloat("left", 0);
            right = element.AttrFloat("right", 0);
            time_per_line = element.AttrFloat("time_per_line", 0);
            // Each entry is a phase falling from 1 to 0; the starting values i/n (0, 0.25, 0.5 and
            // 0.75 for four lines) spread the lines evenly over one cycle.
            lines = new float[element.AttrInt("lines", 0)];
            for (int i = 0; i < lines.Length; i++) {
                lines[i] = i / (float)lines.Length;
            }
        }
        public override void Update(Scene scene) {
            base.Update(scene);

            for (int i = 0; i < lines.Length; i++) {
                // A phase drops by 1 over time_per_line seconds and restarts at 1 on reaching 0,
                // so the line that starts at phase 0 resets on the first Update.
                lines[i] -= Engine.DeltaTime / time_per_line;
                if (lines[i] <= 0) lines[i] = 1;
            }
        }
        public override void Render(Scene scene) {
            base.Render(scene);
            for (int i = 0; i < lines.Length; i++) {
                // Phase 1 maps to right and phase 0 to left; with left 0, right 100 and phase 0.5,
                // CubeOut gives 0.875, so x is 87.5 and opacity is 0.5.
                float x = left + (right - left) * Ease.CubeOut(lines[i]);
                Draw.Line(x, 0, x, 320, Color.White * lines[i]);
            }
        }
    }
}
