/*
 * A square grid of MeshBro batches over the x,z plane. At hands out the batch of the cell that
 * holds a point, making it on first use, so scattered props land in one batch per cell; Spawn then
 * turns each cell into its own object through SkibidiWorld.SpawnLod, which culls it by the
 * camera's distance to the cell's centre. Cells are spawned in the order they were first used, so
 * a fixed-seed build always gives the same objects.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class ChunkyMeshBro
{
    readonly float cell;
    readonly float su;
    readonly float sv;
    readonly Dictionary<(int, int), MeshBro> cells = new Dictionary<(int, int), MeshBro>();
    /// <summary>Cell keys in first-use order; Dictionary order is not promised.</summary>
    readonly List<(int, int)> order = new List<(int, int)>();

    /// <summary>
    /// cell is the side of a grid square in metres; uScale and vScale go to every cell's MeshBro.
    /// </summary>
    public ChunkyMeshBro(float cell, float uScale, float vScale)
    {
        this.cell = cell;
        su = uScale;
        sv = vScale;
    }

    /// <summary>
    /// The batch of the cell that holds (x, z). Cells are floored, so with cell 70 the points
    /// x = 0 and x = 69.9 share cell 0 and x = -0.1 falls in cell -1.
    /// </summary>
    public MeshBro At(float x, float z)
    {
        var key = (Mathf.FloorToInt(x / cell), Mathf.FloorToInt(z / cell));
        MeshBro mb;
        if (!cells.TryGetValue(key, out mb))
        {
            mb = new MeshBro(su, sv);
            cells[key] = mb;
            order.Add(key);
        }
        return mb;
    }

    /// <summary>
    /// Spawns one object per cell, named name_ix_iz, with its CullBro centred on the cell at
    /// height gy. A cell that was asked for but got no geometry yields no mesh, and SpawnLod
    /// returns null for it, so only cells with geometry get objects.
    /// </summary>
    public void Spawn(string name, Material mat, bool shadows, float showDist, float gy)
    {
        for (int i = 0; i < order.Count; i++)
        {
            var key = order[i];
            Vector3 centre = new Vector3((key.Item1 + 0.5f) * cell, gy, (key.Item2 + 0.5f) * cell);
            SkibidiWorld.SpawnLod(name + "_" + key.Item1 + "_" + key.Item2, cells[key], mat, shadows, centre, showDist);
        }
    }
}
