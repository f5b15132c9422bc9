/*
 * Renders a dream block by hand with no particle layer. It first draws the components, then does
 * the rest only when the block overlaps the camera view: the fill, an optional white overlay, four
 * wobbling edges and four corner squares, each shifted by the shake vector. Tracking it as
 * DreamBlock lets lookups for dream blocks find it as well.
 */
using Microsoft.Xna.Framework;
using Monocle;
using MonoMod.Cil;
using Celeste;
using Mono.Cecil.Cil;
using MonoMod.RuntimeDetour.HookGen;
using MonoMod.Utils;
using MonoMod;
using Celeste.Mod;
using Celeste.Mod.Entities;
namespace Celeste.Mod.Motivation.Entities
{
    [CustomEntity("Ellavio_Motivation_DreamBlockNoParticles")]
    [TrackedAs(typeof(DreamBlock))]
    public class DreamBlockNoParticles : DreamBlock
    {
        public DreamBlockNoParticles(EntityData data, Vector2 offset) : base(data, offset)
        {

        }

        public override void Render()
        {
            Components.Render();
            Camera camera = SceneAs<Level>().Camera;
            // Culling test on bounding boxes: drawing is skipped only when the block lies fully
            // outside the camera, and an edge that just touches still counts as visible.
            if (Right >= camera.Left && Left <= camera.Right && Bottom >= camera.Top && Top <= camera.Bottom)
            {
                // The fill colour switches between the active and disabled colours depending on
                // whether the player has the dream dash.
                Draw.Rect(shake.X + X, shake.Y + Y, Width, Height, playerHasDreamDash ? activeBackColor : disabledBackColor);
                if (whiteFill > 0f)
                {
                    // The white overlay covers only the top whiteHeight fraction of the height, so
                    // 0.5 fills the upper half.
                    Draw.Rect(X + shake.X, Y + shake.Y, Width, Height * whiteHeight, Color.White * whiteFill);
                }

                // Edges are drawn clockwise from the top-left corner, each given its own third
                // argument (0, 0.7, 1.5, 2.5).
                WobbleLine(shake + new Vector2(X, Y), shake + new Vector2(X + Width, Y), 0f);
                WobbleLine(shake + new Vector2(X + Width, Y), shake + new Vector2(X + Width, Y + Height), 0.7f);
                WobbleLine(shake + new Vector2(X + Width, Y + Height), shake + new Vector2(X, Y + Height), 1.5f);
                WobbleLine(shake + new Vector2(X, Y + Height), shake + new Vector2(X, Y), 2.5f);
                // 2×2 squares in the line colour mark each corner, inset by 2 pixels so they stay
                // inside the bounds.
                Draw.Rect(shake + new Vector2(X, Y), 2f, 2f, playerHasDreamDash ? activeLineColor : disabledLineColor);
                Draw.Rect(shake + new Vector2(X + Width - 2f, Y), 2f, 2f, playerHasDreamDash ? activeLineColor : disabledLineColor);
                Draw.Rect(shake + new Vector2(X, Y + Height - 2f), 2f, 2f, playerHasDreamDash ? activeLineColor : disabledLineColor);
                Draw.Rect(shake + new Vector2(X + Width - 2f, Y + Height - 2f), 2f, 2f, playerHasDreamDash ? activeLineColor : disabledLineColor);
            }
        }
    }
}
