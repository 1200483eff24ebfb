using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class Utility
{

    public static void AdjustAudioVolume(AudioSource source, float targetVolume, float duration, MonoBehaviour monoBehaviour)
    {
        monoBehaviour.StartCoroutine(AdjustAudioVolumeRoutine(source, targetVolume, duration));
    }

    public static IEnumerator AdjustAudioVolumeRoutine(AudioSource source, float targetVolume, float duration)
    {
        float startingValue = source.volume;
        // One step per fixed update. With a duration of 1 and a fixedDeltaTime of 0.02, that is 50
        // steps.
        int steps = Mathf.RoundToInt(duration / Time.fixedDeltaTime);
        float progress = 0.0f;

        for (int i = 0; i < steps; i++)
        {
            // Runs from 0 to 1 across the steps, so the last step sets targetVolume exactly; a
            // single step sets it at once.
            progress = steps > 1 ? Remap(i, 0, steps - 1, 0, 1) : 1;
            source.volume = Mathf.Lerp(startingValue, targetVolume, progress);
            yield return new WaitForFixedUpdate();
        }
    }

    public static void AdjustAudioPitch(AudioSource source, float targetPitch, float duration, MonoBehaviour monoBehaviour)
    {
        monoBehaviour.StartCoroutine(AdjustAudioPitchRoutine(source, targetPitch, duration));
    }

    public static IEnumerator AdjustAudioPitchRoutine(AudioSource source, float targetPitch, float duration)
    {
        float startingValue = source.pitch;
        float smoothness = 0.01f;
        float progress = 0f;
        // Each 0.01 s wait adds 0.01 / duration of progress. The loop stops before progress
        // reaches 1, so the target is set once it has ended.
        float increment = smoothness / duration;

        while (progress < 1f)
        {
            source.pitch = Mathf.Lerp(startingValue, targetPitch, progress);
            progress += increment;
            yield return new WaitForSeconds(smoothness);
        }
        source.pitch = targetPitch;
    }

    public static float Remap(float value, float from1, float to1, float from2, float to2)
    {
        // Linear map from one range to another. For example, 5 in 0 to 10 maps to 0.5 in 0 to 1.
        return (value - from1) / (to1 - from1) * (to2 - from2) + from2;
    }
}
