/*
 * Tests for TerrainBuilder. Most tests build a fresh document from TestSite's dictionary, then
 * check where objects land, how contours are tagged, and how a rebuild on a raised surface moves
 * buildings and decks. Private helpers (MergeNotes, ResolveOverlaps, ClassifyArea) are reached by
 * reflection, with a dictionary of the nested ContourLayer type standing in for the real area
 * layers. SetSolidMode is static state, so the test that turns it on must turn it off again;
 * TestSite disables parallel runs for the same reason.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using App.Picking;
using App.Resources;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Xunit;

namespace App.Tests
{
    public class TerrainBuilderTests
    {
        [Fact]
        public void BuildFromDictionaryBuildsTheModelUnderTheGeneratedLayer()
        {
            // Uses the default interval of 2.0 and the default data, which holds two buildings,
            // only the first of them labelled "Hall".
            RhinoDoc doc = TestSite.Build(out string summary);

            Assert.StartsWith("Site" + StringTable2.FA(), summary);
            Assert.Contains(StringTable2.er() + 2 + StringTable2.eS(), summary);
            Guid parent = doc.Layers[doc.Layers.FindByFullPath(StringTable2.GetText327(), -1)].Id;
            // Every object must sit on a direct child of the generated parent layer. If that path
            // is missing, FindByFullPath returns the -1 passed to it, and the lookup then fails
            // the test.
            Assert.All(doc.Objects, o => Assert.Equal(parent, doc.Layers[o.Attributes.LayerIndex].ParentLayerId));
            Assert.IsType<Brep>(Assert.Single(TestSite.OnLayer(doc, StringTable2.Hb())).Geometry);
            Assert.True(((Curve)Assert.Single(TestSite.OnLayer(doc, StringTable2.Ez())).Geometry).IsClosed);
            Assert.NotEmpty(TestSite.OnLayer(doc, StringTable2.Ep()).Concat(TestSite.OnLayer(doc, StringTable2.EQ())));
            // There are two Breps because TestSite.Data supplies two buildings.
            Assert.Equal(2, TestSite.OnLayer(doc, StringTable2.fM()).Count(o => o.Geometry is Brep));
            // Only the first building carries a label, so there must be exactly one text dot.
            Assert.Equal("Hall", ((TextDot)Assert.Single(TestSite.OnLayer(doc, StringTable2.eF())).Geometry).Text);
            Assert.True(TerrainBuilder.IsDocumentReady(doc));
            // A new empty document must not count as ready, so readiness depends on what the build
            // added.
            Assert.False(TerrainBuilder.IsDocumentReady(RhinoDoc.Create()));
        }

        [Fact]
        public void BuildContourLinesAddsTaggedContoursAtTheNewInterval()
        {
            // An interval of 0.0 builds no contours, which gives the test an empty starting point.
            RhinoDoc doc = TestSite.Build(out string _, interval: 0.0);
            Assert.Empty(Contours(doc));

            TerrainBuilder.BuildContourLines(doc, 5.0);

            RhinoObject[] contours = Contours(doc);
            Assert.NotEmpty(contours);
            foreach (RhinoObject contour in contours)
            {
                double elevation = Elevation(contour);
                // Each contour's Z must be a multiple of 5 to six decimals; for example 45.0 % 5.0
                // is 0.
                Assert.Equal(0.0, elevation % 5.0, 6);
                Assert.NotNull(contour.Attributes.GetUserString(StringTable2.FP()));
                // Multiples of 25 get the FR tag and every other level gets Fq, so 50 is tagged FR
                // and 45 is tagged Fq.
                Assert.Equal(elevation % 25.0 == 0 ? StringTable2.FR() : StringTable2.Fq(), contour.Attributes.GetUserString(StringTable2.FQ()));
            }
            Assert.NotEmpty(TestSite.OnLayer(doc, StringTable2.EN()));
            int before = doc.Objects.Count;
            // A zero interval must add nothing, so the object count stays as it was.
            TerrainBuilder.BuildContourLines(doc, 0.0);
            Assert.Equal(before, doc.Objects.Count);
        }

        [Fact]
        public void ContoursStartAtTheFirstDisplayLevelWithAnOffsetAndScale()
        {
            // With offset 101 and scale 2, a model Z maps to the display level Z / 2 + 101.
            RhinoDoc doc = TestSite.Build(out string _, interval: 5.0, data: TestSite.Data(offset: 101.0, scale: 2.0));

            RhinoObject[] contours = Contours(doc);
            // Converts each contour's model Z back to its display level, rounds it to six places
            // so near-equal values merge, and sorts the distinct levels.
            double[] levels = contours.Select(c => Math.Round(Elevation(c) / 2.0 + 101.0, 6)).Distinct().OrderBy(v => v).ToArray();
            Assert.All(contours, c => Assert.Equal(Math.Round(Elevation(c) / 2.0 + 101.0, 6) % 25.0 == 0 ? StringTable2.FR() : StringTable2.Fq(), c.Attributes.GetUserString(StringTable2.FQ())));
            double lowest = TerrainBuilder.ExtractSourceSurface(doc).ToBrep().GetBoundingBox(false).Min.Z / 2.0 + 101.0;
            // The first level is the lowest surface point in display units rounded up to a
            // multiple of 5. For example, 123.4 gives Math.Ceiling(24.68) * 5 = 125.
            Assert.Equal(Math.Ceiling(lowest / 5.0) * 5.0, levels[0], 6);
            // Neighbouring display levels must be exactly 5 apart, which is 10 model units at
            // scale 2.
            Assert.All(levels.Zip(levels.Skip(1)), pair => Assert.Equal(5.0, pair.Second - pair.First, 6));
        }

        [Fact]
        public void RebuildOnAnEditedSurfaceRefitsTheBuildings()
        {
            RhinoDoc doc = TestSite.Build(out string _);
            double roof = MassTops(doc).Max();

            RebuildRaised(doc, 5.0);

            // Raising the surface by 5 must raise the tallest mass top by 5 to three decimals, so
            // the buildings are refitted to the new ground.
            Assert.Equal(roof + 5.0, MassTops(doc).Max(), 3);
            // The rebuild must replace the terrain Brep, not add a second one.
            Assert.Single(TestSite.OnLayer(doc, StringTable2.Hb()));
        }

        [Fact]
        public void RebuildOnARaisedSurfaceMovesAGroundLevelBridgeDeckByTheChange()
        {
            Dictionary<string, object> data = TestSite.Data();
            (double X, double Y)[] corners = { (50, 40), (70, 40), (70, 46), (50, 46) };
            // Builds one deck from four corners that lie on the terrain through TestSite.Height,
            // plus one index list that joins all four corners.
            data[StringTable2.gE()] = new object[]
            {
                new Dictionary<string, object>
                {
                    [StringTable2.ge()] = new Dictionary<string, object>
                    {
                        [StringTable2.gl()] = corners.Select(c => (object)new object[] { c.X, c.Y, TestSite.Height(c.X, c.Y) }).ToArray(),
                        [StringTable2.gM()] = new object[] { new object[] { 0.0, 1.0, 2.0, 3.0 } }
                    }
                }
            };
            RhinoDoc doc = TestSite.Build(out string _, data: data);
            BoundingBox before = Assert.Single(TestSite.OnLayer(doc, StringTable2.gG())).Geometry.GetBoundingBox(true);

            RebuildRaised(doc, 5.0);

            BoundingBox after = Assert.Single(TestSite.OnLayer(doc, StringTable2.gG())).Geometry.GetBoundingBox(true);
            // The bottom and the top both shift by exactly the surface change, so the deck moves
            // as a whole and is not reshaped.
            Assert.Equal(before.Min.Z + 5.0, after.Min.Z, 3);
            Assert.Equal(before.Max.Z + 5.0, after.Max.Z, 3);
        }

        /// <summary>Raises the document's terrain surface by the given height and rebuilds on it.</summary>
        private static void RebuildRaised(RhinoDoc doc, double height)
        {
            // Adds the height to every control point's Z and keeps its X and Y, so the whole
            // surface lifts evenly.
            NurbsSurface surface = TerrainBuilder.ExtractSourceSurface(doc);
            for (int u = 0; u < surface.Points.CountU; u++)
                for (int v = 0; v < surface.Points.CountV; v++)
                {
                    ControlPoint point = surface.Points.GetControlPoint(u, v);
                    surface.Points.SetControlPoint(u, v, new ControlPoint(point.X, point.Y, point.Location.Z + height));
                }
            // Passes "Site" and 2.0, the same values TestSite.Build uses, so only the surface
            // differs from the first build.
            TerrainBuilder.BuildTerrainModel(doc, surface, "Site", 2.0, null, out string _);
        }

        [Fact]
        public void SolidModeAddsTheBaseParts()
        {
            // The finally block resets the static mode, so later tests in the run still see the
            // default.
            TerrainBuilder.SetSolidMode(true);
            try
            {
                RhinoDoc doc = TestSite.Build(out string summary);
                Assert.NotEmpty(TestSite.OnLayer(doc, StringTable2.gX()));
                Assert.Contains(StringTable2.eX(), summary);
            }
            finally { TerrainBuilder.SetSolidMode(false); }
        }

        [Fact]
        public void MergeNotesReplacesItsOwnBlockAndKeepsTheUsersText()
        {
            // MergeNotes is private and static, so it is fetched by reflection and called with a
            // null target.
            Func<string, string, string> merge = (existing, block) => (string)typeof(TerrainBuilder).GetMethod("MergeNotes", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { existing, block });
            string end = StringTable2.GetText362() + StringTable2.GE();

            // The old block between the Gd and GE markers is removed together with the blank lines
            // after it. The user's "mine" and "after" are kept, the trailing newline is dropped,
            // and the new block is appended after a Ge prefix and closed with the end text.
            Assert.Equal("mine\r\nafter" + StringTable2.Ge() + "new" + end, merge("mine\r\n" + StringTable2.Gd() + "old" + StringTable2.GE() + "\r\n\r\nafter\n", "new"));
            // A start marker with no closing GE is left alone as user text, and the new block is
            // still appended.
            Assert.Equal("x" + StringTable2.Gd() + "y" + StringTable2.Ge() + "new" + end, merge("x" + StringTable2.Gd() + "y", "new"));
        }

        [Fact]
        public void ResolveOverlapsKeepsTheHigherPriorityAreaAndDropsSlivers()
        {
            IDictionary layers = Layers();
            // The water and road squares overlap between 10 and 20 on both axes; the park square
            // is far from both.
            Curve water = Square(0, 0, 20), road = Square(10, 10, 20), park = Square(60, 60, 20);
            Outlines(layers, StringTable2.eP()).Add(water);
            Outlines(layers, StringTable2.eN()).Add(road);
            // A 1 x 1 square is expected to be dropped.
            Outlines(layers, StringTable2.eO()).Add(Square(50, 50, 1));
            Outlines(layers, StringTable2.ep()).Add(park);

            Invoke("ResolveOverlaps", layers);

            // Assert.Same checks that the surviving outlines are the original curve instances, not
            // rebuilt copies.
            Assert.Same(water, Assert.Single(Outlines(layers, StringTable2.eP())));
            Assert.Same(road, Assert.Single(Outlines(layers, StringTable2.eN())));
            Assert.Empty(Outlines(layers, StringTable2.eO()));
            Assert.Same(park, Assert.Single(Outlines(layers, StringTable2.ep())));
        }

        [Fact]
        public void ClassifyAreaTakesTheFirstAreaInPriorityOrElseTheDefault()
        {
            IDictionary layers = Layers();
            // Covers the whole site from -1 to 200. The eP polygon is this shape halved, which
            // spans -0.5 to 100.
            Point2d[] everywhere = { new Point2d(-1, -1), new Point2d(200, -1), new Point2d(200, 200), new Point2d(-1, 200) };
            Polygons(layers, StringTable2.eN()).Add(everywhere);
            Polygons(layers, StringTable2.eP()).Add(everywhere.Select(p => new Point2d(p.X / 2, p.Y / 2)).ToArray());
            // Makes a 30-unit right triangle whose corner sits at x.
            Brep Face(double x) => Brep.CreatePlanarBreps(new PolylineCurve(new[] { new Point3d(x, 0, 0), new Point3d(x + 30, 0, 0), new Point3d(x, 30, 0), new Point3d(x, 0, 0) }), 0.01)[0];

            // The face at 0 lies inside both polygons, and eP wins. The face at 120 lies only
            // inside the eN polygon. The face at 300 lies outside all of them and falls back to
            // Ey.
            Assert.Equal(StringTable2.eP(), Invoke("ClassifyArea", Face(0), layers));
            Assert.Equal(StringTable2.eN(), Invoke("ClassifyArea", Face(120), layers));
            Assert.Equal(StringTable2.Ey(), Invoke("ClassifyArea", Face(300), layers));
        }

        /// <summary>
        /// ContourLayer is a private nested type, so instances are made through Activator with
        /// non-public access.
        /// </summary>
        private static readonly Type LayerType = typeof(TerrainBuilder).GetNestedType("ContourLayer", BindingFlags.NonPublic);

        private static object Invoke(string method, params object[] arguments) => typeof(TerrainBuilder).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, arguments);

        /// <summary>An empty layer for every area name, as ReadAreaLayers makes them.</summary>
        private static IDictionary Layers()
        {
            // The dictionary type is built at run time because ContourLayer cannot be named in
            // this assembly.
            IDictionary layers = (IDictionary)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(typeof(string), LayerType));
            foreach (string name in new[] { StringTable2.eN(), StringTable2.eO(), StringTable2.eP(), StringTable2.ep() }) layers[name] = Activator.CreateInstance(LayerType, true);
            return layers;
        }

        private static List<Curve> Outlines(IDictionary layers, string name) => (List<Curve>)LayerType.GetField("Outlines").GetValue(layers[name]);

        private static List<Point2d[]> Polygons(IDictionary layers, string name) => (List<Point2d[]>)LayerType.GetField("Polygons").GetValue(layers[name]);

        /// <summary>
        /// A closed, axis-aligned square in the XY plane with its lower-left corner at (x, y).
        /// </summary>
        private static Curve Square(double x, double y, double size) => new Polyline(new[] { new Point3d(x, y, 0), new Point3d(x + size, y, 0), new Point3d(x + size, y + size, 0), new Point3d(x, y + size, 0), new Point3d(x, y, 0) }).ToNurbsCurve();

        [Fact]
        public void InterpolateColorClampsAndBlendsBetweenStops()
        {
            // An input below the range and one above it return the end colours, and 0.275 returns
            // a blend between two stops.
            Assert.Equal(System.Drawing.Color.FromArgb(92, 148, 79), TerrainBuilder.ColorForElevation(-1.0));
            Assert.Equal(System.Drawing.Color.FromArgb(255, 255, 255), TerrainBuilder.ColorForElevation(2.0));
            Assert.Equal(System.Drawing.Color.FromArgb(144, 156, 94), TerrainBuilder.ColorForElevation(0.275));
        }

        /// <summary>
        /// Uses the Z of the start point, which treats each contour as flat at its own level.
        /// </summary>
        private static double Elevation(RhinoObject contour) => ((Curve)contour.Geometry).PointAtStart.Z;

        /// <summary>
        /// Contours are gathered from two layers; the tests rely on both layers together.
        /// </summary>
        private static RhinoObject[] Contours(RhinoDoc doc) => TestSite.OnLayer(doc, StringTable2.Ep()).Concat(TestSite.OnLayer(doc, StringTable2.EQ())).ToArray();

        private static IEnumerable<double> MassTops(RhinoDoc doc) => TestSite.OnLayer(doc, StringTable2.fM()).Select(o => o.Geometry.GetBoundingBox(true).Max.Z);
    }
}
