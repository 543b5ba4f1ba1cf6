/*
 * Turns an area's volume changes into camera background requests. When volume starts rising, it
 * submits its colour and layers to CameraBackground. When volume starts falling, it releases them,
 * using its instance ID as the owner token.
 */
using UnityEngine;

namespace JalneNix.Environment
{
    public class EnvironmentVolumableBackground : EnvironmentVolumable
    {
        [SerializeField]
        private Color color;

        [SerializeField]
        private Texture2D[] layers;

        private int? token;
        private float tempDelta;
        private float volume;

        private CameraManager cameraManager;

        protected CameraManager CameraManager
        {
            get
            {
                if (cameraManager == null)
                {
                    cameraManager = SubsystemManager.GetSystem<CameraManager>();
                }

                return cameraManager;
            }
        }

        public override float Volume
        {
            get { return volume; }
            set
            {
                if (!token.HasValue)
                {
                    UpdateToken();
                }

                var delta = value - volume;

                // Compares against the previous step's direction, so a ramp calls SetLayers or
                // UnregisterLayers once at its start rather than every frame. For example, steps
                // +0.01 and +0.01 call SetLayers only on the first.
                if (delta > 0f && tempDelta <= 0f)
                {
                    this.CameraManager.CameraBackground.SetLayers(token.Value, color, layers);
                }
                else if (delta < 0f && tempDelta >= 0f)
                {
                    this.CameraManager.CameraBackground.UnregisterLayers(token.Value);
                }

                tempDelta = delta;
                volume = value;
            }
        }

        private void UpdateToken()
        {
            token = GetInstanceID();
        }

        void OnDestroy()
        {
            if (!token.HasValue)
            {
                UpdateToken();
            }

            // Releases the background on destroy; this has effect only while this component still
            // owns it.
            this.CameraManager.CameraBackground.UnregisterLayers(token.Value);
        }

        // Start is called before the first frame update
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
        }
    }
}
