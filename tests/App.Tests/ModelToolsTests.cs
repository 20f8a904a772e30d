/*
 * Drives the plug-in's model tools inside the test host: loading and logging, the vertex colour
 * preview, and sculpting of surfaces and meshes. Sculpting reads mouse input from the static
 * InputQueue. Each test therefore clears the queue, then queues its moves and a closing Enter or
 * Escape before the tool runs, and the tool consumes them in order. Edits are checked by comparing
 * control point or vertex heights before and after, some against worked falloff weights.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using App.Picking;
using App.Resources;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input.Custom;
using Rhino.PlugIns;
using Xunit;

namespace App.Tests
{
    public class ModelToolsTests
    {
        [Fact]
        public void HostLoadsThePlugInAndWriteLogAppendsADatedLine()
        {
            // Start loads the plug-in assembly into the host and returns the commands it
            // registered, with the load result in the out value.
            Command[] commands = RhinoHost.Host.Start(typeof(MapPlugIn).Assembly.Location, out RhinoDoc _, out LoadReturnCode loaded);

            Assert.Equal(LoadReturnCode.Success, loaded);
            Assert.Contains(commands, c => c is ColorizeCommand && c.EnglishName == StringTable2.GetText056());
            MapPlugIn.WriteLog("host check");
            // The log's last line must be the message after a bracketed timestamp in
            // year-month-day hour:minute:second form.
            Assert.Matches(@"^\[\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\] host check$", File.ReadLines(MapPlugIn.LogFilePath).Last());
        }

        [Fact]
        public void ColorPreviewPaintsTheTerrainByHeightAndBySlope()
        {
            RhinoDoc doc = TestSite.Build(out string _);
            VertexColorConduit conduit = new VertexColorConduit();
            conduit.LoadMesh(doc);
            conduit.ColorMode = HighlightMode.Hover;
            doc.Views.Redraw();

            // Exactly one item is drawn, and it is the coloured mesh.
            var drawn = Assert.Single(doc.Views.ActiveView.DisplayPipeline.Drawn);
            Mesh mesh = Assert.IsType<Mesh>(drawn.Item);
            Point3f[] vertices = Enumerable.Range(0, mesh.Vertices.Count).Select(i => mesh.Vertices[i]).ToArray();
            // Hover colours by height: the lowest vertex takes the first colour and the highest
            // takes white.
            Assert.Equal(Color.FromArgb(92, 148, 79), mesh.VertexColors[Array.IndexOf(vertices, vertices.OrderBy(v => v.Z).First())]);
            Assert.Equal(Color.FromArgb(255, 255, 255), mesh.VertexColors[Array.IndexOf(vertices, vertices.OrderBy(v => v.Z).Last())]);

            // No redraw follows this change, so the test expects setting ColorMode to recolour the
            // mesh already drawn. Selected colours by slope: the angle between a normal and the Z
            // axis in degrees, divided by 60, so a 30 degree slope gives ColorForValue(0.5).
            conduit.ColorMode = HighlightMode.Selected;
            Vector3f normal = mesh.Normals[0];
            double slope = Vector3d.VectorAngle(new Vector3d(normal.X, normal.Y, normal.Z), Vector3d.ZAxis) * 180.0 / Math.PI;
            Assert.Equal(VertexColorConduit.ColorForValue(slope / 60.0), mesh.VertexColors[0]);

            conduit.ColorMode = HighlightMode.Off;
            doc.Views.Redraw();
            // Off draws nothing at all.
            Assert.Empty(doc.Views.ActiveView.DisplayPipeline.Drawn);
        }

        [Fact]
        public void SculptSurfaceRaisesSmoothsAndLowersThenRebuilds()
        {
            RhinoDoc doc = TestSite.Build(out string _);
            NurbsSurface before = TerrainBuilder.ExtractSourceSurface(doc);
            InputQueue.Clear();
            // A plain move at (40, 40), a shifted move at (40, 80) and a control move at (80, 80),
            // then Enter to keep the edit.
            InputQueue.MouseMove(new Point3d(40, 40, 0));
            InputQueue.MouseMove(new Point3d(40, 80, 0), shift: true);
            InputQueue.MouseMove(new Point3d(80, 80, 0), control: true);
            InputQueue.Enter();

            SculptTools.SculptSurface(doc, before, "Site", 2.0, 30.0, 2.0, 0.5, null, out bool accepted, out string _);

            NurbsSurface after = TerrainBuilder.ExtractSourceSurface(doc);
            Assert.True(accepted);
            // The plain move must raise control point (2, 2) by exactly 2.0. The shifted move must
            // lower (2, 3) somewhat, the control move must lower (3, 3) by 2.0, and the corner (0,
            // 0) must not change.
            Assert.Equal(Z(before, 2, 2) + 2.0, Z(after, 2, 2), 6);
            Assert.True(Z(after, 2, 3) < Z(before, 2, 3));
            Assert.Equal(Z(before, 3, 3) - 2.0, Z(after, 3, 3), 6);
            Assert.Equal(Z(before, 0, 0), Z(after, 0, 0), 9);
            // The edit makes one undo record named GetText437 plus the site name, and the terrain
            // is visible again afterwards.
            Assert.Equal(StringTable2.GetText437() + "Site", doc.UndoRecords.Last());
            Assert.All(doc.Objects, o => Assert.False(o.IsHidden));
        }

        [Fact]
        public void SculptSurfaceCancelledByEscapeShowsTheTerrainAgain()
        {
            RhinoDoc doc = TestSite.Build(out string _);
            InputQueue.Clear();
            InputQueue.MouseMove(new Point3d(40, 40, 0));
            InputQueue.Escape();

            // Escape after a move discards the edit: the tool returns the GetText431 message, adds
            // no undo record and shows every object again.
            string message = SculptTools.SculptSurface(doc, TerrainBuilder.ExtractSourceSurface(doc), "Site", 2.0, 30.0, 2.0, 0.5, null, out bool accepted, out string _);

            Assert.False(accepted);
            Assert.Equal(StringTable2.GetText431(), message);
            Assert.All(doc.Objects, o => Assert.False(o.IsHidden));
            Assert.Empty(doc.UndoRecords);
        }

        [Fact]
        public void SculptObjectEditsAPreselectedMeshWithTheFullFalloffWeights()
        {
            RhinoDoc doc = RhinoDoc.Create();
            RhinoObject target = doc.Objects.FindId(doc.Objects.AddMesh(Strip(), null));
            // With an object already selected, SelectSculptTarget must return it without taking
            // any queued input.
            target.Select(true);

            Assert.Same(target, SculptTools.SelectSculptTarget(doc));
            float[] heights = Sculpt(doc, target, falloff: 1.0);

            // With radius 30 and falloff 1.0, a vertex at distance d gets t*t*(3 - 2t) with t = 1
            // - d/30. For example, x = 10 gives t = 2/3 and 20/27, x = 20 gives t = 1/3 and 7/27,
            // and x = 40 is out of range and stays 0.
            Assert.Equal(new[] { 1f, 20f / 27f, 7f / 27f, 0f }, heights.Take(4), new ToleranceComparer());
            Assert.False(doc.Objects.FindId(target.Id).IsHidden);
        }

        [Fact]
        public void SculptObjectTakesAPickedSurfaceAndConcentratesWithNoFalloff()
        {
            NurbsSurface surface = TerrainBuilder.ExtractSourceSurface(TestSite.Build(out string _));
            RhinoDoc doc = RhinoDoc.Create();
            RhinoObject target = doc.Objects.FindId(doc.Objects.Add(surface, null));
            InputQueue.Clear();
            InputQueue.PickObject(target);
            // Nothing is selected, so the target comes from the queued object pick.
            Assert.Same(target, SculptTools.SelectSculptTarget(doc));

            InputQueue.MouseMove(new Point3d(40, 40, 0));
            InputQueue.Enter();
            Assert.Equal(StringTable2.GetText434(), SculptTools.SculptObject(doc, target, 60.0, 1.0, 0.0, out bool accepted));

            NurbsSurface edited = Assert.IsType<NurbsSurface>(doc.Objects.FindId(target.Id).Geometry);
            // With falloff 0.0 the base 1 - d/60 is raised to the fourth power before the same
            // smoothstep, which concentrates the edit near the cursor. Control point (1, 2) lies
            // 40 - 40/3 from the cursor, (2, 2) takes the full 1.0, and (5, 5) must stay
            // unchanged.
            double t = Math.Pow(1.0 - (40.0 - 40.0 / 3.0) / 60.0, 4.0);
            Assert.Equal(Z(surface, 2, 2) + 1.0, Z(edited, 2, 2), 6);
            Assert.Equal(Z(surface, 1, 2) + t * t * (3.0 - 2.0 * t), Z(edited, 1, 2), 6);
            Assert.Equal(Z(surface, 5, 5), Z(edited, 5, 5), 9);
        }

        /// <summary>
        /// One move at the origin, using the 30.0 and 1.0 that the expected weights treat as radius
        /// and peak; it returns every vertex height after the edit.
        /// </summary>
        private static float[] Sculpt(RhinoDoc doc, RhinoObject target, double falloff)
        {
            InputQueue.Clear();
            InputQueue.MouseMove(new Point3d(0, 0, 0));
            InputQueue.Enter();
            Assert.Equal(StringTable2.GetText434(), SculptTools.SculptObject(doc, target, 30.0, 1.0, falloff, out bool accepted));
            Assert.True(accepted);
            Mesh mesh = (Mesh)doc.Objects.FindId(target.Id).Geometry;
            return Enumerable.Range(0, mesh.Vertices.Count).Select(i => mesh.Vertices[i].Z).ToArray();
        }

        /// <summary>A flat strip with vertices 0, 10, 20 and 40 from the origin along X.</summary>
        private static Mesh Strip()
        {
            Mesh mesh = new Mesh();
            foreach (double y in new[] { 0.0, 50.0 })
                foreach (double x in new[] { 0.0, 10.0, 20.0, 40.0 }) mesh.Vertices.Add(x, y, 0.0);
            // Vertices are numbered row by row, four per row. Face i joins columns i and i + 1 of
            // the y = 0 row with the same columns of the y = 50 row (i + 5, i + 4), so the first
            // four heights belong to the y = 0 row.
            for (int i = 0; i < 3; i++) mesh.Faces.AddFace(i, i + 1, i + 5, i + 4);
            mesh.Normals.ComputeNormals();
            return mesh;
        }

        private static double Z(NurbsSurface surface, int u, int v) => surface.Points.GetControlPoint(u, v).Location.Z;

        private sealed class ToleranceComparer : System.Collections.Generic.IEqualityComparer<float>
        {
            public bool Equals(float x, float y) => Math.Abs(x - y) < 1e-5;
            /// <summary>
            /// A constant hash sends every pair on to Equals, which a tolerance comparison needs,
            /// since nearly equal floats could otherwise hash apart.
            /// </summary>
            public int GetHashCode(float value) => 0;
        }
    }
}
