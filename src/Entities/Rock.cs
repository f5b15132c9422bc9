/*
 * Defines a throwable actor, placed from map data, that is tethered to the player by a Rope. The
 * constructor wires a Holdable to callbacks for pickup, release, swats, seekers, springs and
 * spinners. Those callbacks set Speed, noGravityTimer and hitSeeker, which Update then consumes:
 * when the rock is not held, Update applies ground or air friction and gravity, moves it with
 * bounce callbacks and handles the level bounds. Update ends by attaching a single Rope once a
 * player is tracked. Die, reached by squishing or falling out, kills the player too.
 */
using System;
using System.Linq;
using Celeste.Mod.Entities;
using Celeste.Mod.Motivation.Components;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Monocle;

namespace Celeste.Mod.Motivation.Entities;

[CustomEntity("Ellavio_Motivation_RockWithRope")]
[Tracked(true)]
public partial class Rock: Actor
{
    /// <summary>
    /// Cached in Added. Die, ImpactParticles and Update all read it, so none of them may run before
    /// the entity is in a scene.
    /// </summary>
    private Level Level;

    private Sprite sprite;

	private Collision onCollideH;

	private Collision onCollideV;

	private Holdable Hold;

	private HoldableCollider hitSeeker;

    private float rope_length;

	private Vector2 prevLiftSpeed;

	private Vector2 previousPosition;

	private Vector2 Speed;

	private float noGravityTimer;

	private float swatTimer;

	private float hardVerticalHitSoundCooldown;

	private bool dead;

    private bool show_rope;


    public Rock(EntityData data, Vector2 offset, EntityID id) : base(data.Position + offset)
    {
		sprite = GFX.SpriteBank.Create("Ellavio_Motivation_Rock");
        sprite.Play("idle");

        Add(sprite);
		previousPosition = Position;
        rope_length = data.Float("rope_length");

		Depth = 100;
		// The 8x16 box spans -4..4 and -8..8, so Position is the center of the body.
		Collider = new Hitbox(8f, 16f, -4f, -8f);
		Hold = new Holdable(0.1f);
		// The pickup area is a 24x24 square centered on Position, wider than the 8x16 body.
		Hold.PickupCollider = new Hitbox(24f, 24f, -12f, -12f);
		Hold.SlowFall = false;
		Hold.SlowRun = true;
		Hold.OnPickup = OnPickup;
		Hold.OnRelease = OnRelease;
		Hold.DangerousCheck = Dangerous;
		Hold.OnSwat = Swat;
		Hold.OnHitSeeker = HitSeeker;
		Hold.OnHitSpring = HitSpring;
		Hold.OnHitSpinner = HitSpinner;
		Hold.SpeedGetter = () => Speed;
		onCollideH = OnCollideH;
		onCollideV = OnCollideV;
		LiftSpeedGraceTime = 0.1f;
		Add(Hold);
		dead = false;
        show_rope = data.Bool("show_rope");

        // No collider is exempt from Dangerous until a swat records one here.
        hitSeeker = null;
        Add(new VertexLight(Collider.Center, Color.White, 1f, 32, 64));

    }

    public override void Added(Scene scene)
    {
        base.Added(scene);
        Level = SceneAs<Level>();

        // While held, a rock is Persistent (see OnPickup). Any other rock that is held at this
        // point makes this one remove itself, so the carried rock is not doubled by this room's
        // copy.
        foreach (Rock item in Level.Tracker.GetEntities<Rock>())
        {
            if (item != this && item.Hold.IsHeld)
            {
                RemoveSelf();
            }
        }
    }

	/// <summary>
	/// The rock is harmful only when loose and moving, and never to the collider it was just
	/// swatted at, so that swat cannot hit its own target.
	/// </summary>
	public bool Dangerous(HoldableCollider holdableCollider)
	{
		return !Hold.IsHeld && Speed != Vector2.Zero && hitSeeker != holdableCollider;
	}

	/// <summary>
	/// The dead flag makes the kill and the effect happen once. The rock stays in the scene hidden,
	/// and Update returns early from then on.
	/// </summary>
	public void Die()
	{
		if (!dead)
		{
			dead = true;
			Player entity = Level.Tracker.GetEntity<Player>();
			if (entity != null)
			{
				// Scaling -UnitX by Facing sends the player opposite to the way it faces.
				entity.Die(-Vector2.UnitX * (int)entity.Facing);
			}
			Add(new DeathEffect(Color.ForestGreen, Center - Position));
			sprite.Visible = false;
			Depth = -1000000;
			AllowPushing = false;
		}
	}

    public void HitSeeker(Seeker seeker)
    {
        if (!Hold.IsHeld)
        {
            // SafeNormalize rescales the seeker-to-rock offset to length 120, so a loose rock
            // flies straight away from the seeker at that speed.
            Speed = Calc.SafeNormalize(Center - seeker.Center, 120f);
        }
        Audio.Play("event:/game/05_mirror_temple/crystaltheo_hit_side", Position);
    }

    public void HitSpinner(Entity spinner)
	{
		// Reacts only when the rock is fully at rest on the ground, with no speed, no lift speed
		// and no movement since the last frame.
		if (!Hold.IsHeld && Speed.Length() < 0.01f && LiftSpeed.Length() < 0.01f && (previousPosition - ExactPosition).Length() < 0.01f && OnGround(1))
		{
			// The rock is pushed away from the spinner at 120 sideways and 30 upward. When the two
			// are exactly aligned, it defaults to the right.
			int direction = Math.Sign(X - spinner.X);
			if (direction == 0)
			{
				direction = 1;
			}
			Speed.X = direction * 120f;
			Speed.Y = -30f;
		}
	}

	/// <summary>
	/// Returning true reports that the spring launched the rock. Each orientation fires only when
	/// the rock is not moving away from it; for example, a floor spring needs Speed.Y &gt;= 0.
	/// </summary>
	public bool HitSpring(Spring spring)
	{
		if (!Hold.IsHeld)
		{
			if (spring.Orientation == Spring.Orientations.Floor && Speed.Y >= 0f)
			{
				Speed.X *= 0.5f;
				Speed.Y = -160f;
				noGravityTimer = 0.15f;
				return true;
			}
			if (spring.Orientation == Spring.Orientations.WallLeft && Speed.X <= 0f)
			{
				// Nudges the rock at most 4 px toward 5 px below the spring's center before
				// launching it sideways at 220.
				MoveTowardsY(spring.CenterY + 5f, 4f);
				Speed.X = 220f;
				Speed.Y = -80f;
				noGravityTimer = 0.1f;
				return true;
			}
			if (spring.Orientation == Spring.Orientations.WallRight && Speed.X >= 0f)
			{
				MoveTowardsY(spring.CenterY + 5f, 4f);
				Speed.X = -220f;
				Speed.Y = -80f;
				noGravityTimer = 0.1f;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Emits from the side that was hit, aimed back inward. A rightward hit uses the right edge
	/// with angle π (pointing left); a downward hit uses the bottom edge pointing up. The spread is
	/// 6 px along that edge.
	/// </summary>
	private void ImpactParticles(Vector2 dir)
    {
        float direction;
        Vector2 position;
        Vector2 positionRange;

        if (dir.X > 0f)
        {
            direction = (float)Math.PI;
            position = new Vector2(Right, Y - 4f);
            positionRange = Vector2.UnitY * 6f;
        }
        else if (dir.X < 0f)
        {
            direction = 0f;
            position = new Vector2(Left, Y - 4f);
            positionRange = Vector2.UnitY * 6f;
        }
        else if (dir.Y > 0f)
        {
            direction = -(float)Math.PI / 2f;
            position = new Vector2(X, Bottom);
            positionRange = Vector2.UnitX * 6f;
        }
        else
        {
            direction = (float)Math.PI / 2f;
            position = new Vector2(X, Top);
            positionRange = Vector2.UnitX * 6f;
        }
        Level.Particles.Emit(TheoCrystal.P_Impact, 12, position, positionRange, direction);
    }

	private void OnCollideH(CollisionData data)
	{
		// The sound and particles trigger only above 100 px/s. The X speed always reverses and
		// keeps 40%, so 150 becomes -60.
		if (Math.Abs(Speed.X) > 100f)
		{
			Audio.Play("event:/game/05_mirror_temple/crystaltheo_hit_side", Position);
			ImpactParticles(data.Direction);
		}
		Speed.X *= -0.4f;
	}

	private void OnCollideV(CollisionData data)
	{
		// The cooldown limits the landing sound to once per 0.5 s.
		if (Speed.Y > 0f && hardVerticalHitSoundCooldown <= 0f)
		{
			Audio.Play("event:/game/05_mirror_temple/crystaltheo_hit_ground", Position);
			hardVerticalHitSoundCooldown = 0.5f;
		}
		if (Speed.Y > 160f)
		{
			ImpactParticles(data.Direction);
		}
		// Falls faster than 140 bounce back at 60% (200 becomes -120); slower ones stop.
		Speed.Y = Speed.Y > 140f ? Speed.Y * -0.6f : 0f;
	}

	/// <summary>
	/// A rock with any vertical speed does not ride solids, so platforms do not carry it while it
	/// falls or bounces.
	/// </summary>
	public override bool IsRiding(Solid solid)
	{
		if (Speed.Y == 0f)
		{
			return base.IsRiding(solid);
		}

		return false;
	}

	private void OnPickup()
	{
		Speed = Vector2.Zero;
		// Persistent while held, so it stays alive across room transitions with the player.
		AddTag(Tags.Persistent);
	}

	private void OnRelease(Vector2 force)
	{
		RemoveTag(Tags.Persistent);
		// A purely horizontal throw gets a small lift: a force of (1,0) becomes a speed of
		// (200,-80). Any nonzero throw then floats without gravity for 0.1 s.
		if (force.X != 0f && force.Y == 0f)
		{
			force.Y = -0.4f;
		}
		Speed = force * 200f;
		if (Speed != Vector2.Zero)
		{
			noGravityTimer = 0.1f;
		}
	}

	public void Swat(HoldableCollider hc, int dir)
	{
		// Only the first swat while held is registered. hitSeeker stays set until Update sees the
		// timer expired and no overlap.
		if (Hold.IsHeld && hitSeeker == null)
		{
			swatTimer = 0.1f;
			hitSeeker = hc;
			Hold.Holder.Swat(dir);
		}
	}

	public override void OnSquish(CollisionData data)
	{
		// If the rock cannot wiggle free, it dies and kills the player, unless the invincibility
		// assist is on.
		if (!TrySquishWiggle(data))
		{
			if (!SaveData.Instance.Assists.Invincible)
			{
				Die();
			}
		}
	}

	public override void Update()
    {
        base.Update();
        if (dead)
        {
            return;
        }

		if (swatTimer > 0f)
		{
			swatTimer -= Engine.DeltaTime;
		}

		// This value may go negative; it is only compared against zero.
		hardVerticalHitSoundCooldown -= Engine.DeltaTime;
        Depth = 100;

        if (Hold.IsHeld)
		{
			// Clearing prevLiftSpeed while held stops a stale platform speed from being applied
			// after release.
			prevLiftSpeed = Vector2.Zero;
		}
		else
		{
			if (OnGround())
			{
				float target;
				// Checks for floor 3 px to each side. With no floor on the right it slides right
				// at 20, with none on the left it slides left, and it approaches that target at
				// 800/s.
				if (!OnGround(Position + Vector2.UnitX * 3f))
				{
					target = 20f;
				}
				else if (!OnGround(Position - Vector2.UnitX * 3f))
				{
					target = -20f;
				}
				else
				{
					target = 0f;
				}
				Speed.X = Calc.Approach(Speed.X, target, 800f * Engine.DeltaTime);
				Vector2 liftSpeed = LiftSpeed;
				// The platform has just stopped carrying the rock, so it inherits the platform's
				// last speed. Upward speed is damped to 60% and downward speed is dropped:
				// (100,-50) becomes (100,-30). Gravity is then paused for 0.15 s.
				if (liftSpeed == Vector2.Zero && prevLiftSpeed != Vector2.Zero)
				{
					Speed = prevLiftSpeed;
					prevLiftSpeed = Vector2.Zero;
					Speed.Y = Math.Min(Speed.Y * 0.6f, 0f);
					if (Speed.X != 0f && Speed.Y == 0f)
					{
						Speed.Y = -60f;
					}
					if (Speed.Y < 0f)
					{
						noGravityTimer = 0.15f;
					}
				}
				else
				{
					prevLiftSpeed = liftSpeed;
					// Rising with a platform cancels the rock's own upward speed so the two do not
					// add up.
					if (liftSpeed.Y < 0f && Speed.Y < 0f)
					{
						Speed.Y = 0f;
					}
				}
			}
			else if (Hold.ShouldHaveGravity)
			{
				// Gravity pulls toward a terminal speed of 200 at 800/s², halved near the apex
				// (|Y| ≤ 30). Air friction is 350, halved while rising.
				float maxFall = 800f;
				if (Math.Abs(Speed.Y) <= 30f)
				{
					maxFall *= 0.5f;
				}
				float friction = 350f;
				if (Speed.Y < 0f)
				{
					friction *= 0.5f;
				}
				Speed.X = Calc.Approach(Speed.X, 0f, friction * Engine.DeltaTime);
				if (noGravityTimer > 0f)
				{
					noGravityTimer -= Engine.DeltaTime;
				}
				else
				{
					Speed.Y = Calc.Approach(Speed.Y, 200f, maxFall * Engine.DeltaTime);
				}
			}
			// HitSpinner compares against this value to tell that the rock has stopped moving.
			previousPosition = ExactPosition;
			MoveH(Speed.X * Engine.DeltaTime, onCollideH);
			MoveV(Speed.Y * Engine.DeltaTime, onCollideV);
			// These checks form one else-if chain, so at most one bound applies per frame. Past
			// the right edge the rock drifts further right and is removed once it is 8 px beyond.
			if (Center.X > Level.Bounds.Right)
			{
				MoveH(32f * Engine.DeltaTime);
				if (Left - 8f > Level.Bounds.Right)
				{
					RemoveSelf();
				}
			}

			else if (Left < Level.Bounds.Left)
			{
				Left = Level.Bounds.Left;
				Speed.X *= -0.4f;
			}
			else if (Top < Level.Bounds.Top - 4)
			{
				Top = Level.Bounds.Top + 4;
				Speed.Y = 0f;
			}
			else if (Bottom > Level.Bounds.Bottom && SaveData.Instance.Assists.Invincible)
			{
				Bottom = Level.Bounds.Bottom;
				Speed.Y = -300f;
				Audio.Play("event:/game/general/assist_screenbottom", Position);
			}
			else if (Top > Level.Bounds.Bottom)
			{
				Die();
			}

			// Within 10 px of the left edge, the rock is pushed slowly right.
			if (X < Level.Bounds.Left + 10)
			{
				MoveH(32f * Engine.DeltaTime);
			}
			Player entity = Scene.Tracker.GetEntity<Player>();
			TempleGate templeGate = CollideFirst<TempleGate>();
			// Disables the gate for the move so the rock can slide out of it toward the player's
			// side.
			if (templeGate != null && entity != null)
			{
				templeGate.Collidable = false;
				MoveH(Math.Sign(entity.X - X) * 32 * Engine.DeltaTime);
				templeGate.Collidable = true;
			}
		}
		if (!dead)
		{
			Hold.CheckAgainstColliders();
		}
        // Ends the swat exemption once the timer has run out and the rock no longer touches that
        // collider.
        if (hitSeeker != null && swatTimer <= 0f && !hitSeeker.Check(Hold))
        {
            hitSeeker = null;
        }


        Player player = Level.Tracker.GetEntity<Player>();

        if (player is null)
        {
            return;
        }

        // At most one Rope exists at a time. After a Rope kills the player and removes itself, a
        // new one is attached as soon as a player is tracked again.
        if (Get<Rope>() is not null)
        {
            return;
        }

        Add(new Rope(player, rope_length, show_rope));
    }
}
