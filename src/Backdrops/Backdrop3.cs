/*
 * Draws a grid of faint white lines whose rows and columns drift back and forth. The constructor
 * lays out the lines line_space apart across the engine size. Update moves each line by a speed
 * taken from a shared SineWave, phase-shifted by the line's index, and wraps it around the screen.
 * Render draws each stored position as a full-width or full-height line at 40% opacity.
 */
using System;
using System.Collections.Generic;
using Celeste;
using Celeste.Mod.Backdrops;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.Motivation.Backdrops {
    [CustomBackdrop("Ellavio_Motivation_Backdrop3")]
    public class Backdrop3 : Backdrop {
        /// <summary>
        /// Y positions of the horizontal lines; they are moved by speed_horizontal. linesVertical
        /// holds the x positions of the columns.
        /// </summary>
        private List<float> linesHorizontal;
        private List<float> linesVertical;
        private int space_in_between;

        private SineWave speed_horizontal;
        private float speed_horizontal_range;
        private float speed_horizontal_offset;
        private SineWave speed_vertical;
        private float speed_vertical_range;
        private float speed_vertical_offset;
        private float alpha;

        public Backdrop3(BinaryPacker.Element element) {
            alpha = 0.4f;
            space_in_between = element.AttrInt("line_space", 0);

            // The attribute is inverted before it reaches SineWave, so a larger value makes the
            // oscillation slower.
            speed_horizontal = new SineWave(1f / element.AttrFloat("speed_horizontal_frequency", 0));
            // Update adds this range times the wave value once per call without DeltaTime.
            // Dividing by 60 therefore makes the attribute the distance covered over 60 updates at
            // the wave's peak.
            speed_horizontal_range = element.AttrFloat("speed_horizontal_range", 0) / 60;
            speed_horizontal_offset = element.AttrFloat("speed_horizontal_offset", 0);

            speed_vertical = new SineWave(1f / element.AttrFloat("speed_vertical_frequency", 0));
            speed_vertical_range = element.AttrFloat("speed_vertical_range", 0) / 60;
            speed_vertical_offset = element.AttrFloat("speed_vertical_offset", 0);

            linesHorizontal = new List<float>();
            // Integer division gives floor(Height / line_space) rows; a height of 180 with
            // line_space 40 gives four lines at 0, 40, 80 and 120.
            for (int i = 0; i < Engine.Height / space_in_between; i++) {
                linesHorizontal.Add(space_in_between * i);
            }

            linesVertical = new List<float>();
            for (int x = 0; x < Engine.Width / space_in_between; x++) {
                linesVertical.Add(space_in_between * x);
            }
        }
        public override void Update(Scene scene) {
            base.Update(scene);
            speed_horizontal.Update();
            speed_vertical.Update();

            for (int i = 0; i < linesHorizontal.Count; i++) {
                // Shifting the wave phase by offset times the index gives neighbouring lines
                // different speeds, so the grid ripples instead of sliding as one block. With
                // offset 0, all rows share one speed.
                float speed = speed_horizontal_range * speed_horizontal.ValueOffset(speed_horizontal_offset * i);
                linesHorizontal[i] += speed;
                // Wrapping only in the direction of travel brings a line that leaves one edge back
                // in from the opposite edge. With a height of 180, a line at 182 moving toward
                // larger y becomes 2.
                if (linesHorizontal[i] >= Engine.Height && Math.Sign(speed) > 0) {
                    linesHorizontal[i] -= Engine.Height;
                }
                if (linesHorizontal[i] < 0 && Math.Sign(speed) < 0) {
                    linesHorizontal[i] += Engine.Height;
                }
            }
            for (int i = 0; i < linesVertical.Count; i++) {
                float speed = speed_vertical_range * speed_vertical.ValueOffset(speed_vertical_offset * i);
                linesVertical[i] += speed;
                // Columns wrap across the width by the same rule the rows follow across the
                // height.
                if (linesVertical[i] >= Engine.Width && Math.Sign(speed) > 0) {
                    linesVertical[i] -= Engine.Width;
                }
                if (linesVertical[i] < 0 && Math.Sign(speed) < 0) {
                    linesVertical[i] += Engine.Width;
                }
            }
        }
        public override void Render(Scene scene) {
            base.Render(scene);

            for (int i = 0; i < linesHorizontal.Count; i++) {
                Draw.Line(new Vector2(0, linesHorizontal[i]), new Vector2(Engine.Width, linesHorizontal[i]), Color.White * alpha);
            }

            for (int i = 0; i < linesVertical.Count; i++) {
                Draw.Line(new Vector2(linesVertical[i], 0), new Vector2(linesVertical[i], Engine.Height), Color.White * alpha);
            }
        }
    }
}
