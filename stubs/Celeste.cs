// Stand-in for the game Celeste, which can't be had here: its level, player, actors, solids and the other
// game types that the mod calls, each doing plain work so that the mod's code runs. No sound, renderer or
// input: sounds and particles are recorded, draws go to Monocle.Draw.Recorded.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Celeste.Mod;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste
{
    public static class TagsExt
    {
        public static readonly int SubHUD = 2;
    }

    public struct PlayerInventory
    {
        public bool DreamDash;
    }

    public class Session
    {
        public readonly HashSet<string> Flags = new();
        public int Deaths;
        public int DeathsInCurrentLevel;
        public PlayerInventory Inventory;

        public bool GetFlag(string flag) => Flags.Contains(flag);

        public void SetFlag(string flag, bool setTo = true)
        {
            if (setTo)
                Flags.Add(flag);
            else
                Flags.Remove(flag);
        }
    }

    public class ParticleType { }

    public class ParticleSystem
    {
        public readonly List<string> Emitted = new();

        /// <summary>
        /// Adds the emission to Emitted as a text line and spawns no particles, unlike Celeste,
        /// which creates particles of the given type.
        /// </summary>
        public void Emit(ParticleType type, int amount, Vector2 position, Vector2 positionRange, float direction) =>
            Emitted.Add(Draw.Format(amount, position, positionRange, direction));
    }

    public class Level : Scene
    {
        public Session Session;
        public Rectangle Bounds;
        public readonly Camera Camera = new();
        public readonly ParticleSystem Particles = new();
        public readonly List<Backdrop> Backdrops = new();

        // Loads a room file: <level name x y width height> with <entities> (a `player` spawn point, or
        // entities by their CustomEntity names) and <backdrops> (by their CustomBackdrop names).
        public static Level Load(string file, Session session)
        {
            XElement room = XDocument.Load(file).Root;
            Everest.Content.RoomFolder = Path.GetDirectoryName(Path.GetFullPath(file));
            var level = new Level { Session = session };
            level.Bounds = new Rectangle((int)room.Attribute("x"), (int)room.Attribute("y"), (int)room.Attribute("width"), (int)room.Attribute("height"));
            level.Camera.Position = new Vector2(level.Bounds.X, level.Bounds.Y);
            var offset = new Vector2(level.Bounds.X, level.Bounds.Y);
            int id = 0;
            foreach (XElement element in room.Element("entities")?.Elements() ?? Enumerable.Empty<XElement>())
            {
                var data = new EntityData(element);
                if (element.Name == "player")
                {
                    level.Add(new Player(data.Position + offset));
                    continue;
                }
                if (!Everest.Loader.Entities.TryGetValue(element.Name.LocalName, out Type type))
                    throw new InvalidDataException($"no entity is named {element.Name}");
                var entityID = new EntityID((string)room.Attribute("name"), id++);
                var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
                object[] args = constructor.GetParameters().Length == 3 ? new object[] { data, offset, entityID } : new object[] { data, offset };
                level.Add((Entity)constructor.Invoke(args));
            }
            foreach (Entity entity in level.Entities.ToArray())
                entity.Awake(level);
            foreach (XElement element in room.Element("backdrops")?.Elements() ?? Enumerable.Empty<XElement>())
            {
                if (!Everest.Loader.Backdrops.TryGetValue(element.Name.LocalName, out Type type))
                    throw new InvalidDataException($"no backdrop is named {element.Name}");
                level.Backdrops.Add((Backdrop)Activator.CreateInstance(type, new BinaryPacker.Element(element)));
            }
            return level;
        }

        public void End()
        {
            foreach (Entity entity in Entities.ToArray())
                Remove(entity);
        }

        public override void Update()
        {
            foreach (Backdrop backdrop in Backdrops)
                backdrop.Update(this);
            base.Update();
        }

        public override void Render()
        {
            foreach (Backdrop backdrop in Backdrops)
                backdrop.Render(this);
            base.Render();
        }
    }

    public abstract class Backdrop
    {
        public virtual void Update(Scene scene) { }
        public virtual void Render(Scene scene) { }
    }

    public static class BinaryPacker
    {
        public class Element
        {
            public string Name;
            public Dictionary<string, object> Attributes;
            public List<Element> Children;

            public Element(XElement xml)
            {
                Name = xml.Name.LocalName;
                Attributes = xml.Attributes().ToDictionary(a => a.Name.LocalName, a => (object)a.Value);
                Children = xml.Elements().Select(e => new Element(e)).ToList();
            }

            public float AttrFloat(string name, float defaultValue = 0) =>
                Attributes.TryGetValue(name, out object v) ? float.Parse((string)v, CultureInfo.InvariantCulture) : defaultValue;

            public int AttrInt(string name, int defaultValue = 0) =>
                Attributes.TryGetValue(name, out object v) ? int.Parse((string)v, CultureInfo.InvariantCulture) : defaultValue;
        }
    }

    public class EntityData
    {
        public Vector2 Position;
        public int Width, Height;
        public readonly Dictionary<string, string> Values;

        public EntityData(XElement xml)
        {
            Values = xml.Attributes().ToDictionary(a => a.Name.LocalName, a => a.Value);
            Position = new Vector2(Float("x"), Float("y"));
            Width = Int("width");
            Height = Int("height");
        }

        public string Attr(string key, string defaultValue = "") => Values.TryGetValue(key, out string v) ? v : defaultValue;
        public float Float(string key, float defaultValue = 0) =>
            Values.TryGetValue(key, out string v) ? float.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
        public int Int(string key, int defaultValue = 0) =>
            Values.TryGetValue(key, out string v) ? int.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
        public bool Bool(string key, bool defaultValue = false) => Values.TryGetValue(key, out string v) ? bool.Parse(v) : defaultValue;
    }

    public struct EntityID
    {
        public string Level;
        public int ID;

        public EntityID(string level, int id)
        {
            Level = level;
            ID = id;
        }
    }

    public struct CollisionData
    {
        public Vector2 Direction;
        public Solid Hit;
    }

    public delegate void Collision(CollisionData data);

    public class Solid : Entity
    {
        /// <summary>
        /// The safe argument is ignored in this stub, while Celeste's Solid keeps it in its Safe
        /// field.
        /// </summary>
        public Solid(Vector2 position, float width, float height, bool safe) : base(position)
        {
            Collider = new Hitbox(width, height);
        }
    }

    public class Actor : Entity
    {
        public Vector2 LiftSpeed;
        public float LiftSpeedGraceTime;
        public bool AllowPushing = true;
        private Vector2 movementCounter;

        public Actor(Vector2 position) : base(position) { }

        public Vector2 ExactPosition => Position + movementCounter;

        private Solid SolidAt(Vector2 at) => Scene?.Entities.OfType<Solid>().FirstOrDefault(s => CollideCheck(s, at));

        public bool OnGround(int downCheck = 1) => OnGround(Position, downCheck);
        /// <summary>
        /// Only Solids count as ground in this stub, while Celeste's Actor also stands on
        /// jump-through platforms.
        /// </summary>
        public bool OnGround(Vector2 at, int downCheck = 1) => SolidAt(at + Vector2.UnitY * downCheck) != null;
        public virtual bool IsRiding(Solid solid) => CollideCheck(solid, Position + Vector2.UnitY);
        public virtual void OnSquish(CollisionData data) { }

        public bool MoveH(float moveH, Collision onCollide = null) => Move(Vector2.UnitX, moveH, onCollide);
        public bool MoveV(float moveV, Collision onCollide = null) => Move(Vector2.UnitY, moveV, onCollide);

        public void MoveTowardsY(float targetY, float maxAmount, Collision onCollide = null) =>
            MoveV(Calc.Approach(ExactPosition.Y, targetY, maxAmount) - ExactPosition.Y, onCollide);

        // Moves a pixel at a time along the axis until a collidable Solid blocks the way.
        private bool Move(Vector2 axis, float amount, Collision onCollide)
        {
            movementCounter += axis * amount;
            int pixels = (int)Math.Round(Vector2.Dot(movementCounter, axis));
            movementCounter -= axis * pixels;
            for (int step = Math.Sign(pixels); pixels != 0; pixels -= step)
            {
                Solid hit = SolidAt(Position + axis * step);
                if (hit != null)
                {
                    movementCounter -= axis * Vector2.Dot(movementCounter, axis);
                    onCollide?.Invoke(new CollisionData { Direction = axis * step, Hit = hit });
                    return true;
                }
                Position += axis * step;
            }
            return false;
        }

        public bool TrySquishWiggle(CollisionData data)
        {
            for (int dx = -3; dx <= 3; dx++)
                for (int dy = -3; dy <= 3; dy++)
                    if (SolidAt(Position + new Vector2(dx, dy)) == null)
                    {
                        Position += new Vector2(dx, dy);
                        return true;
                    }
            return false;
        }
    }

    public enum Facings { Right = 1, Left = -1 }

    public class Player : Actor
    {
        public Facings Facing = Facings.Right;
        public bool Dead;

        public Player(Vector2 position) : base(position)
        {
            Collider = new Hitbox(8, 11, -4, -11);
        }

        /// <summary>
        /// The player here reads no input and has no physics of its own. Only the first
        /// PlayerCollider that overlaps it gets its callback, while Celeste's player checks each of
        /// them.
        /// </summary>
        public override void Update()
        {
            base.Update();
            PlayerCollider touched = Scene.Entities.SelectMany(e => e.Components.OfType<PlayerCollider>())
                .FirstOrDefault(pc => CollideCheck(pc.Entity));
            touched?.OnCollide(this);
        }

        /// <summary>
        /// Both flags are ignored: this stub always counts the death in the session and removes the
        /// player, and it returns nothing. Celeste spares a player with the Invincible assist
        /// unless evenIfInvincible is set, counts the death only when registerDeathInStats is set,
        /// and returns a dead body.
        /// </summary>
        public void Die(Vector2 direction, bool evenIfInvincible = false, bool registerDeathInStats = true)
        {
            if (Dead)
                return;
            Dead = true;
            Session session = SceneAs<Level>().Session;
            session.Deaths++;
            session.DeathsInCurrentLevel++;
            RemoveSelf();
        }

        public void Swat(int dir) => Facing = (Facings)dir;
    }

    public class PlayerCollider : Component
    {
        public Action<Player> OnCollide;

        public PlayerCollider(Action<Player> onCollide) : base(false, false)
        {
            OnCollide = onCollide;
        }
    }

    public class Holdable : Component
    {
        public Collider PickupCollider;
        public bool SlowFall, SlowRun;
        public Action OnPickup;
        public Action<Vector2> OnRelease;
        public Func<HoldableCollider, bool> DangerousCheck;
        public Action<HoldableCollider, int> OnSwat;
        public Action<Seeker> OnHitSeeker;
        public Func<Spring, bool> OnHitSpring;
        public Action<Entity> OnHitSpinner;
        public Func<Vector2> SpeedGetter;
        public Player Holder { get; private set; }
        public bool IsHeld => Holder != null;
        public bool ShouldHaveGravity => !IsHeld;

        /// <summary>
        /// The cannotHoldDelay argument is ignored, so nothing in this stub holds back a pickup,
        /// unlike Celeste's Holdable.
        /// </summary>
        public Holdable(float cannotHoldDelay = 0.1f) : base(true, false) { }

        public void Pickup(Player player)
        {
            Holder = player;
            OnPickup?.Invoke();
        }

        public void Release(Vector2 force)
        {
            Holder = null;
            OnRelease?.Invoke(force);
        }

        public void CheckAgainstColliders()
        {
            foreach (HoldableCollider hc in Scene.Entities.SelectMany(e => e.Components.OfType<HoldableCollider>()).ToArray())
                if (hc.Check(this))
                    hc.OnCollide(this);
        }
    }

    public class HoldableCollider : Component
    {
        public Action<Holdable> OnCollide;

        public HoldableCollider(Action<Holdable> onCollide) : base(false, false)
        {
            OnCollide = onCollide;
        }

        public bool Check(Holdable holdable) => Entity != null && Entity.CollideCheck(holdable.Entity);
    }

    public class Seeker : Entity { }

    public class Spring : Entity
    {
        public enum Orientations { Floor, WallLeft, WallRight }
        public Orientations Orientation;
    }

    public class TempleGate : Solid
    {
        public TempleGate(Vector2 position, int height) : base(position, 8, height, true) { }
    }

    public class TheoCrystal
    {
        public static readonly ParticleType P_Impact = new();
    }

    public class DeathEffect : Component
    {
        private readonly Color color;
        private readonly Vector2 offset;

        public DeathEffect(Color color, Vector2 offset) : base(true, true)
        {
            this.color = color;
            this.offset = offset;
        }

        public override void Render() => Draw.Record("deatheffect", Entity.Position + offset, color);
    }

    public class VertexLight : Component
    {
        /// <summary>
        /// Every argument is dropped, and no light exists in this stub.
        /// </summary>
        public VertexLight(Vector2 position, Color color, float alpha, int startFade, int endFade) : base(false, false) { }
    }

    public class DreamBlock : Solid
    {
        protected Vector2 shake;
        protected bool playerHasDreamDash;
        protected float whiteFill;
        protected float whiteHeight = 1f;
        protected Color activeBackColor = Color.Black;
        protected Color disabledBackColor = new(20, 30, 30);
        protected Color activeLineColor = Color.White;
        protected Color disabledLineColor = Color.Gray;

        /// <summary>
        /// Only position and size are read from the data, while Celeste's DreamBlock also reads its
        /// other attributes.
        /// </summary>
        public DreamBlock(EntityData data, Vector2 offset) : base(data.Position + offset, data.Width, data.Height, true) { }

        public override void Added(Scene scene)
        {
            base.Added(scene);
            playerHasDreamDash = SceneAs<Level>().Session.Inventory.DreamDash;
        }

        /// <summary>
        /// Records one straight line and ignores offset, while Celeste draws a wobbling line.
        /// </summary>
        protected void WobbleLine(Vector2 from, Vector2 to, float offset) =>
            Draw.Line(from, to, playerHasDreamDash ? activeLineColor : disabledLineColor);
    }

    public static class Audio
    {
        public static readonly List<string> Played = new();
        /// <summary>
        /// Records the path and plays nothing, and it returns nothing, unlike Celeste's Audio.Play,
        /// which returns the event instance.
        /// </summary>
        public static void Play(string path) => Played.Add(path);
        public static void Play(string path, Vector2 position) => Played.Add(Draw.Format(path, position));
    }

    public struct Assists
    {
        public bool Invincible;
    }

    public class SaveData
    {
        public static SaveData Instance = new();
        public Assists Assists;
    }

    public class Language { }

    public static class Dialog
    {
        // The text of the key in Dialog/English.txt of the mounted content: `KEY= text` lines, `#` comments.
        public static string Clean(string name, Language language = null)
        {
            if (Everest.Content.TryGet("Dialog/English", out ModAsset asset))
                foreach (string line in new StreamReader(asset.Stream).ReadToEnd().Split('\n'))
                {
                    int equals = line.IndexOf('=');
                    if (!line.TrimStart().StartsWith("#") && equals > 0 && line[..equals].Trim().Equals(name, StringComparison.OrdinalIgnoreCase))
                        return line[(equals + 1)..].Trim();
                }
            return "[" + name + "]";
        }
    }

    public static class ActiveFont
    {
        public const float LineHeight = 64, CharWidth = 32;

        /// <summary>
        /// Every character counts as 32 wide and every line as 64 high, unlike Celeste, which
        /// measures with the font's glyphs.
        /// </summary>
        public static Vector2 Measure(string text)
        {
            string[] lines = text.Split('\n');
            return new Vector2(lines.Max(l => l.TrimEnd('\r').Length) * CharWidth, lines.Length * LineHeight);
        }

        /// <summary>
        /// Records the text with its position, scale and colour only, dropping justify, edge and
        /// stroke.
        /// </summary>
        public static void DrawEdgeOutline(string text, Vector2 position, Vector2 justify, Vector2 scale, Color color,
            float edgeDepth, Color edgeColor, float stroke = 0, Color strokeColor = default) =>
            Draw.Record("text", position, scale, color, text.Replace("\n", "\\n"));
    }

    public static class GFX
    {
        public static readonly Atlas Game = new("Graphics/Atlases/Gameplay/");
        public static readonly SpriteBank SpriteBank = new();
    }
}
