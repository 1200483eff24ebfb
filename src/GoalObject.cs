/*
 * Places the goal tile at its cell on wake and, when the player's move targets that cell, plays
 * the win sound and queues LevelWon.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class GoalObject : TileUpdater {
    [SerializeField]
    Tile goalTile;

    public ParticleSystem winningParticle;

    // Use this for initialization
    void Awake () {
		
        GameManager.instance.tilemap.SetTile(tilemapPosition, goalTile);
	}

    void Start()
    {

    }

    protected override void OnPlayerMoved(Message msg) {
        PlayerMoveData data = (PlayerMoveData)(msg.data);
        if (data.targetPos == tilemapPosition)
        {
            // Winning only plays the sound and waits its length; LevelWon is queued in the same
            // call without waiting for it.
            StartCoroutine(Winning());
            MessageHub.PushQueue(new Message(MessageType.LevelWon, null));

            
        }
	}

	// Update is called once per frame
	void Update () {
		
	}

    IEnumerator Winning()
    {
        GameManager.instance.PlaySfx(GameManager.instance.winningLevelSound);

        yield return new WaitForSeconds(GameManager.instance.winningLevelSound.length);
    }
}
