/*
 * Shows and hides a circular field made of a scene-persistent 2D collider object, created in
 * Start, and a shader radius on a mesh that eases toward a target each frame. OpenField turns on,
 * places and sizes the collider, plays the open sounds and sets the shader center and target
 * radius. CloseField plays the close sounds, resets the target to the default and disables the
 * collider at once, so the visual shrinks after collision has already stopped. Start must run
 * before either call.
 */
using Cysharp.Threading.Tasks.Triggers;
using Ixrolor;
using Seldemex.Utilities;
using UnityEngine;

namespace JalneNix.Effects
{
    public class APField : MonoBehaviour
    {
        [SerializeField] private GameObject APFieldColliderPrefab;
        [SerializeField] private MeshRenderer APFieldEffect;
        [SerializeField] private AudioSource APFieldSESource;
        [SerializeField] private AudioClip APFieldSE;
        [SerializeField] private AudioClip APFieldCloseSE;

        [SerializeField] private AK.Wwise.Event openSound;
        [SerializeField] private AK.Wwise.Event closeSound;

        [SerializeField] private float EffectDefaultRadius = -5f;

        private PolygonCollider2DCircleHelper APFieldCollider;
        private float effectCurrentRadius = -5f;
        private float effectTargetRadius = -5f;

        private void Start()
        {
            // The collider object sits outside this object's hierarchy, survives scene loads and
            // stays inactive until OpenField.
            APFieldCollider = Instantiate(APFieldColliderPrefab).GetComponent<PolygonCollider2DCircleHelper>();
            DontDestroyOnLoad(APFieldCollider.gameObject);
            APFieldCollider.gameObject.SetActive(false);
        }

        private void Update()
        {
            // Eases with t = deltaTime × 4, which Lerp clamps to 1: at 60 fps t ≈ 0.067, so going
            // from -5 to 3 moves about 0.53 on the first frame, and below 4 fps it snaps. The
            // material is written only when the value changes.
            var newValue = Mathf.Lerp(effectCurrentRadius, effectTargetRadius, Time.deltaTime * 4f);
            if (effectCurrentRadius != newValue)
            {
                effectCurrentRadius = newValue;
                APFieldEffect.material.SetFloat("_Radius", effectCurrentRadius);
            }
        }

        public void OpenField(Vector2 position, float Radius)
        {
            APFieldCollider.gameObject.SetActive(true);
            APFieldCollider.transform.position = position;
            APFieldCollider.SetCirclePolygon(Radius, 20);
            APFieldSESource.PlayOneShot(APFieldSE);
            openSound.Post(gameObject);
            APFieldEffect.material.SetVector("_Center", new Vector4(position.x, position.y, 0f, 0f));
            effectTargetRadius = Radius;
        }

        public void CloseField()
        {
            APFieldSESource.PlayOneShot(APFieldCloseSE);
            closeSound.Post(gameObject);
            effectTargetRadius = EffectDefaultRadius;
            APFieldCollider.gameObject.SetActive(false);
        }
    }
}
