/*
 * Tethers the entity it is attached to to a given player. Each update measures the
 * center-to-center distance; once that distance exceeds the limit, it kills that player and
 * detaches itself. It also draws a white line between them that fades as the gap nears the limit.
 */
using System;
using System.Linq;
using Monocle;
using Microsoft.Xna.Framework;
using Celeste.Mod.Motivation.Entities;


namespace Celeste.Mod.Motivation.Components;

public class Rope: Component
{
    private Player from_entity;

    private float rope_distance;

    private bool show_rope;

    public Rope(Player player, float rope_distance, bool show_rope=true): base(active: true, visible: true)
    {
        this.from_entity = player;
        this.rope_distance = rope_distance;
        this.show_rope = show_rope;
    }

    public override void Update()
    {
        base.Update();
        float distance = Vector2.Distance(from_entity.Center, Entity.Center);

        // The check is strictly greater than, so a gap exactly equal to rope_distance is still
        // allowed.
        bool removable = distance > rope_distance;

        if (removable)
        {
            Player player = SceneAs<Level>().Tracker.GetEntity<Player>();
            if (player != null)
            {
                from_entity.Die(Vector2.Zero, true, true);
                RemoveSelf();
            }
        }
    }

    public override void Render()
    {
        // Render line between entity that has component and from_entity
        float distance = Vector2.Distance(Entity.Center, from_entity.Center);

        // The easing input falls from 1 at zero distance to 0 at the limit and stays at 0 beyond
        // it; for example, a limit of 80 and a distance of 40 feed in 0.5.
        Color color = Color.White * Ease.BigBackOut(1f - Math.Min(1f, distance / rope_distance));

        if (show_rope)
        {
            Draw.Line(from_entity.Center, Entity.Center, color);
        }
    }
}
