/*
 * Scales a Light with the area volume. Intensity becomes DefaultIntensity times volume, and the
 * colour's RGB is multiplied by volume while alpha keeps LightColor's alpha.
 */
using UnityEngine;

namespace JalneNix.Environment
{
    [RequireComponent(typeof(Light))]
    public class EnvironmentVolumableLight : EnvironmentVolumable
    {
        [SerializeField]
        private Color LightColor = Color.white;

        [SerializeField]
        private Light _TargetLight;

        [SerializeField]
        private float DefaultIntensity;

        private float _Volume;

        public override float Volume
        {
            get { return _Volume; }
            set
            {
                // DefaultIntensity 2 at volume 0.5 gives intensity 1 and half-bright colour.
                // Setting Volume before Start runs requires _TargetLight to be assigned in the
                // Inspector.
                _TargetLight.intensity = DefaultIntensity * value;
                _TargetLight.color = LightColor * value;
                _TargetLight.color = new Color(_TargetLight.color.r, _TargetLight.color.g, _TargetLight.color.b,
                    LightColor.a);
                _Volume = value;
            }
        }

        // Start is called before the first frame update
        void Start()
        {
            if (!_TargetLight)
            {
                _TargetLight = GetComponent<Light>();
            }
        }

        // Update is called once per frame
        void Update()
        {
        }
    }
}
