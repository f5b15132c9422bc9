/*
 * Draws a dialog string, looked up by id, with a black outline at a fixed point on the SubHUD
 * layer, at a set scale.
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
    [CustomEntity("Ellavio_Motivation_FollowingText")]
    public class FollowingText : Entity
    {
        public Vector2 scale;
        public string dialog_id;

        /// <summary>
        /// The position is taken from screen_x and screen_y rather than from the placed room
        /// position.
        /// </summary>
        public FollowingText(EntityData data, Vector2 offset, EntityID id) : base(new Vector2(data.Int("screen_x", 0), data.Int("screen_y", 0)))
        {
            AddTag(TagsExt.SubHUD);

            scale = Vector2.One * data.Float("scale");
            dialog_id = data.Attr("dialog", "");
        }

        public override void Render()
        {
            base.Render();

            // The dialog text is fetched again each frame; the outline is black and the text
            // white.
            ActiveFont.DrawEdgeOutline(Dialog.Clean(dialog_id, null), Position, Vector2.Zero, Vector2.One * scale, Color.Black, 0f, Color.White, 1f, Color.White);
        }
    }
}
