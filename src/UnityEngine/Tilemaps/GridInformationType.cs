#if UNITY_EDITOR
using UnityEngine.Tilemaps;
using UnityEngine.UI;
#endif
#if UNITY_EDITOR
using UnityEngine;
#endif

namespace UnityEngine.Tilemaps
{
    [System.Serializable]
    internal enum GridInformationType
    {
        Integer,
        String,
        Float,
        Double,
        UnityObject,
        Color
    }
}
