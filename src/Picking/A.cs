using System.Drawing;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace App.Picking;
/// <summary>
/// Highlight states a picker can draw: not highlighted, under the cursor, or selected.
/// </summary>
internal enum HighlightMode
{
    Off,
    Hover,
    Selected
}
/// <summary>
/// Common contract for interactive point-picking tools; index arguments presumably range over zero
/// to Count minus one.
/// </summary>
internal interface IPointPicker
{
    int Count { get; }
    Point3d PointAt(int index);
    void SetParameter(int index, double value);
    void Refresh();
    void DrawHighlight(DisplayPipeline pipeline, Color color);
    void PickPoint(Rhino.Input.Custom.GetPoint getPoint);
    bool ShouldSelect(RhinoDoc doc, RhinoObject rhinoObject);
}
