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
            base.Components.Render();
            Camera camera = SceneAs<Level>().Camera;
            if (Right >= camera.Left && Left <= camera.Right && Bottom >= camera.Top && Top <= camera.Bottom)
            {
                Draw.Rect(shake.X + base.X, shake.Y + base.Y, base.Width, base.Height, playerHasDreamDash ? activeBackColor : disabledBackColor);
                if (whiteFill > 0f)
                {
                    Draw.Rect(base.X + shake.X, base.Y + shake.Y, base.Width, base.Height * whiteHeight, Color.White * whiteFill);
                }

                base.WobbleLine(shake + new Vector2(base.X, base.Y), shake + new Vector2(base.X + base.Width, base.Y), 0f);
                base.WobbleLine(shake + new Vector2(base.X + base.Width, base.Y), shake + new Vector2(base.X + base.Width, base.Y + base.Height), 0.7f);
                base.WobbleLine(shake + new Vector2(base.X + base.Width, base.Y + base.Height), shake + new Vector2(base.X, base.Y + base.Height), 1.5f);
                base.WobbleLine(shake + new Vector2(base.X, base.Y + base.Height), shake + new Vector2(base.X, base.Y), 2.5f);
                Draw.Rect(shake + new Vector2(base.X, base.Y), 2f, 2f, playerHasDreamDash ? activeLineColor : disabledLineColor);
                Draw.Rect(shake + new Vector2(base.X + base.Width - 2f, base.Y), 2f, 2f, playerHasDreamDash ? activeLineColor : disabledLineColor);
                Draw.Rect(shake + new Vector2(base.X, base.Y + base.Height - 2f), 2f, 2f, playerHasDreamDash ? activeLineColor : disabledLineColor);
                Draw.Rect(shake + new Vector2(base.X + base.Width - 2f, base.Y + base.Height - 2f), 2f, 2f, playerHasDreamDash ? activeLineColor : disabledLineColor);
            }
        }
    }
}
