// Stand-in for UnityEngine.Tilemaps TileBase, Tile, TileData and ITilemap: tile data only, no tilemap rendering.
namespace UnityEngine.Tilemaps
{
    public abstract class TileBase : ScriptableObject
    {
        public virtual void GetTileData(Vector3Int position, ITilemap tilemap, ref TileData tileData)
        {
        }
    }

    public class Tile : TileBase
    {
        public Sprite sprite;

        // As Unity: fills the cell's data from this tile's own values.
        public override void GetTileData(Vector3Int position, ITilemap tilemap, ref TileData tileData)
        {
            tileData.sprite = sprite;
        }
    }

    public struct TileData
    {
        public Sprite sprite { get; set; }
    }

    public class ITilemap
    {
    }
}
