// Stand-in for the Unity engine: plain 2D physics of boxes, written from what the game's scripts
// call. Bodies fall and move, are pushed out of solid colliders and send contact messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 size = new Vector2(1, 1);

        public Bounds bounds
        {
            get { return new Bounds(transform.position, new Vector3(size.x / 2, size.y / 2, 0)); }
        }
    }

    public class BoxCollider2D : Collider2D
    {
    }

    /// <summary>Treated as its box.</summary>
    public class CapsuleCollider2D : Collider2D
    {
    }

    public class Collision2D
    {
        public GameObject gameObject { get; internal set; }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float gravityScale = 1;
        Vector2 force;

        /// <summary>Mass 1: the force times the fixed physics step, 0.02 s, changes the velocity at the next step.</summary>
        public void AddForce(Vector2 force)
        {
            this.force += force;
        }

        internal void Move(float deltaTime)
        {
            velocity += force * 0.02f;
            force = Vector2.zero;
            // Gravity is fixed at 9.81 downward times gravityScale; Unity takes it from
            // Physics2D.gravity, which defaults to that but can be changed.
            velocity.y -= 9.81f * gravityScale * deltaTime;
            transform.position = new Vector3(transform.position.x + velocity.x * deltaTime, transform.position.y + velocity.y * deltaTime, transform.position.z);
        }
    }

    public static class Physics2D
    {
        static HashSet<(Collider2D, Collider2D)> contacts = new HashSet<(Collider2D, Collider2D)>();

        /// <summary>The nearest enabled collider on the mask's layers that the segment meets; one it only grazes is no hit.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            RaycastHit2D hit = new RaycastHit2D();
            float nearest = float.MaxValue;
            foreach (Collider2D c in Engine.colliders)
            {
                if (!c.Live || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                Bounds b = c.bounds;
                // exit is in multiples of direction, so a non-unit direction reaches farther or
                // shorter, unlike Unity, which measures distance along the normalized direction.
                float enter = 0, exit = distance;
                if (Slab(origin.x, direction.x, b.center.x, b.extents.x, ref enter, ref exit)
                    && Slab(origin.y, direction.y, b.center.y, b.extents.y, ref enter, ref exit)
                    && enter < nearest)
                {
                    nearest = enter;
                    hit.collider = c;
                }
            }
            return hit;
        }

        static bool Slab(float origin, float direction, float center, float extent, ref float enter, ref float exit)
        {
            if (direction == 0) return Math.Abs(origin - center) < extent;
            float t1 = (center - extent - origin) / direction, t2 = (center + extent - origin) / direction;
            enter = Math.Max(enter, Math.Min(t1, t2));
            exit = Math.Min(exit, Math.Max(t1, t2));
            return enter < exit;
        }

        internal static void Step(float deltaTime)
        {
            HashSet<(Collider2D, Collider2D)> now = new HashSet<(Collider2D, Collider2D)>();
            List<(Collider2D, Collider2D)> begun = new List<(Collider2D, Collider2D)>();
            foreach (Rigidbody2D body in Engine.bodies)
            {
                if (!body.Live) continue;
                body.Move(deltaTime);
                foreach (Component own in body.gameObject.components)
                {
                    if (!(own is Collider2D me) || !me.Live) continue;
                    foreach (Collider2D other in Engine.colliders)
                    {
                        if (other.gameObject == body.gameObject || !other.Live) continue;
                        Bounds a = me.bounds, b = other.bounds;
                        float dx = a.center.x - b.center.x, dy = a.center.y - b.center.y;
                        float ox = a.extents.x + b.extents.x - Math.Abs(dx);
                        float oy = a.extents.y + b.extents.y - Math.Abs(dy);
                        if (ox <= 0 || oy <= 0) continue;
                        now.Add((me, other));
                        if (!contacts.Contains((me, other))) begun.Add((me, other));
                        if (me.isTrigger || other.isTrigger) continue;
                        // Solid: pushed out along the axis of least overlap. Against a side it keeps a
                        // small gap, so a ray cast down along that side misses the other box.
                        Vector3 p = body.transform.position;
                        if (ox < oy)
                        {
                            ox += 0.01f;
                            body.transform.position = new Vector3(p.x + (dx < 0 ? -ox : ox), p.y, p.z);
                            body.velocity.x = 0;
                        }
                        else
                        {
                            body.transform.position = new Vector3(p.x, p.y + (dy < 0 ? -oy : oy), p.z);
                            body.velocity.y = 0;
                        }
                    }
                }
            }
            foreach ((Collider2D me, Collider2D other) in begun)
            {
                if (me.isTrigger || other.isTrigger)
                {
                    Engine.SendToObject(me.gameObject, "OnTriggerEnter2D", other);
                    Engine.SendToObject(other.gameObject, "OnTriggerEnter2D", me);
                }
                else
                {
                    Engine.SendToObject(me.gameObject, "OnCollisionEnter2D", new Collision2D { gameObject = other.gameObject });
                    Engine.SendToObject(other.gameObject, "OnCollisionEnter2D", new Collision2D { gameObject = me.gameObject });
                }
            }
            foreach ((Collider2D me, Collider2D other) in contacts)
            {
                // Only trigger pairs get an exit message: unlike Unity, parting solid pairs get no
                // OnCollisionExit2D, and no pair gets Stay messages.
                if (now.Contains((me, other)) || !(me.isTrigger || other.isTrigger)) continue;
                Engine.SendToObject(me.gameObject, "OnTriggerExit2D", other);
                Engine.SendToObject(other.gameObject, "OnTriggerExit2D", me);
            }
            contacts = now;
        }
    }
}
