/* Stand-in for the game's units and battle: Unit (a placed soldier's root, team and death),
 * HealthHandler (its health and TakeDamage), the placement brush that checks for room before it
 * places a unit, and the GameStateManager service whose state a battle sets to Gameplay. */
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Landfall.TABS.GameState
{
    public enum GameState { Placement, Gameplay }

    /// <summary>The scene's battle state; a new scene starts in Placement.</summary>
    public class GameStateManager
    {
        public GameState GameState { get; private set; } = GameState.Placement;

        public void StartBattle() { GameState = GameState.Gameplay; }

        public void EndBattle() { GameState = GameState.Placement; }
    }
}

namespace Landfall.TABS.UnitPlacement
{
    /// <summary>
    /// The player's unit brush. Its trigger box "CursorCollisionCheck" is moved to where a unit
    /// would go, and CanPlace refuses the spot when that box overlaps a living unit.
    /// </summary>
    public class BrushBehaviourBase : MonoBehaviour
    {
        private BoxCollider m_collisionCheckCollider;

        private void Awake()
        {
            GameObject check = new GameObject("CursorCollisionCheck");
            check.transform.SetParent(transform, false);
            m_collisionCheckCollider = check.AddComponent<BoxCollider>();
            m_collisionCheckCollider.isTrigger = true;
            // A unit's footprint, standing on the point the brush is at.
            m_collisionCheckCollider.center = new Vector3(0f, 0.9f, 0f);
            m_collisionCheckCollider.size = new Vector3(0.8f, 1.8f, 0.8f);
        }

        /// <summary>
        /// False when the check box overlaps a collider of a living unit. With the box's object
        /// inactive or the box disabled the test can't run, and the answer is true: a unit can
        /// then be placed on top of another. Moves nothing. Not inlined, so a patch always runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CanPlace()
        {
            BoxCollider check = m_collisionCheckCollider;
            if (check == null || !check.gameObject.activeSelf || !check.enabled) return true;
            Bounds box = check.bounds;
            foreach (Unit unit in FindObjectsOfType<Unit>())
            {
                if (unit.Dead) continue;
                foreach (Collider c in unit.GetComponentsInChildren<Collider>(false))
                    if (c.enabled && Overlap(box, c.bounds)) return false;
            }
            return true;
        }

        /// <summary>Moves the check box to pos and, if there is room, places a unit of team there.</summary>
        public Unit PlaceUnit(Vector3 pos, int team)
        {
            m_collisionCheckCollider.transform.position = pos;
            return CanPlace() ? Unit.Spawn(pos, team) : null;
        }

        private static bool Overlap(Bounds a, Bounds b)
        {
            Vector3 d = a.center - b.center;
            Vector3 reach = (a.size + b.size) * 0.5f;
            return Mathf.Abs(d.x) < reach.x && Mathf.Abs(d.y) < reach.y && Mathf.Abs(d.z) < reach.z;
        }
    }
}

/// <summary>
/// The root of a placed unit. Its body is one physics part under it; units don't walk or fight
/// by themselves, so only physics and outside forces move them.
/// </summary>
public class Unit : MonoBehaviour
{
    public int Team { get; private set; }
    public bool Dead { get; private set; }

    /// <summary>
    /// Builds a unit standing at pos: root "Unit" (Unit, HealthHandler), child "Body" with a
    /// rigidbody and a 1.8 m capsule whose bottom is at pos, and a team-coloured box to show it.
    /// </summary>
    internal static Unit Spawn(Vector3 pos, int team)
    {
        GameObject root = new GameObject("Unit");
        root.transform.position = pos;
        Unit unit = root.AddComponent<Unit>();
        unit.Team = team;

        GameObject body = new GameObject("Body");
        body.transform.SetParent(root.transform, false);
        Rigidbody rb = body.AddComponent<Rigidbody>();
        rb.mass = 70f;
        CapsuleCollider capsule = body.AddComponent<CapsuleCollider>();
        capsule.center = new Vector3(0f, 0.9f, 0f);
        capsule.height = 1.8f;
        capsule.radius = 0.3f;

        // The primitive's own box collider goes, so the capsule is the body's only collider.
        GameObject look = GameObject.CreatePrimitive(PrimitiveType.Cube);
        look.name = "Torso";
        Object.DestroyImmediate(look.GetComponent<BoxCollider>());
        look.transform.SetParent(body.transform, false);
        look.transform.localPosition = new Vector3(0f, 0.9f, 0f);
        look.transform.localScale = new Vector3(0.5f, 1.8f, 0.3f);
        Material skin = new Material(Shader.Find("Standard"));
        skin.color = team == 0 ? new Color(0.2f, 0.35f, 0.9f) : new Color(0.85f, 0.2f, 0.15f);
        look.GetComponent<MeshRenderer>().sharedMaterial = skin;

        root.AddComponent<HealthHandler>();
        return unit;
    }

    /// <summary>
    /// Marks the unit dead and lets its body go limp: each body part falls over in the direction
    /// of the killing blow (or the unit's facing when the blow had none).
    /// </summary>
    internal void Die(Vector3 direction)
    {
        Dead = true;
        Vector3 fall = new Vector3(direction.x, 0f, direction.z);
        if (fall.sqrMagnitude < 1e-6f) fall = transform.forward;
        fall.Normalize();
        Quaternion topple = Quaternion.FromToRotation(Vector3.up, fall);
        foreach (Rigidbody part in GetComponentsInChildren<Rigidbody>(true))
            part.transform.rotation = topple * part.transform.rotation;
    }
}

/// <summary>A unit's health; damage lowers it and at zero the unit dies.</summary>
public class HealthHandler : MonoBehaviour
{
    private float maxHealth = 100f;
    private float health;

    public float Health => health;

    private void Awake() { health = maxHealth; }

    public void TakeDamage(Vector3 direction, float damage)
    {
        if (health <= 0f || damage <= 0f) return;
        health = Mathf.Max(0f, health - damage);
        if (health > 0f) return;
        Unit unit = GetComponent<Unit>();
        if (unit != null) unit.Die(direction);
    }
}
