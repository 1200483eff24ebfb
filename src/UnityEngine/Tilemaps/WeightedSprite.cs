/*
 * Pairs a Sprite with an integer Weight; Serializable lets Unity store it in fields.
 */
using System;
using UnityEngine;
namespace UnityEngine.Tilemaps
{
    [Serializable]
    public struct WeightedSprite
    {
        public Sprite Sprite;
        public int Weight;
    }

}
