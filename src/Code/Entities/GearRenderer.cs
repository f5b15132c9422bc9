/*
 * Keeps one animated sprite for each (variant, size) pair, shared by every gear with those values.
 * It advances each sprite once per frame and draws it on demand at the caller's position, rotation
 * and alpha. Its constructor publishes the single Instance, and the Persistent tag keeps it across
 * scene changes.
 */
using System.Collections.Generic;
using System.Linq;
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
    [Tracked(true)]
    public class GearRenderer : Entity
    {
        /// <summary>
        /// The key includes a float size, so gears share a sprite only when their scales match
        /// exactly.
        /// </summary>
        Dictionary<(int variant, float size), Sprite> sprites;
        public static GearRenderer Instance { get; set; }

        public GearRenderer()
        {
            sprites = new Dictionary<(int variant, float size), Sprite>();
            AddTag(Tags.Persistent);
            Instance = this;
        }

        public void RegisterSprite(int variant, float size) {

            // Repeated registrations are ignored, so gears of the same kind share one animation
            // frame.
            if (!sprites.ContainsKey((variant, size)))
            {
                Sprite sprite = GFX.SpriteBank.Create("Ellavio_Motivation_Gear");
                
                sprite.Scale = Vector2.One * size;
                // The animation name is "variant" plus the number, for example 2 → "variant2".
                sprite.Play("variant"+variant, false, false);
                sprites.Add((variant, size), sprite);
            }
        }

        public override void Update()
        {
            base.Update();
            // A copy of the values is iterated, so the dictionary can change during the loop.
            foreach (Sprite s in sprites.Values.ToArray())
            {
                s.Update();
            }
        }
        public void RenderGear(int variant, float size, float alpha, float rotation, Vector2 position)
        {
            // The pair must have been registered first; otherwise GetValueOrDefault yields null.
            Sprite spr = sprites.GetValueOrDefault((variant, size));
            // Because the sprite is shared, colour, rotation and position are set before every
            // draw, and each gear overrides the last.
            spr.Color = Color.White * alpha;
            spr.Rotation = rotation;
            spr.Position = position;
            spr.Render();
        } 
    }
}
