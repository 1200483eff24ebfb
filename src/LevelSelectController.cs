/*
 * Lays out and drives the level-select map. BuildLevelSelectBranches, run from Start, sorts the
 * LevelSelectNodes by x and places the Default branch. It starts the other branches from objects
 * named Adapter1 to Adapter5, colors each node from the player's unlock data and pushes
 * MainMenuLevelNodesPlaced. LoadLevelOrder rebuilds GameManager.levelProgression, which the
 * locking pass reads. Update turns touch drags into smoothed, clamped camera motion and saves the
 * camera position for Awake.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;

public partial class LevelSelectController : MonoBehaviour
{
    [SerializeField] private Camera worldCam;
    [SerializeField] private GameObject nodeConnector;
    [SerializeField] private GameObject pipe;
    

    /// <summary>
    /// Applied each frame in Update. It is halved every frame while no finger is down and on every
    /// move shorter than minDistForSwipe, so the camera glides to a stop.
    /// </summary>
    Vector3 camMoveVelocity = Vector3.zero; // Velocity der Kameraverschiebung
    [SerializeField] private float camMaxMoveSpeed = 40f;
    [SerializeField] private float camMinMoveSpeed = 10f;
    private LevelSelectNode[] nodes;

    [SerializeField] private float minDistForSwipe = 10f; // Min Distanz von Touch zum letzten Punkt um Bewegung zu registrieren
    [SerializeField] private float maxDistForSwipe = 50f; // Distanz, ab der sich die Geschwindigkeit nicht weiter erhöht
    [SerializeField] private float distPerXStep = 5f; // In einem Step werden Positions-X-Koordinaten um den Wert verändert
    [SerializeField] private float distPerYStep = 3f;
    int tapsForCheat = 0;


    private Vector2 lastMousePos;
    private Vector2 lastTouchPos;
    private Vector2 startTouchPos;

    Vector3 minExtent;
    Vector3 maxExtent;
    
    /// <summary>
    /// Positions the nodes in two passes over the x-sorted array, then sets each node's look from
    /// its saved unlock state and a per-branch lock rule.
    /// </summary>
    void BuildLevelSelectBranches()
    {
        // Extents start inverted so any real position widens them; PlaceNode widens them to cover
        // every node it places.
        minExtent = new Vector3(9999,9999,0);
        maxExtent = new Vector3(-9999,-9999,0);
        
        
        // Setzt Notwendige Level Select Blöcke auf map auf
        nodes = FindObjectsOfType<LevelSelectNode>();
        
        // OrderBy is stable, so each branch's nodes reach PlaceNode left to right. LoadLevelOrder
        // sorts the same way, which keeps placement order and progression order aligned.
        nodes = nodes.OrderBy(n => n.transform.position.x).ToArray();
        
        //VergleichsZähler
        int placedInBranchDefault = 0;
        // One counter per branch, passed by ref so whatever PlaceNode does to it carries over to
        // that branch's next node.
        int placedInBranchEnemies = 0;
        int placedInBranchSpawnPointSwitch = 0;
        int placedInBranchPortals = 0;
        int placedInBranchFinal = 0;
        int placedInBranchDefaultHard = 0;
        
        //VergleichsVektoren -> bei jedem switch step musst du wissen, ob einfach auf der Seite weitergemacht werden kann oder nicht. 
        Vector3 lastDefaultNode = new Vector3();
        Vector3 lastEnemiesNode = new Vector3();
        Vector3 lastSpawnPointSwitchNode = new Vector3();
        Vector3 lastPortalsNode = new Vector3();
        Vector3 lastFinalNode = new Vector3();
        Vector3 lastDefaultHardNode = new Vector3();
        
        Vector3 lastPlacedNode = new Vector3();
        
        // Only Default is placed here, so lastDefaultNode is final before the PipeConnector is
        // positioned from it.
        foreach (LevelSelectNode n in nodes)
        {
            switch (n.progressionBranch)
            {
                case ProgressionBranch.Default:
                    PlaceNode(ref lastDefaultNode, n, ref lastPlacedNode, ref placedInBranchDefault, Vector3.up);
                    break;
                default:
                    break;
            }
        }
        GameObject connectorToEnemies = GameObject.Find("PipeConnector");
        // lastDefaultNode is treated as relative to this controller, and the connector goes one
        // distPerYStep below it. Example: last Default (0,12,0), controller (5,0,0) and
        // distPerYStep 3 give (5,9,0).
        connectorToEnemies.transform.position = lastDefaultNode + transform.position - new Vector3(0,distPerYStep,0);
        
        //step 1
        Transform adapter1 = GameObject.Find("Adapter1").transform;
        // Adapter world positions become offsets from this controller, shifted one distPerXStep to
        // the right. Example: Adapter1 at (20,4,0), controller at (5,0,0) and distPerXStep 5 give
        // (20,4,0). Adapter5, for Final, is not shifted. A missing name makes GameObject.Find
        // return null and throws here.
        Vector3 moveStepOffset1 = adapter1.position - this.transform.position + new Vector3(distPerXStep,0,0);
        lastDefaultHardNode = moveStepOffset1;
            
        Transform adapter2 = GameObject.Find("Adapter2").transform;
        Vector3 moveStepOffset2 = adapter2.position - this.transform.position + new Vector3(distPerXStep,0,0);
        lastSpawnPointSwitchNode = moveStepOffset2;
        
        Transform adapter3 = GameObject.Find("Adapter3").transform;
        Vector3 moveStepOffset3 = adapter3.position - this.transform.position + new Vector3(distPerXStep,0,0);
        lastEnemiesNode = moveStepOffset3;
        
        
        Transform adapter4 = GameObject.Find("Adapter4").transform;
        Vector3 moveStepOffset4 = adapter4.position - this.transform.position + new Vector3(distPerXStep,0,0);
        lastPortalsNode = moveStepOffset4;
        
        Transform adapter5 = GameObject.Find("Adapter5").transform;
        Vector3 moveStepOffset5 = adapter5.position - this.transform.position;
        lastFinalNode = moveStepOffset5;
        
        
        
        // Second pass: Enemies, Portals, SpawnPointSwitch and DefaultHard step along
        // Vector3.right, Final steps along Vector3.up, and Default matches no case. Each
        // moveStepOffset starts equal to its branch's last-node vector but is a separate variable.
        foreach (LevelSelectNode n in nodes)
        {
            switch (n.progressionBranch)
            {
                case ProgressionBranch.Enemies:
                    PlaceNode(ref lastEnemiesNode, n, ref moveStepOffset3, ref placedInBranchEnemies, Vector3.right);
                    break;
                case ProgressionBranch.Final:
                    PlaceNode(ref lastFinalNode, n, ref moveStepOffset5, ref placedInBranchFinal, Vector3.up);
                    break;
                case ProgressionBranch.Portals:
                    PlaceNode(ref lastPortalsNode, n, ref moveStepOffset4, ref placedInBranchPortals, Vector3.right);
                    break;
                case ProgressionBranch.SpawnPointSwitch:
                    PlaceNode(ref lastSpawnPointSwitchNode, n, ref moveStepOffset2, ref placedInBranchSpawnPointSwitch, Vector3.right);
                    break;
                case ProgressionBranch.DefaultHard:
                    PlaceNode(ref lastDefaultHardNode, n, ref moveStepOffset1, ref placedInBranchDefaultHard, Vector3.right);
                    break;
            }
        }

        

        // A branch is locked at its first Locked node in x order, unless the branch is in
        // unlockedBranches and that node is not past index 0 of its progression list. Every later
        // node of a locked branch is grayed whatever its own state. Example: in an unlocked branch
        // whose nodes at index 0 and 1 are both Locked, the first is spared and the branch locks
        // from the second.
        List<ProgressionBranch> lockedBranches = new List<ProgressionBranch>();
        foreach (LevelSelectNode node in nodes)
        {
            LevelData currentNodeLevelData = GameManager.instance.playerData.GetLevelData(node.levelName);
            if (currentNodeLevelData.unlockState == LevelUnlockState.Locked)
            {
                if (!lockedBranches.Contains(node.progressionBranch))
                {
                    // The indexer throws if levelProgression has no list for this branch, so the
                    // dictionary must already be filled, as LoadLevelOrder does.
                    if (GameManager.instance.playerData.unlockedBranches.Contains(currentNodeLevelData.progressionBranch))
                    {
                           //node data unlocked ja
                        if (GameManager.instance.levelProgression[currentNodeLevelData.progressionBranch].IndexOf(currentNodeLevelData) > 0)  //nicht das erste element
                        {
                            lockedBranches.Add(node.progressionBranch);
                        }
                    }
                    else
                    {
                        lockedBranches.Add(node.progressionBranch);
                    }
                }
            }

            if (lockedBranches.Contains(node.progressionBranch))
            {
                node.SetLocked();
                continue;
            }

            // A spared Locked node matches neither case below and keeps its current look.
            if (GameManager.instance.playerData.GetLevelData(node.levelName).unlockState == LevelUnlockState.Unlocked)
            {
                node.SetUnlocked();
            }
            else if (GameManager.instance.playerData.GetLevelData(node.levelName).unlockState == LevelUnlockState.Finished)
            {
                node.SetFinished();
            }
        }
        
        // Sent only after every node is placed and colored.
        MessageHub.PushQueue(new Message(MessageType.MainMenuLevelNodesPlaced, null));
    }

    /// <summary>
    /// Recolors from each node's own unlock state only, without the branch lock rule. The nodes
    /// must already have been collected by BuildLevelSelectBranches or LoadLevelOrder.
    /// </summary>
    public void UpdateNodes()
    {
        foreach (LevelSelectNode node in nodes)
        {
            if (GameManager.instance.playerData.GetLevelData(node.levelName).unlockState == LevelUnlockState.Locked)
            {
                node.SetLocked();
            }
            else if (GameManager.instance.playerData.GetLevelData(node.levelName).unlockState == LevelUnlockState.Unlocked)
            {
                node.SetUnlocked();
            }
            else if (GameManager.instance.playerData.GetLevelData(node.levelName).unlockState == LevelUnlockState.Finished)
            {
                node.SetFinished();
            }
        }
    }

    private Vector3 CreateVec(Vector3 toClone)
    {
        return new Vector3(toClone.x, toClone.y, toClone.z);
    }

    //step for vertex pipes/round edges
    private void PlaceVertexPipe(LevelSelectNode n, Vector3 stepVec, int stepModOffset)
    {
        // The three-point line starts at Vector3.zero, goes one step back against stepVec, then
        // turns. With distPerXStep 5 and distPerYStep 3, stepVec right gives (-5,0,0) then
        // (-5,3,0) for offset 0 or (-5,-3,0) for offset 1. stepVec up gives (0,-3,0) then (5,-3,0)
        // or (-5,-3,0). Other offsets keep points 1 and 2 as read from the prefab.
        var connector = Instantiate(nodeConnector, n.transform, false);
        connector.transform.localPosition = Vector3.zero;
        Vector3[] linePos = new Vector3[3];
        connector.GetComponent<LineRenderer>().GetPositions(linePos);
        linePos[0] = Vector3.zero;
        if (stepModOffset == 0)
        {
            linePos[1] = new Vector3(-distPerXStep * stepVec.x, -distPerYStep * stepVec.y, 0);
            linePos[2] = new Vector3(-distPerXStep * stepVec.x + distPerXStep * stepVec.y,
                distPerYStep * stepVec.x - distPerYStep * stepVec.y, 0);
        }
        else if (stepModOffset == 1)
        {
            linePos[1] = new Vector3(-distPerXStep * stepVec.x, -distPerYStep * stepVec.y, 0);
            linePos[2] = new Vector3(-distPerXStep * stepVec.x - distPerXStep * stepVec.y,
                -distPerYStep * stepVec.x - distPerYStep * stepVec.y, 0);
        }

        connector.GetComponent<LineRenderer>().SetPositions(linePos);
    }

    /// <summary>
    /// Adds one pipe under the node. Default and Final keep it unrotated and mirror it on x when
    /// stepModOffset is 0. The right-stepping branches always turn it -90 degrees about z and
    /// mirror it for any nonzero stepModOffset.
    /// </summary>
    private void PlaceCurvedPipe(LevelSelectNode n, int stepModOffset)
    {
        switch (n.progressionBranch)
        {
            case ProgressionBranch.Default:
            case ProgressionBranch.Final:
                Transform curvedPipe1 = Instantiate(pipe, n.transform).transform;
                if (stepModOffset == 0)
                {
                    curvedPipe1.localScale = new Vector3(curvedPipe1.localScale.x * -1, curvedPipe1.localScale.y, curvedPipe1.localScale.z);
                }
                break;
            case ProgressionBranch.DefaultHard:
            case ProgressionBranch.Enemies:
            case ProgressionBranch.Portals:
            case ProgressionBranch.SpawnPointSwitch:
                Transform curvedPipe = Instantiate(pipe, n.transform).transform;
                
                if (stepModOffset == 0)
                {
                    curvedPipe.transform.rotation = Quaternion.Euler(0,0,-90);
                }
                else
                {
                    curvedPipe.localScale = new Vector3(curvedPipe.localScale.x * -1, curvedPipe.localScale.y, curvedPipe.localScale.z);
                    curvedPipe.transform.rotation = Quaternion.Euler(0,0,-90);
                }
                break;
        }
    }

    /// <summary>
    /// Rebuilds GameManager.levelProgression from scratch, listing each branch's LevelData in x
    /// order and giving each level its branch and zero-based position. Example: Portals nodes at x
    /// 2, 8 and 15 get IDs 0, 1 and 2.
    /// </summary>
    public void LoadLevelOrder()
    {
        // Soll die LevelOrder auf den Game Manager schreiben
        
        //iteriere über die Nodes und erstelle deren Branches mit der korrekten Reihenfolge der LvlDatas
        nodes = FindObjectsOfType<LevelSelectNode>();
        
        nodes = nodes.OrderBy(n => n.transform.position.x).ToArray();
        
        GameManager.instance.levelProgression = new Dictionary<ProgressionBranch, List<LevelData>>();
       
        
        foreach (LevelSelectNode n in nodes)
        {
            if (!GameManager.instance.levelProgression.ContainsKey(n.progressionBranch))
            {
                GameManager.instance.levelProgression.Add(n.progressionBranch,new List<LevelData>());
            }

            LevelData levelData = GameManager.instance.playerData.GetLevelData(n.levelName);
          
            levelData.SetProgressionBranch(n.progressionBranch);
            // Count is read before Add, so the ID equals the index IndexOf finds in the locking
            // pass.
            levelData.SetProgressionBranchID(GameManager.instance.levelProgression[n.progressionBranch].Count());
            
            
            GameManager.instance.levelProgression[n.progressionBranch].Add(levelData);
        }
    }


    private void Awake()
    {
        // Restores where the camera was left; Update saves its position whenever it moves.
        worldCam.transform.position = GameManager.instance.playerData.lastMainMenuCameraPos;
    }

    private void OnDestroy()
    {
    }

    private void Start()
    {
        lastMousePos = Input.mousePosition;
        lastTouchPos = new Vector3();
        BuildLevelSelectBranches();
    }

    private void Update()
    {
        HandleTouchCameraMove();

        worldCam.transform.Translate(camMoveVelocity);

        // Camera-Clamping
        worldCam.transform.position =
            new Vector3(Mathf.Clamp(worldCam.transform.position.x, minExtent.x, maxExtent.x),
                Mathf.Clamp(worldCam.transform.position.y, minExtent.y, maxExtent.y), -10);

        // Saves only while any velocity remains, so a resting camera does not write player data
        // every frame.
        if (camMoveVelocity.magnitude > 0)
        {
            GameManager.instance.playerData.lastMainMenuCameraPos = worldCam.transform.position;
        }
    }

    /// <summary>
    /// Reads only the first touch and is skipped while the help screen is open. Velocity points
    /// from the current touch back to the last one, against the finger's motion.
    /// </summary>
    private void HandleTouchCameraMove()
    {
        if (Menu.state == MenuState.HelpScreen)
        {
            return;
        }

        // Tracking der Fingerbewegung für Drag
        if (Input.touchCount >= 1)
        {
            Touch touch = Input.GetTouch(0);
            switch (Input.GetTouch(0).phase)
            {
                case TouchPhase.Began:
                    startTouchPos = touch.position;
                    lastTouchPos = touch.position;
                    break;

                case TouchPhase.Moved:
                    float dist = (lastTouchPos - touch.position).magnitude;
                    if (dist > minDistForSwipe)
                    {
                        // Maps the per-event distance onto 0..1. With min 10 and max 50, a
                        // 30-pixel move gives t = 0.5, so speed is halfway from 10 to 40, i.e. 25;
                        // moves of 50 or more use 40.
                        float t = (Mathf.Clamp(dist, minDistForSwipe, maxDistForSwipe) - minDistForSwipe) /
                                  (maxDistForSwipe - minDistForSwipe);
                        float moveSpeed = Mathf.Lerp(camMinMoveSpeed, camMaxMoveSpeed, t);
                        camMoveVelocity = Vector3.Lerp(camMoveVelocity,
                            ((lastTouchPos - touch.position).normalized * Time.deltaTime * moveSpeed), 0.4f);
                    }
                    else
                    {
                        camMoveVelocity = Vector3.Lerp(camMoveVelocity, Vector3.zero, 0.5f);
                    }

                    lastTouchPos = touch.position;
                    break;

                case TouchPhase.Ended:
                    break;
            }
        }
        else
        {
            lastTouchPos = new Vector3();
            startTouchPos = new Vector3();
            camMoveVelocity = Vector3.Lerp(camMoveVelocity, Vector3.zero, 0.5f);
        }
    }

    /// <summary>
    /// Right-button drag: a move of more than 10 pixels sets a fixed-speed velocity along the
    /// mouse's own motion, and releasing the button stops the camera at once.
    /// </summary>
    private void HandleMouseCameraMove()
    {
        if (Input.GetMouseButton(1))
        {
            Vector3 mouseDist = Input.mousePosition - (Vector3) lastMousePos;
            if (mouseDist.magnitude > 10)
            {
                camMoveVelocity = mouseDist.normalized * Time.deltaTime * 10;
            }
        }

        if (Input.GetMouseButtonUp(1))
        {
            camMoveVelocity = Vector3.zero;
        }

        lastMousePos = Input.mousePosition;
    }
}
