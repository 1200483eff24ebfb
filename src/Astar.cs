/*
 * Represents search nodes for a path search on integer grid cells. Each AstarNode holds a cell,
 * its cost so far (g), its estimate to the goal (h) and a link to the node it was reached from, so
 * a path can be read back by following previous. Nodes count as equal by cell alone, so a node can
 * be matched against other nodes or against a bare Vector3Int whatever its costs. The Astar
 * component has no code of its own.
 */
using UnityEngine;

public class Astar : MonoBehaviour
{
}

public class AstarNode
{
    public float g_cost;
    public float h_cost;
    public Vector3Int position;
    public AstarNode previous;
    /// <summary>
    /// Computed on each read, so a later Update that changes g_cost shows at once; g 3 and h 4 give
    /// 7.
    /// </summary>
    public float f_cost { get { return g_cost + h_cost; } }

    /// <summary>
    /// Costs start at 0 and previous at null, the field defaults.
    /// </summary>
    public AstarNode(Vector3Int _position)
    {
        position = _position;
    }

    public AstarNode(float _g_cost, float _h_cost, Vector3Int _position)
    {
        g_cost = _g_cost;
        h_cost = _h_cost;
        position = _position;
        previous = null;
    }

    public AstarNode(float _g_cost, float _h_cost, Vector3Int _position, AstarNode _previous)
    {
        g_cost = _g_cost;
        h_cost = _h_cost;
        position = _position;
        previous = _previous;
    }

    /// <summary>
    /// Re-links the node to a new predecessor with its new cost; h_cost is left as it was.
    /// </summary>
    public void Update(AstarNode new_previous, float new_g_cost)
    {
        previous = new_previous;
        g_cost = new_g_cost;
    }

    public static bool operator ==(AstarNode a, AstarNode b)
    {
        // Casting to object makes these reference comparisons, so they do not call this operator
        // again.
        if ((object)a == null && (object)b == null)
        {
            return true;
        }

        if ((object)a == null || (object)b == null)
        {
            return false;
        }

        // Only the cell counts: two nodes at (2,3,0) are equal even with different costs or
        // predecessors.
        return a.position == b.position;
    }

    public static bool operator !=(AstarNode a, AstarNode b)
    {
        if ((object)a == null && (object)b == null)
        {
            return false;
        }

        if ((object)a == null || (object)b == null)
        {
            return true;
        }

        return (a.position != b.position);
    }

    public static bool operator ==(AstarNode a, Vector3Int b)
    {
        // A null node never equals a position, whatever its value.
        if (a == null)
        {
            return false;
        }

        return a.position == b;
    }

    public static bool operator !=(AstarNode a, Vector3Int b)
    {
        if (a == null)
        {
            return true;
        }

        return a.position != b;
    }

    public override bool Equals(object obj)
    {
        try
        {
            // A null obj throws here and a non-node obj fails the cast; both fall back to the
            // object-level Equals.
            return ((AstarNode)obj).position == this.position;
        }
        catch (System.InvalidCastException)
        {
            return base.Equals(obj);
        }
        catch (System.NullReferenceException)
        {
            return base.Equals(obj);
        }

    }

    /// <summary>
    /// Gives the four edge-adjacent cells in the order -x, +y, +x, -y, with z unchanged; e.g.
    /// (2,3,0) gives (1,3,0), (2,4,0), (3,3,0), (2,2,0). No bounds or wall checks are made.
    /// </summary>
    public void GetNeighbours(out Vector3Int[] output)
    {
        output = new Vector3Int[4];
        output[0] = position + new Vector3Int(-1, 0, 0);
        output[1] = position + new Vector3Int(0, 1, 0);
        output[2] = position + new Vector3Int(1, 0, 0);
        output[3] = position + new Vector3Int(0, -1, 0);
    }
}
