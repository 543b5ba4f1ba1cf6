// Stand-in for Cinemachine (virtual camera, confiner, impulse source): values kept, no camera is driven.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineVirtualCamera : MonoBehaviour
    {
        // As Cinemachine: the virtual camera is placed at once, without damping.
        public void ForceCameraPosition(Vector3 pos, Quaternion rot)
        {
            transform.position = pos;
            transform.rotation = rot;
        }
    }

    public class CinemachineConfiner : MonoBehaviour
    {
        public void InvalidatePathCache()
        {
        }
    }

    [System.Serializable]
    public class CinemachineImpulseDefinition
    {
        public float m_AmplitudeGain = 1f;
    }

    public class CinemachineImpulseSource : MonoBehaviour
    {
        public CinemachineImpulseDefinition m_ImpulseDefinition = new CinemachineImpulseDefinition();

        public void GenerateImpulse()
        {
        }

        public void GenerateImpulse(Vector3 velocity)
        {
        }
    }
}

namespace Cinemachine.Utility
{
    // The project only names this namespace (using CameraManager.cs), so it holds an empty class.
    public static class UnityVectorExtensions
    {
    }
}
