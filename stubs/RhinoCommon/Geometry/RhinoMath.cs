// Stand-in for the host's math helpers and unit systems (RhinoCommon, namespace Rhino): the unset
// value, degree conversion and the scale between length units.
using System;

namespace Rhino;

public enum UnitSystem { None = 0, Microns = 1, Millimeters = 2, Centimeters = 3, Meters = 4, Kilometers = 5, Inches = 8, Feet = 9, Miles = 10, Yards = 19 }

public static class RhinoMath {
    public const double UnsetValue = -1.23432101234321e+308;
    public const double ZeroTolerance = 2.3283064365386963e-10;

    public static bool IsValidDouble(double x) { return x != UnsetValue && double.IsFinite(x); }

    public static double ToRadians(double degrees) { return degrees * Math.PI / 180.0; }

    public static double ToDegrees(double radians) { return radians * 180.0 / Math.PI; }

    /// <summary>
    /// Factor that turns a length in <paramref name="from"/> units into <paramref name="to"/>
    /// units, e.g. 1000 from metres to millimetres. None counts as metres.
    /// </summary>
    public static double UnitScale(UnitSystem from, UnitSystem to) { return MetersPer(from) / MetersPer(to); }

    private static double MetersPer(UnitSystem units) {
        return units switch {
            UnitSystem.Microns => 1e-6,
            UnitSystem.Millimeters => 0.001,
            UnitSystem.Centimeters => 0.01,
            UnitSystem.Kilometers => 1000.0,
            UnitSystem.Inches => 0.0254,
            UnitSystem.Feet => 0.3048,
            UnitSystem.Yards => 0.9144,
            UnitSystem.Miles => 1609.344,
            _ => 1.0
        };
    }
}
