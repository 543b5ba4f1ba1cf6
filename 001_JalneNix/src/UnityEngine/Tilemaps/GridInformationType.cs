/*
 * Internal serializable enum naming the value kinds that grid information can hold.
 */
namespace UnityEngine.Tilemaps
{
    [System.Serializable]
    internal enum GridInformationType
    {
        Integer,
        String,
        Float,
        Double,
        UnityObject,
        Color
    }
}
