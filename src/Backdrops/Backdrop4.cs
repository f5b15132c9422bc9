/*
 * Draws a fan of white spokes from the point (160 + x_offset, 90) that rotates at speed degrees
 * per second.
 */
using System;
using Celeste;
using Celeste.Mod.Backdrops;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.Motivation.Backdrops {
    [CustomBackdrop("Ellavio_Motivation_Backdrop4")]
    public class Backdrop4 : Backdrop {
        private float alpha;
        private int lines;
        private float direction_offset;
        private float speed;
        private float x_offset;
        public Backdrop4(BinaryPacker.Element element) {
            alpha = 1f;
            lines = element.AttrInt("lines", 0);
            direction_offset = 0;
            speed = element.AttrFloat("speed", 0);
            x_offset = element.AttrFloat("x_offset", 0);
        }
        public override void Update(Scene scene) {
            base.Update(scene);

            // The rotation is kept in degrees and keeps accumulating; Render converts it to
            // radians each frame.
            direction_offset += speed * Engine.DeltaTime;
        }
        public override void Render(Scene scene) {
            base.Render(scene);

            for (int i = 0; i < lines; i++) {
                // Spoke i sits at 360 / lines * (i + 1) degrees plus the rotation. 360 / lines is
                // integer division, so six lines step by 60 degrees while seven lines step by 51.
                float radian = (float)((360 / lines * (i + 1) + direction_offset) * (Math.PI / 180));
                Draw.LineAngle(new Vector2(160 + x_offset, 90), radian, 1110, Color.White * alpha);
            }
        }
    }
}
