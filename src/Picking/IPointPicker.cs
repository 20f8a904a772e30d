using System.Drawing;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace App.Picking;
/// <summary>
/// Colour preview modes of VertexColorConduit: off, by height (Hover) or by slope (Selected).
/// </summary>
internal enum HighlightMode
{
    Off,
    Hover,
    Selected
}
/// <summary>
/// The editable points of a sculpt target (a mesh's vertices or a surface's control points),
/// indexed from zero to Count minus one.
/// </summary>
internal interface IPointPicker
{
    int Count { get; }
    Point3d PointAt(int index);
    void SetHeight(int index, double value);
    void Refresh();
    void DrawHighlight(DisplayPipeline pipeline, Color color);
    void Constrain(Rhino.Input.Custom.GetPoint getPoint);
    bool ReplaceObject(RhinoDoc doc, RhinoObject rhinoObject);
}
