using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    /// <summary>
    /// Shows a Vector2 field (x = minimum, y = maximum) as a range slider between Min and Max in
    /// the inspector. Values set from code are not clamped.
    /// </summary>
    public class MinMaxSliderAttribute : PropertyAttribute
    {
        public readonly float Min;
        public readonly float Max;

        public MinMaxSliderAttribute(float min, float max)
        {
            Min = min;
            Max = max;
        }
    }
}
