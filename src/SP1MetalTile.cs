using UnityEngine;
using UnityEngine.Tilemaps;

namespace EldaVel
{
    /// <summary>
    /// A continuous hull with a different treatment for visible outside edges and actual
    /// terrain interior. The role is chosen from the tilemap occupancy at draw time.
    /// </summary>
    [CreateAssetMenu(menuName = "EldaVel/SP1 Metal Tile")]
    public sealed class SP1MetalTile : TileBase
    {
        public Sprite surfaceSprite;
        public Sprite interiorSprite;
        public Color interiorTint = new Color(.4f, .58f, .62f, 1f);

        public override void RefreshTile(Vector3Int position, ITilemap map)
        {
            // Neighbours are refreshed as well, because a neighbour's sprite depends on whether
            // this cell is filled.
            map.RefreshTile(position);
            map.RefreshTile(position + Vector3Int.left);
            map.RefreshTile(position + Vector3Int.right);
            map.RefreshTile(position + Vector3Int.up);
            map.RefreshTile(position + Vector3Int.down);
        }

        public override void GetTileData(Vector3Int position, ITilemap map, ref TileData data)
        {
            // Only the four edge neighbours count; diagonal gaps still give the interior sprite.
            bool fullyInsideHull =
                map.GetTile(position + Vector3Int.left) &&
                map.GetTile(position + Vector3Int.right) &&
                map.GetTile(position + Vector3Int.up) &&
                map.GetTile(position + Vector3Int.down);
            data.sprite = fullyInsideHull ? interiorSprite : surfaceSprite;
            data.color = fullyInsideHull ? interiorTint : Color.white;
            // The transform is reset so that a rotation or flip from the tilemap cannot carry
            // over.
            data.transform = Matrix4x4.identity;
            // Collision must remain even when only the interior treatment is assigned.
            data.colliderType = Tile.ColliderType.Grid;
            // Keep the chosen tint from being overridden by the tilemap.
            data.flags = TileFlags.LockColor;
        }
    }
}
