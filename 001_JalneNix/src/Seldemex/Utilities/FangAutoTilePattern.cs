/*
 * A ScriptableObject asset holding plain tile data: mask, combination, sprite frames and pattern.
 */
using UnityEngine;

namespace Seldemex.Utilities
{
    public class FangAutoTilePattern : ScriptableObject
    {
        public int Mask;
        public int Combination;
        public Sprite[] Frames;

        public int[] Pattern = new int[4];
    }
}
