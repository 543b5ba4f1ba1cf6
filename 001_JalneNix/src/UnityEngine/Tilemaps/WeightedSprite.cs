namespace UnityEngine.Tilemaps
{
    [System.Serializable]
    public struct WeightedSprite
    {
        public Sprite Sprite;
        /// <summary>
        /// Weights are relative to the array total. A weight of 0 is never chosen, because pick
        /// only goes negative on a positive subtraction.
        /// </summary>
        public int Weight;
    }
}
