/*
 * Holds whether something was found, plus its height, layer, collider and tag.
 */
using BepInEx.Configuration;
using UnityEngine;

public sealed class GroundBro
{
    public bool  found;
    public float y;
    public int   layer;
    public Collider collider;
    public string tag = "Untagged";
}
