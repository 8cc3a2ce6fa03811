/*
 * GuyBro caches a root's rigidbodies, inactive ones included, once at construction, and Refresh
 * sets pos to their average position, falling back to the root when none remain.
 */
using UnityEngine;

    // keeps track of a ragdoll guy and where his body parts are on average
    public sealed class GuyBro
    {
        public Transform root;
        public Rigidbody[] rbs;
        public Vector3 pos;

        public GuyBro(Transform r)
        {
            root = r;
            rbs = r.GetComponentsInChildren<Rigidbody>(true);
            Refresh();
        }

        public void Refresh()
        {
            Vector3 sum = Vector3.zero;
            int c = 0;
            if (rbs != null)
                for (int i = 0; i < rbs.Length; i++) if (rbs[i] != null) { sum += rbs[i].transform.position; c++; }
            pos = c > 0 ? sum / c : root.position;
        }
    }
