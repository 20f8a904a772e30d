/*
 * Builds terrain input dictionaries keyed with the plug-in's StringTable2 keys, and points the
 * tests' home folder at a throwaway temp directory before any test runs. Data makes a surface
 * grid, one area path, two buildings and a display offset and scale. Build feeds that data to
 * TerrainBuilder.BuildFromDictionary in a new document, and OnLayer finds objects by short layer
 * name. Tests run one at a time because they share static builder state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using App.Picking;
using App.Resources;
using Rhino;
using Rhino.DocObjects;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace App.Tests
{
    /// <summary>Terrain data as the service sends it, made with the plug-in's own keys.</summary>
    internal static class TestSite
    {
        public const double Size = 120.0;

        /// <summary>
        /// The tests' per-user files (token, log, downloads) go to a home folder of their own, so a
        /// run neither touches the user's nor leaves files behind.
        /// </summary>
        [ModuleInitializer]
        internal static void UseOwnHomeFolder()
        {
            // Adding a new GUID gives each run its own folder.
            string home = Path.Combine(Path.GetTempPath(), "app-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            Directory.CreateDirectory(Path.Combine(home, ".config"));
            Environment.SetEnvironmentVariable("HOME", home);
            // The XDG variables are cleared so they cannot point outside the temporary home.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", null);
            // Deletes the whole folder tree when the process exits.
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Directory.Delete(home, true);
        }

        /// <summary>
        /// Height(0,0) is 40 and Height(120,0) is 58, and the sine term adds up to ±10 along Y.
        /// </summary>
        public static double Height(double x, double y) => 40.0 + 0.15 * x + 10.0 * Math.Sin(y / 40.0);

        /// <summary>
        /// A degree-3 grid of count x count points placed at the knots' Greville abscissae, so X and
        /// Y map linearly to the parameters; an area path and two buildings, one labelled.
        /// </summary>
        public static Dictionary<string, object> Data(int count = 6, double offset = 0.0, double scale = 1.0)
        {
            // For count 6 this gives 8 knots, 0,0,0,1,2,3,3,3: count + 2 values clamped to the
            // range 0 to count - 3.
            double[] knots = Enumerable.Range(0, count + 2).Select(i => (double)Math.Clamp(i - 2, 0, count - 3)).ToArray();
            // Each position is the average of three neighbouring knots, scaled to Size. For count
            // 6 that gives 0, 13.33, 40, 80, 106.67 and 120.
            double[] positions = Enumerable.Range(0, count).Select(i => (knots[i] + knots[i + 1] + knots[i + 2]) / 3.0 / (count - 3) * Size).ToArray();
            return new Dictionary<string, object>
            {
                [StringTable2.GetText329()] = new Dictionary<string, object>
                {
                    [StringTable2.fB()] = (double)count, [StringTable2.fb()] = (double)count,
                    [StringTable2.fC()] = Objects(knots), [StringTable2.fc()] = Objects(knots),
                    [StringTable2.fD()] = Objects(positions), [StringTable2.fd()] = Objects(positions),
                    [StringTable2.fE()] = positions.Select(x => (object)Objects(positions.Select(y => Height(x, y)))).ToArray()
                },
                [StringTable2.Et()] = new Dictionary<string, object>
                {
                    [StringTable2.eN()] = new Dictionary<string, object>
                    {
                        [StringTable2.Fu()] = new object[] { new Dictionary<string, object> { [StringTable2.FV()] = Points((10, 10), (110, 100)), [StringTable2.Fv()] = 8.0 } }
                    }
                },
                [StringTable2.GetText308()] = new object[] { Building(20, 60, "Hall"), Building(80, 20, null) },
                [StringTable2.Gr()] = new Dictionary<string, object> { [StringTable2.GS()] = offset, [StringTable2.Gs()] = scale }
            };
        }

        private static Dictionary<string, object> Building(double x, double y, string label)
        {
            Dictionary<string, object> building = new Dictionary<string, object>
            {
                [StringTable2.eE()] = Height(x + 10, y + 10), [StringTable2.ee()] = 12.0,
                [StringTable2.fO()] = Points((x, y), (x + 20, y), (x + 20, y + 20), (x, y + 20))
            };
            // The label and its point, at the footprint centre, are added only when a label is
            // given.
            if (label != null)
            {
                building[StringTable2.GetText020()] = label;
                building[StringTable2.ed()] = Points((x + 10, y + 10))[0];
            }
            return building;
        }

        private static object[] Objects(IEnumerable<double> values) => values.Select(v => (object)v).ToArray();

        private static object[] Points(params (double X, double Y)[] points) => points.Select(p => (object)new object[] { p.X, p.Y }).ToArray();

        /// <summary>A new active document with the site built into it.</summary>
        public static RhinoDoc Build(out string summary, double interval = 2.0, Dictionary<string, object> data = null)
        {
            RhinoDoc doc = RhinoDoc.Create();
            // A null data argument falls back to Data(), and the second out value is discarded.
            summary = TerrainBuilder.BuildFromDictionary(doc, data ?? Data(), "Site", interval, true, null, out string _);
            return doc;
        }

        /// <summary>
        /// Matches the layer's short Name, not its full path, so a name shared under different
        /// parents would match on both.
        /// </summary>
        public static RhinoObject[] OnLayer(RhinoDoc doc, string layerName) => doc.Objects.Where(o => doc.Layers[o.Attributes.LayerIndex].Name == layerName).ToArray();
    }
}
