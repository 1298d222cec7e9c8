/*
 * Serializable pairing of a shop item key with its sprite.
 */
using System;
using UnityEngine;

[Serializable]
public struct ShopItem
{
    public string key;
    public Sprite shopSprite;
}
