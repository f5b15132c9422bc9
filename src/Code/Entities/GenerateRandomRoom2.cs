/*
 * A deadly block of 8-pixel tiles fills the placed rectangle except for a two-row gap. The gap row
 * comes from a Random seeded with the death count in the current level, so it moves after each
 * death and stays the same for the same count. Touching the player kills them. The grid is built
 * in Added, and Render draws the texture on each filled cell.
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
    [CustomEntity("Ellavio_Motivation_GenerateRandomRoom2")]
    public class GenerateRandomRoom2 : Entity
    {
        MTexture texture;
        float width;
        float height;
        PlayerCollider pc;

        public GenerateRandomRoom2(EntityData data, Vector2 offset, EntityID id) : base(data.Position + offset)
        {
            texture = GFX.Game["objects/GenerateRandomRoom/Ellavio/Motivation/tile"];
            width = data.Width;
            height = data.Height;
            pc = new PlayerCollider(OnPlayer);
            Add(pc);
        }
        private void OnPlayer(Player player)
        {
            // The player is knocked in the direction away from the block's centre.
            player.Die((player.Center - Center).SafeNormalize(), false, true);
        }
        private void GenerateRoom(Level level)
        {
            // The array is allocated at pixel size, but only the first width/8 by height/8 cells
            // are set; the rest stay false, which means empty.
            bool[,] Map = new bool[(int)width, (int)height];
            Random random = new Random(level.Session.DeathsInCurrentLevel);
            // Example: a 64-pixel height gives 8 rows; if 3 is picked, rows 3 and 4 are left open
            // as the gap.
            int wall_height = Calc.Range(random, 0, (int)(height/8f)-1);
            for (int h = 0; h < (int)(height / 8f);h++)
            {
                if (h == wall_height||h== wall_height+1)
                    continue;

                for (int x = 0; x < (int)(width / 8f); x++)
                {
                    Map[x,h] = true;
                }

            }
            VirtualMap<bool> map = new VirtualMap<bool>(Map, false);
            // Each cell becomes an 8×8 tile of the grid collider, which starts at the entity
            // position.
            Collider = new Grid(8f, 8f, map);

            
        }

        public override void Added(Scene scene)
        {
            base.Added(scene);
            Level level = scene as Level;
            GenerateRoom(level);
        }
        public override void Render()
        {
            base.Render();
            
            Hitbox room = new Hitbox((int)SceneAs<Level>().Camera.position.X, (int)SceneAs<Level>().Camera.position.Y, 320f, 180f);
            for (int w = 0; w < width / 8f; w++)
            {
                for (int h = 0; h < height / 8f; h++)
                {
                    Rectangle square = new Rectangle((int)(Position.X + w * 8), (int)(Position.Y + h * 8), 8, 8);
                    // Each 8×8 square is tested against the grid, so the texture is drawn only on
                    // filled cells.
                    if (CollideRect(square))
                    {
                        texture.Draw(new Vector2(square.X, square.Y));
                    }
                }
            }
        }
    }
}
