/*
 * Polls on unscaled time: the battle flag and LightBro.Hold every 0.25 seconds, and unit positions
 * every 0.2 seconds.
 */
using UnityEngine;

public class TickTockBro : MonoBehaviour
{
    float tb, tu;

    void Update()
    {
        tb += Time.unscaledDeltaTime;
        tu += Time.unscaledDeltaTime;
        if (tb >= 0.25f)
        {
            tb = 0f;
            SkibidiWorld.Battle = DuctTapeBro.InBattle();
            LightBro.Hold();
        }
        if (tu >= 0.2f)
        {
            tu = 0f;
            UnitsBro.Refresh();
        }
    }
}
