/*
 * Blends the camera background colour each frame from all registered EnvironmentVolumableCamera
 * components, weighting each colour by its alpha.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Mathematics;
using UnityEngine;

namespace JalneNix.Environment
{
    [RequireComponent(typeof(Camera))]
    public class CameraEnvironmentHost : MonoBehaviour
    {
        public IReadOnlyList<EnvironmentVolumableCamera> AppliedEnvironment => appliedEnvironment;

        private List<EnvironmentVolumableCamera> appliedEnvironment = new List<EnvironmentVolumableCamera>();

        [SerializeField] private Camera _Camera;

        // Start is called before the first frame update
        void Start()
        {
            if (!_Camera)
            {
                _Camera = GetComponent<Camera>();
            }
        }

        private Vector3 tempColor;

        void Update()
        {
            var sum = Vector3.zero;
            var a = 0f;

            foreach (var env in appliedEnvironment)
            {
                if (!env)
                {
                    continue;
                }

                var col = env.CameraColor;
                a += col.a;
                sum += new Vector3(col.r, col.g, col.b) * col.a;
            }


            // Alpha-weighted average: pure red at alpha 0.25 and pure blue at 0.75 give (0.25, 0,
            // 0.75). With zero total weight the sum stays black.
            if (a != 0f)
                sum /= a;

            // The camera is written only when the blend changes, and the background alpha is
            // always set to 0.
            if (sum != tempColor)
            {
                _Camera.backgroundColor = new Color(sum.x, sum.y, sum.z, 0f);
                tempColor = sum;
            }
        }

        public void RegisterEnvironment(EnvironmentVolumableCamera environment)
        {
            // Duplicates are not prevented; a component registered twice counts twice, and each
            // unregister removes one entry.
            appliedEnvironment.Add(environment);
        }

        public void UnregisterEnvironment(EnvironmentVolumableCamera environment)
        {
            if (appliedEnvironment.Contains(environment))
                appliedEnvironment.Remove(environment);
        }
    }
}
