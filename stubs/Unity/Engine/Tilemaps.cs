// Stand-in for UnityEngine.Tilemaps (TileBase, Tile, TileData, ITilemap, Tilemap) and Grid (settings only): not the real Unity engine.
using System;
using System.Collections.Generic;
using System.Linq;
namespace UnityEngine
{
    /// <summary>
    /// Grid has no members here, unlike Unity's Grid with cellSize and cell-to-world conversions.
    /// </summary>
    public sealed class Grid : Behaviour { }
}
namespace UnityEngine.Tilemaps
{
    [Flags] public enum TileFlags { None = 0, LockColor = 1, LockTransform = 2, InstantiateGameObjectRuntimeOnly = 4, KeepGameObjectRuntimeOnly = 8, LockAll = LockColor | LockTransform }
    public struct TileData
    {
        public Sprite sprite { get; set; } public Color color { get; set; } public Matrix4x4 transform { get; set; }
        public GameObject gameObject { get; set; } public TileFlags flags { get; set; } public Tile.ColliderType colliderType { get; set; }
    }
    public abstract class TileBase : ScriptableObject
    {
        public virtual void RefreshTile(Vector3Int position, ITilemap tilemap) => tilemap.RefreshTile(position);
        public virtual void GetTileData(Vector3Int position, ITilemap tilemap, ref TileData tileData) { }
    }
    /// <summary>
    /// Unlike Unity's Tile, this one has no sprite, color, transform or flags fields and does not
    /// override GetTileData, so a plain Tile leaves the default TileData with no sprite.
    /// </summary>
    public class Tile : TileBase
    {
        public enum ColliderType { None, Sprite, Grid }
    }
    public class ITilemap
    {
        internal Tilemap map; internal readonly HashSet<Vector3Int> dirty = new();
        public TileBase GetTile(Vector3Int position) => map.GetTile(position);
        public T GetTile<T>(Vector3Int position) where T : TileBase => map.GetTile(position) as T;
        public void RefreshTile(Vector3Int position) => dirty.Add(position);
    }
    public sealed class Tilemap : Behaviour
    {
        internal sealed class Cell { public TileBase tile; public TileData data; }
        readonly Dictionary<Vector3Int, Cell> cells = new(); ITilemap view;
        ITilemap View => view ??= new ITilemap { map = this };
        public void SetTile(Vector3Int position, TileBase tile)
        {
            cells.TryGetValue(position, out var old);
            if (tile) cells[position] = new Cell { tile = tile }; else cells.Remove(position);
            var by = tile ? tile : old?.tile; if (by) by.RefreshTile(position, View); else View.RefreshTile(position);
            Flush();
        }
        void Flush()
        {
            foreach (var p in View.dirty.ToList())
            {
                if (!cells.TryGetValue(p, out var c)) continue;
                var d = new TileData { color = Color.white, transform = Matrix4x4.identity, colliderType = Tile.ColliderType.Sprite };
                c.tile.GetTileData(p, View, ref d); c.data = d;
            }
            View.dirty.Clear();
        }
        public void RefreshTile(Vector3Int position) { View.RefreshTile(position); Flush(); }
        public TileBase GetTile(Vector3Int position) => cells.TryGetValue(position, out var c) ? c.tile : null;
        public T GetTile<T>(Vector3Int position) where T : TileBase => GetTile(position) as T;
        public Sprite GetSprite(Vector3Int position) => cells.TryGetValue(position, out var c) ? c.data.sprite : null;
        public Color GetColor(Vector3Int position) => cells.TryGetValue(position, out var c) ? c.data.color : Color.white;
    }
}
