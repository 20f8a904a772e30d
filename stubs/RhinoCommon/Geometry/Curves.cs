// Stand-in for the host's geometry base, text dots and curves (RhinoCommon, Rhino.Geometry). Every
// curve is held as a polyline whose parameter is the vertex index. Curve booleans, regions,
// offsets, simplify, fillets and pulls are not rebuilt: they answer null, which the plug-in treats
// as "did not work".
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry;

public abstract class GeometryBase {
    public abstract bool IsValid { get; }

    public abstract BoundingBox GetBoundingBox(bool accurate);

    public abstract bool Transform(Transform xform);

    public bool Translate(double x, double y, double z) { return Transform(Rhino.Geometry.Transform.Translation(x, y, z)); }

    public virtual GeometryBase Duplicate() { return (GeometryBase)MemberwiseClone(); }
}

public class TextDot : GeometryBase {
    public TextDot(string text, Point3d location) { Text = text; Point = location; }

    public string Text { get; set; }
    public Point3d Point { get; set; }
    public override bool IsValid => Point.IsValid && !string.IsNullOrEmpty(Text);

    public override BoundingBox GetBoundingBox(bool accurate) { return new BoundingBox(Point, Point); }

    public override bool Transform(Transform xform) { Point = xform * Point; return true; }
}

public enum CurveOffsetCornerStyle { None = 0, Sharp = 1, Round = 2, Smooth = 3, Chamfer = 4 }

[Flags]
public enum CurveSimplifyOptions { None = 0, SplitAtFullyMultipleKnots = 1, RebuildLines = 2, RebuildArcs = 4, RebuildRationals = 8, AdjustG1 = 16, Merge = 32, All = 63 }

public class Curve : GeometryBase {
    internal List<Point3d> P;

    internal Curve(IEnumerable<Point3d> points) { P = points.ToList(); }

    public Interval Domain => new Interval(0, P.Count - 1);
    public Point3d PointAtStart => P[0];
    public Point3d PointAtEnd => P[P.Count - 1];
    public Vector3d TangentAtStart => Tangent(P);
    public Vector3d TangentAtEnd { get { List<Point3d> reversed = new List<Point3d>(P); reversed.Reverse(); return -Tangent(reversed); } }
    public bool IsClosed => P.Count >= 4 && P[0].DistanceTo(P[P.Count - 1]) <= RhinoMath.ZeroTolerance;
    public override bool IsValid => P.Count >= 2 && P.All(p => p.IsValid) && GetLength() > 0;

    public double GetLength() {
        double length = 0;
        for (int i = 1; i < P.Count; i++) length += P[i - 1].DistanceTo(P[i]);
        return length;
    }

    public Point3d PointAt(double t) {
        t = Math.Max(0, Math.Min(P.Count - 1, t));
        int i = Math.Min((int)t, P.Count - 2);
        return i < 0 ? P[0] : Poly.Lerp(P[i], P[i + 1], t - i);
    }

    public Point3d PointAtNormalizedLength(double length) {
        double remaining = Math.Max(0, Math.Min(1, length)) * GetLength();
        for (int i = 1; i < P.Count; i++) {
            double segment = P[i - 1].DistanceTo(P[i]);
            if (segment > 0 && remaining <= segment) return Poly.Lerp(P[i - 1], P[i], remaining / segment);
            remaining -= segment;
        }
        return PointAtEnd;
    }

    /// <summary>
    /// Nearest point on the polyline; false when it is farther than maximumDistance (0 means no
    /// limit).
    /// </summary>
    public bool ClosestPoint(Point3d testPoint, out double t, double maximumDistance) {
        t = 0;
        double best = testPoint.DistanceTo(P[0]);
        for (int i = 0; i + 1 < P.Count; i++) {
            Vector3d segment = P[i + 1] - P[i];
            double squared = segment * segment;
            double s = squared > 0 ? Math.Max(0, Math.Min(1, (testPoint - P[i]) * segment / squared)) : 0;
            double distance = testPoint.DistanceTo(P[i] + segment * s);
            if (distance < best) { best = distance; t = i + s; }
        }
        return maximumDistance <= 0 || best <= maximumDistance;
    }

    public bool Reverse() { P.Reverse(); return true; }

    public override bool Transform(Transform xform) {
        for (int i = 0; i < P.Count; i++) P[i] = xform * P[i];
        return true;
    }

    public override BoundingBox GetBoundingBox(bool accurate) { return new BoundingBox(P); }

    public Curve DuplicateCurve() {
        Curve copy = (Curve)MemberwiseClone();
        copy.P = new List<Point3d>(P);
        return copy;
    }

    public override GeometryBase Duplicate() { return DuplicateCurve(); }

    public Curve[] Offset(Plane plane, double distance, double tolerance, CurveOffsetCornerStyle cornerStyle) { return null; }

    public Curve Simplify(CurveSimplifyOptions options, double distanceTolerance, double angleToleranceRadians) { return null; }

    public Curve[] PullToBrepFace(BrepFace face, double tolerance) { return null; }

    public static CurveBooleanRegions CreateBooleanRegions(IEnumerable<Curve> curves, Plane plane, bool combineRegions, double tolerance) { return null; }

    public static CurveBooleanRegions CreateBooleanRegions(IEnumerable<Curve> curves, Plane plane, IEnumerable<Point3d> points, bool combineRegions, double tolerance) { return null; }

    public static Curve[] CreateBooleanDifference(Curve curveA, IEnumerable<Curve> subtractors, double tolerance) { return null; }

    public static Curve[] CreateBooleanUnion(IEnumerable<Curve> curves, double tolerance) { return null; }

    public static Curve CreateFilletCornersCurve(Curve curve, double radius, double tolerance, double angleTolerance) { return null; }

    /// <summary>
    /// Each point moved along the plane's normal onto the plane.
    /// </summary>
    public static Curve ProjectToPlane(Curve curve, Plane plane) {
        Curve projected = curve.DuplicateCurve();
        for (int i = 0; i < projected.P.Count; i++) projected.P[i] = plane.Project(projected.P[i]);
        return projected;
    }

    /// <summary>
    /// Chains the curves end to end where ends lie within joinTolerance, reversing pieces as
    /// needed. A chain whose ends meet is closed (its last point set to its first) and grows no
    /// further.
    /// </summary>
    public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves, double joinTolerance) {
        List<List<Point3d>> pieces = inputCurves.Where(c => c != null && c.P.Count > 1).Select(c => new List<Point3d>(c.P)).ToList();
        List<Curve> joined = new List<Curve>();
        while (pieces.Count > 0) {
            List<Point3d> chain = pieces[0];
            pieces.RemoveAt(0);
            bool grown = true;
            while (grown && !(chain.Count > 2 && chain[0].DistanceTo(chain[chain.Count - 1]) <= joinTolerance)) {
                grown = false;
                for (int i = 0; i < pieces.Count && !grown; i++) {
                    List<Point3d> piece = pieces[i];
                    if (chain[chain.Count - 1].DistanceTo(piece[piece.Count - 1]) <= joinTolerance || chain[0].DistanceTo(piece[0]) <= joinTolerance) piece.Reverse();
                    if (chain[chain.Count - 1].DistanceTo(piece[0]) <= joinTolerance) chain.AddRange(piece.Skip(1));
                    else if (chain[0].DistanceTo(piece[piece.Count - 1]) <= joinTolerance) chain.InsertRange(0, piece.Take(piece.Count - 1));
                    else continue;
                    pieces.RemoveAt(i);
                    grown = true;
                }
            }
            if (chain.Count > 2 && chain[0].DistanceTo(chain[chain.Count - 1]) <= joinTolerance) chain[chain.Count - 1] = chain[0];
            joined.Add(new PolylineCurve(chain));
        }
        return joined.ToArray();
    }

    private static Vector3d Tangent(List<Point3d> points) {
        for (int i = 1; i < points.Count; i++) {
            Vector3d direction = points[i] - points[0];
            if (direction.Unitize()) return direction;
        }
        return Vector3d.Zero;
    }
}

public class PolylineCurve : Curve {
    public PolylineCurve(IEnumerable<Point3d> points) : base(points) { }
}

public class LineCurve : Curve {
    public LineCurve(Point3d from, Point3d to) : base(new[] { from, to }) { }
}

/// <summary>
/// Degree-1 stand-in: the polyline that Polyline.ToNurbsCurve and Circle.ToNurbsCurve give.
/// </summary>
public class NurbsCurve : Curve {
    internal NurbsCurve(IEnumerable<Point3d> points) : base(points) { }
}

public class ArcCurve : Curve {
    public ArcCurve(Arc arc) : base(arc.Points()) { }
}

public class Polyline : List<Point3d> {
    public Polyline() { }

    public Polyline(IEnumerable<Point3d> collection) : base(collection) { }

    public double Length => new PolylineCurve(this).GetLength();
    public bool IsClosed => Count >= 4 && this[0].DistanceTo(this[Count - 1]) <= RhinoMath.ZeroTolerance;

    public void Add(double x, double y, double z) { Add(new Point3d(x, y, z)); }

    /// <summary>
    /// Drops points within tolerance of the previous kept point; the first and last points stay.
    /// Returns how many points were removed.
    /// </summary>
    public int DeleteShortSegments(double tolerance) {
        if (Count < 3) return 0;
        int before = Count;
        List<Point3d> kept = new List<Point3d> { this[0] };
        for (int i = 1; i < Count - 1; i++) if (this[i].DistanceTo(kept[kept.Count - 1]) > tolerance) kept.Add(this[i]);
        while (kept.Count > 1 && kept[kept.Count - 1].DistanceTo(this[Count - 1]) <= tolerance) kept.RemoveAt(kept.Count - 1);
        kept.Add(this[Count - 1]);
        Clear();
        AddRange(kept);
        return before - Count;
    }

    public NurbsCurve ToNurbsCurve() { return Count < 2 ? null : new NurbsCurve(this); }
}

/// <summary>
/// Result type of Curve.CreateBooleanRegions, which is not rebuilt and never makes one.
/// </summary>
public sealed class CurveBooleanRegions : IDisposable {
    private readonly List<Curve[]> regions = new List<Curve[]>();

    private CurveBooleanRegions() { }

    public int RegionCount => regions.Count;

    public Curve[] RegionCurves(int regionIndex) { return regions[regionIndex]; }

    public void Dispose() { }
}

public sealed class AreaMassProperties {
    private AreaMassProperties(double area) { Area = area; }

    public double Area { get; }

    /// <summary>
    /// Enclosed area of a closed planar curve (its vector area); null for open or non-planar
    /// curves.
    /// </summary>
    public static AreaMassProperties Compute(Curve closedPlanarCurve) {
        if (closedPlanarCurve == null || !closedPlanarCurve.IsClosed || !Poly.IsPlanar(closedPlanarCurve.P, 1e-6)) return null;
        return new AreaMassProperties(Poly.Area(closedPlanarCurve.P));
    }

    /// <summary>
    /// Surface area of the brep's faces.
    /// </summary>
    public static AreaMassProperties Compute(Brep brep) { return brep == null || brep.Faces.Count == 0 ? null : new AreaMassProperties(brep.GetArea()); }
}

/// <summary>
/// Polygon helpers shared by the curve, brep and mesh stand-ins.
/// </summary>
internal static class Poly {
    internal static Point3d Lerp(Point3d a, Point3d b, double t) { return a + (b - a) * t; }

    /// <summary>
    /// Vector area of a loop (closed or not): its length is the enclosed area of a planar loop and
    /// its direction the normal that sees the loop counter-clockwise.
    /// </summary>
    internal static Vector3d Normal(IList<Point3d> loop) {
        Vector3d sum = Vector3d.Zero;
        for (int i = 1; i + 1 < loop.Count; i++) sum += Vector3d.CrossProduct(loop[i] - loop[0], loop[i + 1] - loop[0]);
        return sum * 0.5;
    }

    internal static double Area(IList<Point3d> loop) { return Normal(loop).Length; }

    internal static bool IsPlanar(IList<Point3d> loop, double tolerance) {
        Vector3d normal = Normal(loop);
        return normal.Unitize() && loop.All(p => Math.Abs((p - loop[0]) * normal) <= tolerance);
    }

    internal static bool Inside(IList<Point2d> polygon, Point2d p) {
        bool inside = false;
        for (int i = 0, j = polygon.Count - 1; i < polygon.Count; j = i++) {
            Point2d a = polygon[i], b = polygon[j];
            if (a.Y > p.Y != b.Y > p.Y && p.X < (b.X - a.X) * (p.Y - a.Y) / (b.Y - a.Y) + a.X) inside = !inside;
        }
        return inside;
    }

    private static double Cross(Point2d a, Point2d b, Point2d c) { return (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X); }

    /// <summary>
    /// Ear clipping of a counter-clockwise polygon (no closing duplicate) into vertex-index
    /// triangles. Flat corners are dropped without a triangle; if no ear is found (a broken
    /// outline) a corner is cut anyway so the loop always ends.
    /// </summary>
    internal static List<int[]> EarClip(IList<Point2d> points) {
        List<int> open = Enumerable.Range(0, points.Count).ToList();
        List<int[]> triangles = new List<int[]>();
        while (open.Count >= 3) {
            int count = open.Count, ear = -1;
            for (int k = 0; k < count && ear < 0; k++) {
                int a = open[(k + count - 1) % count], b = open[k], c = open[(k + 1) % count];
                if (Cross(points[a], points[b], points[c]) < 0) continue;
                if (!open.Any(i => i != a && i != b && i != c && Cross(points[a], points[b], points[i]) > 0 && Cross(points[b], points[c], points[i]) > 0 && Cross(points[c], points[a], points[i]) > 0)) ear = k;
            }
            if (ear < 0) ear = 0;
            int prev = open[(ear + count - 1) % count], tip = open[ear], next = open[(ear + 1) % count];
            if (Cross(points[prev], points[tip], points[next]) > 0) triangles.Add(new[] { prev, tip, next });
            open.RemoveAt(ear);
        }
        return triangles;
    }
}
