// Stand-in for Monocle, the engine of Celeste, which can't be had here: only the members that the mod
// calls, doing plain work so that its code runs. Nothing is drawn: every draw is recorded as a text line
// in Draw.Recorded.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Celeste.Mod;
using Microsoft.Xna.Framework;

namespace Monocle
{
    public static class Engine
    {
        /// <summary>
        /// Fixed at a sixtieth of a second, whereas Monocle's DeltaTime follows the real frame time
        /// and the time rate.
        /// </summary>
        public static float DeltaTime => 1f / 60f;
        public static int Width => 320;
        public static int Height => 180;
    }

    public static class Tags
    {
        public static readonly int Persistent = 1;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TrackedAttribute : Attribute
    {
        /// <summary>
        /// The attribute has no effect here, because this stub's Tracker finds entities of any
        /// type.
        /// </summary>
        public TrackedAttribute(bool inherited = false) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TrackedAsAttribute : Attribute
    {
        public TrackedAsAttribute(Type trackedAs) { }
    }

    public class Scene
    {
        public readonly List<Entity> Entities = new();
        public Tracker Tracker { get; }

        public Scene()
        {
            Tracker = new Tracker(this);
        }

        /// <summary>
        /// Adds the entity and calls Added at once, while Monocle queues additions until the
        /// scene's lists update. Awake is not called from here.
        /// </summary>
        public void Add(Entity entity)
        {
            Entities.Add(entity);
            entity.Added(this);
        }

        /// <summary>
        /// Removal also happens at once here rather than at the next list update.
        /// </summary>
        public void Remove(Entity entity)
        {
            if (Entities.Remove(entity))
                entity.Removed(this);
        }

        public virtual void Update()
        {
            foreach (Entity entity in Entities.ToArray())
                if (entity.Scene == this && entity.Active)
                    entity.Update();
        }

        public virtual void Render()
        {
            foreach (Entity entity in Entities.OrderByDescending(e => e.Depth).ToArray())
                if (entity.Visible)
                    entity.Render();
        }
    }

    public class Tracker
    {
        private readonly Scene scene;

        public Tracker(Scene scene)
        {
            this.scene = scene;
        }

        /// <summary>
        /// Scans the scene's entities on each call, so it works for types without [Tracked], unlike
        /// Monocle's Tracker, which keeps lists only for tracked types.
        /// </summary>
        public T GetEntity<T>() where T : Entity => scene.Entities.OfType<T>().FirstOrDefault();

        public List<Entity> GetEntities<T>() where T : Entity => scene.Entities.Where(e => e is T).ToList();
    }

    public class ComponentList : List<Component>
    {
        public void Update()
        {
            foreach (Component component in ToArray())
                if (component.Entity != null && component.Active)
                    component.Update();
        }

        public void Render()
        {
            foreach (Component component in ToArray())
                if (component.Visible)
                    component.Render();
        }
    }

    public class Entity
    {
        public Vector2 Position;
        public bool Active = true;
        public bool Visible = true;
        public bool Collidable = true;
        public int Depth;
        public int Tag;
        public Scene Scene { get; private set; }
        public ComponentList Components { get; } = new();
        private Collider collider;

        public Entity(Vector2 position)
        {
            Position = position;
        }

        public Entity() : this(Vector2.Zero) { }

        public Collider Collider
        {
            get => collider;
            set
            {
                collider = value;
                if (value != null)
                    value.Entity = this;
            }
        }

        public float X { get => Position.X; set => Position.X = value; }
        public float Y { get => Position.Y; set => Position.Y = value; }
        public float Width => Collider?.Width ?? 0;
        public float Height => Collider?.Height ?? 0;
        public float Left { get => X + (Collider?.Position.X ?? 0); set => X = value - (Collider?.Position.X ?? 0); }
        public float Top { get => Y + (Collider?.Position.Y ?? 0); set => Y = value - (Collider?.Position.Y ?? 0); }
        public float Right { get => Left + Width; set => Left = value - Width; }
        public float Bottom { get => Top + Height; set => Top = value - Height; }
        public Vector2 Center => new(Left + Width / 2, Top + Height / 2);
        public float CenterY => Center.Y;
        public Vector2 TopLeft => new(Left, Top);
        public Vector2 TopRight => new(Right, Top);
        public Vector2 BottomLeft => new(Left, Bottom);
        public Vector2 BottomRight => new(Right, Bottom);

        public virtual void Added(Scene scene) => Scene = scene;
        public virtual void Awake(Scene scene) { }
        public virtual void Removed(Scene scene) => Scene = null;
        public virtual void Update() => Components.Update();
        public virtual void Render() => Components.Render();

        public void RemoveSelf() => Scene?.Remove(this);
        public T SceneAs<T>() where T : Scene => Scene as T;
        public void AddTag(int tag) => Tag |= tag;
        public void RemoveTag(int tag) => Tag &= ~tag;
        public bool TagCheck(int tag) => (Tag & tag) != 0;

        public void Add(Component component)
        {
            Components.Add(component);
            component.Entity = this;
        }

        public void Remove(Component component)
        {
            if (Components.Remove(component))
                component.Entity = null;
        }

        public T Get<T>() where T : Component => Components.OfType<T>().FirstOrDefault();

        public bool CollideCheck(Entity other) =>
            other != this && other.Collidable && Collider != null && other.Collider != null
            && other.Collider.Collide(Left, Top, Width, Height) && Collider.Collide(other.Left, other.Top, other.Width, other.Height);

        public bool CollideCheck(Entity other, Vector2 at)
        {
            Vector2 was = Position;
            Position = at;
            bool hit = CollideCheck(other);
            Position = was;
            return hit;
        }

        public bool CollideRect(Rectangle rect) => Collider != null && Collider.Collide(rect.X, rect.Y, rect.Width, rect.Height);

        public T CollideFirst<T>() where T : Entity => Scene?.Entities.OfType<T>().FirstOrDefault(e => CollideCheck(e));
    }

    public class Component
    {
        public bool Active;
        public bool Visible;
        public Entity Entity { get; internal set; }
        public Scene Scene => Entity?.Scene;

        public Component(bool active, bool visible)
        {
            Active = active;
            Visible = visible;
        }

        public virtual void Update() { }
        public virtual void Render() { }
        public void RemoveSelf() => Entity?.Remove(this);
        public T SceneAs<T>() where T : Scene => Scene as T;
    }

    public class Coroutine : Component
    {
        private readonly IEnumerator routine;
        private float wait;

        public Coroutine(IEnumerator routine) : base(true, false)
        {
            this.routine = routine;
        }

        /// <summary>
        /// Only float yields make the routine wait here. A yielded IEnumerator is not run as a
        /// nested routine, unlike Monocle's Coroutine.
        /// </summary>
        public override void Update()
        {
            wait -= Engine.DeltaTime;
            if (wait > 0)
                return;
            if (!routine.MoveNext())
                Active = false;
            else if (routine.Current is float seconds)
                wait = seconds;
        }
    }

    public class SineWave : Component
    {
        public float Frequency;
        public float Counter;

        public SineWave(float frequency, float offset = 0) : base(true, false)
        {
            Frequency = frequency;
            Counter = offset;
        }

        public float Value => (float)Math.Sin(Counter);
        public float ValueOffset(float offset) => (float)Math.Sin(Counter + offset);

        public override void Update()
        {
            Counter = (Counter + MathHelper.TwoPi * Frequency * Engine.DeltaTime) % MathHelper.TwoPi;
        }
    }

    public abstract class Collider
    {
        public Entity Entity;
        public Vector2 Position;
        public abstract float Width { get; }
        public abstract float Height { get; }
        public Vector2 Center => Position + new Vector2(Width, Height) / 2;
        public float AbsoluteLeft => (Entity?.X ?? 0) + Position.X;
        public float AbsoluteTop => (Entity?.Y ?? 0) + Position.Y;

        // Whether the collider overlaps the given rectangle, in scene coordinates.
        public abstract bool Collide(float x, float y, float width, float height);
    }

    public class Hitbox : Collider
    {
        private readonly float width, height;

        public Hitbox(float width, float height, float x = 0, float y = 0)
        {
            this.width = width;
            this.height = height;
            Position = new Vector2(x, y);
        }

        public override float Width => width;
        public override float Height => height;

        public override bool Collide(float x, float y, float w, float h) =>
            AbsoluteLeft < x + w && x < AbsoluteLeft + Width && AbsoluteTop < y + h && y < AbsoluteTop + Height;
    }

    public class Grid : Collider
    {
        private readonly float cellWidth, cellHeight;
        private readonly VirtualMap<bool> data;

        public Grid(float cellWidth, float cellHeight, VirtualMap<bool> data)
        {
            this.cellWidth = cellWidth;
            this.cellHeight = cellHeight;
            this.data = data;
        }

        public override float Width => data.Columns * cellWidth;
        public override float Height => data.Rows * cellHeight;

        public override bool Collide(float x, float y, float w, float h)
        {
            int left = Math.Max(0, (int)Math.Floor((x - AbsoluteLeft) / cellWidth));
            int top = Math.Max(0, (int)Math.Floor((y - AbsoluteTop) / cellHeight));
            int right = Math.Min(data.Columns, (int)Math.Ceiling((x + w - AbsoluteLeft) / cellWidth));
            int bottom = Math.Min(data.Rows, (int)Math.Ceiling((y + h - AbsoluteTop) / cellHeight));
            for (int cx = left; cx < right; cx++)
                for (int cy = top; cy < bottom; cy++)
                    if (data[cx, cy])
                        return true;
            return false;
        }
    }

    public class VirtualMap<T>
    {
        private readonly T[,] data;

        /// <summary>
        /// emptyValue is ignored, so reading outside the array throws, while Monocle's VirtualMap
        /// returns it.
        /// </summary>
        public VirtualMap(T[,] data, T emptyValue = default)
        {
            this.data = data;
        }

        public int Columns => data.GetLength(0);
        public int Rows => data.GetLength(1);
        public T this[int x, int y] => data[x, y];
    }

    public class Camera
    {
        public Vector2 position;
        public Vector2 Position { get => position; set => position = value; }
        public float Left => position.X;
        public float Top => position.Y;
        public float Right => position.X + Engine.Width;
        public float Bottom => position.Y + Engine.Height;
    }

    public static class Ease
    {
        public static float CubeOut(float t) => 1 - (1 - t) * (1 - t) * (1 - t);
        public static float SineIn(float t) => 1 - (float)Math.Cos(t * MathHelper.PiOver2);

        // Overshoots its end by about a quarter before it settles on it.
        public static float BigBackOut(float t)
        {
            const float overshoot = 2.5f;
            float u = t - 1;
            return 1 + (overshoot + 1) * u * u * u + overshoot * u * u;
        }
    }

    public static class Calc
    {
        public static T Choose<T>(this Random random, T a, T b) => random.Next(2) == 0 ? a : b;
        public static int Range(this Random random, int min, int max) => random.Next(min, max);
        public static Vector2 SafeNormalize(this Vector2 vector) => SafeNormalize(vector, 1f);
        public static Vector2 SafeNormalize(this Vector2 vector, float length) =>
            vector == Vector2.Zero ? Vector2.Zero : Vector2.Normalize(vector) * length;
        public static float Approach(float value, float target, float maxMove) =>
            value > target ? Math.Max(value - maxMove, target) : Math.Min(value + maxMove, target);
        public static Vector2 Floor(this Vector2 vector) => new((float)Math.Floor(vector.X), (float)Math.Floor(vector.Y));
    }

    public static class Draw
    {
        // Every draw of every scene, one line each: its kind, coordinates, colour and what it shows.
        public static readonly List<string> Recorded = new();

        public static string Format(params object[] parts) => string.Join(" ", parts.Select(part => part switch
        {
            float f => f.ToString("0.##", CultureInfo.InvariantCulture),
            Vector2 v => Format(v.X, v.Y),
            Color c => $"#{c.R:X2}{c.G:X2}{c.B:X2}{c.A:X2}",
            _ => Convert.ToString(part, CultureInfo.InvariantCulture),
        }));

        public static void Record(params object[] parts) => Recorded.Add(Format(parts));

        public static void Line(Vector2 start, Vector2 end, Color color) => Record("line", start, end, color);
        public static void Line(float x1, float y1, float x2, float y2, Color color) => Line(new Vector2(x1, y1), new Vector2(x2, y2), color);
        public static void LineAngle(Vector2 start, float angle, float length, Color color) =>
            Line(start, start + new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * length, color);
        public static void Rect(float x, float y, float width, float height, Color color) => Record("rect", x, y, width, height, color);
        public static void Rect(Vector2 position, float width, float height, Color color) => Rect(position.X, position.Y, width, height, color);
        public static void Rect(Collider collider, Color color) => Rect(collider.AbsoluteLeft, collider.AbsoluteTop, collider.Width, collider.Height, color);
        public static void HollowRect(Collider collider, Color color) =>
            Record("hollowrect", collider.AbsoluteLeft, collider.AbsoluteTop, collider.Width, collider.Height, color);
    }

    public class MTexture
    {
        public readonly string AtlasPath;
        public readonly int Width, Height;

        public MTexture(string atlasPath, int width, int height)
        {
            AtlasPath = atlasPath;
            Width = width;
            Height = height;
        }

        public void Draw(Vector2 position) => Draw(position, Color.White);
        public void Draw(Vector2 position, Color color) => Monocle.Draw.Record("texture", AtlasPath, position, Width, Height, color);
        public void DrawCentered(Vector2 position, Color color) => Draw(position - new Vector2(Width, Height) / 2, color);
    }

    public class Sprite : Component
    {
        public Vector2 Position;
        public Vector2 Scale = Vector2.One;
        public float Rotation;
        public Color Color = Color.White;
        public string CurrentAnimationID { get; private set; }
        private readonly string id;
        private readonly Dictionary<string, (MTexture[] frames, float delay)> animations;
        private float timer;
        private int frame;

        public Sprite(string id, Dictionary<string, (MTexture[] frames, float delay)> animations) : base(true, true)
        {
            this.id = id;
            this.animations = animations;
        }

        public void Play(string animation, bool restart = false, bool randomizeFrame = false)
        {
            if (!animations.ContainsKey(animation))
                throw new ArgumentException($"sprite {id} has no animation {animation}");
            if (restart || CurrentAnimationID != animation)
                (CurrentAnimationID, frame, timer) = (animation, 0, 0);
        }

        /// <summary>
        /// Animations always loop here, while Monocle's Sprite can also stop, go on to another
        /// animation, and raise OnFinish.
        /// </summary>
        public override void Update()
        {
            if (CurrentAnimationID == null)
                return;
            var (frames, delay) = animations[CurrentAnimationID];
            timer += Engine.DeltaTime;
            if (delay > 0 && timer >= delay)
                (frame, timer) = ((frame + 1) % frames.Length, timer - delay);
        }

        public override void Render()
        {
            Vector2 at = (Entity?.Position ?? Vector2.Zero) + Position;
            Draw.Record("sprite", id, CurrentAnimationID, animations[CurrentAnimationID].frames[frame].AtlasPath, at, Rotation, Scale, Color);
        }
    }

    // The textures of one atlas: PNG files under its folder of the mounted content.
    public class Atlas
    {
        private readonly string folder;

        public Atlas(string folder)
        {
            this.folder = folder;
        }

        public bool Has(string path) => Everest.Content.TryGet(folder + path, out _);

        public MTexture this[string path]
        {
            get
            {
                if (!Everest.Content.TryGet(folder + path, out ModAsset asset))
                    throw new FileNotFoundException($"no texture {folder}{path}.png");
                // Reads only the PNG header and takes width and height from its IHDR fields at
                // bytes 16 and 20 as big-endian integers, instead of loading a packed atlas as
                // Monocle does.
                var header = new byte[24];
                asset.Stream.ReadExactly(header);
                int BigEndian(int at) => header[at] << 24 | header[at + 1] << 16 | header[at + 2] << 8 | header[at + 3];
                return new MTexture(path, BigEndian(16), BigEndian(20));
            }
        }
    }

    // Sprites made from the elements of Graphics/Sprites.xml; an animation's frames are the textures
    // of the Gameplay atlas named its path followed by 00, 01..., or named its path alone.
    public class SpriteBank
    {
        /// <summary>
        /// Reads and parses Graphics/Sprites.xml on every call and keeps only path, id, delay and
        /// start. Monocle's SpriteBank parses the file once and also handles options such as gotos
        /// and origins.
        /// </summary>
        public Sprite Create(string id)
        {
            if (!Everest.Content.TryGet("Graphics/Sprites", out ModAsset asset))
                throw new FileNotFoundException("no Graphics/Sprites.xml");
            XElement xml = XDocument.Load(asset.Stream).Root.Element(id) ?? throw new KeyNotFoundException($"no sprite {id} in Graphics/Sprites.xml");
            string path = (string)xml.Attribute("path") ?? "";
            var animations = xml.Elements().Where(e => e.Attribute("id") != null).ToDictionary(
                e => (string)e.Attribute("id"),
                e => (Frames(path + (string)e.Attribute("path")), (float?)e.Attribute("delay") ?? 0f));
            var sprite = new Sprite(id, animations);
            if (xml.Attribute("start") != null)
                sprite.Play((string)xml.Attribute("start"));
            return sprite;
        }

        private static MTexture[] Frames(string key)
        {
            var frames = new List<MTexture>();
            for (int i = 0; Celeste.GFX.Game.Has(key + i.ToString("00")); i++)
                frames.Add(Celeste.GFX.Game[key + i.ToString("00")]);
            return frames.Count > 0 ? frames.ToArray() : new[] { Celeste.GFX.Game[key] };
        }
    }
}
