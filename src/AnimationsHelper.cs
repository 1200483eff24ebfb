using UnityEngine;

/// <summary>
/// Helper Class designed to help 2D SKELETAL ANIMATIONS work properly.
/// 
/// To be specific, this is used for grabbing the positions, rotations, and scladees of bone transforms.
/// </summary>
public static class AnimationsHelper
{
    /// <summary>
    /// Creates transform info from the given transform.
    /// </summary>
    public static TransformInfo CreateTransformInfo(Transform transform)
    {
        TransformInfo transformInfo = new TransformInfo();

        SaveTransformInfo(ref transformInfo, transform);
        return transformInfo;
    }

    /// <summary>
    /// Takes the local position, rotation and scale of a specific transform and stores them
    /// in the given transform info.
    /// </summary>
    public static void SaveTransformInfo(ref TransformInfo transformInfo, Transform transform)
    {
        transformInfo.position = transform.localPosition;
        transformInfo.scale = transform.localScale;
        // eulerAngles always comes back in the 0 to 360 range, so a saved -10 reads as 350.
        // Applying it gives the same rotation, but blending the raw numbers can turn the long way
        // round.
        transformInfo.rotation = transform.localRotation.eulerAngles; //Eulers are much easier to work with, quaternions are complex
    }

    /// <summary>
    /// Takes transform info (consisting of every single slot a transform has), and applies that information
    /// to a specific transform. 
    /// </summary>
    public static void ApplyTransformInfo(Transform transform, TransformInfo transformInfo)
    {
        transform.localPosition = transformInfo.position;
        transform.localRotation = Quaternion.Euler(transformInfo.rotation); //Quaternions are complex, eulers are much simpler to work with.
        transform.localScale = transformInfo.scale;
    }

    /// <summary>
    /// Creates an array of transform infos from the given array of transforms.
    /// This loops through all bones (aka all transforms) and calls CreateTransformInfo() on all the
    /// seperate transforms.
    /// </summary>
    public static TransformInfo[] GetCurrentTransformInfoSquishy(Transform[] transforms)
    {
        // Result index i matches transforms[i]. An empty input gives an empty array.
        TransformInfo[] tempTransformInfo = new TransformInfo[transforms.Length];
        for (int i = 0; i < transforms.Length; i++)
        {
            tempTransformInfo[i] = CreateTransformInfo(transforms[i]);
        }

        return tempTransformInfo;
    }

    /// <summary>
    /// Creates a multidimensional array of all the bone transforms and every slot that a given transform has;
    /// this includes position, rotation, scale, etc.
    /// </summary>
    public static TransformInfo[][] CreateTargetTransformInfos(BoneTransformInfo[] boneTransformInfo, int length)
    {
        TransformInfo[][] targetTransforms = new TransformInfo[boneTransformInfo.Length][];

        for (int i = 0; i < targetTransforms.Length; i++)
        {
            targetTransforms[i] = new TransformInfo[length];
        }

        for (int i = 0; i < targetTransforms.Length; i++)
        {
            for (int j = 0; j < targetTransforms[i].Length; j++)
            {
                // Each bone's allTransformInfo needs at least length entries, or this throws.
                // Entries past length are ignored.
                targetTransforms[i][j] = boneTransformInfo[i].allTransformInfo[j];
            }
        }

        return targetTransforms;
    }

    /// <summary>
    /// Given an input value, current range, and dsired range, this function returns the input value mapped to the desired range.
    /// </summary>
    public static float Remap(float value, float from1, float to1, float from2, float to2)
    {
        // Not clamped, so values outside from1..to1 extrapolate. For example, 5 in 0..10 maps to
        // 150 in 100..200. If from1 equals to1, the float division gives Infinity or NaN.
        return (value - from1) / (to1 - from1) * (to2 - from2) + from2;
    }

    /// <summary>
    /// Returns a point on a circle, represented by the x and y components of a vector2.
    /// Angle represents a specific location on a circle
    /// </summary>
    public static Vector2 GetPointOnCircle(Vector2 center, float radius, float angle)
    {
        //We need to known when mathf uses degress and when it uses radians
        //Returns a float based on the cosine of an angle. Uses radians.
        float x = center.x + radius * Mathf.Cos(angle * Mathf.Deg2Rad);
        // Angle is in degrees, where 0 points along +x and 90 is a quarter turn counterclockwise.
        // For example, center (0,0), radius 2 and angle 90 give about (0,2).
        float y = center.y + radius * Mathf.Sin(angle * Mathf.Deg2Rad);
        return new Vector2(x, y);
    }
}
