/*
 * A tile that picks one sprite per cell by weight. It seeds Unity's Random from the cell
 * coordinates, so the same cell and sprite list give the same choice each time tile data is
 * requested.
 */
namespace UnityEngine.Tilemaps
{
    /// <summary>
    /// 重み付きでランダムにスプライトを選ぶタイル
    /// </summary>
    [System.Serializable]
    [CreateAssetMenu(fileName = "New Weighted Random Tile", menuName = "Tiles/Weighted Random Tile")]
    public class WeightedRandomTile : Tile
    {
        [SerializeField]
        public WeightedSprite[] Sprites;

        public override void GetTileData(Vector3Int location, ITilemap tileMap, ref TileData tileData)
        {
            base.GetTileData(location, tileMap, ref tileData);

            // With no candidates, the sprite set by the base tile stays.
            if (Sprites == null || Sprites.Length == 0)
            {
                return;
            }

            // Shifts, adds and XORs mix x and then y into a 64-bit value, and the int cast keeps
            // its low 32 bits as the seed.
            long hash = location.x;
            hash = hash + 2882343476L + (hash << 15);
            hash = (hash + 159903659L) ^ (hash >> 11);
            hash ^= location.y;
            hash = hash + 1185682173L + (hash << 7);
            hash = (hash + 3197579439L) ^ (hash << 11);
            // This reseeds Unity's shared Random state, and other users of Random continue from
            // it.
            Random.InitState((int)hash);

            int totalWeight = 0;
            foreach (var weightedSprite in Sprites)
            {
                totalWeight += weightedSprite.Weight;
            }

            // Range excludes the upper bound, so pick runs from 0 to totalWeight minus one. A
            // total of zero gives zero, no sprite matches, and the base sprite stays.
            int pick = Random.Range(0, totalWeight);
            foreach (var weightedSprite in Sprites)
            {
                // Weights are subtracted until pick goes negative. With weights 3 and 1, picks 0
                // to 2 choose the first sprite and pick 3 chooses the second.
                pick -= weightedSprite.Weight;
                if (pick < 0)
                {
                    tileData.sprite = weightedSprite.Sprite;
                    return;
                }
            }
        }
    }
}
