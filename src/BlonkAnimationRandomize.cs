/*
 * Rolls per-move drag amounts into the serialized modifier fields, 0.5 to 1 for the flanking bones
 * and 0 to 1 for eye and mouth, where they stay until the next roll.
 */
using UnityEngine;

partial class BlonkAnimation
{
    void RandomizeSecondaryBoneMoveAmount()
    {
        secondaryBoneMoveModifier2 = UnityEngine.Random.Range(.5f, 1f);
        secondaryBoneMoveModifier = UnityEngine.Random.Range(.5f, 1f);
    }

    void RandomizeEyeAndMouthBoneMoveAmount()
    {
        eyeMoveModifier = UnityEngine.Random.Range(0, 1f);
        mouthMoveModifier = UnityEngine.Random.Range(0, 1f);
    }
}
