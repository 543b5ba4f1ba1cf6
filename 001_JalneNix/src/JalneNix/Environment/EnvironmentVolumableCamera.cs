/*
 * Supplies a camera background colour whose alpha is the current volume. It registers with the
 * camera's environment host on Initialize and unregisters on destroy.
 */
using System;
using Cysharp.Threading.Tasks;
using Unity.Mathematics;
using UnityEngine;

namespace JalneNix.Environment
{
    public class EnvironmentVolumableCamera : EnvironmentVolumable, IInitializable
    {
        [SerializeField]
        private Color _CameraColor;

        public Color CameraColor
        {
            get
            {
                // Rebuilt on every read so alpha reflects the latest volume; volume 0.5 gives the
                // serialized RGB with alpha 0.5, which is its blend weight.
                volumedColor = _CameraColor;
                volumedColor.a = Volume;
                return volumedColor;
            }
        }

        private Color volumedColor;
        
        private CameraManager cameraManager;

        /// <summary>
        /// Fetched from SubsystemManager on first use and cached.
        /// </summary>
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
        
        // Start is called before the first frame update
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
        }

        void OnDestroy()
        {
            if (this.CameraManager)
            {
                this.CameraManager.CameraEnvironmentHost.UnregisterEnvironment(this);
            }
        }

        public UniTask Initialize()
        {
            this.CameraManager.CameraEnvironmentHost.RegisterEnvironment(this);
            return UniTask.CompletedTask;
        }
    }
}
