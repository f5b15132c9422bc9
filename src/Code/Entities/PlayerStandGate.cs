/*
 * A solid gate linked by link_id to PlayerStandZone pads. Each frame it is solid only if some pad
 * with the same id is idle (not stood on), and passable otherwise. While solid, it kills any
 * player overlapping it. Render fades it to 20% opacity when passable.
 */
using System.Collections.Generic;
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
    [CustomEntity("Ellavio_Motivation_PlayerStandGate")]
    public class PlayerStandGate : Solid
    {
        public int linkid;
        public MTexture sign;
        public PlayerStandGate(EntityData data, Vector2 offset) : base(data.Position + offset, data.Width, data.Height, safe: true)
        {
            linkid = data.Int("link_id", 0);
            sign = GFX.Game["objects/playerStandGate/Ellavio/Motivation/playerStandGate_icon"];
        }
        public override void Update()
        {
            base.Update();

            // The kill check uses the Collidable value from the previous frame, before it is
            // worked out again below. So a gate that turns solid now only kills on the next frame.
            if (Collidable)
            {
                List<Entity> players = SceneAs<Level>().Tracker.GetEntities<Player>();
                // The player dies with no knockback direction.
                players.ForEach(player => { if (player.CollideCheck(this)) { ((Player)player).Die(Vector2.Zero, false, true); } });
            }

            
            List<Entity> entities = SceneAs<Level>().Tracker.GetEntities<PlayerStandZone>();
            bool correctState = false;

            // Any single idle pad with a matching id makes the gate solid, so every linked pad
            // must be stood on to open it. Example: two pads with id 1 and the player on one → the
            // gate is solid.
            entities.ForEach(zone => {
                PlayerStandZone pszone = (PlayerStandZone)zone;
                if(pszone.linkid == linkid)
                {
                    if(!pszone.state)
                    {
                        Collidable = true;
                        correctState = true;
                        
                    }
                }
            });

            // If no pad carries this id, the gate stays open.
            if(!correctState)
            {
                Collidable = false;
            }
        }

        public override void Render()
        {
            base.Render();

            float alpha = Collidable ? 1f : 0.2f;

            Draw.Rect(Collider, Color.Black * alpha);
            Draw.HollowRect(Collider, Color.White * alpha);

            sign.DrawCentered(Center, Color.White * alpha);
        }
    }
}
