/*
 * Runs one lift as a fixed-step state machine. Every 0.1 s Scan turns the positions in
 * UnitsBro.Pos into a rider count, a door-blocking flag and per-floor waiting flags. FixedUpdate's
 * switch reads those flags to move between idling, opening, dwelling, closing and moving. Move
 * eases the cab height y toward target under capped acceleration and may shorten a loaded trip
 * once. Each tick ends with ApplyDoors sliding the doors by the shared door fraction, then
 * UpdateBody placing the rigidbody and refreshing the floor number.
 */
using UnityEngine;

public class LiftBro : MonoBehaviour
{
    // ----- geometry (all local to the frame) -----
    public int Floors;
    /// <summary>
    /// Floor height: floor f sits at y = f * FH, and CurLevel, Scan and UpdateBody divide by it.
    /// </summary>
    public float FH;
    public float ShaftCx, CabCz, CabZ0, CabZ1, Zb;

    public Transform Frame;
    /// <summary>
    /// Indexed by floor through level, so both arrays need at least Floors entries; Slide skips
    /// null leaves.
    /// </summary>
    public Transform[] LandL, LandR;
    public Transform CabL, CabR;
    public Rigidbody Body;
    /// <summary>
    /// ShowNumber uses segments 0-6 for the tens digit and 7-13 for the ones digit.
    /// </summary>
    public GameObject[] Seg;

    // ----- state -----
    enum ES { Idle, Opening, Dwell, Closing, Moving }
    const float OPEN_T = .4f, DWELL = .8f, EMPTY_DWELL = 2f;
    ES state = ES.Idle;
    /// <summary>
    /// level keeps the last floor served while the cab moves; dir is the sweep direction a loaded
    /// cab leaves in.
    /// </summary>
    int level, target, dir = 1;
    int riders;
    float y, vel, door, timer, idleT;
    float scanT;
    /// <summary>
    /// armed latches once a rider stands deep in the cab outside Opening and Dwell, and a mid-trip
    /// stop needs it. Express trips may reach VEXP, and an empty express arrival skips opening.
    /// </summary>
    bool express, blocked, nearDoor, deep, armed, cruise, stopReq;
    float holdT;                       // time held at the floor being served
    const float HOLD_MAX = 5f;

    const float ACC = 12f, VMAX = 14f, VEXP = 22f;

    bool[] wait;
    int shown = -1;
    int lastLabel = -1;

    /// <summary>
    /// e.g. FH 4 and y 5.9 give round(1.475) = 1, which is then clamped into 0..Floors-1.
    /// </summary>
    public int CurLevel => Mathf.Clamp(Mathf.RoundToInt(y / FH), 0, Floors - 1);

    // ================================================================ perception
    void Scan()
    {
        // Reallocated only when Floors changed and cleared on every scan, so the flags reflect
        // this scan alone.
        if (wait == null || wait.Length != Floors) wait = new bool[Floors];
        System.Array.Clear(wait, 0, wait.Length);
        riders = 0; blocked = false; nearDoor = false; deep = false;

        for (int k = 0; k < UnitsBro.Pos.Count; k++)
        {
            Vector3 p = Frame.InverseTransformPoint(UnitsBro.Pos[k]);
            float dx = Mathf.Abs(p.x - ShaftCx);
            // Cab volume test; continue keeps a rider from also counting as blocking or waiting.
            if (dx < 2.1f && p.z > CabZ0 && p.z < CabZ1 && p.y > y - .6f && p.y < y + 3.8f)
            {
                riders++;
                if (p.z > CabZ1 - 1.4f) nearDoor = true;
                if (p.z < CabZ1 - 2.4f) deep = true;
                continue;
            }
            // blocking the open doors
            if (dx < 2.2f && p.z > Zb - .9f && p.z < Zb + 1.6f && p.y > y - .6f && p.y < y + 3.5f)
                blocked = true;
            // waiting on this lift's landing rather than a neighbour's
            if (dx < 3.5f && p.z > Zb + .6f && p.z < Zb + 5.5f)
            {
                // Floor from height after adding 0.4: with FH 4, p.y 3.7 gives floor(4.1 / 4) =
                // 1.
                int f = Mathf.FloorToInt((p.y + 0.4f) / FH);
                if (f >= 0 && f < Floors) wait[f] = true;
            }
        }

        if (deep && state != ES.Opening && state != ES.Dwell) armed = true;
    }

    int NearestWaiting()
    {
        // Returns -1 when nobody waits on another floor. On a tie the lower floor wins, since only
        // a strictly smaller distance replaces best.
        int best = -1, bestD = int.MaxValue;
        for (int f = 0; f < Floors; f++)
            if (wait[f] && f != level)
            {
                int d = Mathf.Abs(f - level);
                if (d < bestD) { bestD = d; best = f; }
            }
        return best;
    }

    void Go(int t, bool ex)
    {
        target = t; express = ex; vel = 0;
        // Every trip starts from rest with these flags cleared, so a caller that wants cruise must
        // set it after Go returns.
        cruise = false; stopReq = false; holdT = 0;
        state = ES.Moving;
    }

    // ================================================================ machine
    void FixedUpdate()
    {
        float dt = Time.fixedDeltaTime;

        scanT -= dt;
        if (scanT <= 0) { scanT = .1f; Scan(); }

        switch (state)
        {
            case ES.Idle:
                idleT += dt;
                // Checks run in priority order. Riders aboard make the cab close and depart, then
                // comes a caller on this floor, then the nearest caller elsewhere. After 4 s of
                // idling the cab returns to floor 0.
                if (riders > 0) { state = ES.Closing; break; }
                if (wait[level]) { state = ES.Opening; break; }
                int f = NearestWaiting();
                if (f >= 0) Go(f, true);
                else if (level != 0 && idleT > 4f) Go(0, true);
                break;

            case ES.Opening:
                door = Mathf.MoveTowards(door, 1f, dt / OPEN_T);
                if (door >= 1f) { state = ES.Dwell; timer = 0; }
                break;

            case ES.Dwell:
                holdT += dt;
                // A blocked doorway, or an empty cab with someone still waiting here, keeps
                // restarting the dwell.
                if (blocked || (riders == 0 && wait[level])) { timer = 0; break; }
                // hold while passengers are still shuffling to the door — bounded,
                // so we can never wait there forever
                if (stopReq && riders > 0 && nearDoor && holdT < HOLD_MAX) { timer = 0; break; }
                timer += dt;
                if (timer >= (riders > 0 ? DWELL : EMPTY_DWELL)) state = ES.Closing;
                break;

            case ES.Closing:
                if (blocked) { state = ES.Opening; break; }   // re-open on contact
                door = Mathf.MoveTowards(door, 0f, dt / OPEN_T);
                if (door <= 0f)
                {
                    if (riders > 0)
                    {
                        // Reverses at either end of the shaft, then aims for the far end; Move may
                        // cut the trip short.
                        if (level + dir < 0 || level + dir >= Floors) dir = -dir;
                        Go(dir > 0 ? Floors - 1 : 0, false);
                        cruise = true; armed = false; stopReq = false;   // pass floors, stop on request
                    }
                    else { state = ES.Idle; idleT = 0; }
                }
                break;

            case ES.Moving:
                Move(dt);
                break;
        }

        ApplyDoors();
        UpdateBody();
    }

    void Move(float dt)
    {
        // Cruising: nearest floor a rider asked for along the way.
        if (cruise && riders > 0 && armed && nearDoor)
        {
            bool up = target * FH >= y;
            float gap = vel * vel / (2 * ACC) + .05f;   // stopping distance
            // Picks the first floor the cab can still stop at. vel 12 gives a gap of 144 / 24 +
            // 0.05 = 6.05, so with FH 4 and y 5 going up, ceil(11.05 / 4 - 0.001) = 3. The 0.001
            // keeps float noise just past a floor from choosing the next floor.
            int cand = up ? Mathf.CeilToInt((y + gap) / FH - .001f)
                          : Mathf.FloorToInt((y - gap) / FH + .001f);
            // Never beyond the original target.
            cand = up ? Mathf.Min(cand, target) : Mathf.Max(cand, target);
            target = Mathf.Clamp(cand, 0, Floors - 1);
            cruise = false;            // apply once per trip
            stopReq = true;            // serve the requested floor on arrival
        }

        float tgtY = target * FH;
        float d = tgtY - y;
        float ad = Mathf.Abs(d);
        float dir = d >= 0 ? 1f : -1f;
        float cruiseMax = express ? VEXP : VMAX;
        // Speed that still brakes in time, sqrt(2 · ACC · distance), capped by cruiseMax: 2 units
        // out gives about 6.9.
        float vTarget = Mathf.Min(cruiseMax, Mathf.Sqrt(2 * ACC * ad));

        vel = Mathf.MoveTowards(vel, vTarget, ACC * dt);
        float step = vel * dt;

        // Snaps exactly onto the floor when the next step would reach or pass it.
        if (step >= ad || ad < .002f)
        {
            y = tgtY; vel = 0; level = target; cruise = false; holdT = 0;
            // An empty express arrival skips opening; Idle opens later if someone waits there.
            if (riders > 0 || !express) state = ES.Opening;
            else { state = ES.Idle; idleT = 0; }
        }
        else y += dir * step;
    }

    // mirror doors: glide apart from the shaft centre-line
    static void Slide(Transform l, Transform r, float cx, float open)
    {
        if (l == null || r == null) return;
        // Smoothstep of the open fraction: 0.25 eases to about 0.16, and 0.5 stays 0.5.
        float e = open * open * (3f - 2f * open);
        l.localPosition = new Vector3(cx - .8f - .9f * e, l.localPosition.y, l.localPosition.z);
        r.localPosition = new Vector3(cx + .8f + .9f * e, r.localPosition.y, r.localPosition.z);
    }

    void ApplyDoors()
    {
        // No landing is shown while moving; on a change the previous landing is snapped shut
        // first.
        int at = state == ES.Moving ? -1 : level;
        if (at != shown)
        {
            if (shown >= 0) Slide(LandL[shown], LandR[shown], ShaftCx, 0f);
            shown = at;
        }
        if (at >= 0) Slide(LandL[at], LandR[at], ShaftCx, door);
        Slide(CabL, CabR, 0f, door);
    }

    // ================================================================ motion + display
    void UpdateBody()
    {
        Vector3 p = Frame.TransformPoint(new Vector3(ShaftCx, y, CabCz));
        Body.MovePosition(p);

        // Shown numbers count from 1, cap at 99 and are redrawn only on change; e.g. y 7.9 with FH
        // 4 shows 3.
        int n = Mathf.Min(99, Mathf.RoundToInt(y / FH) + 1);
        if (n != lastLabel) { lastLabel = n; ShowNumber(n); }
    }

    // ================================================================ segment display
    static readonly int[] Mask = { 0b111111, 0b000110, 0b1011011, 0b1001111, 0b1100110,
                                   0b1101101, 0b1111101, 0b0000111, 0b1111111, 0b1101111 };

    /// <summary>
    /// Bit s of Mask[d] lights segment s; the tens digit stays dark when it is zero.
    /// </summary>
    void ShowNumber(int n)
    {
        int tens = n / 10, ones = n % 10;
        for (int s = 0; s < 7; s++)
        {
            if (Seg[s]     != null) Seg[s].SetActive(tens > 0 && (Mask[tens] >> s & 1) == 1);
            if (Seg[7 + s] != null) Seg[7 + s].SetActive((Mask[ones] >> s & 1) == 1);
        }
    }
}
