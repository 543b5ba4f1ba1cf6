/*
 * Implements ILaser as a world-space beam whose line and trigger outline stop at the first
 * blocker, and which fades through a material float. Set lays out both the line and the outline
 * from the endpoints. On and Off switch the collider and the alpha target, and Update eases the
 * alpha each frame. SetEntityType picks the material and the owner type for attacks dealt in
 * OnTriggerEnter2D.
 */
using System;
using JalneNix.Interaction;
using Seldemex.Utilities;
using UnityEngine;

namespace JalneNix.Objects
{
    public class LaserBody : MonoBehaviour, ILaser
    {
        [SerializeField] private LineRenderer lineRenderer;
        [SerializeField] private EdgeCollider2D edgeCollider2D;

        [SerializeField] private LayerMask blocker;

        [SerializeField] private float colliderWidth = 0.2f;

        [SerializeField] private Material enemyMaterial;
        [SerializeField] private Material friendMaterial;
        
        [SerializeField] private EntityType defaultEntityType = EntityType.Enemy;

        [NonSerialized] private EntityType attackOwnerType;

        private static readonly int p_Color = Shader.PropertyToID("_Alpha");

        private RaycastHit2D[] hits = new RaycastHit2D[1];

        private Vector2[] colliderPoints = new Vector2[4];

        private float defaultColor;
        private float currentColor;
        private float targetColor;

        private void Reset()
        {
            lineRenderer = GetComponent<LineRenderer>();
            edgeCollider2D = GetComponent<EdgeCollider2D>();
        }

        void Start()
        {
            SetEntityType(defaultEntityType);
            lineRenderer.useWorldSpace = true;
            lineRenderer.positionCount = 2;

            // Reading lineRenderer.material gives this renderer its own material instance. The
            // resting alpha is read after SetEntityType has assigned the default type's material.
            // Off then hides the beam until On is called.
            defaultColor = lineRenderer.material.GetFloat(p_Color);
            currentColor = defaultColor;
            targetColor = defaultColor;
            Off();
        }
        
        public void Set(Vector2 from, Vector2 to)
        {
            var direction = to - from;
            // The ray is always 100 units long. The end becomes the first blocker hit along the
            // direction within that range, whether the hit lies before or beyond the given end;
            // with no hit, the given end is kept.
            int hit = Physics2D.RaycastNonAlloc(from, direction, hits, 100f, blocker);
            if (hit > 0)
            {
                to = hits[0].point;
            }

            lineRenderer.SetPosition(0, from);
            lineRenderer.SetPosition(1, to);

            // Collider points are expressed relative to this object's position, while the line
            // stays in world space. Each end gets points colliderWidth to either side along the
            // beam's normal. With the default 0.2 and a beam along +x, the start gets start ±
            // (0,0.2).
            Vector2 start = from - (Vector2) transform.position;
            Vector2 end = to - (Vector2)transform.position;
            
            Quaternion r = Quaternion.FromToRotation(Vector2.right, direction);

            Vector2 startOffsetA = start + (Vector2) (r * Vector2.up * colliderWidth);
            Vector2 startOffsetB = start + (Vector2) (r * Vector2.down * colliderWidth);
            Vector2 endOffsetA = end + (Vector2) (r * Vector2.up * colliderWidth);
            Vector2 endOffsetB = end + (Vector2) (r * Vector2.down * colliderWidth);

            colliderPoints[0] = startOffsetA;
            colliderPoints[1] = startOffsetB;
            colliderPoints[2] = endOffsetA;
            colliderPoints[3] = endOffsetB;
            edgeCollider2D.points = colliderPoints;
        }

        public void On()
        {
            // On snaps the alpha to full at once. Off only lowers the target, so Update fades the
            // beam out. The collider switches immediately in both cases.
            targetColor = defaultColor;
            currentColor = defaultColor;
            edgeCollider2D.enabled = true;
        }

        public void Off()
        {
            targetColor = 0;
            edgeCollider2D.enabled = false;
        }

        public void SetEntityType(EntityType entityType)
        {
            switch (entityType)
            {
                case EntityType.Friend:
                    lineRenderer.material = friendMaterial;
                    break;
                case EntityType.Enemy:
                    lineRenderer.material = enemyMaterial;
                    break;
                default:
                    // Only Friend and Enemy have materials. Any other value throws before
                    // attackOwnerType changes.
                    throw new ArgumentOutOfRangeException(nameof(entityType), entityType, null);
            }

            attackOwnerType = entityType;
        }

        void Update()
        {
            // Each frame the alpha moves a step toward targetColor, using ScaledLerp with 0.2.
            currentColor = Seldemex.Utilities.Math.ScaledLerp(currentColor, targetColor, 0.2f);
            lineRenderer.material.SetFloat(p_Color, currentColor);
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            if (collision.gameObject == gameObject) return;

            var target = collision.gameObject.GetComponent<IDamageable>();
            // Each collider entering the trigger takes one power-1 attack, tagged with the current
            // owner type.
            if (target != null)
            {
                target.Attack(new Attack() { Owner = gameObject, Power = 1, OwnerEntityType = attackOwnerType });
            }
        }
    }
}
