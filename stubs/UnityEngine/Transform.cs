/* Stand-in for Unity's Transform: the parent/child hierarchy and local position, rotation and
 * scale, with world values from TRS matrices (right under non-uniform parent scale). World
 * matrices are cached behind dirty flags, since scenes hold tens of thousands of objects and
 * physics reads positions every step; a dirty transform also tells physics its colliders moved. */
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform par;
        internal readonly List<Transform> kids = new List<Transform>();
        Vector3 lpos;
        Quaternion lrot = Quaternion.identity;
        Vector3 lscale = Vector3.one;

        // Invariant: a clean transform has clean ancestors, so a dirty one has only dirty descendants.
        bool dirty = true, invDirty = true;
        Matrix4x4 l2w, w2l;
        Quaternion wrot;

        public Transform parent => par;
        public Transform GetChild(int index) => kids[index];

        public Vector3 localPosition { get => lpos; set { lpos = value; MarkDirty(); } }
        public Quaternion localRotation { get => lrot; set { lrot = Normalized(value); MarkDirty(); } }
        public Vector3 localScale { get => lscale; set { lscale = value; MarkDirty(); } }

        public Matrix4x4 localToWorldMatrix { get { Clean(); return l2w; } }

        internal Matrix4x4 worldToLocalMatrix
        {
            get
            {
                Clean();
                if (invDirty) { w2l = l2w.inverse; invDirty = false; }
                return w2l;
            }
        }

        public Vector3 position
        {
            get => localToWorldMatrix.MultiplyPoint3x4(Vector3.zero);
            set { lpos = par == null ? value : par.worldToLocalMatrix.MultiplyPoint3x4(value); MarkDirty(); }
        }

        public Quaternion rotation
        {
            get { Clean(); return wrot; }
            set { lrot = Normalized(par == null ? value : Quaternion.Inverse(par.rotation) * value); MarkDirty(); }
        }

        public Vector3 eulerAngles => rotation.eulerAngles;
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint3x4(p);
        public Vector3 InverseTransformPoint(Vector3 p) => worldToLocalMatrix.MultiplyPoint3x4(p);

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (destroyed || parent == par) return;
            if (!ReferenceEquals(parent, null) && parent.destroyed) return;
            // A transform can't go under itself or its own descendants.
            for (Transform t = parent; t != null; t = t.par) if (t == this) return;

            Matrix4x4 oldWorld = worldPositionStays ? localToWorldMatrix : Matrix4x4.identity;
            Quaternion oldRot = worldPositionStays ? rotation : Quaternion.identity;

            // A root leaving its scene's root list hands that scene on if it becomes a root again later.
            SceneManagement.SceneData scene = go.FindHome();
            if (par != null) par.kids.Remove(this);
            else scene.roots.Remove(go);
            par = parent;
            if (parent != null) parent.kids.Add(this);
            else { go.home = scene; scene.roots.Add(go); }

            if (worldPositionStays)
            {
                Matrix4x4 rel = parent == null ? oldWorld : parent.worldToLocalMatrix * oldWorld;
                lpos = rel.MultiplyPoint3x4(Vector3.zero);
                lrot = Normalized(parent == null ? oldRot : Quaternion.Inverse(parent.rotation) * oldRot);
                // The scale that keeps the old world axes' lengths: each new local axis column,
                // read along the new local rotation's axis.
                lscale = new Vector3(
                    Vector3.Dot(rel.MultiplyVector(Vector3.right), lrot * Vector3.right),
                    Vector3.Dot(rel.MultiplyVector(Vector3.up), lrot * Vector3.up),
                    Vector3.Dot(rel.MultiplyVector(Vector3.forward), lrot * Vector3.forward));
            }
            ForceDirty();
            Physics.HierarchyChanged();
            go.RefreshActive();
        }

        void Clean()
        {
            if (!dirty) return;
            Matrix4x4 local = Matrix4x4.TRS(lpos, lrot, lscale);
            if (par == null) { l2w = local; wrot = lrot; }
            else { l2w = par.localToWorldMatrix * local; wrot = par.rotation * lrot; }
            dirty = false;
            invDirty = true;
        }

        void MarkDirty()
        {
            if (dirty) return;
            dirty = true;
            if (go.colliders != null) Physics.Moved(go);
            for (int i = 0; i < kids.Count; i++) kids[i].MarkDirty();
        }

        // After a reparent the old invariant may not hold for this subtree: dirty it all the way down.
        void ForceDirty()
        {
            dirty = true;
            if (go.colliders != null) Physics.Moved(go);
            for (int i = 0; i < kids.Count; i++) kids[i].ForceDirty();
        }

        static Quaternion Normalized(Quaternion q)
        {
            float m = Mathf.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return m > 1e-12f ? new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m) : Quaternion.identity;
        }
    }
}
