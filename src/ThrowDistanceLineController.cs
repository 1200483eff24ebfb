/*
 * Draws the aim preview for a spawn-point throw. One line runs from the player along the throw
 * direction, coloured by whether each tile on the path can be passed, and a second line shows the
 * aim direction. Both lines appear on the first SpawnPointThrowDirectionUpdated message and are
 * hidden again when the throw happens or is cancelled.
 */
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class ThrowDistanceLineController : MonoBehaviour
{
    private LineRenderer the_renderer;
    [SerializeField]
    private LineRenderer feedback_renderer;
    private bool isVisible;

    void Start()
    {
        the_renderer = GetComponent<LineRenderer>();

        MessageHub.StartListening(MessageType.SpawnPointThrowDirectionUpdated, UpdateLine, MethodPriority.UpdateUI);
        MessageHub.StartListening(MessageType.SpawnPointThrown, OnSpawnPointThrown, MethodPriority.AfterUI);
        MessageHub.StartListening(MessageType.SpawnPointThrowCancelled, OnSpawnPointThrown, MethodPriority.AfterUI);

        isVisible = false;
            the_renderer.enabled = false;
            feedback_renderer.enabled = false;
    }

    private void OnSpawnPointThrown(Message obj)
    {
        isVisible = false;
        the_renderer.enabled = false;
        feedback_renderer.enabled = false;
    }

    void UpdateLine(Message obj)
    {
        if (!isVisible)
        {
            isVisible = true;
            the_renderer.enabled = true;
            feedback_renderer.enabled = true;
        }
        PlayerTakeAimData data = (PlayerTakeAimData)obj.data;
        // There is one point per tile, from the player's own tile (i = 0) out to data.length
        // tiles, so a length of 3 gives 4 points.
        the_renderer.positionCount = data.length + 1;
        Vector3[] positions = new Vector3[data.length + 1];
        Gradient gradient = new Gradient();
        GradientColorKey[] cols = new GradientColorKey[data.length + 1];
        bool foundBlock = false;
        for (int i = 0; i <= data.length ; i++)
        {
            Vector3Int nPos = data.dir * i;
            var tpos = data.player.playerPos + nPos;
            // Once a block is found, every later tile is red too, so the path shows red from the
            // first block onward.
            if(foundBlock)
            {
                cols[i] = new GradientColorKey(Color.red, i / (float)data.length);
            }
            else if (!GameManager.IsTileWalkable(tpos))
            {
                foundBlock = true;
                cols[i] = new GradientColorKey(Color.red, i / (float)data.length);
            }
            else if(data.dir.magnitude > 1)
            {
                //check if its blocked in both x and y direction
                if (i == 0)
                {
                    // The player's own tile has no earlier step to check, so it gets the clear
                    // colour.
                    cols[i] = new GradientColorKey(new Color(0, 170 / 255.0f, 212 / 255.0f,1), i / (float)data.length);
                    continue;
                }
                else
                {
                    // For a diagonal step such as dir (1,1), with the player at (0,0) and i = 2,
                    // tpos is (2,2) and the tiles checked are (1,2) and (2,1), the two that flank
                    // the move from (1,1). The corner counts as blocked only when both are
                    // unwalkable.
                    var tileToCheckX = tpos + new Vector3Int(-data.dir.x, 0, 0);
                    var tileToCheckY = tpos + new Vector3Int(0, -data.dir.y, 0);
                    if(!GameManager.IsTileWalkable(tileToCheckX) && !GameManager.IsTileWalkable(tileToCheckY))
                    {
                        foundBlock = true;
                        cols[i] = new GradientColorKey(new Color(212 / 255.0f, 36 / 255.0f, 2 / 255.0f), i / (float)data.length);
                    }
                    else
                    {
                        cols[i] = new GradientColorKey(new Color(0, 170 / 255.0f, 212 / 255.0f,1), i / (float)data.length);
                    }

                }
            }
            else
            {
                cols[i] = new GradientColorKey(new Color(0, 170 / 255.0f, 212 / 255.0f, 1), i / (float)data.length);
            }

            // Positions are offsets from the player's cell (nPos), not world cells, and their z is
            // set to 1.
            positions[i] = nPos;
            positions[i].z = 1f;
        }

        // Only the second point is set. Because actualDir is normalized, this line is data.length
        // long whatever actualDir's magnitude.
        feedback_renderer.SetPosition(1, data.actualDir.normalized * data.length);

        // Fixed mode switches colour at each key instead of blending between keys.
        gradient.mode = GradientMode.Fixed;
        gradient.SetKeys(cols, gradient.alphaKeys);

        the_renderer.SetPositions(positions);
        the_renderer.colorGradient = gradient;
        
    }
}
