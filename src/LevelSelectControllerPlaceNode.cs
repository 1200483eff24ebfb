using UnityEngine;

partial class LevelSelectController
{
    /// <summary>
    /// Places a node at its branch's next slot. The first node of a branch sits on lastNode as the
    /// caller gives it; each later one goes one step along stepDir and one step across it, to the
    /// side opposite the last, so the pipe PlaceVertexPipe draws back from the node ends on the
    /// previous node. Positions are relative to this controller.
    /// </summary>
    private void PlaceNode(ref Vector3 lastNode, LevelSelectNode n, ref Vector3 lastPlaced, ref int placedInBranch, Vector3 stepDir)
    {
        int stepModOffset = placedInBranch % 2;
        Vector3 nodePos = lastNode;
        if (placedInBranch > 0)
        {
            Vector3 along = new Vector3(distPerXStep * stepDir.x, distPerYStep * stepDir.y, 0);
            Vector3 across = new Vector3(distPerXStep * stepDir.y, distPerYStep * stepDir.x, 0);
            nodePos = lastNode + along + (stepModOffset == 0 ? -across : across);
        }
        n.transform.position = transform.position + nodePos;

        if (placedInBranch > 0)
        {
            PlaceVertexPipe(n, stepDir, stepModOffset);
            PlaceCurvedPipe(n, stepModOffset);
        }

        lastNode = nodePos;
        lastPlaced = nodePos;
        placedInBranch++;

        // The camera clamp in Update keeps the view inside the placed nodes.
        minExtent = Vector3.Min(minExtent, n.transform.position);
        maxExtent = Vector3.Max(maxExtent, n.transform.position);
    }
}
