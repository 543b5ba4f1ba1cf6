// Stand-in for UnityEngine.Physics2D: plain-geometry queries, and trigger/collision messages after each fixed step.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        private const float FarAway = 1e6f;

        // Pairs overlapping after the last step; true when one of them is a trigger.
        private static Dictionary<(Collider2D, Collider2D), bool> s_Touching = new Dictionary<(Collider2D, Collider2D), bool>();

        /// <summary>
        /// Only stored in this stub, which moves no bodies, whereas Unity applies gravity to
        /// dynamic bodies on each simulation step.
        /// </summary>
        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
            => OverlapCircle(point, radius, layerMask).ToArray();

        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask = DefaultRaycastLayers)
            => Fill(OverlapCircle(point, radius, layerMask), results);

        public static int OverlapCollider(Collider2D collider, ContactFilter2D contactFilter, Collider2D[] results)
        {
            if (collider == null || !collider.InWorld) return 0;
            var mine = collider.Shapes();
            var found = World().Where(c => c != collider && contactFilter.Accepts(c) && Overlap(mine, c.Shapes()));
            return Fill(found, results);
        }

        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers) => Fill(Cast(origin, direction, distance, layerMask), results);

        public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask = DefaultRaycastLayers)
            => Cast(start, end - start, (end - start).magnitude, layerMask).FirstOrDefault();

        public static RaycastHit2D[] LinecastAll(Vector2 start, Vector2 end, int layerMask = DefaultRaycastLayers)
            => Cast(start, end - start, (end - start).magnitude, layerMask).ToArray();

        // Colliders in the world, in the order they were created.
        internal static IEnumerable<Collider2D> World()
        {
            Collider2D.s_All.RemoveAll(c => c.m_Destroyed);
            return Collider2D.s_All.Where(c => c.InWorld).ToList();
        }

        private static bool InMask(Collider2D c, int layerMask) => (layerMask & (1 << c.gameObject.layer)) != 0;

        private static bool Overlap(List<Shape2D> a, List<Shape2D> b) => a.Any(x => b.Any(x.Overlaps));

        private static IEnumerable<Collider2D> OverlapCircle(Vector2 point, float radius, int layerMask)
            => World().Where(c => InMask(c, layerMask) && c.Shapes().Any(s => s.Distance(point) <= radius));

        // Hits nearest first, at most one per collider.
        private static List<RaycastHit2D> Cast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            var hits = new List<RaycastHit2D>();
            if (direction.sqrMagnitude <= 0f) return hits;
            Vector2 d = direction.normalized;
            float reach = Math.Min(distance, FarAway);
            foreach (var c in World())
            {
                if (!InMask(c, layerMask)) continue;
                float best = float.MaxValue;
                foreach (var s in c.Shapes())
                {
                    if (s.Cast(origin, d, reach, out float t) && t < best) best = t;
                }
                if (best > reach) continue;
                hits.Add(new RaycastHit2D { collider = c, point = origin + d * best, distance = best });
            }
            return hits.OrderBy(h => h.distance).ToList();
        }

        private static int Fill<T>(IEnumerable<T> found, T[] results)
        {
            int count = 0;
            foreach (var item in found)
            {
                if (count >= results.Length) break;
                results[count++] = item;
            }
            return count;
        }

        // Contacts of the given solid colliders (of body, when set) with other solid colliders, normals pointing at them.
        internal static int FillContacts(IEnumerable<Collider2D> own, Rigidbody2D body, ContactPoint2D[] contacts)
        {
            var mine = own.Where(c => c != null && c.InWorld && !c.isTrigger).ToList();
            var contactList = new List<ContactPoint2D>();
            foreach (var other in World())
            {
                if (other.isTrigger || mine.Contains(other) || (body != null && other.attachedRigidbody == body)) continue;
                var theirs = other.Shapes();
                foreach (var self in mine)
                {
                    foreach (var s in self.Shapes())
                    {
                        var t = theirs.FirstOrDefault(s.Overlaps);
                        if (t == null) continue;
                        Vector2 from = s.Centroid, point = t.ClosestPoint(from);
                        Vector2 normal = t.Contains(from) ? from - t.Centroid : from - point;
                        contactList.Add(new ContactPoint2D
                        {
                            collider = other, rigidbody = other.attachedRigidbody, point = point,
                            normal = normal.sqrMagnitude > 0f ? normal.normalized : Vector2.up,
                        });
                        break;
                    }
                }
            }
            return Fill(contactList, contacts);
        }

        internal static void SendMessages()
        {
            var world = World().ToList();
            var shapes = world.ToDictionary(c => c, c => c.Shapes());
            var boxes = world.ToDictionary(c => c, c => (Min: shapes[c].Select(s => s.Min).DefaultIfEmpty().Aggregate(Vector2.Min),
                Max: shapes[c].Select(s => s.Max).DefaultIfEmpty().Aggregate(Vector2.Max)));
            var now = new Dictionary<(Collider2D, Collider2D), bool>();
            for (int i = 0; i < world.Count; i++)
            {
                for (int j = i + 1; j < world.Count; j++)
                {
                    Collider2D a = world[i], b = world[j];
                    Rigidbody2D ra = a.attachedRigidbody, rb = b.attachedRigidbody;
                    if (ra == null && rb == null) continue;
                    if (ra == rb && ra != null) continue;
                    bool trigger = a.isTrigger || b.isTrigger;
                    if (!trigger && !(ra != null && !ra.isKinematic) && !(rb != null && !rb.isKinematic)) continue;
                    var (amin, amax) = boxes[a];
                    var (bmin, bmax) = boxes[b];
                    if (amin.x > bmax.x || bmin.x > amax.x || amin.y > bmax.y || bmin.y > amax.y) continue;
                    if (Overlap(shapes[a], shapes[b])) now[(a, b)] = trigger;
                }
            }
            var before = s_Touching;
            s_Touching = now;
            foreach (var pair in now)
            {
                // A solid pair that is already touching gets no message in this stub, whereas
                // Unity sends OnCollisionStay2D on every step while the colliders stay in contact.
                string stage = before.ContainsKey(pair.Key) ? (pair.Value ? "Stay" : null) : "Enter";
                if (stage != null) Send(pair.Key.Item1, pair.Key.Item2, pair.Value, stage);
            }
            foreach (var pair in before)
            {
                if (!now.ContainsKey(pair.Key)) Send(pair.Key.Item1, pair.Key.Item2, pair.Value, "Exit");
            }
        }

        private static void Send(Collider2D a, Collider2D b, bool trigger, string stage)
        {
            SendTo(a, b, trigger, stage);
            SendTo(b, a, trigger, stage);
        }

        // To the collider's object, and to its rigidbody's object when that is another one.
        private static void SendTo(Collider2D self, Collider2D other, bool trigger, string stage)
        {
            if (!Object.IsAlive(self)) return;
            object arg = trigger
                ? (object)other
                : new Collision2D { collider = other, rigidbody = Object.IsAlive(other) ? other.attachedRigidbody : null };
            string message = trigger ? "OnTrigger" + stage + "2D" : "OnCollision" + stage + "2D";
            self.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
            var body = self.attachedRigidbody;
            if (body != null && body.gameObject != self.gameObject) body.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
        }
    }

    public struct ContactFilter2D
    {
        public bool useTriggers;
        public bool useLayerMask;
        public LayerMask layerMask;

        // As Unity: triggers only with useTriggers, the layer mask only with useLayerMask.
        internal bool Accepts(Collider2D c) => (useTriggers || !c.isTrigger) && (!useLayerMask || (layerMask.value & (1 << c.gameObject.layer)) != 0);
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public float distance { get; internal set; }
        public Rigidbody2D rigidbody => collider != null ? collider.attachedRigidbody : null;

        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public struct ContactPoint2D
    {
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        // No dynamics: always 0.
        public float normalImpulse { get; internal set; }
        public Collider2D collider { get; internal set; }
        public Rigidbody2D rigidbody { get; internal set; }
    }

    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        internal Rigidbody2D rigidbody;
        // The other body's object, or the other collider's when it has no body.
        public GameObject gameObject => rigidbody != null ? rigidbody.gameObject : collider?.gameObject;
    }
}
