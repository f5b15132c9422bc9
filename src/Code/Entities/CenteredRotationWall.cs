/*
 * Draws a solid block twice: a faint pulsing box at its real collider, and an opaque copy that
 * circles around it at a set distance. The angle grows each frame by the speed in radians. Only
 * drawing moves; collision stays at the placed position, because the collider is shifted just for
 * the render and then put back.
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
    [CustomEntity("Ellavio_Motivation_CenteredRotationalWall")]
    public class CenteredRotationWall : Solid
    {
        Vector2 offset_direction;
        float distance;
        double speed;


        double counter;

        static int wave_offset = 0;
        SineWave wave;
        public CenteredRotationWall(EntityData data, Vector2 offset, EntityID id) : base(data.Position + offset, data.Width, data.Height, safe: true)
        {
            offset_direction = Vector2.UnitX;
            distance = data.Float("distance");
            // Turns per second become radians per second, so 0.5 gives π rad/s, one full circle
            // every 2 seconds.
            speed = 2 * Math.PI * data.Float("speed");

            // The static counter is shared by every wall, so each new wall starts its SineWave at
            // a different offset and the walls pulse out of step.
            wave_offset++;
            wave = new SineWave(0.5f, wave_offset);
            Add(wave);
            counter = 0;
        }

        public override void Update()
        {
            base.Update();
            counter += speed * Engine.DeltaTime;
            // The counter grows without limit; cos and sin repeat every 2π, so the orbit still
            // loops.
            offset_direction = new Vector2((float)Math.Cos(counter), (float)Math.Sin(counter));
        }

        public override void Render()
        {
            Draw.Rect(Collider, Color.Black * wave.Counter * 0.2f);
            Draw.HollowRect(Collider, Color.White * wave.Value * 0.2f);

            Vector2 offset = offset_direction * distance;


            // The collider is moved only for drawing; without the subtraction below, the hitbox
            // would drift to the orbit position for good.
            Collider.Position += offset;
            base.Render();
            Draw.Rect(Collider, Color.Black);
            Draw.HollowRect(Collider, Color.White);
            Collider.Position -= offset;
        }
    }
}
