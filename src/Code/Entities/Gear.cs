/*
 * A decorative actor that spins and hands its drawing to a shared GearRenderer. When added, it
 * creates the renderer if none exists and registers its (variant, scale) sprite. Update advances
 * the rotation by speed times frame time. Render passes variant, scale, alpha, rotation and centre
 * to the renderer.
 */
using System;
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
    [CustomEntity("Ellavio_Motivation_Gear")]
    public class Gear : Actor
    {
        public float rotation;

        public float rotation_speed;
        public int variant;

        public float scale;
        public float alpha;

        public Gear(EntityData data, Vector2 offset, EntityID id) : base(data.Position + offset)
        {
            Depth = data.Int("gear_depth");

            rotation = 0f;
            // Turns per second become radians per second, so 1 gives 2π.
            rotation_speed = (float)(data.Float("rotation_speed") * 2 * Math.PI);

            variant = data.Int("variant");
            scale = data.Float("scale");

            alpha = data.Float("alpha");
        }

        public override void Added(Scene scene)
        {
            base.Added(scene);
            // Only the first gear creates the renderer; its constructor sets Instance at once, so
            // the RegisterSprite call below works even if scene.Add is deferred.
            if (GearRenderer.Instance == null)
            {
                GearRenderer renderer = new GearRenderer();
                scene.Add(renderer);
            }

            GearRenderer.Instance.RegisterSprite(variant, scale);
        }

        public override void Update()
        {
            base.Update();

            rotation += rotation_speed * Engine.DeltaTime;
            if(rotation >= 360f)
            {
                rotation = 0f;
            }
        }

        public override void Render()
        {
            base.Render();

            // This relies on Added having registered this (variant, scale) pair first.
            GearRenderer.Instance.RenderGear(variant, scale, alpha, rotation, Center);
            
        }
    }
    
}
