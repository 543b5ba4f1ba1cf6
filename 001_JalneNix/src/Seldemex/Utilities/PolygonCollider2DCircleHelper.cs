/*
 * Reshapes the required PolygonCollider2D into a regular polygon that approximates a circle when
 * SetCirclePolygon is called.
 */
using UnityEngine;

namespace Seldemex.Utilities
{
    [RequireComponent (typeof(PolygonCollider2D))]

    public class PolygonCollider2DCircleHelper :  MonoBehaviour
    {
        private PolygonCollider2D PolygonCollider2DRef;

        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        public void SetCirclePolygon(float radius, int resolution)
        {
            this.PolygonCollider2DRef = GetComponent<PolygonCollider2D>();

            // A resolution of 0 produces an empty point array.
            var points = new Vector2[resolution];

            for (int i = 0; i < resolution; i++)
            {
                var LocalPos = new Vector2(0, radius);
                // Each vertex is (0, radius) rotated about Z by 360/resolution times i degrees.
                // For example, resolution 4 gives 0, 90, 180 and 270 degrees, starting at the top
                // and turning counter-clockwise.
                var rotationMatrix = Quaternion.AngleAxis((float)360/resolution * i, Vector3.forward);
                points[i] = rotationMatrix * LocalPos;
                // The Vector2 widens to a Vector4 with w = 0, so only the inverse rotation and
                // scale apply here, not the position.
                points[i] = transform.worldToLocalMatrix * points[i];
            }

            this.PolygonCollider2DRef.points = points;


        }
    }
}
