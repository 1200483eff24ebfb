/*
 * Bundles position, rotation and scale as Vector3s; Serializable lets Unity store it.
 */
using UnityEngine;
[System.Serializable]
public struct TransformInfo
{
    public Vector3 position;
    public Vector3 rotation;
    public Vector3 scale;
}
