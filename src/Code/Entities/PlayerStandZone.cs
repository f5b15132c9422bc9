/*
 * A small solid pad whose public state is true while the tracked player stands on it;
 * PlayerStandGate reads that state through the Tracker. It draws an active or idle texture to
 * match.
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
using Celeste.Mod.Helpers;
namespace Celeste.Mod.Motivation.Entities
{
    [Tracked(false)]
    [CustomEntity("Ellavio_Motivation_PlayerStandZone")]
    public class PlayerStandZone : Solid
    {
        public bool state;
        public float alpha;
        public int linkid;
        /// <summary>
        /// The textures are static, so they are shared and reassigned by each constructor.
        /// </summary>
        static MTexture idle;
        static MTexture active;
        public PlayerStandZone(EntityData data, Vector2 offset) : base(data.Position + offset, data.Width, data.Height, safe: true)
        {
            // The placed size is replaced with a fixed 14×10 hitbox at the entity position.
            Collider = new Hitbox(14, 10, 0, 0);
            alpha = 1f;
            state = false;
            linkid = data.Int("link_id", 0);
            
            idle = GFX.Game["objects/playerStandZone/Ellavio/Motivation/playerStandZone_idle"];
            active = GFX.Game["objects/playerStandZone/Ellavio/Motivation/playerStandZone_active"];
        }

        public bool IsPlayerRiding(Player player)
        {
            // This is true when the player, moved one pixel down, would overlap the pad, which
            // holds while standing on top of it.
            return player.CollideCheck(this, player.Position + Vector2.UnitY);
        }

        public override void Update()
        {
            base.Update();

            Player player = SceneAs<Level>().Tracker.GetEntity<Player>();
            // With no player in the scene, state keeps its last value.
            if(player != null)
            {
                state = IsPlayerRiding(player);
            }

        }

        public override void Render()
        {
            base.Render();

            if (state)
            {
                active.Draw(TopLeft);
            }
            else
                idle.Draw(TopLeft);

        }
    }
}
