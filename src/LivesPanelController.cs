/*
 * Shows remaining lives as a lifebar sprite. Level start and reset reread the count from
 * PlayerController, and a lava death stores the player's move data. Once the death animation ends
 * with the spawn point idle and lives not negative, ReduceLifebar shoots a slime effect, plays a
 * sound and steps the sprite down over 0.1 seconds. Reset or win stops running coroutines.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LivesPanelController : MonoBehaviour
{
    [SerializeField] private RectTransform center;
    [SerializeField] private GameObject singleLifeUIPrefab;

    [SerializeField] private Image lifebarImage;

    [SerializeField] private Sprite[] livesSprites;

    [SerializeField] private RectTransform slimeSpawn;

    //select the target to fly towards. when the animation played all
    //  currentShownPlayerFaces are then deleted
    GameObject trgLife;
    private List<GameObject> currentShownLives;

    Coroutine flyRoutine;
    int numberOfLives;
    public Canvas uiCanvas;

    [SerializeField] private AudioClip sfxShootSlime;

    private ShootSlime slimeShooter;
    private RectTransform canvasRect;

    private PlayerMoveData lastMoveData;

    public void FirstInit()
    {
        MessageHub.StartListening(MessageType.PlayerDiedByWalkingIntoLava, OnPlayerDied);
        MessageHub.StartListening(MessageType.PlayerDiedInLavaAnimationFinished, OnPlayerDieAnimFinished);

        // LevelBeingReset goes to two handlers: one rereads lives, the other stops any running
        // lifebar routine.
        MessageHub.StartListening(MessageType.LevelBeingReset, OnLevelInitialized);
        MessageHub.StartListening(MessageType.LevelInitialized, OnLevelInitialized);

        MessageHub.StartListening(MessageType.LevelBeingReset, OnLevelResetOrWon);
        MessageHub.StartListening(MessageType.LevelWon, OnLevelResetOrWon);
        uiCanvas = GetComponentInParent<Canvas>();
        canvasRect = GetComponentInParent<RectTransform>();
        slimeShooter = GetComponent<ShootSlime>();

        currentShownLives = new List<GameObject>();
    }

    private void OnLevelResetOrWon(Message obj)
    {
        StopAllCoroutines();
    }

    private void OnLevelInitialized(Message obj)
    {
        if (FindObjectOfType<PlayerController>())
        {
            reinit(FindObjectOfType<PlayerController>().lives);
        }
    }


    private void OnPlayerDied(Message obj)
    {
        // The count is taken here, before the die animation finishes.
        lastMoveData = (PlayerMoveData) obj.data;

        numberOfLives = lastMoveData.player.lives;
    }

    private void OnPlayerDieAnimFinished(Message obj)
    {
        // The life bar only shrinks while the spawn point is Idle.
        if (GameManager.instance.theSpawnPoint.state != SpawnPointState.Idle)
        {
            return;
        }

        if (lastMoveData.player.lives < 0)
        {
            return;
        }

        // A new death restarts the animation instead of running two.
        if (flyRoutine != null)
        {
            StopCoroutine(flyRoutine);
        }

        flyRoutine = StartCoroutine(ReduceLifebar(transform));
    }

    /// <summary>
    /// Picks sprite numberOfLives * 2 + offset - 1, so livesSprites needs at least numberOfLives *
    /// 2 entries. Example: 3 lives gives index 5 with offset 0 and index 4 with offset -1. Zero or
    /// fewer lives clears the sprite and makes the image fully transparent.
    /// </summary>
    private void UpdateLifebar(int offset)
    {
        if (numberOfLives * 2 > 0)
        {
            lifebarImage.sprite = livesSprites[numberOfLives * 2 + offset - 1];
            lifebarImage.color = Color.white;
        }
        else
        {
            lifebarImage.sprite = null;
            lifebarImage.color = new Color(1, 1, 1, 0);
        }
    }

    private IEnumerator ReduceLifebar(Transform rt)
    {
        slimeShooter.SpawnRespawnParticleSystem(
            uiCanvas.worldCamera.cameraToWorldMatrix.MultiplyVector(slimeSpawn.position));
        
        UpdateLifebar(0);

        GameManager.instance.PlaySfx(sfxShootSlime, 1f);

        yield return new WaitForSeconds(0.1f);
        
        UpdateLifebar(-1);

        flyRoutine = null;
    }

    private void reinit(int num_lives)
    {
        numberOfLives = num_lives;
        // Shows the resting frame, offset -1, without the slime effect.
        UpdateLifebar(-1);
    }
}
