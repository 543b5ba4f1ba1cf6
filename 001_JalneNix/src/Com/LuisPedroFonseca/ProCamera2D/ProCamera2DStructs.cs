/*
 * Plain data structs for the camera: per-corner collision flags, shake layer settings, optional
 * numeric boundaries and four corner ray origins. Only ConstantShakeLayer is marked serializable,
 * so it is the only one here that Unity can store in inspector fields.
 */
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    public struct CameraCollisionState
    {
        /// <summary>
        /// Eight flags, a V one and an H one for each of the four corners.
        /// </summary>
        public bool VTopLeft;
        public bool HTopLeft;
        public bool VTopRight;
        public bool HTopRight;
        public bool VBottomLeft;
        public bool HBottomLeft;
        public bool VBottomRight;
        public bool HBottomRight;
    }

    [System.Serializable]
    public struct ConstantShakeLayer
    {
        [MinMaxSlider(0.001f, 10f)]
        public Vector2 Frequency;

        /// <summary>
        /// Range limits what the inspector accepts; code can still assign values outside 0 to 100.
        /// </summary>
        [Range(0f, 100f)]
        public float AmplitudeHorizontal;

        [Range(0f, 100f)]
        public float AmplitudeVertical;

        [Range(0f, 100f)]
        public float AmplitudeDepth;
    }

    public struct NumericBoundariesSettings
    {
        /// <summary>
        /// A master flag, then one Use flag paired with each of the four boundary values.
        /// </summary>
        public bool UseNumericBoundaries;
        public bool UseTopBoundary;
        public float TopBoundary;
        public bool UseBottomBoundary;
        public float BottomBoundary;
        public bool UseLeftBoundary;
        public float LeftBoundary;
        public bool UseRightBoundary;
        public float RightBoundary;
    }

    public struct RaycastOrigins
    {
        public Vector3 TopRight;
        public Vector3 TopLeft;
        public Vector3 BottomRight;
        public Vector3 BottomLeft;
    }
}
