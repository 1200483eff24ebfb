using UnityEngine;

/// <summary>
/// One keyframe of a bone rig: a TransformInfo for every bone, in the order of the rig's
/// allTransforms, with the keyframe's duration and curve.
/// </summary>
[System.Serializable]
public class BoneTransformInfo
{
    public TransformInfo[] allTransformInfo;
    /// <summary>
    /// A positive duration overrides the one the animation passes in.
    /// </summary>
    public float duration;
    public AnimationCurve animationCurve;
}

/// <summary>
/// A mouth pose: the mouth root and its four lip bones.
/// </summary>
[System.Serializable]
public class MouthExpressionInfo
{
    public TransformInfo root;
    public TransformInfo top;
    public TransformInfo bottom;
    public TransformInfo left;
    public TransformInfo right;
}
