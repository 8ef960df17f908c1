// Stand-in for Unity's Mesh, MeshFilter, Renderer and MeshRenderer: a mesh is a list of
// vertices and triangle indices with its local bounds and normals; a MeshFilter holds one; a
// MeshRenderer draws nothing here but keeps enabled and its material, and reports the world
// bounds of its MeshFilter's mesh. Own code, written from what the scripts call.
using System;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] vertex_array = new Vector3[0];
        int[] index_array = new int[0];
        Vector3[] normal_array = new Vector3[0];
        Bounds local_bounds;

        // Raised on every change, so that colliders using the mesh know to rebuild their triangles.
        internal int version;

        public Mesh() { }

        internal Vector3[] raw_vertices { get { return vertex_array; } }
        internal int[] raw_triangles { get { return index_array; } }

        // As in Unity, the getters hand out copies, and setting vertices recomputes the bounds.
        public Vector3[] vertices
        {
            get { return (Vector3[])vertex_array.Clone(); }
            set
            {
                vertex_array = value == null ? new Vector3[0] : (Vector3[])value.Clone();
                if (normal_array.Length != 0 && normal_array.Length != vertex_array.Length) normal_array = new Vector3[0];
                version++;
                RecalculateBounds();
            }
        }

        public int[] triangles
        {
            get { return (int[])index_array.Clone(); }
            set
            {
                var t = value ?? new int[0];
                if (t.Length % 3 != 0)
                {
                    Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3.");
                    return;
                }
                foreach (int i in t)
                    if (i < 0 || i >= vertex_array.Length)
                    {
                        Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                        return;
                    }
                index_array = (int[])t.Clone();
                version++;
            }
        }

        public Bounds bounds
        {
            get { return local_bounds; }
            set { local_bounds = value; }
        }

        public void RecalculateBounds()
        {
            if (vertex_array.Length == 0) { local_bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            Vector3 min = vertex_array[0], max = vertex_array[0];
            foreach (var v in vertex_array)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            var b = new Bounds();
            b.SetMinMax(min, max);
            local_bounds = b;
        }
    }

    public sealed class MeshFilter : Component
    {
        [SerializeField] Mesh m_Mesh;

        public Mesh sharedMesh
        {
            get { return m_Mesh; }
            set { m_Mesh = value; }
        }
    }

    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material m_Material;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public Material sharedMaterial
        {
            get { return m_Material; }
            set { m_Material = value; }
        }

        // World-space bounding box of what the renderer draws.
        public virtual Bounds bounds
        {
            get { return new Bounds(transform.position, Vector3.zero); }
        }
    }

    public class MeshRenderer : Renderer
    {
        // The mesh's local bounds carried to world space: the box around its eight transformed corners.
        public override Bounds bounds
        {
            get
            {
                var filter = GetComponent<MeshFilter>();
                var mesh = filter == null ? null : filter.sharedMesh;
                if (mesh == null) return new Bounds(transform.position, Vector3.zero);
                var local = mesh.bounds;
                Vector3 min = local.min, max = local.max;
                var t = transform;
                var first = t.TransformPoint(min);
                Vector3 wmin = first, wmax = first;
                for (int i = 1; i < 8; i++)
                {
                    var corner = new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z);
                    var w = t.TransformPoint(corner);
                    wmin = Vector3.Min(wmin, w);
                    wmax = Vector3.Max(wmax, w);
                }
                var b = new Bounds();
                b.SetMinMax(wmin, wmax);
                return b;
            }
        }
    }
}
