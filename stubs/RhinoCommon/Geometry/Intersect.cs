// Stand-in for the host's intersections (RhinoCommon, Rhino.Geometry.Intersect). No geometry
// kernel is rebuilt: a curve self-intersection finds nothing and a brep-brep intersection answers
// false.
namespace Rhino.Geometry.Intersect;

public class CurveIntersections {
    public int Count => 0;
}

public static class Intersection {
    public static CurveIntersections CurveSelf(Curve curve, double tolerance) { return new CurveIntersections(); }

    public static bool BrepBrep(Brep brepA, Brep brepB, double tolerance, out Curve[] intersectionCurves, out Point3d[] intersectionPoints) {
        intersectionCurves = new Curve[0];
        intersectionPoints = new Point3d[0];
        return false;
    }
}
