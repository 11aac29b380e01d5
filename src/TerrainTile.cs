/*
 * Picks each cell's sprite from which of its four edge neighbours hold any tile. When a cell
 * changes, the whole surrounding 3x3 block is refreshed so the neighbours re-evaluate their
 * sprites.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

namespace EldaVel
{
    /// <summary>Chooses its sprite per cell from the occupancy of its four neighbours.</summary>
    [CreateAssetMenuAttribute(menuName="EldaVel/Connected Terrain Tile")]
    public sealed class TerrainTile : TileBase
    {
        [Tooltip("World01_01 through World01_16: 3x3 block, vertical strip, horizontal strip, isolated tile.")]
        public Sprite[] edges = new Sprite[16];
        public override void RefreshTile(Vector3Int position, ITilemap map)
        {
            for (int y = -1; y <= 1; y++)
                for (int x = -1; x <= 1; x++)
                    map.RefreshTile(position + new Vector3Int(x, y, 0));
        }

        public override void GetTileData(Vector3Int position, ITilemap map, ref TileData data)
        {
            bool left = map.GetTile(position + Vector3Int.left) != null;
            bool right = map.GetTile(position + Vector3Int.right) != null;
            bool up = map.GetTile(position + Vector3Int.up) != null;
            bool down = map.GetTile(position + Vector3Int.down) != null;
            // 0 means only the right neighbour exists, 2 only the left, and 1 both or neither. The
            // vertical value follows the same rule, with down in place of right and up in place of
            // left.
            int horizontal = left ? (right ? 1 : 2) : (right ? 0 : 1);
            int vertical = up ? (down ? 1 : 2) : (down ? 0 : 1);
            // Examples: left and right only gives 12 + 1 = 13; up only gives 9 + 2 = 11; right and
            // down only gives 0; no neighbours gives 15.
            int index = (!left && !right && !up && !down) ? 15 :
                        (!left && !right) ? 9 + vertical :
                        (!up && !down) ? 12 + horizontal : vertical * 3 + horizontal;
            data.sprite = edges[index];
            data.color = Color.white;
            data.transform = Matrix4x4.identity;
            // Every cell collides as a full grid square.
            data.colliderType = Tile.ColliderType.Grid;
            data.flags = TileFlags.LockColor;
        }
    }
}
