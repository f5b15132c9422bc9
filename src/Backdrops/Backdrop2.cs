/*
 * Draws horizontal white lines that move from the up coordinate toward the down coordinate while
 * fading, then restart at up. It uses the same falling per-line phase as the vertical-line
 * backdrop, with SineIn easing for both position and opacity.
 */
using Celeste;
using Celeste.Mod.Backdrops;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.Motivation.Backdrops {
    [CustomBackdrop("Ellavio_Motivation_Backdrop2")]
    public class Backdrop2 : Backdrop {
        public float time_per_line;
        public float[] lines;
        public Vector2[] fixed_lines;
        public float up;
        public float down;
        public Backdrop2(BinaryPacker.Element element) {
            up = element.AttrFloat("up", 0);
            down = element.AttrFloat("down", 0);
            time_per_line = element.AttrFloat("time_per_line", 0);
            lines = new float[element.AttrInt("lines", 0)];
            for (int i = 0; i < lines.Length; i++) {
                // Starting phases i/n spread the lines evenly over one cycle; with three lines
                // they are 0, 1/3 and 2/3.
                lines[i] = i / (float)lines.Length;
            }
        }
        public override void Update(Scene scene) {
            base.Update(scene);

            for (int i = 0; i < lines.Length; i++) {
                // Each phase falls by 1 over time_per_line seconds and wraps from 0 back to 1.
                lines[i] -= Engine.DeltaTime / time_per_line;
                if (lines[i] <= 0) lines[i] = 1;
            }
        }
        public override void Render(Scene scene) {
            base.Render(scene);

            for (int i = 0; i < lines.Length; i++) {
                // Phase 1 places the line at up at full opacity. Because SineIn flattens near 0, a
                // line slows as it approaches down and also fades to transparent there.
                float y = down + (up - down) * Ease.SineIn(lines[i]);
                Draw.Line(0, y, 320, y, Color.White * Ease.SineIn(lines[i]));
            }
        }
    }
}
