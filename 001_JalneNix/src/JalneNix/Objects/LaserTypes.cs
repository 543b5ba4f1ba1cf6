using JalneNix.Interaction;
using UnityEngine;

namespace JalneNix.Objects
{
    /// <summary>
    /// Endpoints are 2D. EntityType comes from JalneNix.Interaction.
    /// </summary>
    public interface ILaser
    {
        void Set(Vector2 from, Vector2 to);
        void On();
        void Off();
        void SetEntityType(EntityType entityType);
    }

    public enum LaserBeamerModeType
    {
        Continuous,
        FixedDirection,
        Release
    }
}
