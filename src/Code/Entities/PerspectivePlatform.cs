/*
 * A solid that draws a wireframe box to fake depth. Each front corner is averaged with the centre
 * of the camera view to get a back corner, so the back face slides as the camera moves. Each of
 * the twelve lines (four back, four sides, four front) is switched on by its own option. When a
 * non-empty flag is set, the platform stops colliding in Update and is not drawn.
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
    [CustomEntity("Ellavio_Motivation_PerspectivePlatform")]
    [Tracked(true)]
    public class PerspectivePlateform : Solid
    {
        /// <summary>
        /// Back lines join the back corners, side lines join a front corner to its back corner, and
        /// front lines trace the collider itself.
        /// </summary>
        bool render_backtop;
        bool render_backbottom;
        bool render_backleft;
        bool render_backright;
        bool render_sidetopleft;
        bool render_sidetopright;
        bool render_sidebottomleft;
        bool render_sidebottomright;
        bool render_fronttop;
        bool render_frontbottom;
        bool render_frontleft;
        bool render_frontright;
        string flag;
        public PerspectivePlateform(EntityData data, Vector2 offset, EntityID id) : base(data.Position + offset, data.Width, data.Height, safe: true)
        {
            // The very large depth draws the platform behind almost everything else.
            Depth = 999999999;

            render_backtop = data.Bool("render_backtop", false);
            render_backbottom = data.Bool("render_backbottom", false);
            render_backleft = data.Bool("render_backleft", false);
            render_backright = data.Bool("render_backright", false);
            render_sidetopleft = data.Bool("render_sidetopleft", false);
            render_sidetopright = data.Bool("render_sidetopright", false);
            render_sidebottomleft = data.Bool("render_sidebottomleft", false);
            render_sidebottomright = data.Bool("render_sidebottomright", false);
            render_fronttop = data.Bool("render_fronttop", false);
            render_frontbottom = data.Bool("render_frontbottom", false);
            render_frontleft = data.Bool("render_frontleft", false);
            render_frontright = data.Bool("render_frontright", false);
            
            flag = data.Attr("flag", "");
 

        }
        public override void Update()
        {
            base.Update();
            // With an empty flag the platform is always solid; otherwise collision follows the
            // flag, checked each frame.
            if (flag != "")
            {
                Collidable = !SceneAs<Level>().Session.GetFlag(flag);
            }
        }
        public override void Render()
        {
            base.Render();
            // Drawing is hidden under the same condition that turns collision off.
            if (flag != "" && SceneAs<Level>().Session.GetFlag(flag))
                return;

            float divider = 2f;

            Camera camera = SceneAs<Level>().Camera;
            // Centre of a 320×180 view, measured from the camera's top-left corner.
            Vector2 center = camera.Position + new Vector2(320 / 2, 180 / 2);


            // Each back corner is the midpoint of a front corner and the view centre. Example:
            // camera at (0,0), so the centre is (160,90); a top-left corner at (100,50) gives the
            // back corner (130,70).
            Vector2 vertex_topleft = new Vector2(this.TopLeft.X + center.X, TopLeft.Y + center.Y) / divider;
            Vector2 vertex_topright = new Vector2(this.TopRight.X + center.X, TopRight.Y + center.Y) / divider;
            Vector2 vertex_bottomleft = new Vector2(BottomLeft.X + center.X, BottomLeft.Y + center.Y) / divider;
            Vector2 vertex_bottomright = new Vector2(BottomRight.X + center.X, BottomRight.Y + center.Y) / divider;

            

            // Back and side lines use 30% white and are drawn first, so the full-white front lines
            // end up on top.
            Color backcolor = Color.White * 0.3f;

            if(render_backtop)
                Draw.Line(vertex_topleft, vertex_topright, backcolor);

            if (render_backright)
                Draw.Line(vertex_topright, vertex_bottomright, backcolor);

            if (render_backbottom)
                Draw.Line(vertex_bottomright, vertex_bottomleft, backcolor);

            if (render_backleft)
                Draw.Line(vertex_bottomleft, vertex_topleft, backcolor);


            if (render_sidetopleft)
                Draw.Line(TopLeft, vertex_topleft, backcolor);

            if (render_sidetopright)
                Draw.Line(TopRight, vertex_topright, backcolor);

            if (render_sidebottomleft)
                Draw.Line(BottomLeft, vertex_bottomleft, backcolor);

            if (render_sidebottomright)
                Draw.Line(BottomRight, vertex_bottomright, backcolor);

            if (render_fronttop)
                Draw.Line(TopLeft, TopRight, Color.White);

            if (render_frontright)
                Draw.Line(TopRight, BottomRight, Color.White);

            if (render_frontbottom)
                Draw.Line(BottomRight, BottomLeft, Color.White);

            if (render_frontleft)
                Draw.Line(BottomLeft, TopLeft, Color.White);

        }
    }
}
