/*
 * A projectile that flies out from its emit point, optionally spiralling around it, and destroys
 * itself once its lifetime passes.
 */
using UnityEngine;

namespace JalneNix.Entities
{
    public class Bullet : MonoBehaviour
    {
        private Rigidbody2D _Rigidbody2D;

        private float OrbitalVelocity;

        private float DestroyTime = 0.0f;

        private Vector2 EmittedPosition = default;
        private float Speed;

        private void Start()
        {
        }

        private void Update()
        {
            // Velocity is rebuilt every frame from the offset to the emit point: Speed along that
            // offset, plus OrbitalVelocity along the offset turned 90 degrees, which gives a
            // spiral when nonzero.
            GetComponent<Rigidbody2D>().velocity = ((Vector2)transform.position - EmittedPosition).normalized * Speed + (Vector2)(Quaternion.Euler(0, 0, 90.0f) * ((Vector2)transform.position - EmittedPosition).normalized * OrbitalVelocity);

            if (Time.time >= DestroyTime) Destroy(gameObject);
        }

        public void Init(Vector2 direction, float speed, float lifeTime, float orbital = 0.0f)
        {
            EmittedPosition = transform.position;

            // Nudges the bullet off the emit point so the offset in Update is nonzero; a zero
            // vector normalizes to zero and would leave the bullet motionless.
            transform.position += (Vector3)(direction.normalized * 0.1f);

            OrbitalVelocity = orbital;
            DestroyTime = Time.time + lifeTime;

            Speed = speed;
        }
    }
}
