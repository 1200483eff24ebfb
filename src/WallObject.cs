/*
 * A wall tile that switches can lower and raise. While raised it is listed in the static
 * tilesWithWalls, which IsWallAt searches by tile. Init must create that list before any wall
 * handles PlayerObjectLoaded, because Awake only subscribes. Activate and Deactivate keep the list
 * and the renderer in step, and only Activate announces itself with WallActivated.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;

public class WallObject : MonoBehaviour
{
    /// <summary>
    /// Stores only these tiles, which hold a wall.
    /// </summary>
    static List<WallObject> _tilesWithWalls;
    public static List<WallObject> tilesWithWalls
    {
        get
        {
            return _tilesWithWalls;
        }
    }

    public SpriteRenderer The_renderer { get; private set; }

    // Get the positon of Tile in Tilemap and convert it to a Vector3
    public Vector3Int tilemapPosition;

    /// <summary>
    /// True when the wall starts with gitterSprite; such walls keep their sprite whatever SetSprite
    /// is given.
    /// </summary>
    bool isFence;

    public static void Init()
    {
        _tilesWithWalls = new List<WallObject>();
    }

    /// <summary>
    /// Searches the list one wall at a time, so only raised walls are found.
    /// </summary>
    public static bool IsWallAt(Vector3Int position)
    {
        var hasWall = WallObject.tilesWithWalls.FirstOrDefault(w => w.tilemapPosition == position);
        return hasWall != null;
    }



    void Awake()
    {
        tilemapPosition = GameManager.instance.tilemap.WorldToCell(transform.position);
        // Snaps the object onto its cell's world position.
        transform.position = GameManager.instance.tilemap.CellToWorld(tilemapPosition);
        
        MessageHub.StartListening(MessageType.PlayerObjectLoaded, OnPlayerObjectLoaded);

        MessageHub.StartListening(MessageType.LevelBeingReset, OnLevelBeingReset);

        The_renderer = GetComponent<SpriteRenderer>();

        if (The_renderer.sprite == GameManager.instance.gitterSprite) {
            isFence = true;
        } else {
            isFence = false;
        }
    }

    void OnLevelBeingReset(Message obj)
    {
        The_renderer.enabled = true;
        // Relists the wall after a reset without adding a duplicate.
        if (!tilesWithWalls.Contains(this))
            tilesWithWalls.Add(this);
    }

    void OnPlayerObjectLoaded(Message obj)
    {
        tilesWithWalls.Add(this);
    }


    /// <summary>
    /// Compares only the tile position; this is an overload, not an override of object.Equals.
    /// </summary>
    public bool Equals(Vector3Int other)
    {
        return tilemapPosition == other;
    }

    public void SetSprite(Sprite s)
    {
        if (!isFence)
            The_renderer.sprite = s;
    }

    public void Activate()
    {
        if (!tilesWithWalls.Contains(this))
            tilesWithWalls.Add(this);
        The_renderer.enabled = true;

        MessageHub.PushQueue(new Message(MessageType.WallActivated, this));
    }

    public void Deactivate()
    {
        if (tilesWithWalls.Contains(this))
            tilesWithWalls.Remove(this);
        The_renderer.enabled = false;
    }
}
