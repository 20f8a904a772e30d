/*
 * Draws a mesh built from the document in false colours, setting each vertex colour from either
 * elevation or slope. Setting ColorMode turns the conduit on for any mode other than Off and
 * recomputes the colours. LoadMesh rebuilds the mesh and switches the mode off when no mesh can be
 * built. The colours are stored in the mesh itself, so they are recomputed only on a mode change
 * or reload, and PostDrawObjects just draws them.
 */
using System;
using System.Drawing;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;

#nullable disable
namespace App.Picking;

internal sealed class VertexColorConduit : DisplayConduit
{
  /// <summary>
  /// Slope palette stops: 0 maps to the first colour, 0.5 to the middle one and 1 to the last.
  /// </summary>
  private static readonly (double, Color)[] Palette = new (double, Color)[3]
  {
    (0.0, Color.FromArgb(92, 148, 79)),
    (0.5, Color.FromArgb(224, 196, 66)),
    (1.0, Color.FromArgb(196, 62, 54))
  };
  private Mesh mesh;
  private HighlightMode colorMode;
  private const double MaxSlopeDegrees = 60.0;

  public HighlightMode ColorMode
  {
    get => this.colorMode;
    set
    {
      this.colorMode = value;
      this.Enabled = value != HighlightMode.Off;
      this.UpdateColors();
    }
  }

  public void LoadMesh(RhinoDoc doc)
  {
    this.mesh = doc == null ? null : TerrainBuilder.CreateSourceMesh(doc);
    if (this.mesh == null)
      this.ColorMode = HighlightMode.Off;
    else
      this.UpdateColors();
  }

  public bool HasMesh => this.mesh != null;

  private void UpdateColors()
  {
    if (this.mesh == null || this.colorMode == HighlightMode.Off)
      return;
    int count = this.mesh.Vertices.Count;
    Color[] colors = new Color[count];
    if (this.colorMode == HighlightMode.Hover)
    {
      BoundingBox boundingBox = this.mesh.GetBoundingBox(false);
      double minZ = boundingBox.Min.Z;
      // Normalises height to 0..1 across the bounding box, e.g. a min of 10, a max of 30 and a
      // vertex at 25 give 0.75; the 1e-6 floor avoids dividing by zero on a flat mesh.
      double range = Math.Max(boundingBox.Max.Z - minZ, 1E-06);
      for (int index = 0; index < count; ++index)
      {
        double z = this.mesh.Vertices[index].Z;
        colors[index] = TerrainBuilder.ColorForElevation((z - minZ) / range);
      }
    }
    else
    {
      for (int index = 0; index < count; ++index)
      {
        Vector3f normal = this.mesh.Normals[index];
        // Slope is the angle between the vertex normal and +Z divided by 60 degrees, so 30 degrees
        // maps to 0.5; the code reads one normal per vertex index.
        double slope = RhinoMath.ToDegrees(Vector3d.VectorAngle(new Vector3d(normal.X, normal.Y, normal.Z), Vector3d.ZAxis));
        colors[index] = ColorForValue(slope / MaxSlopeDegrees);
      }
    }
    this.mesh.VertexColors.SetColors(colors);
  }

  public static Color ColorForValue(double value) => TerrainBuilder.InterpolateColor(value, Palette);

  protected override void PostDrawObjects(DrawEventArgs e)
  {
    base.PostDrawObjects(e);
    if (this.colorMode == HighlightMode.Off || this.mesh == null)
      return;
    e.Display.DrawMeshFalseColors(this.mesh);
  }
}
