// Stand-in for the host's geometric value types (RhinoCommon, Rhino.Geometry): points, vectors,
// intervals, bounding boxes, transforms, planes, circles and arcs.
using System;
using System.Collections.Generic;

namespace Rhino.Geometry;

public record struct Point3d(double X, double Y, double Z) {
    public static Point3d Origin => new Point3d(0, 0, 0);
    public static Point3d Unset => new Point3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);
    public readonly bool IsValid => RhinoMath.IsValidDouble(X) && RhinoMath.IsValidDouble(Y) && RhinoMath.IsValidDouble(Z);
    public readonly double DistanceTo(Point3d other) { return (this - other).Length; }
    public void Transform(Transform xform) { this = xform * this; }
    public static Point3d operator +(Point3d p, Vector3d v) { return new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z); }
    public static Point3d operator -(Point3d p, Vector3d v) { return new Point3d(p.X - v.X, p.Y - v.Y, p.Z - v.Z); }
    public static Vector3d operator -(Point3d a, Point3d b) { return new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
    public static implicit operator Point3d(Point3f p) { return new Point3d(p.X, p.Y, p.Z); }
}

public record struct Point3f(float X, float Y, float Z) {
    internal static Point3f From(Point3d p) { return new Point3f((float)p.X, (float)p.Y, (float)p.Z); }
}

public record struct Point2d(double X, double Y) {
    public readonly double DistanceTo(Point2d other) { return (this - other).Length; }
    public static Vector2d operator -(Point2d a, Point2d b) { return new Vector2d(a.X - b.X, a.Y - b.Y); }
}

public record struct Vector2d(double X, double Y) {
    public readonly double Length => Math.Sqrt(X * X + Y * Y);
}

public record struct Vector3f(float X, float Y, float Z);

public record struct Vector3d(double X, double Y, double Z) {
    public static Vector3d Zero => new Vector3d(0, 0, 0);
    public static Vector3d XAxis => new Vector3d(1, 0, 0);
    public static Vector3d YAxis => new Vector3d(0, 1, 0);
    public static Vector3d ZAxis => new Vector3d(0, 0, 1);
    public readonly double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

    public bool Unitize() {
        double length = Length;
        if (!(length > 0) || !double.IsFinite(length)) return false;
        this = this / length;
        return true;
    }

    public static Vector3d CrossProduct(Vector3d a, Vector3d b) { return new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X); }

    /// <summary>
    /// Angle between the vectors in radians (0 to pi); UnsetValue when either is zero.
    /// </summary>
    public static double VectorAngle(Vector3d a, Vector3d b) {
        if (!a.Unitize() || !b.Unitize()) return RhinoMath.UnsetValue;
        return Math.Acos(Math.Max(-1.0, Math.Min(1.0, a * b)));
    }

    public static Vector3d operator +(Vector3d a, Vector3d b) { return new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
    public static Vector3d operator -(Vector3d a, Vector3d b) { return new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
    public static Vector3d operator -(Vector3d v) { return new Vector3d(-v.X, -v.Y, -v.Z); }
    public static Vector3d operator *(Vector3d v, double s) { return new Vector3d(v.X * s, v.Y * s, v.Z * s); }
    public static Vector3d operator /(Vector3d v, double s) { return new Vector3d(v.X / s, v.Y / s, v.Z / s); }
    public static double operator *(Vector3d a, Vector3d b) { return a.X * b.X + a.Y * b.Y + a.Z * b.Z; }
}

public struct ControlPoint {
    public ControlPoint(double x, double y, double z) : this(new Point3d(x, y, z)) { }
    public ControlPoint(double x, double y, double z, double weight) : this(new Point3d(x, y, z)) { Weight = weight; }
    public ControlPoint(Point3d location) { Location = location; Weight = 1.0; }
    public Point3d Location { get; set; }
    public double Weight { get; set; }
    public readonly double X => Location.X;
    public readonly double Y => Location.Y;
}

/// <summary>
/// Carries no component type or index, unlike the host's struct.
/// </summary>
public struct ComponentIndex { }

public record struct Interval(double T0, double T1) {
    public static Interval Unset => new Interval(RhinoMath.UnsetValue, RhinoMath.UnsetValue);
    public readonly bool IsValid => RhinoMath.IsValidDouble(T0) && RhinoMath.IsValidDouble(T1);
    public readonly double Length => T1 - T0;
    public readonly double ParameterAt(double normalizedParameter) { return (1.0 - normalizedParameter) * T0 + normalizedParameter * T1; }
}

public record struct BoundingBox(Point3d Min, Point3d Max) {
    public BoundingBox(IEnumerable<Point3d> points) : this(Empty.Min, Empty.Max) {
        foreach (Point3d point in points) Union(point);
    }

    public static BoundingBox Empty => new BoundingBox(new Point3d(1, 0, 0), new Point3d(-1, 0, 0));
    public static BoundingBox Unset => new BoundingBox(Point3d.Unset, Point3d.Unset);
    public readonly bool IsValid => Min.IsValid && Max.IsValid && Min.X <= Max.X && Min.Y <= Max.Y && Min.Z <= Max.Z;
    public readonly Vector3d Diagonal => Max - Min;
    public readonly Point3d Center => Min + (Max - Min) * 0.5;

    public void Union(Point3d point) { Union(new BoundingBox(point, point)); }

    /// <summary>
    /// Grows the box to hold other; an invalid box takes other as it is.
    /// </summary>
    public void Union(BoundingBox other) {
        if (!other.IsValid) return;
        if (!IsValid) { this = other; return; }
        Min = new Point3d(Math.Min(Min.X, other.Min.X), Math.Min(Min.Y, other.Min.Y), Math.Min(Min.Z, other.Min.Z));
        Max = new Point3d(Math.Max(Max.X, other.Max.X), Math.Max(Max.Y, other.Max.Y), Math.Max(Max.Z, other.Max.Z));
    }

    public void Inflate(double xAmount, double yAmount, double zAmount) {
        if (!IsValid) return;
        Vector3d amount = new Vector3d(xAmount, yAmount, zAmount);
        Min -= amount;
        Max += amount;
    }
}

/// <summary>
/// A 4x4 matrix applied to column vectors; default(Transform) is the zero matrix.
/// </summary>
public struct Transform {
    private readonly double[] m;

    private Transform(double[] values) { m = values; }

    public readonly double this[int row, int column] => m == null ? 0.0 : m[row * 4 + column];

    public static Transform Identity => new Transform(new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 });

    public static Transform Scale(Point3d anchor, double scaleFactor) {
        double s = scaleFactor, k = 1.0 - scaleFactor;
        return new Transform(new double[] { s, 0, 0, anchor.X * k, 0, s, 0, anchor.Y * k, 0, 0, s, anchor.Z * k, 0, 0, 0, 1 });
    }

    public static Transform Translation(double dx, double dy, double dz) { return new Transform(new double[] { 1, 0, 0, dx, 0, 1, 0, dy, 0, 0, 1, dz, 0, 0, 0, 1 }); }

    public static Transform Translation(Vector3d motion) { return Translation(motion.X, motion.Y, motion.Z); }

    public static Point3d operator *(Transform t, Point3d p) {
        double w = t[3, 0] * p.X + t[3, 1] * p.Y + t[3, 2] * p.Z + t[3, 3];
        if (w == 0) w = 1;
        return new Point3d((t[0, 0] * p.X + t[0, 1] * p.Y + t[0, 2] * p.Z + t[0, 3]) / w, (t[1, 0] * p.X + t[1, 1] * p.Y + t[1, 2] * p.Z + t[1, 3]) / w, (t[2, 0] * p.X + t[2, 1] * p.Y + t[2, 2] * p.Z + t[2, 3]) / w);
    }
}

public struct Plane {
    /// <summary>
    /// X axis along xDirection, normal along xDirection x yDirection, Y axis completing the frame.
    /// </summary>
    public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection) {
        Origin = origin;
        Vector3d x = xDirection, z = Vector3d.CrossProduct(xDirection, yDirection);
        x.Unitize();
        z.Unitize();
        XAxis = x;
        ZAxis = z;
        YAxis = Vector3d.CrossProduct(z, x);
    }

    public Plane(Point3d origin, Vector3d normal) : this(origin, Perpendicular(normal), Vector3d.CrossProduct(normal, Perpendicular(normal))) { }

    public static Plane WorldXY => new Plane(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis);
    public Point3d Origin { get; set; }
    public Vector3d XAxis { get; set; }
    public Vector3d YAxis { get; set; }
    public Vector3d ZAxis { get; set; }
    public readonly Vector3d Normal => ZAxis;
    /// <summary>
    /// Checks only the origin and the normal's length, while the host's plane also needs unit X and
    /// Y axes at right angles to each other and to the normal.
    /// </summary>
    public readonly bool IsValid => Origin.IsValid && Math.Abs(ZAxis.Length - 1.0) < 1e-9;

    public readonly Point3d PointAt(double u, double v) { return Origin + XAxis * u + YAxis * v; }

    internal readonly Point2d Local(Point3d point) { Vector3d d = point - Origin; return new Point2d(d * XAxis, d * YAxis); }

    internal readonly Point3d Project(Point3d point) { return point - ZAxis * ((point - Origin) * ZAxis); }

    /// <summary>
    /// X axis of a plane from its normal: world X for a horizontal plane facing up.
    /// </summary>
    private static Vector3d Perpendicular(Vector3d normal) {
        normal.Unitize();
        return Vector3d.CrossProduct(Math.Abs(normal.Y) < 0.9 ? Vector3d.YAxis : Vector3d.XAxis, normal);
    }

    /// <summary>
    /// Points on the circle of this plane with the given radius, from angle 0 to angle, closed
    /// exactly when the sweep is a full turn.
    /// </summary>
    internal readonly List<Point3d> Sweep(double radius, double angle, int segments) {
        List<Point3d> points = new List<Point3d>();
        for (int i = 0; i <= segments; i++) points.Add(PointAt(radius * Math.Cos(angle * i / segments), radius * Math.Sin(angle * i / segments)));
        if (Math.Abs(angle - 2 * Math.PI) < 1e-12) points[segments] = points[0];
        return points;
    }
}

/// <summary>
/// Curves from this stub are 128-chord polylines, while the host's ToNurbsCurve gives an exact
/// rational degree-2 circle, so here points between vertices fall just inside the radius.
/// </summary>
public struct Circle {
    public Circle(Plane plane, double radius) { Plane = plane; Radius = radius; }
    public Circle(Point3d center, double radius) : this(new Plane(center, Vector3d.ZAxis), radius) { }
    public Plane Plane { get; set; }
    public double Radius { get; set; }
    public readonly bool IsValid => Plane.IsValid && Radius > 0;

    /// <summary>
    /// The circle as a closed polyline of 128 segments.
    /// </summary>
    public readonly NurbsCurve ToNurbsCurve() { return IsValid ? new NurbsCurve(Plane.Sweep(Radius, 2 * Math.PI, 128)) : null; }
}

public struct Arc {
    /// <summary>
    /// The arc from start through point to end: its plane's X axis points at start and its normal
    /// follows (point - start) x (end - start), so the sweep runs counter-clockwise to end.
    /// </summary>
    public Arc(Point3d startPoint, Point3d pointOnInterior, Point3d endPoint) {
        Vector3d u = pointOnInterior - startPoint, w = endPoint - startPoint, n = Vector3d.CrossProduct(u, w);
        Point3d center = startPoint + Vector3d.CrossProduct(w * (u * u) - u * (w * w), n) / (2.0 * (n * n));
        Plane = new Plane(center, startPoint - center, Vector3d.CrossProduct(n, startPoint - center));
        Radius = (startPoint - center).Length;
        Vector3d e = endPoint - center;
        double angle = Math.Atan2(e * Plane.YAxis, e * Plane.XAxis);
        Angle = angle <= 0 ? angle + 2 * Math.PI : angle;
    }

    public Plane Plane { get; set; }
    public double Radius { get; set; }
    public double Angle { get; set; }

    internal readonly List<Point3d> Points() { return Plane.Sweep(Radius, Angle, Math.Max(2, (int)Math.Ceiling(128 * Angle / (2 * Math.PI)))); }
}
