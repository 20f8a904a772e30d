// Stand-in for the CAD host's display API (RhinoCommon): views, viewports, display modes, display
// conduits and a drawing pipeline that renders nothing but keeps what it was asked to draw, and
// texture mappings. Only what the plug-in calls.
using System.Collections.Generic;
using System.Drawing;
using Rhino.Geometry;

namespace Rhino.Display
{
    public class DisplayConduit
    {
        internal static readonly List<DisplayConduit> EnabledConduits = new List<DisplayConduit>();

        /// <summary>An enabled conduit draws into every redraw of the views.</summary>
        public bool Enabled
        {
            get => EnabledConduits.Contains(this);
            set
            {
                EnabledConduits.Remove(this);
                if (value) EnabledConduits.Add(this);
            }
        }

        protected virtual void PostDrawObjects(DrawEventArgs e) { }

        internal void Draw(DisplayPipeline pipeline) { PostDrawObjects(new DrawEventArgs(pipeline)); }
    }

    public class DrawEventArgs
    {
        internal DrawEventArgs(DisplayPipeline display) { Display = display; }

        public DisplayPipeline Display { get; }
    }

    /// <summary>Draws nothing; each call is kept in Drawn as (call name, its first argument).</summary>
    public sealed class DisplayPipeline
    {
        public List<(string Call, object Item)> Drawn { get; } = new List<(string Call, object Item)>();
        public RhinoViewport Viewport { get; } = new RhinoViewport();

        public void DrawMeshFalseColors(Mesh mesh) { Drawn.Add((nameof(DrawMeshFalseColors), mesh)); }
        public void DrawMeshShaded(Mesh mesh, DisplayMaterial material) { Drawn.Add((nameof(DrawMeshShaded), mesh)); }
        public void DrawSurface(Surface surface, Color wireColor, int wireDensity) { Drawn.Add((nameof(DrawSurface), surface)); }
        public void DrawCircle(Circle circle, Color color, int thickness) { Drawn.Add((nameof(DrawCircle), circle)); }
        public void Draw2dText(string text, Color color, Point2d screenCoordinate, bool middleJustified, int height) { Drawn.Add((nameof(Draw2dText), text)); }
    }

    public sealed class DisplayMaterial
    {
        public DisplayMaterial(Color diffuse) { }

        public DisplayMaterial(Color diffuse, double transparency) { }
    }

    public sealed class DisplayModeDescription
    {
        private static readonly DisplayModeDescription[] Modes =
        {
            new DisplayModeDescription("Wireframe"), new DisplayModeDescription("Shaded"), new DisplayModeDescription("Rendered")
        };

        private DisplayModeDescription(string name) { EnglishName = name; }

        public string EnglishName { get; }

        public static DisplayModeDescription[] GetDisplayModes() { return (DisplayModeDescription[])Modes.Clone(); }
    }

    public sealed class RhinoView
    {
        public RhinoViewport ActiveViewport => DisplayPipeline.Viewport;
        public DisplayPipeline DisplayPipeline { get; } = new DisplayPipeline();
    }

    /// <summary>A top view whose client coordinates are world X and Y.</summary>
    public sealed class RhinoViewport
    {
        public DisplayModeDescription DisplayMode { get; set; } = DisplayModeDescription.GetDisplayModes()[0];

        public Point2d WorldToClient(Point3d worldPoint) { return new Point2d(worldPoint.X, worldPoint.Y); }
    }
}

namespace Rhino.Render
{
    public sealed class TextureMapping
    {
        public static TextureMapping CreatePlaneMapping(Plane plane, Interval dx, Interval dy, Interval dz) { return new TextureMapping(); }
    }
}
