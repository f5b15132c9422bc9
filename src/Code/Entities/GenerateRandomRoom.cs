using System;
using System.Linq;
using System.Web;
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
    [CustomEntity("Ellavio_Motivation_GenerateRandomRoom")]
    public class GenerateRandomRoom : Entity
    {
        /// <summary>
        /// Width in tiles of one path square; the path and its shifts are measured in these
        /// squares.
        /// </summary>
        static int squareunit_size = 3; // Be sure the map is a size of (square_size * k, square_size * k) in tiles.

        int room_width;
        int room_height;

        MTexture texture;
        PlayerCollider pc;

        public GenerateRandomRoom(EntityData data, Vector2 offset, EntityID id) : base(data.Position + offset)
        {
            texture = GFX.Game["objects/GenerateRandomRoom/Ellavio/Motivation/tile"];
            pc = new PlayerCollider(OnPlayer); // The player dies when in contact with.
            Add(pc);
        }

        private void OnPlayer(Player player)
        {
            // Kills the player, pushing away from this entity's center.
            player.Die((player.Center - Center).SafeNormalize(), false, true);
        }
        private void GenerateRoom(Level level)
        {
            //Base
            Random random = new Random(level.Session.DeathsInCurrentLevel); // One Random by level.
            // Indexed [x, y] in tiles; true is a solid tile.
            bool[,] Map = new bool[room_width, room_height]; // The map is created.

            int roomWidth_squares = room_width / squareunit_size; 
            // E.g. a room 40 tiles wide has 13 squares and a center square of 7.
            int pathCenter_x = roomWidth_squares / 2 + 1; // The middle.

            // Despite the name, this is a tile row. Filling starts here and moves upward one row
            // at a time until row Boundary, which is never filled.
            int roomHeight_squares = room_height - 6; // Start from bellow the top of the room.
            int Boundary = 12; // To prevent perfect parts where the player can't continue

            int pathCenterBoundary_left = 0;
            int pathCenterBoundary_right = 0;

            int randomMovement = 0;

            // Toggled at the start of each pass, so the first pass widens and passes then
            // alternate between widening and going straight.
            bool randomMovementMade = true; // True to WIDEN (0) pathCenter, False to STAY (1) still.

            // 0 : 1 : 0 = Safe path.
            // 0 : 1 : 1 = If not impossible, safe path. Except the room is dead.

            while (roomHeight_squares>Boundary)
            { 
                randomMovementMade = !randomMovementMade; // Just one.

                // The gap is 3 tiles wide, centered on the square's middle tile, e.g. center 7
                // leaves tiles 20 to 22 open.
                pathCenterBoundary_left = pathCenter_x * squareunit_size - 1; // Left border of the path.
                pathCenterBoundary_right = pathCenter_x * squareunit_size + 1; // Right border of the path.

                randomMovement = 0;

                if (randomMovementMade) // If random chanche is to widen.
                {
                    // A side offers a 2-square shift only if it stays clear of the room edge.
                    // Otherwise it offers 0 and the path may stay put.
                    int wideningPossibility_left = pathCenter_x - 2 <= 1 ? 0 : -2;
                    int wideningPossibility_right = roomWidth_squares - pathCenter_x - 1 <= 1 ? 0 : 2;

                    // Both must be respected, to make a safe path between an ennemy safe rgion.

                    randomMovement = Calc.Choose(random, wideningPossibility_left, wideningPossibility_right); // Chose an event.
                                                                                                                    // If it is to not to widen, the random will be 0.
                    pathCenterBoundary_left = (pathCenter_x + Math.Min(randomMovement, 0)) * squareunit_size - 1; // Common statistic to properly ennable the function.
                    pathCenterBoundary_right = (pathCenter_x + Math.Max(randomMovement, 0)) * squareunit_size + 1; // Same
                }

                for (int i = 0; i < squareunit_size; i++) // To create a wall of squareunit_size in length.
                {
                    // Stops the block early when it reaches row Boundary, so rows at and above it
                    // stay empty.
                    if (roomHeight_squares != Boundary) { // Creation of the safe zone and the ennemy zone.
                        for (int x = 0; x < room_width; x++)
                        {
                            // Everything outside the gap is solid.
                            Map[x, roomHeight_squares] = (pathCenterBoundary_left > x || x > pathCenterBoundary_right); // If pathCenter..Left -> It is empty (false).
                                                                                                                        // From 0 to pathCenterB..L -> Wall Zone. // If from pathCenter..L -> It is empty.
                                                                                                                        // From pathC..R to height -> Ennemy zone. // If pathCenter..Right -> It is empty.
                                                                                                                        // By doing this, it creates 2 zones. You can reverse it.
                        }
                        roomHeight_squares--;

                    }


                }

                // The center moves only after the block is written, so the next block's gap starts
                // at the far end of this widened one and the path stays connected.
                pathCenter_x += randomMovement;


            }

            VirtualMap<bool> map = new VirtualMap<bool>(Map, false); // Because the built-in method Grid in the Entity class use a VirtualMap<bool> as the parametter of the constructor.
            // Each bool becomes one 8x8 tile, placed relative to this entity's position.
            Collider = new Grid(8f, 8f, map); // You have to use a Grid, because constructors with arguments other than grids are protected (them not being set as public).
            
        }

        public override void Added(Scene scene)
        {
            base.Added(scene); 

            // The function uses only a Level class instance.
            Level level = scene as Level;
            // The map can be resized. This is to get the new room size in guui size increment.
            room_width = (int)(level.Bounds.Width / 8f);
            room_height = (int)(level.Bounds.Height / 8f) - 4;

            GenerateRoom(level); // I have separated the functs for the understood of what they do.

        }

        public override void Render()
        {
            base.Render();
            
            Hitbox room = new Hitbox((int)SceneAs<Level>().Camera.position.X, (int)SceneAs<Level>().Camera.position.Y, 320f, 180f); // Get camera to NOT render the whole room (as unoptimized).
            for (int w = 0; w < room_width; w++) 
            {
                for (int h = 0; h < room_height; h++)
                {
                    Rectangle square = new Rectangle((int)(Position.X + w * 8), (int)(Position.Y + h * 8), 8, 8);
                    // Draws the tile texture on each 8x8 square that overlaps a solid grid cell.
                    if (CollideRect(square))
                    {
                        texture.Draw(new Vector2(square.X, square.Y)); // Each bool correspond to a FALSE in terms of pixel.
                    }
                }
            }
            
        }
    }
}
