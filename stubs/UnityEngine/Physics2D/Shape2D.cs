// Stand-in support: plain 2D geometry (circles, polygons, edge chains) behind the Physics2D stand-in.
using System;

namespace UnityEngine.StandIn
{
    internal sealed class Shape2D
    {
        public Vector2 Center;
        public float Radius;
        // World points of a polygon (Closed) or an edge chain; null for a circle.
        public Vector2[] Points;
        public bool Closed;

        private bool IsCircle => Points == null;

        public Vector2 Min => IsCircle ? Center - Vector2.one * Radius : Fold(Vector2.Min);
        public Vector2 Max => IsCircle ? Center + Vector2.one * Radius : Fold(Vector2.Max);

        public Vector2 Centroid
        {
            get
            {
                if (IsCircle) return Center;
                Vector2 sum = Vector2.zero;
                foreach (var p in Points) sum += p;
                return Points.Length > 0 ? sum / Points.Length : Vector2.zero;
            }
        }

        private Vector2 Fold(Func<Vector2, Vector2, Vector2> pick)
        {
            Vector2 r = Points.Length > 0 ? Points[0] : Vector2.zero;
            foreach (var p in Points) r = pick(r, p);
            return r;
        }

        private int SegmentCount => Closed ? Points.Length : Points.Length - 1;
        private Vector2 A(int i) => Points[i];
        private Vector2 B(int i) => Points[(i + 1) % Points.Length];

        public bool Contains(Vector2 p)
        {
            if (IsCircle) return (p - Center).sqrMagnitude <= Radius * Radius;
            if (!Closed) return false;
            bool inside = false;
            for (int i = 0, j = Points.Length - 1; i < Points.Length; j = i++)
            {
                Vector2 a = Points[i], b = Points[j];
                if ((a.y > p.y) != (b.y > p.y) && p.x < (b.x - a.x) * (p.y - a.y) / (b.y - a.y) + a.x) inside = !inside;
            }
            return inside;
        }

        // The nearest point on the outline.
        public Vector2 ClosestPoint(Vector2 p)
        {
            if (IsCircle)
            {
                Vector2 d = p - Center;
                return Center + (d.sqrMagnitude > 0f ? d.normalized : Vector2.up) * Radius;
            }
            Vector2 best = Points.Length > 0 ? Points[0] : p;
            float bestDistance = float.MaxValue;
            for (int i = 0; i < SegmentCount; i++)
            {
                Vector2 c = ClosestOnSegment(A(i), B(i), p);
                float d = (c - p).sqrMagnitude;
                if (d < bestDistance)
                {
                    bestDistance = d;
                    best = c;
                }
            }
            return best;
        }

        public float Distance(Vector2 p) => Contains(p) ? 0f : (ClosestPoint(p) - p).magnitude;

        public bool Overlaps(Shape2D other)
        {
            if (IsCircle) return other.Distance(Center) <= Radius;
            if (other.IsCircle) return Distance(other.Center) <= other.Radius;
            for (int i = 0; i < SegmentCount; i++)
            {
                for (int j = 0; j < other.SegmentCount; j++)
                {
                    if (SegmentHit(A(i), B(i), other.A(j), other.B(j), out _)) return true;
                }
            }
            return (other.Points.Length > 0 && Contains(other.Points[0])) || (Points.Length > 0 && other.Contains(Points[0]));
        }

        // First hit along origin + direction * t for t in [0, distance]; a start inside a shape hits at 0.
        public bool Cast(Vector2 origin, Vector2 direction, float distance, out float hit)
        {
            hit = float.MaxValue;
            if (Contains(origin))
            {
                hit = 0f;
                return true;
            }
            if (IsCircle)
            {
                Vector2 f = origin - Center;
                float b = Vector2.Dot(f, direction), c = f.sqrMagnitude - Radius * Radius, disc = b * b - c;
                if (disc < 0f) return false;
                float t = -b - (float)Math.Sqrt(disc);
                if (t < 0f || t > distance) return false;
                hit = t;
                return true;
            }
            Vector2 end = origin + direction * distance;
            for (int i = 0; i < SegmentCount; i++)
            {
                if (SegmentHit(origin, end, A(i), B(i), out float fraction)) hit = Math.Min(hit, fraction * distance);
            }
            return hit <= distance;
        }

        private static Vector2 ClosestOnSegment(Vector2 a, Vector2 b, Vector2 p)
        {
            Vector2 ab = b - a;
            float len = ab.sqrMagnitude;
            if (len <= 0f) return a;
            return a + ab * Mathf.Clamp01(Vector2.Dot(p - a, ab) / len);
        }

        private static float Cross(Vector2 a, Vector2 b) => a.x * b.y - a.y * b.x;

        // Whether segments p0-p1 and q0-q1 cross; fraction along p0-p1.
        private static bool SegmentHit(Vector2 p0, Vector2 p1, Vector2 q0, Vector2 q1, out float fraction)
        {
            Vector2 r = p1 - p0, s = q1 - q0, qp = q0 - p0;
            float denom = Cross(r, s);
            fraction = 0f;
            if (Math.Abs(denom) < 1e-9f) return false;
            fraction = Cross(qp, s) / denom;
            float u = Cross(qp, r) / denom;
            return fraction >= 0f && fraction <= 1f && u >= 0f && u <= 1f;
        }
    }
}
