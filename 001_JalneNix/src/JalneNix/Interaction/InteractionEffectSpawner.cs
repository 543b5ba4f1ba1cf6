/*
 * Serves as a scene-wide point for spawning hit, spark, explosion, field-item and soul-tip
 * prefabs, and for camera shakes with an impact sound. It is reached through the static Instance,
 * and the first copy to wake up claims it. Each spawn method instantiates a serialized prefab at a
 * 2D position. ShakeCamera drives a Cinemachine impulse source, scaling its amplitude from the
 * caller's gain.
 */
using Cinemachine;
using JalneNix.ItemSystem;
using UnityEngine;

namespace JalneNix.Interaction
{
    public class InteractionEffectSpawner : MonoBehaviour
    {
        public static InteractionEffectSpawner Instance { get; private set; }

        [SerializeField] private GameObject[] HitEffects;
        [SerializeField] private GameObject Explosion;
        [SerializeField] private GameObject Spark;
        [SerializeField] private CinemachineImpulseSource ImpulseSource;
        [SerializeField] private AudioSource CameraShakeImpactSoundSource;
        [SerializeField] private GameObject FieldItemPrefab;
        [SerializeField] private GameObject soulTipPrefab;

        private void Awake()
        {
            // The first spawner keeps Instance; any later one destroys its whole GameObject, so
            // the first assignment is never replaced.
            if (!Instance)
            {
                Instance = this;
            }
            else
            {
                Destroy(gameObject);
            }
        }

        public void SpawnSpark(Vector2 position)
        {
            Instantiate(Spark, position, Quaternion.identity);
        }

        public void SpawnHitEffect(Vector2 position, int index)
        {
            // Wraps the index around the array: with 3 effects, index 7 picks effect 1. A spark is
            // always spawned along with the chosen effect.
            var i = index % HitEffects.Length;
            Instantiate(HitEffects[i], position, Quaternion.identity);
            Instantiate(Spark, position, Quaternion.identity);
        }

        public void SpawnHitEffect(Vector2 position)
        {
            // The int overload of Random.Range excludes its upper bound, so every hit effect can
            // be picked.
            SpawnHitEffect(position, Random.Range(0, HitEffects.Length));
        }

        public void SpawnExplosion(Vector2 position)
        {
            Instantiate(Explosion, position, Quaternion.identity);
        }

        public void SpawnFieldItem(Vector2 position, string itemName, int count = 1)
        {
            // The prefab is instantiated even when it lacks a FieldItem; the item is set only when
            // the component is found.
            var item = Instantiate(FieldItemPrefab, position, Quaternion.identity).GetComponent<FieldItem>();
            if (item)
            {
                item.SetItem(itemName, count);
            }
        }

        public void ShakeCamera(float gain = 1f, bool impactSound = true)
        {
            if(impactSound)
            {
                // Stop before Play restarts the impact sound from its beginning even if it is
                // still playing.
                CameraShakeImpactSoundSource.Stop();
                CameraShakeImpactSoundSource.Play();
            }

            // The amplitude is twice the gain: a gain of 10 gives 20.
            ImpulseSource.m_ImpulseDefinition.m_AmplitudeGain = 2f * gain;
            ImpulseSource.GenerateImpulse();
        }

        public void SpawnSoulTip(Vector2 position, int count, float diffuseMin, float diffuseMax)
        {
            for (int i = 0; i < count; i++)
            {
                // A random angle in radians is converted to degrees for a Z rotation of the right
                // vector. For example, π/2 gives 90°, which pushes the tip straight up with the
                // drawn magnitude; a count of 0 or less spawns nothing.
                float deg = Random.Range(0f, Mathf.PI * 2f);
                float randomForceMagnitude = Random.Range(diffuseMin, diffuseMax);
                var obj = Instantiate(soulTipPrefab, position + new Vector2(0f, 0f), Quaternion.identity);
                obj.GetComponent<Rigidbody2D>().AddForce(Quaternion.Euler(0f, 0f, deg * Mathf.Rad2Deg) * (Vector3)(randomForceMagnitude * Vector2.right), ForceMode2D.Impulse);
            }
        }
    }
}
