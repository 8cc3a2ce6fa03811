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

    /// <summary>
    /// Shared by all instances: only the first saves the gravity and only the last restores it.
    /// </summary>
    static int live;
    static Vector3 normal;

    void Awake()
    {
        if (live++ == 0)
        {
            normal = Physics.gravity;
            Physics.gravity = normal * FLOATY;
        }
    }

    void OnDestroy()
    {
        if (--live == 0) Physics.gravity = normal;
    }
}
