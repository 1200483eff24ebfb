// Stand-in for the Unity engine: tilemaps (cells to tiles in a dictionary, cell size 1, origin 0).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Tilemaps
{
    public class TileBase : ScriptableObject
    {
        public TileBase() { }
        public TileBase(string name) { this.name = name; }
    }

    public class Tile : TileBase
    {
        public Sprite sprite;
        public Color color = Color.white;
        public Tile() { }
        public Tile(string name) : base(name) { }
    }

    public struct TileAnimationData { }

    public class Tilemap : Behaviour
    {
        readonly Dictionary<Vector3Int, TileBase> tiles = new Dictionary<Vector3Int, TileBase>();

        public Vector3 cellSize => Vector3.one;
        /// <summary>
        /// Ignores the transform, Grid and z, unlike Unity's conversion.
        /// </summary>
        public Vector3Int WorldToCell(Vector3 worldPosition) => new Vector3Int(Mathf.FloorToInt(worldPosition.x), Mathf.FloorToInt(worldPosition.y), 0);
        public Vector3 CellToWorld(Vector3Int cellPosition) => new Vector3(cellPosition.x, cellPosition.y, 0);

        public TileBase GetTile(Vector3Int position) => tiles.TryGetValue(position, out var t) && t ? t : null;
        public T GetTile<T>(Vector3Int position) where T : TileBase => GetTile(position) as T;
        /// <summary>A null tile removes the cell.</summary>
        public void SetTile(Vector3Int position, TileBase tile) { if (tile == null) tiles.Remove(position); else tiles[position] = tile; }

        /// <summary>Spans the used cells: min inclusive, max exclusive.</summary>
        public BoundsInt cellBounds
        {
            get
            {
                if (tiles.Count == 0) return new BoundsInt(Vector3Int.zero, Vector3Int.zero);
                // Recomputed from the stored cells on each read, so it shrinks at once; Unity
                // waits for CompressBounds.
                int xMin = tiles.Keys.Min(p => p.x), yMin = tiles.Keys.Min(p => p.y), zMin = tiles.Keys.Min(p => p.z);
                int xMax = tiles.Keys.Max(p => p.x), yMax = tiles.Keys.Max(p => p.y), zMax = tiles.Keys.Max(p => p.z);
                return new BoundsInt(new Vector3Int(xMin, yMin, zMin), new Vector3Int(xMax - xMin + 1, yMax - yMin + 1, zMax - zMin + 1));
            }
        }
    }

    public class TilemapRenderer : Renderer { }
}
