// Stand-in for the host's boundary representations (RhinoCommon, Rhino.Geometry). A brep is a list
// of faces, each either a surface or a planar face holding its outline loops (outer first, then
// holes). Boxes, face extrusions and joins that close are solids. Splits, trims, planar caps,
// shrinking and repair are not rebuilt and answer null or false, which the plug-in treats as "did
// not work".
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry;

public enum BrepSolidOrientation { Inward = -1, None = 0, Outward = 1, Unknown = 2 }

public enum BrepLoopType { Unknown = 0, Outer = 1, Inner = 2, Slit = 3, CurveOnSurface = 4, PointOnSurface = 5 }

public class Brep : GeometryBase {
    internal bool Solid;

    internal Brep(IEnumerable<BrepFace> faces, bool solid = false) { Faces.AddRange(faces); Solid = solid; }

    public List<BrepFace> Faces { get; } = new List<BrepFace>();
    public List<BrepEdge> Edges => Faces.SelectMany(f => f.Sides(true, true)).Select(s => new BrepEdge(s)).ToList();
    public List<BrepLoop> Loops => Faces.SelectMany(f => f.LoopCurves()).ToList();
    public bool IsSolid => Solid;
    public override bool IsValid => Faces.Count > 0 && Faces.All(f => f.IsValid);

    /// <summary>
    /// Outward or Inward from the sign of the enclosed volume of a solid; None when not a solid.
    /// </summary>
    public BrepSolidOrientation SolidOrientation {
        get {
            if (!Solid) return BrepSolidOrientation.None;
            Point3d center = GetBoundingBox(false).Center;
            double volume = 0;
            foreach (BrepFace face in Faces) {
                Mesh mesh = face.ToMesh(2);
                List<Point3d> p = mesh.Vertices.P;
                foreach (MeshFace f in mesh.Faces.F) volume += (p[f.A] - center) * Vector3d.CrossProduct(p[f.B] - center, p[f.C] - center);
            }
            return volume > 0 ? BrepSolidOrientation.Outward : volume < 0 ? BrepSolidOrientation.Inward : BrepSolidOrientation.Unknown;
        }
    }

    public void Flip() { foreach (BrepFace face in Faces) face.Flip(); }

    public bool IsValidWithLog(out string log) {
        bool valid = IsValid;
        log = valid ? "" : "The brep has no faces or a face with an invalid surface or outline.";
        return valid;
    }

    public bool Repair(double tolerance) { return false; }

    public double GetArea() { return Faces.Sum(f => f.Area()); }

    public override BoundingBox GetBoundingBox(bool accurate) {
        BoundingBox box = BoundingBox.Empty;
        foreach (BrepFace face in Faces) box.Union(face.Box());
        return box;
    }

    public override bool Transform(Transform xform) {
        foreach (BrepFace face in Faces) face.Transform(xform);
        return true;
    }

    public Brep DuplicateBrep() { return new Brep(Faces.Select(f => f.Copy()), Solid); }

    public override GeometryBase Duplicate() { return DuplicateBrep(); }

    /// <summary>
    /// Boundaries of the faces of an open brep: the four sides of a surface face, the outline
    /// loops of a planar face. A solid has none.
    /// </summary>
    public Curve[] DuplicateNakedEdgeCurves(bool nakedOuter, bool nakedInner) { return Solid ? new Curve[0] : Faces.SelectMany(f => f.Sides(nakedOuter, nakedInner)).Select(s => (Curve)new PolylineCurve(s)).ToArray(); }

    public Brep[] Split(Brep cutter, double intersectionTolerance) { return null; }

    public Brep CapPlanarHoles(double tolerance) { return null; }

    /// <summary>
    /// Joins the breps that share an edge segment (ends within tolerance) into one brep each. A
    /// joined brep whose every edge segment is shared by two faces is a closed solid.
    /// </summary>
    public static Brep[] JoinBreps(IEnumerable<Brep> brepsToJoin, double tolerance) {
        List<Brep> breps = brepsToJoin.Where(b => b != null).ToList();
        if (breps.Count == 0) return null;
        int[] parent = Enumerable.Range(0, breps.Count).ToArray();
        int Find(int i) => parent[i] == i ? i : parent[i] = Find(parent[i]);
        string Key(Point3d p) => $"{Math.Round(p.X / tolerance)},{Math.Round(p.Y / tolerance)},{Math.Round(p.Z / tolerance)}";
        IEnumerable<(int Brep, string Segment)> Segments() {
            for (int b = 0; b < breps.Count; b++)
                foreach (List<Point3d> side in breps[b].Faces.SelectMany(f => f.Sides(true, true)))
                    for (int k = 0; k + 1 < side.Count; k++) {
                        string from = Key(side[k]), to = Key(side[k + 1]);
                        if (from != to) yield return (b, string.CompareOrdinal(from, to) < 0 ? from + "|" + to : to + "|" + from);
                    }
        }
        Dictionary<string, (int Brep, int Count)> shared = new Dictionary<string, (int Brep, int Count)>();
        foreach ((int b, string segment) in Segments().ToList()) {
            if (shared.TryGetValue(segment, out (int Brep, int Count) seen)) { parent[Find(b)] = Find(seen.Brep); shared[segment] = (seen.Brep, seen.Count + 1); }
            else shared[segment] = (b, 1);
        }
        return breps.Select((b, i) => i).GroupBy(Find).Select(group => new Brep(group.SelectMany(i => breps[i].Faces).Select(f => f.Copy()),
            Segments().Where(s => Find(s.Brep) == group.Key).All(s => shared[s.Segment].Count >= 2))).ToArray();
    }

    /// <summary>
    /// A closed box from its four bottom corners and then the four top corners in the same order;
    /// counter-clockwise corners seen from above give outward faces.
    /// </summary>
    public static Brep CreateFromBox(IEnumerable<Point3d> corners) {
        Point3d[] c = corners?.ToArray();
        if (c == null || c.Length != 8) return null;
        List<BrepFace> faces = new List<BrepFace> { BrepFace.Planar(new[] { c[0], c[3], c[2], c[1], c[0] }), BrepFace.Planar(new[] { c[4], c[5], c[6], c[7], c[4] }) };
        for (int i = 0; i < 4; i++) faces.Add(BrepFace.Planar(new[] { c[i], c[(i + 1) % 4], c[(i + 1) % 4 + 4], c[i + 4], c[i] }));
        return new Brep(faces, true);
    }

    public static Brep[] CreatePlanarBreps(Curve inputLoop, double tolerance) { return CreatePlanarBreps(new[] { inputLoop }, tolerance); }

    /// <summary>
    /// One planar face per outer loop of the closed planar curves; a loop inside an outer loop
    /// (and not inside one of its holes) becomes a hole of that face. Null when no loop qualifies.
    /// </summary>
    public static Brep[] CreatePlanarBreps(IEnumerable<Curve> inputLoops, double tolerance) {
        List<BrepFace> faces = new List<BrepFace>();
        foreach (List<Point3d> loop in inputLoops.Where(c => c != null && c.IsClosed && Poly.IsPlanar(c.P, tolerance)).Select(c => new List<Point3d>(c.P)).OrderByDescending(Poly.Area)) {
            BrepFace owner = faces.LastOrDefault(f => f.Contains(loop[0], tolerance));
            if (owner == null) { faces.Add(BrepFace.Planar(loop)); continue; }
            if (Poly.Normal(loop) * owner.Normal > 0) loop.Reverse();
            owner.Loops.Add(loop);
        }
        return faces.Count == 0 ? null : faces.Select(f => new Brep(new[] { f })).ToArray();
    }

    /// <summary>
    /// Level cuts of the brep's render mesh by planes perpendicular to start-end, at start and
    /// then every interval up to end, chained into polylines (one per connected piece).
    /// </summary>
    public static Curve[] CreateContourCurves(Brep brepToContour, Point3d contourStart, Point3d contourEnd, double interval) {
        Vector3d axis = contourEnd - contourStart;
        double span = axis.Length;
        if (brepToContour == null || !(interval > 0) || !(span > 0)) return new Curve[0];
        int levels = (int)Math.Floor(span / interval + 1e-9);
        List<Curve> curves = new List<Curve>();
        foreach (Mesh mesh in Mesh.CreateFromBrep(brepToContour, MeshingParameters.QualityRenderMesh) ?? new Mesh[0]) curves.AddRange(mesh.Contours(contourStart, axis / span, interval, levels));
        return curves.ToArray();
    }
}

public class BrepEdge : Curve {
    internal BrepEdge(IEnumerable<Point3d> points) : base(points) { }
}

public class BrepLoop {
    private readonly List<Point3d> points;

    internal BrepLoop(BrepLoopType loopType, List<Point3d> loop) { LoopType = loopType; points = loop; }

    public BrepLoopType LoopType { get; }

    public Curve To3dCurve() { return new PolylineCurve(points); }
}

public class BrepFace {
    [Flags]
    public enum ShrinkDisableSide { ShrinkAllSides = 0, DoNotShrinkSouthSide = 1, DoNotShrinkEastSide = 2, DoNotShrinkNorthSide = 4, DoNotShrinkWestSide = 8 }

    /// <summary>
    /// The face's surface, or null for a planar face.
    /// </summary>
    internal Surface Srf;
    /// <summary>
    /// Closed outline loops of a planar face: the outer one first (counter-clockwise about the
    /// face normal), then holes (clockwise).
    /// </summary>
    internal List<List<Point3d>> Loops;
    /// <summary>
    /// A surface face whose normal points against the surface's own.
    /// </summary>
    internal bool Reversed;

    internal BrepFace() { }

    internal static BrepFace Planar(IEnumerable<Point3d> outer) { return new BrepFace { Loops = new List<List<Point3d>> { outer.ToList() } }; }

    internal Vector3d Normal { get { Vector3d normal = Poly.Normal(Loops[0]); normal.Unitize(); return normal; } }
    internal Plane Plane => new Plane(Loops[0][0], Normal);
    internal bool IsValid => Srf != null ? Srf.IsValid : Loops[0].Count >= 4 && Loops[0][0].DistanceTo(Loops[0][Loops[0].Count - 1]) <= RhinoMath.ZeroTolerance && Poly.Area(Loops[0]) > RhinoMath.ZeroTolerance;

    public Surface DuplicateSurface() { return (Surface)UnderlyingSurface().Duplicate(); }

    /// <summary>
    /// A planar face's surface is the rectangle (degree 1) around its outline in its plane.
    /// </summary>
    public Surface UnderlyingSurface() {
        if (Srf != null) return Srf;
        Plane plane = Plane;
        List<Point2d> uv = Loops[0].Select(p => plane.Local(p)).ToList();
        double[] xs = { uv.Min(p => p.X), uv.Max(p => p.X) }, ys = { uv.Min(p => p.Y), uv.Max(p => p.Y) };
        NurbsSurface patch = NurbsSurface.Create(3, false, 2, 2, 2, 2);
        for (int i = 0; i < 2; i++)
            for (int j = 0; j < 2; j++) patch.Points.SetControlPoint(i, j, plane.PointAt(xs[i], ys[j]));
        return patch;
    }

    public Brep DuplicateFace(bool duplicateMeshes) { return new Brep(new[] { Copy() }); }

    /// <summary>
    /// A planar face swept along the path's start-to-end vector: side faces from every loop and,
    /// with cap, the face at both ends, all facing outward. Null for surface faces or a path
    /// parallel to the face.
    /// </summary>
    public Brep CreateExtrusion(Curve pathCurve, bool cap) {
        if (Srf != null || pathCurve == null) return null;
        Vector3d path = pathCurve.PointAtEnd - pathCurve.PointAtStart;
        BrepFace bottom = Copy();
        double along = path * bottom.Normal;
        if (Math.Abs(along) <= RhinoMath.ZeroTolerance) return null;
        if (along < 0) bottom.Flip();
        List<BrepFace> faces = new List<BrepFace>();
        foreach (List<Point3d> loop in bottom.Loops)
            for (int i = 0; i + 1 < loop.Count; i++) faces.Add(Planar(new[] { loop[i], loop[i + 1], loop[i + 1] + path, loop[i] + path, loop[i] }));
        if (cap) {
            BrepFace top = bottom.Copy();
            top.Transform(Rhino.Geometry.Transform.Translation(path));
            bottom.Flip();
            faces.Add(bottom);
            faces.Add(top);
        }
        return new Brep(faces, cap);
    }

    public bool ShrinkFace(ShrinkDisableSide disableSide) { return false; }

    public Brep Split(IEnumerable<Curve> curves, double tolerance) { return null; }

    internal BrepFace Copy() { return new BrepFace { Srf = (Surface)Srf?.Duplicate(), Loops = Loops?.Select(l => new List<Point3d>(l)).ToList(), Reversed = Reversed }; }

    internal void Transform(Transform xform) {
        Srf?.Transform(xform);
        if (Loops != null)
            foreach (List<Point3d> loop in Loops)
                for (int i = 0; i < loop.Count; i++) loop[i] = xform * loop[i];
    }

    internal void Flip() {
        if (Loops == null) Reversed = !Reversed;
        else foreach (List<Point3d> loop in Loops) loop.Reverse();
    }

    internal bool Contains(Point3d point, double tolerance) {
        Plane plane = Plane;
        if (Math.Abs((point - plane.Origin) * plane.Normal) > tolerance) return false;
        List<List<Point2d>> loops = Loops.Select(l => l.Select(p => plane.Local(p)).ToList()).ToList();
        Point2d uv = plane.Local(point);
        return Poly.Inside(loops[0], uv) && !loops.Skip(1).Any(l => Poly.Inside(l, uv));
    }

    internal double Area() { return Srf != null ? ToMesh(4).Area() : Poly.Area(Loops[0]) - Loops.Skip(1).Sum(Poly.Area); }

    internal BoundingBox Box() { return Srf != null ? Srf.GetBoundingBox(true) : new BoundingBox(Loops[0]); }

    /// <summary>
    /// Boundary pieces: a surface face's four sides (sampled like its mesh, running around the
    /// face), a planar face's outer loop and holes.
    /// </summary>
    internal List<List<Point3d>> Sides(bool outer, bool inner) {
        if (Srf == null) return Loops.Where((l, i) => i == 0 ? outer : inner).Select(l => new List<Point3d>(l)).ToList();
        if (!outer) return new List<List<Point3d>>();
        Point3d[,] g = Srf.Grid(4);
        int nu = g.GetLength(0) - 1, nv = g.GetLength(1) - 1;
        List<List<Point3d>> sides = new List<List<Point3d>> {
            Enumerable.Range(0, nu + 1).Select(i => g[i, 0]).ToList(), Enumerable.Range(0, nv + 1).Select(j => g[nu, j]).ToList(),
            Enumerable.Range(0, nu + 1).Select(i => g[nu - i, nv]).ToList(), Enumerable.Range(0, nv + 1).Select(j => g[0, nv - j]).ToList()
        };
        return sides.Where(s => new PolylineCurve(s).GetLength() > 0).ToList();
    }

    internal IEnumerable<BrepLoop> LoopCurves() {
        if (Srf == null) return Loops.Select((l, i) => new BrepLoop(i == 0 ? BrepLoopType.Outer : BrepLoopType.Inner, new List<Point3d>(l)));
        return Curve.JoinCurves(Sides(true, false).Select(s => new PolylineCurve(s)), 0).Select(c => new BrepLoop(BrepLoopType.Outer, c.P));
    }

    /// <summary>
    /// Triangles: a surface face's sample grid, or an ear clipping of a planar face's outer loop
    /// (holes are left out of the mesh; no caller's result depends on them).
    /// </summary>
    internal Mesh ToMesh(int perSpan) {
        if (Srf != null) return Mesh.FromGrid(Srf.Grid(perSpan), Reversed);
        Plane plane = Plane;
        List<Point3d> outer = Loops[0].Take(Loops[0].Count - 1).ToList();
        Mesh mesh = new Mesh();
        mesh.Vertices.P.AddRange(outer);
        foreach (int[] t in Poly.EarClip(outer.Select(p => plane.Local(p)).ToList())) mesh.Faces.AddFace(t[0], t[1], t[2]);
        return mesh;
    }
}
