// Stand-in for UnityEngine's 2D colliders: shapes in world space for the plain-geometry Physics2D queries.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        internal static readonly List<Collider2D> s_All = new List<Collider2D>();

        static Collider2D()
        {
            Engine.PhysicsUpdate += Physics2D.SendMessages;
        }

        public Collider2D()
        {
            s_All.Add(this);
        }

        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }
        public bool usedByComposite { get; set; }

        // The Rigidbody2D on this object or the nearest parent.
        public Rigidbody2D attachedRigidbody => gameObject != null ? GetComponentInParent<Rigidbody2D>() : null;

        public Bounds bounds
        {
            get
            {
                var shapes = Shapes();
                if (shapes.Count == 0) return new Bounds(transform.position, Vector3.zero);
                Vector2 min = Vector2.positiveInfinity, max = Vector2.negativeInfinity;
                foreach (var s in shapes)
                {
                    min = Vector2.Min(min, s.Min);
                    max = Vector2.Max(max, s.Max);
                }
                var b = new Bounds();
                b.SetMinMax(new Vector3(min.x, min.y, transform.position.z), new Vector3(max.x, max.y, transform.position.z));
                return b;
            }
        }

        // Contacts with the solid colliders this (solid) collider overlaps.
        public int GetContacts(ContactPoint2D[] contacts) => Physics2D.FillContacts(new[] { this }, attachedRigidbody, contacts);

        // Active in the physics world: enabled, on an active object, body simulated, not merged into a composite.
        internal bool InWorld
        {
            get
            {
                if (!Object.IsAlive(this) || !enabled || !gameObject.activeInHierarchy) return false;
                var body = attachedRigidbody;
                if (body != null && !body.simulated) return false;
                if (!usedByComposite) return true;
                var composite = GetComponent<CompositeCollider2D>();
                return composite == null || !composite.enabled;
            }
        }

        internal List<Shape2D> Shapes()
        {
            var list = new List<Shape2D>();
            AddShapes(list);
            return list;
        }

        internal virtual void AddShapes(List<Shape2D> shapes)
        {
        }

        internal Vector2 World(Vector2 local) => transform.TransformPoint(local + offset);

        internal Shape2D Polygon(Vector2[] points, bool closed)
        {
            var world = new Vector2[points?.Length ?? 0];
            for (int i = 0; i < world.Length; i++) world[i] = World(points[i]);
            return new Shape2D { Points = world, Closed = closed };
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        internal override void AddShapes(List<Shape2D> shapes)
        {
            Vector2 h = size * 0.5f;
            shapes.Add(Polygon(new[] { new Vector2(-h.x, -h.y), new Vector2(h.x, -h.y), new Vector2(h.x, h.y), new Vector2(-h.x, h.y) }, true));
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        internal override void AddShapes(List<Shape2D> shapes)
        {
            Vector3 scale = transform.lossyScale;
            shapes.Add(new Shape2D { Center = World(Vector2.zero), Radius = radius * Math.Max(Math.Abs(scale.x), Math.Abs(scale.y)) });
        }
    }

    public class PolygonCollider2D : Collider2D
    {
        public Vector2[] points { get; set; } = new Vector2[0];

        internal override void AddShapes(List<Shape2D> shapes)
        {
            if (points != null && points.Length >= 3) shapes.Add(Polygon(points, true));
        }
    }

    public class EdgeCollider2D : Collider2D
    {
        public Vector2[] points { get; set; } = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };

        internal override void AddShapes(List<Shape2D> shapes)
        {
            if (points != null && points.Length >= 2) shapes.Add(Polygon(points, false));
        }
    }

    // Takes the shapes of the colliders on its object marked usedByComposite.
    public class CompositeCollider2D : Collider2D
    {
        /// <summary>
        /// Empty in this stub, where the merged colliders' shapes are read again on every query;
        /// Unity rebuilds its stored composite geometry here.
        /// </summary>
        public void GenerateGeometry()
        {
        }

        internal override void AddShapes(List<Shape2D> shapes)
        {
            foreach (var c in GetComponents<Collider2D>())
            {
                if (c != this && c.usedByComposite && c.enabled) c.AddShapes(shapes);
            }
        }
    }
}
