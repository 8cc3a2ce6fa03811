/* Stand-in for Unity's physics, without a solver: Physics (gravity, RaycastAll against the real
 * collider shapes), RaycastHit, Rigidbody (velocity, forces, MovePosition), Collision and the
 * fixed step. The step moves kinematic bodies to their targets, integrates the others, keeps them
 * from sinking below the collider under them (with friction while they stand on it, and carried
 * along by the kinematic floors they stand on), then sends OnCollisionEnter/Stay for overlapping
 * boxes. A uniform XZ grid of collider bounds, updated only for colliders that moved, is the broad
 * phase. */
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }
    public enum RigidbodyInterpolation { None, Interpolate }

    public struct RaycastHit
    {
        internal RaycastHit(Collider c, Vector3 p, float dist, Vector3 n)
        {
            collider = c;
            point = p;
            distance = dist;
            normal = n;
        }

        public Collider collider { get; }
        public Vector3 point { get; }
        public float distance { get; }
        public Vector3 normal { get; }
    }

    public sealed class Collision
    {
        internal Collision(Collider other, Vector3 relative)
        {
            collider = other;
            rigidbody = other.attachedRigidbody;
            relativeVelocity = relative;
        }

        /// <summary>The other side's collider.</summary>
        public Collider collider { get; }
        public Rigidbody rigidbody { get; }
        public Vector3 relativeVelocity { get; }
        public GameObject gameObject => rigidbody != null ? rigidbody.gameObject : collider.gameObject;
        public Transform transform => rigidbody != null ? rigidbody.transform : collider.transform;
    }

    public sealed class Rigidbody : Component
    {
        Vector3 v, pendingDv, target;
        bool hasTarget, placed;
        internal Vector3 lastPos;
        // The kinematic body this one stood on after its last step; it rides along with it.
        internal Rigidbody floor;
        readonly List<Collider> own = new List<Collider>();
        int ownSeen = -1;

        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public float mass { get; set; } = 1f;
        public RigidbodyInterpolation interpolation { get; set; } = RigidbodyInterpolation.None;

        /// <summary>For a kinematic body: its last step's displacement over the step.</summary>
        public Vector3 velocity { get => v; set => v = value; }

        /// <summary>Setting it teleports the body.</summary>
        public Vector3 position
        {
            get => transform.position;
            set { transform.position = value; lastPos = value; }
        }

        /// <summary>Applied at the next physics step.</summary>
        public void MovePosition(Vector3 position)
        {
            target = position;
            hasTarget = true;
        }

        /// <summary>Collected now, applied at the next physics step.</summary>
        public void AddForce(Vector3 force, ForceMode mode)
        {
            float m = Mathf.Max(mass, 1e-7f);
            switch (mode)
            {
                case ForceMode.Force: pendingDv += force / m * Time.fixedDeltaTime; break;
                case ForceMode.Acceleration: pendingDv += force * Time.fixedDeltaTime; break;
                case ForceMode.Impulse: pendingDv += force / m; break;
                case ForceMode.VelocityChange: pendingDv += force; break;
            }
        }

        internal override void OnAttached() => Physics.AddBody(this);
        internal override void OnRemoved() => Physics.RemoveBody(this);

        /// <summary>The colliders whose attachedRigidbody is this body: its own subtree, short of other bodies.</summary>
        internal List<Collider> Colliders()
        {
            if (ownSeen != Physics.hierarchyVersion)
            {
                own.Clear();
                Gather(transform);
                ownSeen = Physics.hierarchyVersion;
            }
            return own;
        }

        void Gather(Transform t)
        {
            if (t != transform && t.go.GetComponent<Rigidbody>() != null) return;
            if (t.go.colliders != null) own.AddRange(t.go.colliders);
            foreach (Transform k in t.kids) Gather(k);
        }

        internal void KinematicStep(float dt)
        {
            Place();
            if (hasTarget) { transform.position = target; hasTarget = false; }
            Vector3 p = transform.position;
            v = (p - lastPos) / dt;
            lastPos = p;
            pendingDv = Vector3.zero;
        }

        internal void DynamicStep(float dt)
        {
            Place();
            v += pendingDv;
            pendingDv = Vector3.zero;
            if (useGravity) v += Physics.gravity * dt;
            Vector3 before = transform.position;
            Vector3 after = hasTarget ? target : before + v * dt;
            // A lift, train or car carries what stands on it by its own move this step.
            if (!hasTarget && floor != null && !floor.destroyed && floor.isKinematic) after += floor.velocity * dt;
            hasTarget = false;
            transform.position = after;
            Physics.Support(this, after.y - before.y, dt, ref v);
            lastPos = transform.position;
        }

        // The first step starts from wherever the body was put after it was added.
        void Place()
        {
            if (placed) return;
            lastPos = transform.position;
            placed = true;
        }
    }

    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        // Bumped when parents, colliders or rigidbodies change, which is when attachedRigidbody can.
        internal static int hierarchyVersion;

        const float StandSlack = 0.05f;   // how far below its lowest point a body still stands on a surface
        const float ContactSlack = 0.01f; // touching boxes count as overlapping

        static readonly Grid grid = new Grid();
        static readonly List<Collider> moved = new List<Collider>();
        static readonly List<MeshCollider> meshColliders = new List<MeshCollider>();
        static int meshEditsSeen;
        static readonly List<Rigidbody> bodies = new List<Rigidbody>();
        static HashSet<long> contacts = new HashSet<long>(), nextContacts = new HashSet<long>();

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
            RaycastAll(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);

        /// <summary>Every enabled collider on an active object in the layer mask that the ray enters, nearest first.</summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            float len = direction.magnitude;
            if (len < 1e-12f || maxDistance < 0f) return new RaycastHit[0];
            Vector3 d = direction / len;
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Collider c in Candidates(origin, d, maxDistance))
            {
                if (!c.Usable || (layerMask & (1 << c.go.layer)) == 0) continue;
                if (c.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore) continue;
                if (c.Raycast(origin, d, maxDistance, out float t, out Vector3 n)) hits.Add(new RaycastHit(c, origin + d * t, t, n));
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        // ---- bookkeeping called by colliders, transforms and bodies ----

        internal static void HierarchyChanged() => hierarchyVersion++;

        internal static void Moved(GameObject go)
        {
            foreach (Collider c in go.colliders) Moved(c);
        }

        internal static void Moved(Collider c)
        {
            if (c.queued || c.destroyed) return;
            c.queued = true;
            moved.Add(c);
        }

        internal static void Added(Collider c)
        {
            HierarchyChanged();
            if (c is MeshCollider mc) meshColliders.Add(mc);
            Moved(c);
        }

        internal static void Removed(Collider c)
        {
            HierarchyChanged();
            grid.Remove(c);
            if (c is MeshCollider mc) meshColliders.Remove(mc);
        }

        internal static void AddBody(Rigidbody rb) { bodies.Add(rb); HierarchyChanged(); }
        internal static void RemoveBody(Rigidbody rb) { bodies.Remove(rb); HierarchyChanged(); }

        /// <summary>Brings the grid up to date: colliders that moved, changed shape or whose mesh changed.</summary>
        static void Sync()
        {
            if (Mesh.edits != meshEditsSeen)
            {
                meshEditsSeen = Mesh.edits;
                foreach (MeshCollider mc in meshColliders) if (mc.MeshChanged()) Moved(mc);
            }
            if (moved.Count == 0) return;
            Collider[] batch = moved.ToArray();
            moved.Clear();
            foreach (Collider c in batch)
            {
                c.queued = false;
                if (c.destroyed) continue;
                grid.Remove(c);
                grid.Insert(c);
            }
        }

        // Colliders whose grid cells the ray crosses, each once, with a world-box pre-test.
        static List<Collider> Candidates(Vector3 o, Vector3 d, float maxT)
        {
            Sync();
            List<Collider> list = grid.AlongRay(o, d, maxT);
            list.RemoveAll(c => !MeshBvh.Overlaps(o, d, c.gridBounds.min, c.gridBounds.max, maxT));
            return list;
        }

        // ---- the fixed step ----

        internal static void Step(float dt)
        {
            Sync();
            Rigidbody[] all = bodies.ToArray();
            foreach (Rigidbody rb in all)
                if (!rb.destroyed && rb.go.hierActive && rb.isKinematic) rb.KinematicStep(dt);
            foreach (Rigidbody rb in all)
                if (!rb.destroyed && rb.go.hierActive && !rb.isKinematic) rb.DynamicStep(dt);
            Contacts(all);
        }

        /// <summary>
        /// Rays down through the body's box (its middle and four points near the corners), from
        /// its top, or from where its top was if it fell, to just under its lowest point. The
        /// highest surface met holds the body: below it, the body is lifted onto it and stops
        /// falling; and while it stands there friction slows its sliding.
        /// </summary>
        internal static void Support(Rigidbody rb, float dy, float dt, ref Vector3 v)
        {
            Bounds box = default(Bounds);
            bool has = false;
            PhysicMaterial mine = null;
            foreach (Collider c in rb.Colliders())
            {
                if (!c.Usable || c.isTrigger) continue;
                Bounds b = c.WorldBounds();
                if (!has) { box = b; has = true; }
                else box.Encapsulate(b);
                if (mine == null) mine = c.sharedMaterial;
            }
            Vector3 p = rb.transform.position;
            float bottom = has ? box.min.y : p.y, top = has ? box.max.y : p.y;
            float startY = top + Mathf.Max(0f, -dy) + 0.01f;
            float reach = startY - bottom + StandSlack;
            Vector3 mid = has ? box.center : p, e = has ? box.extents * 0.8f : Vector3.zero;

            float best = float.NegativeInfinity;
            Collider ground = null;
            for (int i = 0; i < (has ? 5 : 1); i++)
            {
                float x = mid.x + (i == 0 ? 0f : (i % 2 == 0 ? e.x : -e.x));
                float z = mid.z + (i == 0 ? 0f : (i < 3 ? e.z : -e.z));
                Vector3 o = new Vector3(x, startY, z);
                if (CastDown(o, reach, rb, out float t, out Collider c) && o.y - t > best) { best = o.y - t; ground = c; }
            }
            Rigidbody under = ground != null ? ground.attachedRigidbody : null;
            rb.floor = under != null && under.isKinematic ? under : null;
            if (ground == null) return;
            if (best > bottom)
            {
                rb.transform.position = p + new Vector3(0f, best - bottom, 0f);
                if (v.y < 0f) v.y = 0f;
            }
            float k = Mathf.Max(0f, 1f - Friction(mine, ground.sharedMaterial) * 10f * dt);
            v.x *= k;
            v.z *= k;
        }

        // Static colliders and kinematic bodies hold a body up; other moving bodies and the body's own parts don't.
        static bool CastDown(Vector3 o, float reach, Rigidbody rb, out float best, out Collider hit)
        {
            best = reach;
            hit = null;
            foreach (Collider c in Candidates(o, Vector3.down, reach))
            {
                if (!c.Usable || c.isTrigger) continue;
                Rigidbody other = c.attachedRigidbody;
                if (other == rb || (other != null && !other.isKinematic) || Under(c.transform, rb.transform)) continue;
                if (c.Raycast(o, Vector3.down, best, out float t, out Vector3 n) && t <= best) { best = t; hit = c; }
            }
            return hit != null;
        }

        static bool Under(Transform t, Transform root)
        {
            for (; t != null; t = t.par) if (t == root) return true;
            return false;
        }

        // Unity's rule: the combine mode of higher priority wins (Average < Minimum < Multiply < Maximum).
        static float Friction(PhysicMaterial a, PhysicMaterial b)
        {
            float fa = a != null ? a.dynamicFriction : 0.6f, fb = b != null ? b.dynamicFriction : 0.6f;
            PhysicMaterialCombine ma = a != null ? a.frictionCombine : PhysicMaterialCombine.Average;
            PhysicMaterialCombine mb = b != null ? b.frictionCombine : PhysicMaterialCombine.Average;
            switch ((PhysicMaterialCombine)Math.Max((int)ma, (int)mb))
            {
                case PhysicMaterialCombine.Minimum: return Mathf.Min(fa, fb);
                case PhysicMaterialCombine.Multiply: return fa * fb;
                case PhysicMaterialCombine.Maximum: return Mathf.Max(fa, fb);
                default: return (fa + fb) * 0.5f;
            }
        }

        /// <summary>
        /// Each collider of each moving (non-kinematic) body against every enabled solid collider of
        /// something else whose box overlaps it. A pair new since the last step is an Enter, one
        /// still there a Stay; both sides hear of it.
        /// </summary>
        static void Contacts(Rigidbody[] all)
        {
            nextContacts.Clear();
            List<KeyValuePair<Collider, Collider>> pairs = new List<KeyValuePair<Collider, Collider>>();
            foreach (Rigidbody rb in all)
            {
                if (rb.destroyed || !rb.go.hierActive || rb.isKinematic) continue;
                foreach (Collider c in rb.Colliders().ToArray())
                {
                    if (!c.Usable || c.isTrigger) continue;
                    Sync();
                    Bounds a = c.gridBounds;
                    foreach (Collider o in grid.Overlapping(a, ContactSlack))
                    {
                        if (o == c || !o.Usable || o.isTrigger || o.attachedRigidbody == rb) continue;
                        if (!Touch(a, o.gridBounds)) continue;
                        int ia = c.GetInstanceID(), ib = o.GetInstanceID();
                        long key = ia < ib ? ((long)ia << 32) | (uint)ib : ((long)ib << 32) | (uint)ia;
                        if (nextContacts.Add(key)) pairs.Add(new KeyValuePair<Collider, Collider>(c, o));
                    }
                }
            }
            HashSet<long> previous = contacts;
            contacts = nextContacts;
            nextContacts = previous;
            foreach (KeyValuePair<Collider, Collider> pair in pairs)
            {
                int ia = pair.Key.GetInstanceID(), ib = pair.Value.GetInstanceID();
                long key = ia < ib ? ((long)ia << 32) | (uint)ib : ((long)ib << 32) | (uint)ia;
                bool enter = !previous.Contains(key);
                Tell(pair.Key, pair.Value, enter);
                Tell(pair.Value, pair.Key, enter);
            }
        }

        static bool Touch(Bounds a, Bounds b)
        {
            Vector3 amin = a.min, amax = a.max, bmin = b.min, bmax = b.max;
            return amin.x <= bmax.x + ContactSlack && bmin.x <= amax.x + ContactSlack
                && amin.y <= bmax.y + ContactSlack && bmin.y <= amax.y + ContactSlack
                && amin.z <= bmax.z + ContactSlack && bmin.z <= amax.z + ContactSlack;
        }

        // To the collider's object and, if it is another one, to its rigidbody's.
        static void Tell(Collider self, Collider other, bool enter)
        {
            if (self.destroyed || other.destroyed) return;
            Rigidbody sb = self.attachedRigidbody, ob = other.attachedRigidbody;
            Vector3 rel = (sb != null ? sb.velocity : Vector3.zero) - (ob != null ? ob.velocity : Vector3.zero);
            Collision hit = new Collision(other, rel);
            Host.SendCollision(self.gameObject, enter, hit);
            if (sb != null && sb.gameObject != self.gameObject) Host.SendCollision(sb.gameObject, enter, hit);
        }

        /// <summary>
        /// Collider world boxes in 16 m columns over the XZ plane. A collider spanning more than
        /// 256 cells (grounds, big terrain) goes on a short list every query checks instead.
        /// </summary>
        sealed class Grid
        {
            const float Cell = 16f;
            const int MaxCells = 256;
            const float Far = 1e7f;

            readonly Dictionary<long, List<Collider>> cells = new Dictionary<long, List<Collider>>();
            readonly List<Collider> big = new List<Collider>();
            int minX = int.MaxValue, maxX = int.MinValue, minZ = int.MaxValue, maxZ = int.MinValue;
            int stamp;

            static long Key(int x, int z) => ((long)x << 32) | (uint)z;

            internal void Insert(Collider c)
            {
                Bounds b = c.WorldBounds();
                c.gridBounds = b;
                c.inGrid = true;
                Vector3 min = b.min, max = b.max;
                bool finite = Mathf.Abs(min.x) < Far && Mathf.Abs(max.x) < Far && Mathf.Abs(min.z) < Far && Mathf.Abs(max.z) < Far;
                if (finite)
                {
                    c.x0 = Mathf.FloorToInt(min.x / Cell); c.x1 = Mathf.FloorToInt(max.x / Cell);
                    c.z0 = Mathf.FloorToInt(min.z / Cell); c.z1 = Mathf.FloorToInt(max.z / Cell);
                }
                if (!finite || (long)(c.x1 - c.x0 + 1) * (c.z1 - c.z0 + 1) > MaxCells)
                {
                    c.inBig = true;
                    big.Add(c);
                    return;
                }
                c.inBig = false;
                for (int x = c.x0; x <= c.x1; x++)
                {
                    for (int z = c.z0; z <= c.z1; z++)
                    {
                        long k = Key(x, z);
                        if (!cells.TryGetValue(k, out List<Collider> list)) cells[k] = list = new List<Collider>();
                        list.Add(c);
                    }
                }
                if (c.x0 < minX) minX = c.x0;
                if (c.x1 > maxX) maxX = c.x1;
                if (c.z0 < minZ) minZ = c.z0;
                if (c.z1 > maxZ) maxZ = c.z1;
            }

            internal void Remove(Collider c)
            {
                if (!c.inGrid) return;
                c.inGrid = false;
                if (c.inBig) { big.Remove(c); return; }
                for (int x = c.x0; x <= c.x1; x++)
                    for (int z = c.z0; z <= c.z1; z++)
                        if (cells.TryGetValue(Key(x, z), out List<Collider> list)) list.Remove(c);
            }

            void Take(List<Collider> from, List<Collider> into)
            {
                foreach (Collider c in from)
                {
                    if (c.stamp == stamp) continue;
                    c.stamp = stamp;
                    into.Add(c);
                }
            }

            internal List<Collider> Overlapping(Bounds b, float slack)
            {
                stamp++;
                List<Collider> found = new List<Collider>();
                Take(big, found);
                Vector3 min = b.min, max = b.max;
                if (minX > maxX || Mathf.Abs(min.x) > Far || Mathf.Abs(max.x) > Far || Mathf.Abs(min.z) > Far || Mathf.Abs(max.z) > Far) return found;
                int x0 = Math.Max(minX, Mathf.FloorToInt((min.x - slack) / Cell)), x1 = Math.Min(maxX, Mathf.FloorToInt((max.x + slack) / Cell));
                int z0 = Math.Max(minZ, Mathf.FloorToInt((min.z - slack) / Cell)), z1 = Math.Min(maxZ, Mathf.FloorToInt((max.z + slack) / Cell));
                for (int x = x0; x <= x1; x++)
                    for (int z = z0; z <= z1; z++)
                        if (cells.TryGetValue(Key(x, z), out List<Collider> list)) Take(list, found);
                return found;
            }

            /// <summary>Cells the ray's XZ shadow crosses, walked in order (a 2D DDA) within the filled area.</summary>
            internal List<Collider> AlongRay(Vector3 o, Vector3 d, float maxT)
            {
                stamp++;
                List<Collider> found = new List<Collider>();
                Take(big, found);
                if (minX > maxX) return found;
                float t0 = 0f, t1 = maxT;
                if (!Clip(o.x, d.x, minX * Cell, (maxX + 1) * Cell, ref t0, ref t1)) return found;
                if (!Clip(o.z, d.z, minZ * Cell, (maxZ + 1) * Cell, ref t0, ref t1)) return found;
                float px = o.x + d.x * t0, pz = o.z + d.z * t0;
                int ix = Mathf.Clamp(Mathf.FloorToInt(px / Cell), minX, maxX), iz = Mathf.Clamp(Mathf.FloorToInt(pz / Cell), minZ, maxZ);
                int sx = d.x > 0f ? 1 : (d.x < 0f ? -1 : 0), sz = d.z > 0f ? 1 : (d.z < 0f ? -1 : 0);
                float nextX = sx > 0 ? ((ix + 1) * Cell - o.x) / d.x : sx < 0 ? (ix * Cell - o.x) / d.x : float.PositiveInfinity;
                float nextZ = sz > 0 ? ((iz + 1) * Cell - o.z) / d.z : sz < 0 ? (iz * Cell - o.z) / d.z : float.PositiveInfinity;
                float stepX = sx != 0 ? Cell / Mathf.Abs(d.x) : float.PositiveInfinity, stepZ = sz != 0 ? Cell / Mathf.Abs(d.z) : float.PositiveInfinity;
                while (true)
                {
                    if (cells.TryGetValue(Key(ix, iz), out List<Collider> list)) Take(list, found);
                    float next = Mathf.Min(nextX, nextZ);
                    if (float.IsInfinity(next) || next > t1) break;
                    if (nextX <= nextZ) { ix += sx; nextX += stepX; }
                    else { iz += sz; nextZ += stepZ; }
                    if (ix < minX || ix > maxX || iz < minZ || iz > maxZ) break;
                }
                return found;
            }

            static bool Clip(float o, float d, float lo, float hi, ref float t0, ref float t1)
            {
                if (Mathf.Abs(d) < 1e-12f) return o >= lo && o <= hi;
                float ta = (lo - o) / d, tb = (hi - o) / d;
                if (ta > tb) { float x = ta; ta = tb; tb = x; }
                if (ta > t0) t0 = ta;
                if (tb < t1) t1 = tb;
                return t0 <= t1;
            }
        }
    }
}
