/*
 * Makes units floaty in space: while a NoGravBro lives, the physics gravity is a quarter of what it
 * was, so ragdolls fall slowly and flung units drift; destroying it puts the gravity back. It
 * changes the engine's gravity rather than each unit, because every body on the Space map is a
 * unit's and units placed later must float too.
 */
using UnityEngine;

public class NoGravBro : MonoBehaviour
{
    const float FLOATY = 0.25f;

    /// <summary>The gravity found on Awake, put back on destroy.</summary>
    Vector3 normal;

    void Awake()
    {
        normal = Physics.gravity;
        Physics.gravity = normal * FLOATY;
    }

    void OnDestroy()
    {
        Physics.gravity = normal;
    }
}
