/*
 * Serializable pair of a code string and a Sprite.
 */
using UnityEngine;
using System;

[Serializable]
public class SupjectImage  {


    public string code;
    public Sprite sprite;

}
