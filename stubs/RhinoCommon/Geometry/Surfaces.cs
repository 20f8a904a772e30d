// Stand-in for the host's surfaces (RhinoCommon, Rhino.Geometry): non-rational NURBS surfaces with
// the host's knot convention (control point count + degree - 1 knots per direction, no extra end
// knots), evaluated by Cox-de Boor. Extrusions and ruled surfaces are degree-1 NURBS surfaces.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry;

/// <summary>
/// Evaluates a point by finding the knot span and B-spline basis values in each direction, then
/// summing the (degreeU + 1) × (degreeV + 1) control points they weight. Grid samples through
/// PointAt, and GetBoundingBox rests on Grid, so both need Create or Ruled to have set the knots
/// and the control points first.
/// </summary>
public abstract class Surface : GeometryBase {
    public abstract Interval Domain(int direction);

    public abstract bool SetDomain(int direction, Interval domain);

    public abstract Point3d PointAt(double u, double v);

    public abstract NurbsSurface ToNurbsSurface();

    /// <summary>
    /// Samples on a grid over the domain: perSpan per knot span (24 to 256 per direction), one
    /// per span in a degree-1 direction.
    /// </summary>
    internal abstract Point3d[,] Grid(int perSpan);

    public Brep ToBrep() { return new Brep(new[] { new BrepFace { Srf = (Surface)Duplicate() } }); }

    /// <summary>
    /// The accurate flag is ignored. The box holds only grid samples, so it can fall short of
    /// extremes between samples, whereas RhinoCommon with accurate set gives a tight box.
    /// </summary>
    public override BoundingBox GetBoundingBox(bool accurate) { return new BoundingBox(Grid(4).Cast<Point3d>()); }

    /// <summary>
    /// The surface swept by the curve along direction (degree 1 across).
    /// </summary>
    public static Surface CreateExtrusion(Curve profileCurve, Vector3d direction) { return profileCurve == null ? null : NurbsSurface.Ruled(profileCurve.P, profileCurve.P.Select(p => p + direction).ToList()); }
}

public sealed class NurbsSurfaceKnotList {
    internal double[] K;

    internal NurbsSurfaceKnotList(double[] knots) { K = knots; }

    public double this[int index] { get => K[index]; set => K[index] = value; }
}

public sealed class NurbsSurfacePointList {
    internal ControlPoint[,] P;

    internal NurbsSurfacePointList(ControlPoint[,] points) { P = points; }

    public int CountU => P.GetLength(0);
    public int CountV => P.GetLength(1);

    public ControlPoint GetControlPoint(int u, int v) { return P[u, v]; }

    public bool SetControlPoint(int u, int v, ControlPoint cp) { P[u, v] = cp; return true; }

    public bool SetControlPoint(int u, int v, Point3d cp) { return SetControlPoint(u, v, new ControlPoint(cp)); }
}

public class NurbsSurface : Surface {
    private int degreeU, degreeV;

    private NurbsSurface() { }

    public NurbsSurfaceKnotList KnotsU { get; private set; }
    public NurbsSurfaceKnotList KnotsV { get; private set; }
    public NurbsSurfacePointList Points { get; private set; }

    public override bool IsValid => Points.P.Cast<ControlPoint>().All(c => c.Location.IsValid) && ValidKnots(KnotsU.K, degreeU, Points.CountU) && ValidKnots(KnotsV.K, degreeV, Points.CountV);

    /// <summary>
    /// A non-rational surface in 3 dimensions with clamped uniform knots (0 to count - degree),
    /// control points at the origin. Anything else answers null.
    /// </summary>
    public static NurbsSurface Create(int dimension, bool isRational, int orderU, int orderV, int controlPointCountU, int controlPointCountV) {
        // A rational surface is refused here and gives null, whereas RhinoCommon's Create also
        // builds rational surfaces.
        if (dimension != 3 || isRational || orderU < 2 || orderV < 2 || controlPointCountU < orderU || controlPointCountV < orderV) return null;
        return new NurbsSurface {
            degreeU = orderU - 1, degreeV = orderV - 1,
            KnotsU = new NurbsSurfaceKnotList(ClampedKnots(controlPointCountU, orderU - 1)),
            KnotsV = new NurbsSurfaceKnotList(ClampedKnots(controlPointCountV, orderV - 1)),
            Points = new NurbsSurfacePointList(new ControlPoint[controlPointCountU, controlPointCountV])
        };
    }

    /// <summary>
    /// Degree-1 surface between two point rows of equal length; null otherwise.
    /// </summary>
    public static NurbsSurface CreateRuledSurface(Curve curveA, Curve curveB) { return curveA == null || curveB == null ? null : Ruled(curveA.P, curveB.P); }

    internal static NurbsSurface Ruled(List<Point3d> a, List<Point3d> b) {
        if (a.Count < 2 || a.Count != b.Count) return null;
        NurbsSurface surface = Create(3, false, 2, 2, a.Count, 2);
        for (int i = 0; i < a.Count; i++) {
            surface.Points.SetControlPoint(i, 0, a[i]);
            surface.Points.SetControlPoint(i, 1, b[i]);
        }
        return surface;
    }

    public override Interval Domain(int direction) {
        double[] knots = direction == 0 ? KnotsU.K : KnotsV.K;
        int degree = direction == 0 ? degreeU : degreeV;
        return new Interval(knots[degree - 1], knots[knots.Length - degree]);
    }

    /// <summary>
    /// Maps the knots linearly so that the domain becomes the given increasing interval.
    /// </summary>
    public override bool SetDomain(int direction, Interval domain) {
        Interval old = Domain(direction);
        if (!domain.IsValid || !(domain.T1 > domain.T0) || !(old.Length > 0)) return false;
        double[] knots = direction == 0 ? KnotsU.K : KnotsV.K;
        for (int i = 0; i < knots.Length; i++) knots[i] = domain.T0 + (knots[i] - old.T0) * domain.Length / old.Length;
        return true;
    }

    public override Point3d PointAt(double u, double v) {
        double[] basisU = Basis(KnotsU.K, degreeU, u, out int spanU), basisV = Basis(KnotsV.K, degreeV, v, out int spanV);
        double x = 0, y = 0, z = 0;
        for (int i = 0; i <= degreeU; i++)
            for (int j = 0; j <= degreeV; j++) {
                Point3d p = Points.P[spanU - degreeU + i, spanV - degreeV + j].Location;
                double w = basisU[i] * basisV[j];
                x += w * p.X; y += w * p.Y; z += w * p.Z;
            }
        return new Point3d(x, y, z);
    }

    public override bool Transform(Transform xform) {
        for (int i = 0; i < Points.CountU; i++)
            for (int j = 0; j < Points.CountV; j++) Points.P[i, j].Location = xform * Points.P[i, j].Location;
        return true;
    }

    public override GeometryBase Duplicate() {
        return new NurbsSurface {
            degreeU = degreeU, degreeV = degreeV,
            KnotsU = new NurbsSurfaceKnotList((double[])KnotsU.K.Clone()),
            KnotsV = new NurbsSurfaceKnotList((double[])KnotsV.K.Clone()),
            Points = new NurbsSurfacePointList((ControlPoint[,])Points.P.Clone())
        };
    }

    public override NurbsSurface ToNurbsSurface() { return (NurbsSurface)Duplicate(); }

    internal override Point3d[,] Grid(int perSpan) {
        int stepsU = Steps(KnotsU.K, degreeU, perSpan), stepsV = Steps(KnotsV.K, degreeV, perSpan);
        Interval domainU = Domain(0), domainV = Domain(1);
        Point3d[,] grid = new Point3d[stepsU + 1, stepsV + 1];
        for (int i = 0; i <= stepsU; i++)
            for (int j = 0; j <= stepsV; j++) grid[i, j] = PointAt(domainU.ParameterAt((double)i / stepsU), domainV.ParameterAt((double)j / stepsV));
        return grid;
    }

    private static int Steps(double[] knots, int degree, int perSpan) {
        int spans = 0;
        for (int i = degree - 1; i < knots.Length - degree; i++) if (knots[i + 1] > knots[i]) spans++;
        return degree == 1 ? Math.Max(1, spans) : Math.Max(24, Math.Min(256, spans * perSpan));
    }

    private static double[] ClampedKnots(int count, int degree) { return Enumerable.Range(0, count + degree - 1).Select(i => (double)Math.Max(0, Math.Min(count - degree, i - degree + 1))).ToArray(); }

    private static bool ValidKnots(double[] knots, int degree, int count) {
        if (knots.Length != count + degree - 1 || !knots.All(RhinoMath.IsValidDouble)) return false;
        for (int i = 1; i < knots.Length; i++) if (knots[i] < knots[i - 1]) return false;
        return knots[degree - 1] < knots[knots.Length - degree];
    }

    /// <summary>
    /// Non-zero B-spline basis values at t (Piegl and Tiller A2.2) on the full knot vector, which
    /// is the host's knots with the first and last knot repeated once more.
    /// </summary>
    private static double[] Basis(double[] knots, int degree, double t, out int span) {
        double U(int m) => knots[Math.Max(0, Math.Min(knots.Length - 1, m - 1))];
        int last = knots.Length - degree;
        span = degree;
        while (span < last && t >= U(span + 1)) span++;
        double[] basis = new double[degree + 1], left = new double[degree + 1], right = new double[degree + 1];
        basis[0] = 1.0;
        for (int j = 1; j <= degree; j++) {
            left[j] = t - U(span + 1 - j);
            right[j] = U(span + j) - t;
            double saved = 0.0;
            for (int r = 0; r < j; r++) {
                double temp = basis[r] / (right[r + 1] + left[j - r]);
                basis[r] = saved + right[r + 1] * temp;
                saved = left[j - r] * temp;
            }
            basis[j] = saved;
        }
        return basis;
    }
}
