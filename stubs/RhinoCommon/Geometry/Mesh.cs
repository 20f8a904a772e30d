// Stand-in for the host's meshes (RhinoCommon, Rhino.Geometry): vertices (kept in double precision
// and read as Point3f), triangle and quad faces, one normal and one colour per vertex, meshing of
// brep faces by sampling, and the level cuts behind Brep.CreateContourCurves.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Rhino.Geometry;

public struct MeshFace {
    public MeshFace(int a, int b, int c) : this(a, b, c, c) { }
    public MeshFace(int a, int b, int c, int d) { A = a; B = b; C = c; D = d; }
    public int A { get; set; }
    public int B { get; set; }
    public int C { get; set; }
    public int D { get; set; }
    public readonly bool IsQuad => C != D;
}

public class MeshingParameters {
    /// <summary>
    /// Surface samples per knot span (see Surface.Grid).
    /// </summary>
    internal int PerSpan = 4;

    public static MeshingParameters QualityRenderMesh => new MeshingParameters { PerSpan = 4 };
    public static MeshingParameters FastRenderMesh => new MeshingParameters { PerSpan = 2 };
}

public class MeshVertexList : IEnumerable<Point3f> {
    internal List<Point3d> P = new List<Point3d>();

    public int Count => P.Count;

    public Point3f this[int index] { get => Point3f.From(P[index]); set => P[index] = value; }

    public int Add(double x, double y, double z) { return Add(new Point3d(x, y, z)); }

    public int Add(Point3d vertex) { P.Add(vertex); return P.Count - 1; }

    public bool SetVertex(int index, double x, double y, double z) { P[index] = new Point3d(x, y, z); return true; }

    public IEnumerator<Point3f> GetEnumerator() { return P.Select(Point3f.From).GetEnumerator(); }

    IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
}

public class MeshFaceList : IEnumerable<MeshFace> {
    internal List<MeshFace> F = new List<MeshFace>();

    public int Count => F.Count;


    public int AddFace(int vertex1, int vertex2, int vertex3) { return AddFace(new MeshFace(vertex1, vertex2, vertex3)); }

    public int AddFace(int vertex1, int vertex2, int vertex3, int vertex4) { return AddFace(new MeshFace(vertex1, vertex2, vertex3, vertex4)); }

    public int AddFace(MeshFace face) { F.Add(face); return F.Count - 1; }

    /// <summary>
    /// Splits every quad ABCD into ABC and ACD; false when there was no quad.
    /// </summary>
    public bool ConvertQuadsToTriangles() {
        bool any = F.Any(f => f.IsQuad);
        F = F.SelectMany(f => f.IsQuad ? new[] { new MeshFace(f.A, f.B, f.C), new MeshFace(f.A, f.C, f.D) } : new[] { f }).ToList();
        return any;
    }

    public IEnumerator<MeshFace> GetEnumerator() { return F.GetEnumerator(); }

    IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
}

public class MeshVertexNormalList {
    private readonly Mesh mesh;
    internal List<Vector3f> N = new List<Vector3f>();

    internal MeshVertexNormalList(Mesh owner) { mesh = owner; }

    public int Count => N.Count;

    public Vector3f this[int index] { get => N[index]; set => N[index] = value; }

    /// <summary>
    /// One unit normal per vertex: the area-weighted sum of the normals of the faces around it.
    /// </summary>
    public bool ComputeNormals() {
        List<Point3d> p = mesh.Vertices.P;
        Vector3d[] sums = new Vector3d[p.Count];
        foreach (MeshFace f in mesh.Faces.F) {
            Vector3d normal = Vector3d.CrossProduct(p[f.C] - p[f.A], p[f.D] - p[f.B]);
            foreach (int i in f.IsQuad ? new[] { f.A, f.B, f.C, f.D } : new[] { f.A, f.B, f.C }) sums[i] += normal;
        }
        N = sums.Select(v => { v.Unitize(); return new Vector3f((float)v.X, (float)v.Y, (float)v.Z); }).ToList();
        return true;
    }

}

public class MeshVertexColorList {
    private readonly Mesh mesh;
    internal List<Color> C = new List<Color>();

    internal MeshVertexColorList(Mesh owner) { mesh = owner; }

    public int Count => C.Count;

    public Color this[int index] { get => C[index]; set => C[index] = value; }

    /// <summary>
    /// One colour per vertex; false (nothing set) when the count differs from the vertex count.
    /// </summary>
    public bool SetColors(Color[] colors) {
        if (colors == null || colors.Length != mesh.Vertices.Count) return false;
        C = colors.ToList();
        return true;
    }

}

public class Mesh : GeometryBase {
    public Mesh() {
        Normals = new MeshVertexNormalList(this);
        VertexColors = new MeshVertexColorList(this);
    }

    public MeshVertexList Vertices { get; } = new MeshVertexList();
    public MeshFaceList Faces { get; } = new MeshFaceList();
    public MeshVertexNormalList Normals { get; }
    public MeshVertexColorList VertexColors { get; }

    public override bool IsValid => Vertices.Count > 0 && Faces.Count > 0 && Vertices.P.All(p => p.IsValid) && Faces.F.All(f => new[] { f.A, f.B, f.C, f.D }.All(i => i >= 0 && i < Vertices.Count)) && (Normals.Count == 0 || Normals.Count == Vertices.Count);

    public override BoundingBox GetBoundingBox(bool accurate) { return new BoundingBox(Vertices.P); }

    /// <summary>
    /// Moves the vertices; normals, if any, are computed again for the moved mesh.
    /// </summary>
    public override bool Transform(Transform xform) {
        for (int i = 0; i < Vertices.P.Count; i++) Vertices.P[i] = xform * Vertices.P[i];
        if (Normals.Count > 0) Normals.ComputeNormals();
        return true;
    }

    /// <summary>
    /// Adds the other mesh's vertices and faces; normals and colours are kept only while both
    /// meshes have one per vertex.
    /// </summary>
    public void Append(Mesh other) {
        int offset = Vertices.Count;
        bool normals = Normals.Count == offset && other.Normals.Count == other.Vertices.Count;
        bool colors = VertexColors.Count == offset && other.VertexColors.Count == other.Vertices.Count;
        Vertices.P.AddRange(other.Vertices.P);
        Faces.F.AddRange(other.Faces.F.Select(f => new MeshFace(f.A + offset, f.B + offset, f.C + offset, f.D + offset)));
        if (normals) Normals.N.AddRange(other.Normals.N); else Normals.N.Clear();
        if (colors) VertexColors.C.AddRange(other.VertexColors.C); else VertexColors.C.Clear();
    }

    /// <summary>
    /// Drops faces with out-of-range indices and vertices no face uses, keeping the vertex order.
    /// </summary>
    public bool Compact() {
        int count = Vertices.Count;
        List<MeshFace> faces = Faces.F.Where(f => new[] { f.A, f.B, f.C, f.D }.All(i => i >= 0 && i < count)).ToList();
        bool[] used = new bool[count];
        foreach (MeshFace f in faces) used[f.A] = used[f.B] = used[f.C] = used[f.D] = true;
        int[] map = new int[count];
        for (int i = 0, next = 0; i < count; i++) map[i] = used[i] ? next++ : -1;
        if (Normals.Count == count) Normals.N = Normals.N.Where((_, i) => used[i]).ToList();
        if (VertexColors.Count == count) VertexColors.C = VertexColors.C.Where((_, i) => used[i]).ToList();
        Vertices.P = Vertices.P.Where((_, i) => used[i]).ToList();
        Faces.F = faces.Select(f => new MeshFace(map[f.A], map[f.B], map[f.C], map[f.D])).ToList();
        return true;
    }

    public override GeometryBase Duplicate() {
        Mesh copy = new Mesh();
        copy.Append(this);
        return copy;
    }

    /// <summary>
    /// One triangle mesh per brep face; null when no face gives a triangle.
    /// </summary>
    public static Mesh[] CreateFromBrep(Brep brep, MeshingParameters meshingParameters) {
        if (brep == null) return null;
        Mesh[] meshes = brep.Faces.Select(f => f.ToMesh(meshingParameters?.PerSpan ?? 4)).Where(m => m.Faces.Count > 0).ToArray();
        return meshes.Length == 0 ? null : meshes;
    }

    /// <summary>
    /// Two triangles per grid cell, counter-clockwise in (u, v) unless flipped.
    /// </summary>
    internal static Mesh FromGrid(Point3d[,] grid, bool flip) {
        Mesh mesh = new Mesh();
        int nu = grid.GetLength(0), nv = grid.GetLength(1);
        for (int i = 0; i < nu; i++)
            for (int j = 0; j < nv; j++) mesh.Vertices.P.Add(grid[i, j]);
        for (int i = 0; i + 1 < nu; i++)
            for (int j = 0; j + 1 < nv; j++) {
                int a = i * nv + j, b = a + nv, c = b + 1, d = a + 1;
                if (flip) { mesh.Faces.AddFace(a, d, c); mesh.Faces.AddFace(a, c, b); }
                else { mesh.Faces.AddFace(a, b, c); mesh.Faces.AddFace(a, c, d); }
            }
        return mesh;
    }

    internal double Area() { return Triangles().Sum(t => Vector3d.CrossProduct(Vertices.P[t[1]] - Vertices.P[t[0]], Vertices.P[t[2]] - Vertices.P[t[0]]).Length / 2); }

    private IEnumerable<int[]> Triangles() { return Faces.F.SelectMany(f => f.IsQuad ? new[] { new[] { f.A, f.B, f.C }, new[] { f.A, f.C, f.D } } : new[] { new[] { f.A, f.B, f.C } }); }

    /// <summary>
    /// Cuts at heights k * interval (k = 0..levels) along axis from start. A vertex at a level
    /// (within 1e-9, so rounding noise does not break a cut along a flat run) counts as above it,
    /// so a triangle crossing a level cuts exactly two of its edges; cut points
    /// are keyed by edge, and the segments of a level are chained through shared edges into open
    /// runs (from ends used once) and closed loops.
    /// </summary>
    internal List<Curve> Contours(Point3d start, Vector3d axis, double interval, int levels) {
        List<Point3d> p = Vertices.P;
        double[] h = p.Select(v => (v - start) * axis).ToArray();
        Dictionary<int, List<(long A, long B, Point3d PA, Point3d PB)>> cuts = new Dictionary<int, List<(long, long, Point3d, Point3d)>>();
        foreach (int[] t in Triangles()) {
            double low = Math.Min(h[t[0]], Math.Min(h[t[1]], h[t[2]])), high = Math.Max(h[t[0]], Math.Max(h[t[1]], h[t[2]]));
            for (int k = Math.Max(0, (int)Math.Ceiling((low - 1e-9) / interval)); k <= levels && k * interval <= high + 1e-9; k++) {
                double level = k * interval, cut = level - 1e-9;
                List<(long Key, Point3d Point)> crossings = new List<(long, Point3d)>();
                for (int e = 0; e < 3; e++) {
                    int a = Math.Min(t[e], t[(e + 1) % 3]), b = Math.Max(t[e], t[(e + 1) % 3]);
                    if (h[a] >= cut != h[b] >= cut) crossings.Add(((long)a * p.Count + b, Poly.Lerp(p[a], p[b], Math.Max(0, Math.Min(1, (level - h[a]) / (h[b] - h[a]))))));
                }
                if (crossings.Count != 2) continue;
                if (!cuts.TryGetValue(k, out var segments)) cuts[k] = segments = new List<(long, long, Point3d, Point3d)>();
                segments.Add((crossings[0].Key, crossings[1].Key, crossings[0].Point, crossings[1].Point));
            }
        }
        List<Curve> curves = new List<Curve>();
        foreach (var segments in cuts.Values) {
            Dictionary<long, List<int>> atKey = new Dictionary<long, List<int>>();
            for (int i = 0; i < segments.Count; i++)
                foreach (long key in new[] { segments[i].A, segments[i].B }) {
                    if (!atKey.TryGetValue(key, out List<int> list)) atKey[key] = list = new List<int>();
                    list.Add(i);
                }
            bool[] used = new bool[segments.Count];
            IEnumerable<(long Key, Point3d Point)> starts = atKey.Where(e => e.Value.Count == 1).Select(e => (e.Key, segments[e.Value[0]].A == e.Key ? segments[e.Value[0]].PA : segments[e.Value[0]].PB))
                .Concat(segments.Select(s => (s.A, s.PA)));
            foreach ((long key, Point3d point) in starts) {
                List<Point3d> run = new List<Point3d> { point };
                for (long at = key; ;) {
                    int next = atKey[at].FirstOrDefault(i => !used[i], -1);
                    if (next < 0) break;
                    used[next] = true;
                    bool forward = segments[next].A == at;
                    at = forward ? segments[next].B : segments[next].A;
                    Point3d reached = forward ? segments[next].PB : segments[next].PA;
                    if (reached.DistanceTo(run[run.Count - 1]) > 0) run.Add(reached);
                }
                if (run.Count >= 2) curves.Add(new PolylineCurve(run));
            }
        }
        return curves;
    }
}
