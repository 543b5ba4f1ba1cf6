/*
 * Periodically fires a ring of Bullet prefabs from this object's position. The bullets are spaced
 * evenly around a circle, with optional random jitter, and each gets the configured speed,
 * lifetime and orbital velocity.
 */
using UnityEngine;

namespace JalneNix.Entities
{
    public class BulletSpawner : MonoBehaviour
    {
        [SerializeField] private GameObject _BulletPrefab = default;
        [SerializeField] private float _Interval = default;
        [SerializeField] private int _EmitPerCycle = default;
        [SerializeField, Min(0.0f)] private float _Randomize;
        [SerializeField, Min(0.0f)] private float _Speed;
        [SerializeField, Min(0.0f)] private float _Lifetime;
        [SerializeField, Min(0.0f)] private float _OrbitalVelocity;

        private float IntervalTimer;

        private void Start()
        {
            IntervalTimer = Time.time;

        }

        private void Update()
        {
            // Fires once more than _Interval seconds have passed; the timer restarts at the
            // current time, not at the scheduled time.
            if (Time.time - IntervalTimer > _Interval)
            {
                Spawn();
                IntervalTimer = Time.time;
            }
        }

        private void Spawn()
        {
            for (int i = 0; i < _EmitPerCycle; i++)
            {
                // The angle is a fraction of a full turn. For example, with 4 per cycle, i = 1
                // gives 0.25 (90 degrees), and _Randomize 1 shifts it by up to half of the 0.25
                // spacing either way.
                var angle = ((float)i / _EmitPerCycle + Random.Range(-0.5f, 0.5f) * (1 / (float)_EmitPerCycle) * _Randomize) * Mathf.PI * 2.0f;

                var vec = (Vector2)(Quaternion.Euler(0.0f, 0.0f, angle * Mathf.Rad2Deg) * (Vector3)Vector2.right);

                var obj = Instantiate(_BulletPrefab, transform.position, Quaternion.identity);

                obj.GetComponent<Bullet>().Init(vec, _Speed, _Lifetime, _OrbitalVelocity);
            }
        }
    }
}
