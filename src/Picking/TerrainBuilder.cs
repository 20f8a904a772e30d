/*
 * Builds a Rhino terrain model from a parsed payload dictionary. The payload holds a NURBS height
 * grid, an optional texture, area paths and polygons, buildings, parcels, zones, bridges, features
 * and road markings. Build is the main pipeline: it turns each area's paths and polygons into
 * outlines, removes overlaps between areas, and cuts the terrain brep with vertical walls. Each
 * resulting face is classified into an area, and everything else is added to one group. All
 * geometry is built in payload units, treated as meters, and scaled to the document's model units
 * only when it is added. Static fields carry state between calls: the last terrain brep, the
 * document serial it belongs to, the last payload, and the elevation offset and scale. Later calls
 * to BuildContourLines, BuildTerrainModel, ExtractSourceSurface and CreateSourceMesh depend on
 * that state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using App.Resources;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace App.Picking;

/// <summary>
/// Every member is static, so a second Build overwrites the shared terrain, payload and elevation
/// state from the first.
/// </summary>
public static class TerrainBuilder {
    /// <summary>
    /// Shared geometric tolerance in payload meters, used for booleans, joins, point de-duplication
    /// and planar breps before geometry is scaled to model units.
    /// </summary>
    private const double Tolerance = 0.01;
    /// <summary>
    /// AddContourLines gives up without creating anything when the number of contour levels would
    /// exceed this.
    /// </summary>
    private const int MaxContourCount = 400;
    /// <summary>
    /// Smallest closed outline area kept by ResolveOverlaps. BuildOutlines also uses it: regions
    /// smaller than this are selected even if their sample point falls outside the area.
    /// </summary>
    private const double MinAreaSize = 4.0;
    /// <summary>
    /// Final area outlines smaller than this are dropped in BuildOutlines before corners are
    /// filleted.
    /// </summary>
    private const double MinRegionArea = 25.0;
    /// <summary>
    /// Number of largest mesh triangles that ClassifyArea samples per face.
    /// </summary>
    private const int AreaSampleCount = 24;
    /// <summary>
    /// A label layer holding more than this many dots is hidden by HideLayerIfCrowded.
    /// </summary>
    private const int CrowdedLabelCount = 150;
    /// <summary>
    /// Segments per half-circle of a capsule pier, giving CapsuleSegments + 1 points per end.
    /// </summary>
    private const int CapsuleSegments = 8;
    /// <summary>
    /// Unscaled terrain brep from the last Build. It has a single face because it is made straight
    /// from the surface before splitting. Contour rebuilds and source extraction read it.
    /// </summary>
    private static Brep sourceBrep;
    /// <summary>
    /// Runtime serial of the document that sourceBrep was built into. A different document makes
    /// IsDocumentReady false.
    /// </summary>
    private static uint sourceDocumentSerial;
    /// <summary>
    /// Payload of the last Build, kept so BuildTerrainModel can rebuild with a new surface without
    /// receiving the payload again.
    /// </summary>
    private static Dictionary<string, object> sourceData;
    private static bool textured;
    private static int removedCount;
    private static int contourLabelCount;
    private static double elevationOffset;
    /// <summary>
    /// True only while BuildTerrainModel runs. Build then compares the new surface with the
    /// payload's original surface and shifts buildings, bridges, features and markings by the
    /// height change.
    /// </summary>
    private static bool isRebuilding;
    private static bool solidMode;

    /// <summary>
    /// The document must be the same runtime instance that the last Build wrote into. A null
    /// document or no prior build gives false.
    /// </summary>
    public static bool IsDocumentReady(RhinoDoc doc) { return sourceBrep != null && doc != null && doc.RuntimeSerialNumber == sourceDocumentSerial; }

    /// <summary>
    /// Returns a NURBS copy of the terrain's only face, or null when there is no matching build or
    /// the brep has more than one face. Editing the result does not touch sourceBrep.
    /// </summary>
    public static NurbsSurface ExtractSourceSurface(RhinoDoc doc) {
        if (!IsDocumentReady(doc) || sourceBrep.Faces.Count != 1) return null;
        Surface surface = sourceBrep.Faces[0].DuplicateSurface();
        NurbsSurface nurbs = surface as NurbsSurface;
        // A duplicated face surface may be some other surface type, so it is converted to NURBS. A
        // null duplicate ends the method with null.
        if (!(surface is NurbsSurface)) {
            if (surface == null) return null;
            nurbs = surface.ToNurbsSurface();
        }
        return nurbs;
    }

    /// <summary>
    /// Meshes the stored terrain brep, merges all parts into one mesh and scales it from meters to
    /// model units. Returns null when meshing yields nothing or the merged mesh has no faces.
    /// </summary>
    public static Mesh CreateSourceMesh(RhinoDoc doc) {
        if (!IsDocumentReady(doc)) return null;
        Mesh[] parts = Mesh.CreateFromBrep(sourceBrep, MeshingParameters.QualityRenderMesh);
        if (parts == null || parts.Length == 0) return null;
        Mesh mesh = new Mesh();
        foreach (Mesh part in parts) mesh.Append(part);
        mesh.Normals.ComputeNormals();
        // A uniform scale about the origin keeps the normals just computed pointing the same way.
        mesh.Transform(Transform.Scale(Point3d.Origin, RhinoMath.UnitScale(UnitSystem.Meters, doc.ModelUnitSystem)));
        if (mesh.Faces.Count <= 0) return null;
        return mesh;
    }

    /// <summary>
    /// Rebuilds the whole model from the stored payload with a replacement surface, always clearing
    /// earlier generated objects. A message is returned instead of an exception when no matching
    /// build or payload exists. The finally block resets isRebuilding even if Build throws, so
    /// later fresh builds do not refit.
    /// </summary>
    public static string BuildTerrainModel(RhinoDoc doc, NurbsSurface surface, string name, double contourInterval, Action<string> progress, out string exportPath) {
        exportPath = null;
        if (!IsDocumentReady(doc) || sourceData == null) return StringTable2.EL();
        isRebuilding = true;
        try { return Build(doc, surface, sourceData, name, contourInterval, true, progress, out exportPath); }
        finally { isRebuilding = false; }
    }

    public static bool HasSourceData(RhinoDoc doc) { return IsDocumentReady(doc) && sourceData != null; }

    /// <summary>
    /// Replaces only the contour objects of the current model. Existing contour curves and labels
    /// are deleted first. A non-positive or NaN interval stops there and reports how many curves
    /// were removed. Otherwise new contours are generated from the unscaled sourceBrep and scaled
    /// to model units.
    /// </summary>
    public static string BuildContourLines(RhinoDoc doc, double interval) {
        if (!IsDocumentReady(doc)) return StringTable2.EL();
        int removed = DeleteContourObjects(doc);
        // Written as !(interval > 0.0) so NaN is treated like zero and takes the remove-only path.
        if (!(interval > 0.0)) {
            if (removed <= 0) return StringTable2.El();
            return $"{StringTable2.EM()}{removed}{StringTable2.Em()}";
        }
        Transform scale = Transform.Scale(Point3d.Origin, RhinoMath.UnitScale(UnitSystem.Meters, doc.ModelUnitSystem));
        // A group index of -1 leaves the new contours and labels outside the model's group, so a
        // later ExportGroup does not include them.
        int count = AddContourLines(doc, sourceBrep, interval, scale, -1);
        // contourLabelCount was just set by AddContourLines, so the crowding check sees only this
        // call's labels.
        HideLayerIfCrowded(doc, StringTable2.EN(), contourLabelCount);
        if (count <= 0) return StringTable2.En();
        return $"{StringTable2.EO()}{interval.ToString(StringTable2.GetText348())}{StringTable2.Eo()}{count}{StringTable2.EP()}";
    }

    /// <summary>
    /// Deletes every object on the minor contour, major contour and contour label sublayers under
    /// the generated parent. Labels on the StringTable2.EN layer are deleted but not counted, so
    /// the result is the number of contour curves removed. Missing layers are skipped.
    /// </summary>
    private static int DeleteContourObjects(RhinoDoc doc) {
        int deleted = 0;
        string[] layerNames = { StringTable2.Ep(), StringTable2.EQ(), StringTable2.EN() };
        foreach (string layerName in layerNames) {
            // The layer path uses the same StringTable2.Eq prefix as FindOrCreateLayer, so only
            // layers created by this class are matched.
            int layerIndex = doc.Layers.FindByFullPath(StringTable2.Eq() + layerName, -1);
            if (layerIndex < 0) continue;
            RhinoObject[] objects = doc.Objects.FindByLayer(doc.Layers[layerIndex]) ?? new RhinoObject[0];
            foreach (RhinoObject obj in objects) {
                if (doc.Objects.Delete(obj, true) && layerName != StringTable2.EN()) deleted++;
            }
        }
        return deleted;
    }

    public static bool IsTextured() { return textured; }

    private static void SetTextured(bool value) { textured = value; }

    public static int RemovedCount() { return removedCount; }

    private static void SetRemovedCount(int value) { removedCount = value; }

    /// <summary>
    /// Entry point for a fresh payload. The surface entry under StringTable2.GetText329 must be
    /// present, because the dictionary indexer throws when the key is absent. An unreadable surface
    /// returns a message instead of building. clearExisting decides whether earlier generated
    /// objects are deleted.
    /// </summary>
    public static string BuildFromDictionary(RhinoDoc doc, Dictionary<string, object> data, string name, double contourInterval, bool clearExisting, Action<string> progress, out string exportPath) {
        NurbsSurface surface = ReadSurface(ApiClient.ToDictionary(data[StringTable2.GetText329()]));
        if (surface == null) {
            exportPath = null;
            return StringTable2.ER();
        }
        return Build(doc, surface, data, name, contourInterval, clearExisting, progress, out exportPath);
    }

    /// <summary>
    /// Runs the full pipeline in a fixed order. Per-build state is reset, then texture and surface
    /// domains are set. Area outlines are built, overlaps resolved, and the terrain split and added
    /// per area. Boundary and outline curves come next, then sourceBrep is stored, followed by
    /// contours, buildings, parcels, zones, bridges, features, markings and the optional solid
    /// base. Last come label crowding, the summary text, document metadata and export. The returned
    /// string is the summary shown to the user.
    /// </summary>
    private static string Build(RhinoDoc doc, NurbsSurface surface, Dictionary<string, object> data, string name, double contourInterval, bool clearExisting, Action<string> progress, out string exportPath) {
        exportPath = null;
        // Flags, counters and fallback layer names from an earlier build are cleared first, so the
        // summary reflects only this run.
        SetTextured(false);
        SetRemovedCount(0);
        meshFallbackLayers.Clear();
        sourceData = data;
        // The elevation offset and scale must be read before AddContourLines, because
        // GetContourStart and ToDisplayElevation use them.
        ReadElevationTransform(data);
        Stopwatch stopwatch = Stopwatch.StartNew();
        Step(StringTable2.Er());
        // The file name is computed once so the saved texture image and the exported model share
        // the same stem and timestamp.
        string fileName = MakeFileName(name);
        // The removed count is kept in removedCount and reported in the summary.
        if (clearExisting) SetRemovedCount(RemoveGeneratedObjects(doc));
        // Returns a material index, or -1 with unset domains when the payload has no usable
        // texture.
        int materialIndex = AddTextureMaterial(doc, data, fileName, out Interval domainU, out Interval domainV);
        // The surface's parameter domains are set to the texture bounds, so u and v run over the
        // same intervals that the plane mapping uses.
        if (materialIndex >= 0 && domainU.IsValid && domainV.IsValid) {
            surface.SetDomain(0, domainU);
            surface.SetDomain(1, domainV);
        }
        // This unsplit brep is what sourceBrep later stores and what contours, boundary edges and
        // the solid base are built from.
        Brep terrain = surface.ToBrep();
        Log($"{StringTable2.ES()}{surface.Points.CountU}{StringTable2.Es()}{surface.Points.CountV}");
        // Null when the surface is not an axis-aligned linear grid. Draped footprints, parcel and
        // zone draping, and terrain-following markings and piers then fall back or are skipped.
        Func<double, double, double> heightAt = CreateHeightSampler(surface);
        Step(StringTable2.ET());
        Dictionary<string, ContourLayer> layers = ReadAreaLayers(ApiClient.ToDictionary(data.TryGetValue(StringTable2.Et(), out object areaData) ? areaData : null));
        // Outlines must exist for every area before ResolveOverlaps runs, because it compares
        // areas against each other.
        foreach (string areaName in AreaNames) { layers[areaName].Outlines = BuildOutlines(layers[areaName]); Log($"{areaName}{StringTable2.EU()}{layers[areaName].Paths.Count}{StringTable2.Eu()}{layers[areaName].Polygons.Count}{StringTable2.EV()}{layers[areaName].Outlines.Count}{StringTable2.GetText352()}{stopwatch.Elapsed.TotalSeconds.ToString(StringTable2.Ev())}{StringTable2.EW()}"); }
        ResolveOverlaps(layers);
        BoundingBox bounds = terrain.GetBoundingBox(false);
        Step(StringTable2.Ew());
        List<(string Name, Curve Curve)> missed = new List<(string Name, Curve Curve)>();
        // Walls run from 10 below the lowest to 10 above the highest terrain point, so they cut
        // through every part of the brep. Outlines that could not cut anything are collected in
        // missed.
        List<Brep> pieces = SplitByAreas(terrain, layers, bounds.Min.Z - 10.0, bounds.Max.Z + 10.0, missed);
        // One piece means no outline split the terrain. Every face then falls into the default
        // area given by StringTable2.Ey.
        bool isSplit = pieces.Count > 1;
        Log($"{StringTable2.EX()}{isSplit}{StringTable2.Ex()}{pieces.Count}{StringTable2.GetText352()}{stopwatch.Elapsed.TotalSeconds.ToString(StringTable2.Ev())}{StringTable2.EW()}");
        Step(StringTable2.EY());
        List<(string Area, Brep Brep)> faces = new List<(string Area, Brep Brep)>();
        List<Brep> sources = isSplit ? pieces : new List<Brep> { terrain };
        foreach (Brep piece in sources)
            for (int faceIndex = 0; faceIndex < piece.Faces.Count; faceIndex++) {
                // Each face is copied into its own brep so it can be classified, joined with faces
                // of the same area, and added on its own.
                Brep face = piece.Faces[faceIndex].DuplicateFace(false);
                faces.Add((isSplit ? ClassifyArea(face, layers) : StringTable2.Ey(), face));
            }
        // Meters-to-model-units factor. Every object below is scaled with this transform just
        // before it is added, or by AddTextDot for dots.
        double unitScale = RhinoMath.UnitScale(UnitSystem.Meters, doc.ModelUnitSystem);
        Transform scale = Transform.Scale(Point3d.Origin, unitScale);
        // A mapping exists only when a material was created and both texture domains are valid,
        // and IsTextured reports exactly that.
        Rhino.Render.TextureMapping mapping = materialIndex >= 0 && domainU.IsValid && domainV.IsValid ? CreateTextureMapping(doc, domainU, domainV) : null;
        SetTextured(mapping != null);
        // Groups are named with the StringTable2.EZ prefix so RemoveGeneratedObjects can find and
        // delete empty ones on a later rebuild.
        int groupIndex = doc.Groups.Add(StringTable2.EZ() + name);
        Dictionary<string, int> areaCounts = new Dictionary<string, int>();
        // With a texture, every area layer renders with the same material, so all area breps show
        // the image through their layer.
        if (materialIndex >= 0) foreach ((string _, string layerName, Color layerColor) in AreaLayers) doc.Layers[FindOrCreateLayer(doc, layerName, layerColor)].RenderMaterialIndex = materialIndex;
        foreach ((string Name, string Layer, Color Color) area in AreaLayers) {
            List<Brep> areaFaces = faces.Where(f => f.Area == area.Name).Select(f => f.Brep).ToList();
            if (areaFaces.Count == 0) continue;
            // Faces of one area are joined where possible. Each joined brep is then scaled and
            // added, and the number of objects actually created is summed per area.
            foreach (Brep joined in JoinFaces(areaFaces, area.Name)) {
                joined.Transform(scale);
                areaCounts[area.Name] = GetCount(areaCounts, area.Name) + AddAreaBrep(doc, joined, area, groupIndex, mapping);
            }
        }
        // Naked edges of the unsplit terrain, joined into boundary curves, mark the model's outer
        // edge.
        foreach (Curve edge in GetBoundaryCurves(terrain)) {
            edge.Transform(scale);
            AddToLayer(doc, edge, StringTable2.Ez(), BoundaryColor, groupIndex);
        }
        bool hasOutlines = AreaNames.Any(n => layers[n].Outlines.Count > 0);
        // When no outline split the terrain but outlines exist, all outlines are drawn as curves
        // instead. After a split, only missed outlines are drawn, each tagged with its area name
        // as a user string.
        if (!isSplit && hasOutlines)
            foreach (Curve outline in AreaNames.SelectMany(n => layers[n].Outlines)) {
                Curve copy = outline.DuplicateCurve(); copy.Transform(scale);
                AddToLayer(doc, copy, StringTable2.eA(), Color.FromArgb(60, 60, 60), groupIndex);
            }
        else if (missed.Count > 0)
            foreach ((string missedArea, Curve missedCurve) in missed) {
                Curve copy = missedCurve.DuplicateCurve(); copy.Transform(scale);
                Guid missedId = AddToLayer(doc, copy, StringTable2.eA(), Color.FromArgb(60, 60, 60), groupIndex);
                RhinoObject missedObject = doc.Objects.FindId(missedId);
                if (missedObject != null) { missedObject.Attributes.SetUserString(StringTable2.ea(), missedArea); missedObject.CommitChanges(); }
            }
        // Stored before contours, and only after the area stage succeeded, so IsDocumentReady and
        // BuildContourLines later work on this terrain.
        sourceBrep = terrain;
        sourceDocumentSerial = doc.RuntimeSerialNumber;
        Step(StringTable2.eB());
        int contourCount = AddContourLines(doc, terrain, contourInterval, scale, groupIndex);
        int buildingCount = 0, heightLabelCount = 0;
        Func<double, double, double> originalHeightAt = null;
        // Only a rebuild needs the original surface. The difference between its height and the
        // current surface's height at a point is the edit that gets applied to buildings, bridges,
        // features and markings.
        if (isRebuilding && heightAt != null && data.TryGetValue(StringTable2.GetText329(), out object originalSurfaceData)) {
            NurbsSurface originalSurface = ReadSurface(ApiClient.ToDictionary(originalSurfaceData));
            if (originalSurface != null) originalHeightAt = CreateHeightSampler(originalSurface);
        }
        if (data.TryGetValue(StringTable2.GetText308(), out object buildingData)) {
            object[] buildings = ApiClient.ToObjectArray(buildingData);
            Step($"{StringTable2.eb()}{buildings.Length.ToString(StringTable2.eC())}{StringTable2.ec()}");
            int processed = 0;
            foreach (object item in buildings) {
                // Progress is reported every 100 buildings. Example: 250 buildings report at 100
                // and 200.
                if (++processed % 100 == 0) progress?.Invoke($"{StringTable2.eD()}{processed.ToString(StringTable2.eC())}{StringTable2.du()}{buildings.Length.ToString(StringTable2.eC())}{StringTable2.ec()}");
                Dictionary<string, object> buildingInfo = ApiClient.ToDictionary(item);
                if (originalHeightAt != null) buildingInfo = RefitBuildingBase(buildingInfo, originalHeightAt, heightAt);
                // A building without a valid mass is skipped entirely: no label, footprint or
                // count.
                Brep mass = CreateBuildingMass(buildingInfo);
                if (mass == null) continue;
                mass.Transform(scale);
                (string massLayer, Color massColor) = GetBuildingLayer(buildingInfo);
                AddToLayer(doc, mass, massLayer, massColor, groupIndex);
                if (buildingInfo.TryGetValue(StringTable2.GetText020(), out object label) && label != null && buildingInfo.TryGetValue(StringTable2.ed(), out object labelPosition)) {
                    object[] position = ApiClient.ToObjectArray(labelPosition);
                    if (position.Length >= 2) {
                        // The label sits at the building top, base plus height. After
                        // RefitBuildingBase the base already includes the terrain change.
                        double labelZ = ApiClient.ToDouble(buildingInfo[StringTable2.eE()]) + ApiClient.ToDouble(buildingInfo[StringTable2.ee()]);
                        if (AddTextDot(doc, label.ToString(), new Point3d(ApiClient.ToDouble(position[0]), ApiClient.ToDouble(position[1]), labelZ), StringTable2.eF(), LabelColor, groupIndex, scale) != Guid.Empty) heightLabelCount++;
                    }
                }
                GetFootprintOutlines(buildingInfo, out List<Curve> bottoms, out List<Curve> tops);
                foreach (Curve bottom in bottoms) { bottom.Transform(scale); AddToLayer(doc, bottom, StringTable2.ef(), Color.FromArgb(95, 105, 120), groupIndex); }
                foreach (Curve top in tops) { top.Transform(scale); AddToLayer(doc, top, StringTable2.eG(), Color.FromArgb(95, 105, 120), groupIndex); }
                // Footprints draped on the terrain need the height sampler, so they are drawn only
                // when the surface passed its grid check.
                if (heightAt != null)
                    foreach (object ring in GetFootprintRings(buildingInfo)) {
                        Curve draped = DrapeRing(ring, heightAt);
                        if (draped == null) continue;
                        draped.Transform(scale);
                        AddToLayer(doc, draped, StringTable2.eg(), FootprintColor, groupIndex);
                    }
                buildingCount++;
            }
        }
        int parcelCount = 0, parcelLabelCount = 0;
        if (data.TryGetValue(StringTable2.eH(), out object parcelData))
            foreach (object item in ApiClient.ToObjectArray(parcelData)) {
                Dictionary<string, object> parcel = ApiClient.ToDictionary(item);
                // Parcel outlines are draped 0.03 above the terrain with at most 2 units between
                // samples. Without a sampler they fall back to the raw 3D coordinates of the ring.
                Curve parcelOutline = DrapePolygon(ReadPoints2d(parcel[StringTable2.eh()]), heightAt, 0.03, 2.0) ?? ReadClosedPolyline(parcel[StringTable2.eh()]);
                if (parcelOutline == null) continue;
                parcelOutline.Transform(scale);
                AddToLayer(doc, parcelOutline, StringTable2.eI(), Color.FromArgb(140, 90, 40), groupIndex);
                parcelCount++;
                string parcelLabel = GetString(parcel, StringTable2.ei());
                if (parcelLabel.Length > 0 && parcel.TryGetValue(StringTable2.ed(), out object parcelPosition)) {
                    object[] position = ApiClient.ToObjectArray(parcelPosition);
                    if (position.Length >= 2) {
                        double labelX = ApiClient.ToDouble(position[0]), labelY = ApiClient.ToDouble(position[1]);
                        // With a sampler the label sits 0.03 above the terrain. Otherwise it takes
                        // the Z of the first point of the parcel ring.
                        double labelZ = heightAt != null ? heightAt(labelX, labelY) + 0.03 : ApiClient.ToDouble(ApiClient.ToObjectArray(ApiClient.ToObjectArray(parcel[StringTable2.eh()])[0])[2]);
                        if (AddTextDot(doc, parcelLabel, new Point3d(labelX, labelY, labelZ), StringTable2.eJ(), LabelColor, groupIndex, scale) != Guid.Empty) parcelLabelCount++;
                    }
                }
            }
        int zoneCount = 0;
        if (data.TryGetValue(StringTable2.GetText320(), out object zoneData))
            foreach (object item in ApiClient.ToObjectArray(zoneData)) {
                Dictionary<string, object> zone = ApiClient.ToDictionary(item);
                // Zones are draped at 0.04, 0.01 above parcel outlines, with the same fallback to
                // raw 3D coordinates.
                Curve zoneOutline = DrapePolygon(ReadPoints2d(zone[StringTable2.eh()]), heightAt, 0.04, 2.0) ?? ReadClosedPolyline(zone[StringTable2.eh()]);
                if (zoneOutline == null) continue;
                zoneOutline.Transform(scale);
                AddToLayer(doc, zoneOutline, StringTable2.ej(), Color.FromArgb(230, 140, 20), groupIndex);
                zoneCount++;
            }
        Step(StringTable2.eK());
        (int bridgeCount, int pierCount) = AddBridges(doc, data, heightAt, scale, groupIndex, materialIndex, mapping, originalHeightAt);
        (int featureMeshCount, int featureSolidCount, int featureCurveCount) = AddFeatures(doc, data, heightAt, scale, groupIndex, originalHeightAt);
        int markingCount = AddRoadMarkings(doc, data, heightAt, scale, groupIndex, originalHeightAt);
        int solidCount = 0;
        // The solid base is built only when solid mode was switched on through SetSolidMode before
        // this call.
        if (IsSolidMode()) { Step(StringTable2.ek()); solidCount = AddSolidBase(doc, terrain, scale, groupIndex); }
        List<string> hiddenLayers = new List<string>();
        // Each crowded label layer is hidden, and its display name is collected for the summary.
        if (HideLayerIfCrowded(doc, StringTable2.eF(), heightLabelCount)) hiddenLayers.Add(StringTable2.eL());
        if (HideLayerIfCrowded(doc, StringTable2.eJ(), parcelLabelCount)) hiddenLayers.Add(StringTable2.el());
        if (HideLayerIfCrowded(doc, StringTable2.EN(), contourLabelCount)) hiddenLayers.Add(StringTable2.eM());
        // Counts per named area are read with GetCount, so an area without objects reports zero
        // instead of throwing.
        string areaSummary = $"{StringTable2.em()}{GetCount(areaCounts, StringTable2.eN())}{StringTable2.en()}{GetCount(areaCounts, StringTable2.eO())}{StringTable2.eo()}{GetCount(areaCounts, StringTable2.eP())}";
        if (GetCount(areaCounts, StringTable2.ep()) > 0) areaSummary += $"{StringTable2.eQ()}{GetCount(areaCounts, StringTable2.ep())}";
        List<string> lines = new List<string>();
        lines.Add($"{areaSummary}{StringTable2.eq()}{GetCount(areaCounts, StringTable2.Ey())}{StringTable2.eR()}");
        List<string> details = new List<string> { $"{StringTable2.er()}{buildingCount}{StringTable2.eS()}" };
        if (contourCount > 0) details.Add($"{StringTable2.EM()}{contourCount}{StringTable2.es()}");
        if (parcelCount > 0) details.Add($"{StringTable2.eT()}{parcelCount}{StringTable2.es()}");
        if (zoneCount > 0) details.Add($"{StringTable2.et()}{zoneCount}{StringTable2.es()}");
        lines.Add(string.Join(StringTable2.GetText363(), details));
        List<string> extras = new List<string>();
        if (bridgeCount > 0) extras.Add($"{StringTable2.eU()}{bridgeCount}{StringTable2.eu()}{pierCount}");
        if (featureMeshCount > 0 || featureCurveCount > 0) extras.Add($"{StringTable2.eV()}{featureMeshCount}{StringTable2.eu()}{featureSolidCount}{StringTable2.ev()}{featureCurveCount}");
        if (markingCount > 0) extras.Add($"{StringTable2.eW()}{markingCount}");
        // More than one solid-base object means the closed solid was added as well as the base,
        // and a different message is chosen.
        if (solidCount > 0) extras.Add(solidCount > 1 ? StringTable2.eX() : StringTable2.ew());
        if (extras.Count > 0) lines.Add(string.Join(StringTable2.GetText363(), extras));
        if (hiddenLayers.Count > 0) lines.Add(StringTable2.ex() + string.Join(StringTable2.eY(), hiddenLayers) + StringTable2.ey());
        if (RemovedCount() > 0) lines.Add($"{StringTable2.eZ()}{RemovedCount().ToString(StringTable2.eC())}{StringTable2.ez()}");
        string result = name + StringTable2.FA() + string.Join(StringTable2.GetText362(), lines);
        string correction = DescribeCorrection(data);
        if (correction.Length > 0) result += StringTable2.GetText362() + correction;
        // Layers that needed the mesh fallback are listed once each, in first-seen order.
        if (meshFallbackLayers.Count > 0) result += $"{StringTable2.Fa()}{meshFallbackLayers.Count}{StringTable2.FB()}{string.Join(StringTable2.GetText017(), meshFallbackLayers.Distinct())}{StringTable2.Fb()}";
        if (!isSplit && hasOutlines) result += StringTable2.FC();
        else if (missed.Count > 0) result += $"{StringTable2.Fc()}{missed.Count}{StringTable2.FD()}";
        Step(StringTable2.Fd());
        // Metadata is written after all geometry, because it reports whether buildings, parcels
        // and zones were actually added.
        WriteDocumentMetadata(doc, data, name, mapping != null, buildingCount > 0, parcelCount > 0, zoneCount > 0);
        Step(StringTable2.FE());
        // An export failure is only logged. exportPath then stays null and the summary is still
        // returned.
        try { exportPath = ExportGroup(doc, groupIndex, fileName); } catch (Exception ex) { Log(StringTable2.Fe() + ex.Message); }
        Log($"{StringTable2.EB()}{stopwatch.Elapsed.TotalSeconds.ToString(StringTable2.Ev())}{StringTable2.FF()}");
        return result;

        // Logs the elapsed time with each stage message and forwards the message to the caller's
        // progress callback, if any.
        void Step(string message) {
            Log($"{StringTable2.EB()}{stopwatch.Elapsed.TotalSeconds.ToString(StringTable2.Ev())}{StringTable2.hE()}{message}");
            progress?.Invoke(message);
        }
    }

    /// <summary>
    /// Exports the objects of one group by selecting exactly those objects and running a Rhino
    /// script command. The user's previous selection is restored afterwards. Returns null when the
    /// group is empty, the command fails, or the expected file does not exist afterwards.
    /// </summary>
    private static string ExportGroup(RhinoDoc doc, int groupIndex, string fileName) {
        RhinoObject[] members = doc.Objects.FindByGroup(groupIndex);
        if (members == null || members.Length == 0) return null;
        // Selected object ids are saved before clearing, so they can be reselected after the
        // export.
        List<Guid> selected = doc.Objects.GetSelectedObjects(false, false).Select(o => o.Id).ToList();
        doc.Objects.UnselectAll();
        foreach (RhinoObject member in members) member.Select(true);
        string folder = GetOutputFolder();
        Directory.CreateDirectory(folder);
        string path = Path.Combine(folder, fileName + StringTable2.Ff());
        // The path has one StringTable2 text replaced by another before it is embedded in the
        // command. The command runs without echo.
        bool exported = RhinoApp.RunScript(StringTable2.FG() + path.Replace(StringTable2.dK(), StringTable2.Fg()) + StringTable2.FH(), false);
        doc.Objects.UnselectAll();
        foreach (Guid id in selected) doc.Objects.Select(id);
        if (!exported || !File.Exists(path)) return null;
        return path;
    }

    /// <summary>
    /// Output goes to a two-level subfolder of the user's Documents folder. Texture images are
    /// written there too.
    /// </summary>
    private static string GetOutputFolder() { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), StringTable2.GetText050(), StringTable2.Fh()); }

    /// <summary>
    /// Invalid file-name characters are removed by splitting on them and concatenating the pieces,
    /// then a UTC timestamp is appended. Example: a name of a/b becomes ab followed by the
    /// timestamp. A null name is replaced by the StringTable2.GetText006 text.
    /// </summary>
    private static string MakeFileName(string name) { return $"{string.Concat((name ?? StringTable2.GetText006()).Split(Path.GetInvalidFileNameChars()))}{StringTable2.FI()}{DateTime.UtcNow.ToString(StringTable2.GetText052())}"; }

    private static int GetCount(Dictionary<string, int> counts, string key) { return counts.TryGetValue(key, out int count) ? count : 0; }

    /// <summary>
    /// Makes area outlines exclusive in AreaPriority order. Earlier areas keep their outlines, and
    /// each later outline has the already-taken outlines whose boxes touch it (with a 0.01 margin)
    /// subtracted. If the difference fails, or removes more than 1.05 times the overlapping area
    /// plus MinAreaSize, the outline is kept whole. Example: outline 100, overlaps 30, pieces 60:
    /// removed 40 &gt; 35.5, so kept whole. With pieces totalling 75, removed 25, so the pieces are
    /// used.
    /// </summary>
    private static void ResolveOverlaps(Dictionary<string, ContourLayer> layers) {
        List<Curve> taken = new List<Curve>();
        foreach (string areaName in AreaPriority) {
            List<Curve> outlines = layers[areaName].Outlines;
            // The first area, and any area without outlines, is left as it is. Its outlines are
            // not filtered by closure or area.
            if (taken.Count > 0 && outlines.Count > 0) {
                List<Curve> resolved = new List<Curve>();
                int keptWhole = 0;
                List<BoundingBox> takenBoxes = taken.Select(c => c.GetBoundingBox(false)).ToList();
                foreach (Curve outline in outlines) {
                    BoundingBox box = outline.GetBoundingBox(false);
                    List<Curve> overlapping = new List<Curve>();
                    for (int i = 0; i < taken.Count; i++) {
                        BoundingBox other = takenBoxes[i];
                        if (other.Min.X <= box.Max.X + 0.01 && other.Max.X >= box.Min.X - 0.01 && other.Min.Y <= box.Max.Y + 0.01 && other.Max.Y >= box.Min.Y - 0.01) overlapping.Add(taken[i]);
                    }
                    if (overlapping.Count == 0) {
                        // An outline touching nothing taken is kept only if it is closed and at
                        // least MinAreaSize, so open or tiny curves disappear here.
                        if (outline.IsClosed && GetArea(outline) >= MinAreaSize) resolved.Add(outline);
                        continue;
                    }
                    Curve[] difference = null;
                    try { difference = Curve.CreateBooleanDifference(outline, overlapping, Tolerance); } catch { difference = null; }
                    List<Curve> remaining = difference != null ? difference.Where(c => c != null && c.IsClosed && GetArea(c) >= MinAreaSize).ToList() : null;
                    if (remaining == null || GetArea(outline) - remaining.Sum(GetArea) > overlapping.Sum(GetArea) * 1.05 + MinAreaSize) { keptWhole++; resolved.Add(outline); }
                    else resolved.AddRange(remaining);
                }
                string message = $"{StringTable2.Fi()}{areaName}{StringTable2.FJ()}{outlines.Count}{StringTable2.Fj()}{resolved.Count}{StringTable2.FK()}";
                Log(message + (keptWhole <= 0 ? StringTable2.GetText006() : $"{StringTable2.GetText017()}{keptWhole}{StringTable2.Fk()}"));
                layers[areaName].Outlines = resolved;
            }
            // The resolved outlines, not the originals, are added to taken, so later areas
            // subtract what earlier areas actually kept.
            taken.AddRange(layers[areaName].Outlines);
        }
    }

    /// <summary>
    /// Yields 0 when area properties cannot be computed, for example for an open curve, so such
    /// curves fail the area thresholds.
    /// </summary>
    private static double GetArea(Curve curve) { return AreaMassProperties.Compute(curve)?.Area ?? 0; }

    /// <summary>
    /// Joins faces of one area into as few breps as possible. Fewer than two faces, a join that
    /// throws, or an empty result all return the input list unchanged.
    /// </summary>
    private static List<Brep> JoinFaces(List<Brep> faces, string areaName) {
        if (faces.Count < 2) return faces;
        Brep[] joined = null;
        try { joined = Brep.JoinBreps(faces, Tolerance); } catch { joined = null; }
        if (joined == null || joined.Length == 0) return faces;
        Log($"{StringTable2.FL()}{areaName}{StringTable2.FJ()}{faces.Count}{StringTable2.Fl()}{joined.Length}");
        return joined.ToList();
    }

    /// <summary>
    /// Creates contour curves for one brep and adds them to the document. contourLabelCount is
    /// reset first, so callers read the count of this call only. Levels are spaced at the display
    /// interval converted into model Z. Every fifth level is major, and only major curves long
    /// enough get a label dot. Returns the number of curves added, or 0 when the interval is not
    /// positive, the relief is too small, there are too many levels, or contouring fails.
    /// </summary>
    private static int AddContourLines(RhinoDoc doc, Brep brep, double interval, Transform transform, int groupIndex) {
        contourLabelCount = 0;
        if (!(interval > 0)) return 0;
        BoundingBox box = brep.GetBoundingBox(false);
        double height = box.Max.Z - box.Min.Z;
        (double start, double displayStart, double step) = GetContourStart(box.Min.Z, interval);
        if (height < step) { Log($"{StringTable2.FM()}{height.ToString(StringTable2.Ev())}{StringTable2.Fm()}{interval}{StringTable2.FN()}"); return 0; }
        // Example: a height of 120 with a step of 0.25 gives 480 levels, which exceeds
        // MaxContourCount, so nothing is drawn.
        int levels = (int)(height / step);
        if (levels > MaxContourCount) { Log($"{StringTable2.Fn()}{levels}{StringTable2.FO()}{interval}{StringTable2.Fo()}"); return 0; }
        Curve[] contours;
        try { contours = Brep.CreateContourCurves(brep, new Point3d(0, 0, start), new Point3d(0, 0, box.Max.Z), step); }
        catch (Exception ex) { Log(StringTable2.Fn() + ex.Message); return 0; }
        if (contours == null || contours.Length == 0) return 0;
        // Contour pieces at the same level are joined. If joining returns null, the separate
        // pieces are used.
        Curve[] joined = Curve.JoinCurves(contours, Tolerance) ?? contours;
        // A label needs a curve at least 40 long, or 8 percent of the larger plan extent. Example:
        // a 1000-wide model needs curves of 80 or more.
        double minLabelLength = Math.Max(40.0, Math.Max(box.Max.X - box.Min.X, box.Max.Y - box.Min.Y) * 0.08);
        int added = 0, majorCount = 0;
        foreach (Curve curve in joined) {
            if (curve == null || !curve.IsValid) continue;
            // The level is recovered from the curve's start Z and snapped to the interval, which
            // removes drift. Example: z 50 with scale 2 and offset 100 gives 125, which stays 125
            // at interval 5.
            double elevation = Math.Round(ToDisplayElevation(curve.PointAtStart.Z) / interval) * interval;
            bool isMajor = IsMajorContour(elevation, interval);
            double length = curve.GetLength();
            // Length and midpoint are taken before scaling, because AddTextDot applies the
            // transform to the point itself.
            Point3d middle = curve.PointAtNormalizedLength(0.5);
            curve.Transform(transform);
            ObjectAttributes attributes = new ObjectAttributes { LayerIndex = FindOrCreateLayer(doc, isMajor ? StringTable2.EQ() : StringTable2.Ep(), isMajor ? MajorContourColor : MinorContourColor), Name = FormatElevation(elevation) };
            attributes.SetUserString(StringTable2.FP(), elevation.ToString(StringTable2.Fp(), CultureInfo.InvariantCulture));
            attributes.SetUserString(StringTable2.FQ(), isMajor ? StringTable2.FR() : StringTable2.Fq());
            if (groupIndex >= 0) attributes.AddToGroup(groupIndex);
            // A curve that fails to be added gets neither a count nor a label.
            if (doc.Objects.AddCurve(curve, attributes) == Guid.Empty) continue;
            added++;
            if (isMajor) {
                majorCount++;
                if (length >= minLabelLength && AddTextDot(doc, FormatElevation(elevation), middle, StringTable2.EN(), MajorContourColor, groupIndex, transform) != Guid.Empty) contourLabelCount++;
            }
        }
        Log($"{StringTable2.Fn()}{levels}{StringTable2.FO()}{interval}{StringTable2.Fr()}{displayStart.ToString(StringTable2.FS())}{StringTable2.Fs()}{added}{StringTable2.FT()}{majorCount}{StringTable2.Ft()}{contourLabelCount}{StringTable2.FU()}");
        return added;
    }

    /// <summary>
    /// Reads, for every name in AreaNames, the paths (points plus full width, stored as half-width
    /// radius) and polygons for that area. Every area name gets an entry even when it has no data.
    /// Paths need at least two distinct points and positive width, and polygons need three points.
    /// </summary>
    private static Dictionary<string, ContourLayer> ReadAreaLayers(Dictionary<string, object> data) {
        Dictionary<string, ContourLayer> layers = new Dictionary<string, ContourLayer>();
        foreach (string areaName in AreaNames) {
            ContourLayer layer = new ContourLayer();
            Dictionary<string, object> areaInfo = ApiClient.ToDictionary(data.TryGetValue(areaName, out object areaValue) ? areaValue : null);
            if (areaInfo.TryGetValue(StringTable2.Fu(), out object pathData))
                foreach (Dictionary<string, object> path in ApiClient.ToObjectArray(pathData).Select(ApiClient.ToDictionary)) {
                    Point2d[] points = ReadPath(path[StringTable2.FV()]);
                    double width = ApiClient.ToDouble(path[StringTable2.Fv()]);
                    if (points.Length >= 2 && width > 0) layer.Paths.Add((points, width / 2.0));
                }
            if (areaInfo.TryGetValue(StringTable2.Et(), out object polygonData))
                foreach (object polygon in ApiClient.ToObjectArray(polygonData)) {
                    Point2d[] points = ReadPath(polygon);
                    if (points.Length >= 3) layer.Polygons.Add(points);
                }
            layers[areaName] = layer;
        }
        return layers;
    }

    /// <summary>
    /// Reads [x, y] pairs and drops a point within Tolerance of the one kept before it. Example:
    /// (0,0), (0,0.005), (1,0) gives (0,0), (1,0). An entry with fewer than two coordinates throws.
    /// </summary>
    private static Point2d[] ReadPath(object value) {
        List<Point2d> points = new List<Point2d>();
        foreach (object item in ApiClient.ToObjectArray(value)) {
            object[] coordinates = ApiClient.ToObjectArray(item);
            Point2d point = new Point2d(ApiClient.ToDouble(coordinates[0]), ApiClient.ToDouble(coordinates[1]));
            if (points.Count != 0 && !(points[points.Count - 1].DistanceTo(point) > Tolerance)) continue;
            points.Add(point);
        }
        return points.ToArray();
    }

    /// <summary>
    /// Turns an area's raw shapes into clean outlines. All raw curves are split into boolean
    /// regions. A region is kept when its sample point lies inside the area's paths or polygons, or
    /// when it is smaller than MinAreaSize. The kept regions are merged, curves under MinRegionArea
    /// are dropped, and corners are filleted. When region splitting fails, a plain union of the raw
    /// curves is returned instead.
    /// </summary>
    private static List<Curve> BuildOutlines(ContourLayer layer) {
        List<Curve> curves = CreateRawOutlines(layer);
        if (curves.Count == 0) return curves;
        using CurveBooleanRegions regions = Curve.CreateBooleanRegions(curves, Plane.WorldXY, false, Tolerance);
        if (regions == null || regions.RegionCount == 0) {
            List<Curve> unioned = Union(curves);
            Log($"{StringTable2.FW()}{curves.Count}{StringTable2.Fw()}{unioned.Count}");
            return unioned;
        }
        List<Point3d> insidePoints = new List<Point3d>();
        for (int i = 0; i < regions.RegionCount; i++) {
            Brep[] breps = Brep.CreatePlanarBreps(regions.RegionCurves(i), Tolerance);
            if (breps == null || breps.Length == 0) continue;
            // A centroid of the region's largest mesh triangle lies inside that triangle and hence
            // inside the region. The region's own centroid could fall outside a concave shape.
            Point3d point = LargestFaceCentroid(breps[0]);
            if (!point.IsValid) continue;
            if (breps[0].GetArea() < MinAreaSize || layer.Contains(point.X, point.Y)) insidePoints.Add(point);
        }
        // No region passed the test, so the area has no outline.
        if (insidePoints.Count == 0) return new List<Curve>();
        // The second call passes the chosen points with combining on, so adjacent kept regions
        // merge into single boundaries.
        using (CurveBooleanRegions selected = Curve.CreateBooleanRegions(curves, Plane.WorldXY, insidePoints, true, Tolerance)) {
            if (selected == null || selected.RegionCount == 0) {
                List<Curve> unioned = Union(curves);
                Log($"{StringTable2.FX()}{curves.Count}{StringTable2.Fw()}{unioned.Count}");
                return unioned;
            }
            List<Curve> outlines = new List<Curve>();
            for (int i = 0; i < selected.RegionCount; i++)
                foreach (Curve curve in selected.RegionCurves(i)) {
                    if (GetArea(curve) < MinRegionArea) continue;
                    outlines.Add(FilletCorners(curve));
                }
            return outlines;
        }
    }

    /// <summary>
    /// Builds closed curves for every path and polygon of a layer. A path first tries a single
    /// offset outline. If that fails, it is approximated by a rectangle per segment plus a circle
    /// at each vertex, and these are unioned. Polygons are closed if needed and kept only when the
    /// result is closed.
    /// </summary>
    private static List<Curve> CreateRawOutlines(ContourLayer layer) {
        List<Curve> curves = new List<Curve>();
        if (layer.IsEmpty) return curves;
        foreach ((Point2d[] points, double radius) in layer.Paths) {
            Curve outline = OffsetPath(points, radius);
            if (outline != null) { curves.Add(outline); continue; }
            List<Curve> parts = new List<Curve>();
            for (int i = 0; i + 1 < points.Length; i++) {
                Curve segment = SegmentRectangle(points[i], points[i + 1], radius);
                if (segment != null) parts.Add(segment);
            }
            foreach (Point2d point in points) parts.Add(new Circle(new Point3d(point.X, point.Y, 0), radius).ToNurbsCurve());
            curves.AddRange(Union(parts));
        }
        foreach (Point2d[] polygon in layer.Polygons) {
            Polyline polyline = new Polyline(polygon.Select(p => new Point3d(p.X, p.Y, 0)));
            if (polyline[0].DistanceTo(polyline[polyline.Count - 1]) > Tolerance) polyline.Add(polyline[0]);
            NurbsCurve curve = polyline.ToNurbsCurve();
            if (curve != null && curve.IsClosed) curves.Add(curve);
        }
        return curves;
    }

    /// <summary>
    /// Outlines a path of given radius by offsetting the centerline both ways with round corners
    /// and closing the ends with half-circle caps. Returns null when the centerline is shorter than
    /// 0.1, either offset is not a single curve, the joined loop is not one closed curve, the loop
    /// crosses itself, or anything throws. Callers then use the segment fallback.
    /// </summary>
    private static Curve OffsetPath(Point2d[] points, double radius) {
        try {
            NurbsCurve center = new Polyline(points.Select(p => new Point3d(p.X, p.Y, 0))).ToNurbsCurve();
            if (center == null || center.GetLength() < 0.1) return null;
            Curve[] leftOffsets = center.Offset(Plane.WorldXY, radius, Tolerance, CurveOffsetCornerStyle.Round);
            Curve[] rightOffsets = center.Offset(Plane.WorldXY, -radius, Tolerance, CurveOffsetCornerStyle.Round);
            if (leftOffsets == null || rightOffsets == null || leftOffsets.Length != 1 || rightOffsets.Length != 1) return null;
            Curve left = leftOffsets[0], right = rightOffsets[0];
            // An offset can come back reversed. A start point more than 1.5 radii from the
            // centerline start means it runs backwards, so it is flipped.
            if (left.PointAtStart.DistanceTo(center.PointAtStart) > radius * 1.5) left.Reverse();
            if (right.PointAtStart.DistanceTo(center.PointAtStart) > radius * 1.5) right.Reverse();
            Vector3d endTangent = center.TangentAtEnd, startTangent = center.TangentAtStart;
            // The cap arc passes through a point one radius beyond the end along the unit tangent,
            // so it is a half-circle joining the two offset ends.
            ArcCurve endCap = new ArcCurve(new Arc(left.PointAtEnd, center.PointAtEnd + endTangent * radius, right.PointAtEnd));
            ArcCurve startCap = new ArcCurve(new Arc(right.PointAtStart, center.PointAtStart - startTangent * radius, left.PointAtStart));
            // The right side is reversed so the loop runs left forward, end cap, right backward,
            // start cap, and can be joined end to end.
            right.Reverse();
            Curve[] joined = Curve.JoinCurves(new Curve[] { left, endCap, right, startCap }, 0.05);
            if (joined == null || joined.Length != 1 || !joined[0].IsClosed) return null;
            Curve outline = joined[0];
            CurveIntersections selfIntersections = Intersection.CurveSelf(outline, Tolerance);
            if (selfIntersections != null && selfIntersections.Count > 0) return null;
            return outline;
        }
        catch { return null; }
    }

    /// <summary>
    /// Fillet radius read from the environment variable named by StringTable2.Fx, parsed with
    /// invariant culture. A missing or unparsable value gives 3.0, and zero or less turns filleting
    /// off. The variable is read on every access.
    /// </summary>
    private static double CornerFilletRadius {
        get {
            if (!double.TryParse(Environment.GetEnvironmentVariable(StringTable2.Fx()), NumberStyles.Float, CultureInfo.InvariantCulture, out double radius)) return 3.0;
            return radius;
        }
    }

    /// <summary>
    /// Rounds outline corners. The original curve is returned when filleting is off, throws, or
    /// does not give a closed valid curve.
    /// </summary>
    private static Curve FilletCorners(Curve curve) {
        if (CornerFilletRadius <= 0) return curve;
        try {
            Curve filleted = Curve.CreateFilletCornersCurve(curve, CornerFilletRadius, Tolerance, RhinoMath.ToRadians(1.0));
            return filleted != null && filleted.IsClosed && filleted.IsValid ? filleted : curve;
        }
        catch { return curve; }
    }

    /// <summary>
    /// Returns the input when there is at most one curve or the union fails, so callers always get
    /// a list back.
    /// </summary>
    private static List<Curve> Union(List<Curve> curves) {
        if (curves.Count <= 1) return curves;
        Curve[] unioned = Curve.CreateBooleanUnion(curves, Tolerance);
        if (unioned == null || unioned.Length == 0) return curves;
        return unioned.ToList();
    }

    /// <summary>
    /// Builds a closed rectangle around one segment, reaching radius to each side. Example: (0,0)
    /// to (10,0) with radius 2 gives side (0,2) and corners (0,2), (10,2), (10,-2), (0,-2). A
    /// segment shorter than Tolerance gives null.
    /// </summary>
    private static Curve SegmentRectangle(Point2d from, Point2d to, double radius) {
        Vector2d direction = to - from; double length = direction.Length;
        if (length < Tolerance) return null;
        Vector2d side = new Vector2d(-direction.Y / length * radius, direction.X / length * radius);
        Polyline rectangle = new Polyline();
        rectangle.Add(new Point3d(from.X + side.X, from.Y + side.Y, 0)); rectangle.Add(new Point3d(to.X + side.X, to.Y + side.Y, 0)); rectangle.Add(new Point3d(to.X - side.X, to.Y - side.Y, 0)); rectangle.Add(new Point3d(from.X - side.X, from.Y - side.Y, 0)); rectangle.Add(new Point3d(from.X + side.X, from.Y + side.Y, 0));
        return rectangle.ToNurbsCurve();
    }

    /// <summary>
    /// Cuts the terrain with a vertical wall for each area outline, area by area. When an outline
    /// touches pieces but splits none, it is simplified and retried with tolerance 0.05. If that
    /// also fails, the outline is logged and added to missed. An outline whose box touches no piece
    /// returns -1 and is neither retried nor recorded.
    /// </summary>
    private static List<Brep> SplitByAreas(Brep brep, Dictionary<string, ContourLayer> layers, double zMin, double zMax, List<(string Name, Curve Curve)> missed) {
        List<Brep> pieces = new List<Brep> { brep };
        foreach (string areaName in AreaNames) {
            int index = 0;
            foreach (Curve outline in layers[areaName].Outlines) {
                if (SplitPieces(ref pieces, outline, zMin, zMax, Tolerance, areaName, index) == 0) {
                    Curve simplified = null;
                    try { simplified = outline.Simplify(CurveSimplifyOptions.All, Tolerance, RhinoMath.ToRadians(1.0)); } catch { simplified = null; }
                    // The retry passes no area name, so SplitPieces skips its own
                    // interior-intersection fallback.
                    if (SplitPieces(ref pieces, simplified ?? outline, zMin, zMax, 0.05) > 0)
                        Log($"{StringTable2.FY()}{areaName}{StringTable2.EB()}{index}{StringTable2.Fy()}");
                    else {
                        Log($"{StringTable2.FY()}{areaName}{StringTable2.EB()}{index}{StringTable2.FZ()}{outline.GetLength().ToString(StringTable2.GetText353())}{StringTable2.ec()}");
                        missed?.Add((areaName, outline));
                    }
                }
                index++;
            }
        }
        return pieces;
    }

    /// <summary>
    /// Extrudes the outline from zMin to zMax into a wall and splits every piece whose plan box
    /// overlaps the outline's box. Pieces that split are replaced by their parts with faces shrunk,
    /// and the rest are kept. pieces is replaced by the new list. Returns the number of pieces
    /// split, or -1 when no piece's box overlapped.
    /// </summary>
    private static int SplitPieces(ref List<Brep> pieces, Curve outline, double zMin, double zMax, double tolerance, string areaName = null, int index = -1) {
        Curve lifted = outline.DuplicateCurve();
        lifted.Translate(0, 0, zMin);
        Surface wall = Surface.CreateExtrusion(lifted, new Vector3d(0, 0, zMax - zMin));
        if (wall == null) return 0;
        Brep cutter = wall.ToBrep();
        BoundingBox cutterBox = lifted.GetBoundingBox(false);
        List<Brep> result = new List<Brep>();
        int splitCount = 0;
        bool touched = false;
        foreach (Brep piece in pieces) {
            BoundingBox pieceBox = piece.GetBoundingBox(false);
            bool overlaps = pieceBox.Min.X <= cutterBox.Max.X && pieceBox.Max.X >= cutterBox.Min.X && pieceBox.Min.Y <= cutterBox.Max.Y && pieceBox.Max.Y >= cutterBox.Min.Y;
            Brep[] parts = null;
            if (overlaps) {
                touched = true;
                try { parts = piece.Split(cutter, tolerance); } catch (Exception ex) { Log(StringTable2.Fz() + ex.Message); }
            }
            // When a named split fails but the wall really crosses the piece's interior rather
            // than running along its edges, a simplified wall is tried with five times the
            // tolerance.
            if (overlaps && areaName != null && (parts == null || parts.Length < 2) && HasInteriorIntersection(cutter, piece, tolerance)) {
                parts = SplitWithSimplified(piece, outline, zMin, zMax, tolerance);
                Log(parts == null || parts.Length <= 1 ? $"{StringTable2.FY()}{areaName}{StringTable2.EB()}{index}{StringTable2.fA()}" : $"{StringTable2.FY()}{areaName}{StringTable2.EB()}{index}{StringTable2.fa()}");
            }
            if (parts != null && parts.Length > 1) { result.AddRange(parts.Select(ShrinkFaces)); splitCount++; }
            else result.Add(piece);
        }
        pieces = result;
        return touched ? splitCount : -1;
    }

    /// <summary>
    /// True when the wall meets the brep somewhere other than along its existing edges. Each
    /// intersection curve is sampled at 25, 50 and 75 percent of its domain, and a sample farther
    /// than 0.05 from every edge counts. No intersection, all samples on edges, or an exception
    /// gives false.
    /// </summary>
    private static bool HasInteriorIntersection(Brep cutter, Brep brep, double tolerance) {
        try {
            if (!Intersection.BrepBrep(cutter, brep, tolerance, out Curve[] curves, out Point3d[] _) || curves == null || curves.Length == 0) return false;
            List<Curve> edges = brep.Edges.Select(e => e.DuplicateCurve()).Where(c => c != null).ToList();
            foreach (Curve curve in curves)
                foreach (double fraction in new double[] { 0.25, 0.5, 0.75 }) {
                    Point3d point = curve.PointAt(curve.Domain.ParameterAt(fraction));
                    if (!edges.Any(e => e.ClosestPoint(point, out double _, 0.05))) return true;
                }
            return false;
        }
        catch { return false; }
    }

    /// <summary>
    /// Splits with a simplified copy of the outline, or the raw outline if simplifying gives null,
    /// lifted and extruded like in SplitPieces, at five times the given tolerance. Errors are
    /// logged and return null.
    /// </summary>
    private static Brep[] SplitWithSimplified(Brep brep, Curve outline, double zMin, double zMax, double tolerance) {
        try {
            Curve simplified = outline.Simplify(CurveSimplifyOptions.All, Tolerance, RhinoMath.ToRadians(1.0)) ?? outline.DuplicateCurve();
            simplified.Translate(0, 0, zMin);
            Surface wall = Surface.CreateExtrusion(simplified, new Vector3d(0, 0, zMax - zMin));
            return wall == null ? null : brep.Split(wall.ToBrep(), tolerance * 5.0);
        }
        catch (Exception ex) { Log(StringTable2.Fz() + ex.Message); return null; }
    }

    /// <summary>
    /// Assigns a face to the area covering most of it. Each of the largest mesh triangles is given
    /// to the first area in AreaPriority containing its centroid, or the default area, weighted by
    /// triangle area. The heaviest area wins. Example: triangles of 10 and 6 in one area against 12
    /// outside gives 16 to 12 for that area.
    /// </summary>
    private static string ClassifyArea(Brep face, Dictionary<string, ContourLayer> layers) {
        Dictionary<string, double> weights = new Dictionary<string, double>();
        foreach ((Point3d centroid, double area) in SampleFaces(face, AreaSampleCount)) {
            string areaName = AreaPriority.FirstOrDefault(n => layers[n].Contains(centroid.X, centroid.Y)) ?? StringTable2.Ey();
            weights[areaName] = (weights.TryGetValue(areaName, out double weight) ? weight : 0) + area;
        }
        if (weights.Count != 0) return weights.OrderByDescending(w => w.Value).First().Key;
        return StringTable2.Ey();
    }

    /// <summary>
    /// Meshes the brep, turns quads into triangles, and returns up to count triangles, largest
    /// first, each with its centroid flattened to Z 0 and its area taken as half the cross-product
    /// length.
    /// </summary>
    private static List<(Point3d Centroid, double Area)> SampleFaces(Brep brep, int count) {
        List<(Point3d Centroid, double Area)> samples = new List<(Point3d Centroid, double Area)>();
        Mesh[] meshes = Mesh.CreateFromBrep(brep, MeshingParameters.FastRenderMesh);
        if (meshes == null) return samples;
        foreach (Mesh mesh in meshes) {
            mesh.Faces.ConvertQuadsToTriangles();
            foreach (MeshFace face in mesh.Faces) {
                Point3d a = (Point3d)mesh.Vertices[face.A];
                Point3d b = (Point3d)mesh.Vertices[face.B];
                Point3d c = (Point3d)mesh.Vertices[face.C];
                samples.Add((new Point3d((a.X + b.X + c.X) / 3, (a.Y + b.Y + c.Y) / 3, 0), Vector3d.CrossProduct(b - a, c - a).Length / 2));
            }
        }
        return samples.OrderByDescending(s => s.Area).Take(count).ToList();
    }

    /// <summary>
    /// Returns the flattened centroid of the largest mesh triangle, or Point3d.Unset when meshing
    /// gives no faces.
    /// </summary>
    private static Point3d LargestFaceCentroid(Brep brep) {
        Mesh[] meshes = Mesh.CreateFromBrep(brep, MeshingParameters.FastRenderMesh);
        if (meshes == null || meshes.Length == 0) return Point3d.Unset;
        Point3d centroid = Point3d.Unset;
        double largest = -1;
        foreach (Mesh mesh in meshes) {
            mesh.Faces.ConvertQuadsToTriangles();
            foreach (MeshFace face in mesh.Faces) {
                Point3d a = (Point3d)mesh.Vertices[face.A];
                Point3d b = (Point3d)mesh.Vertices[face.B];
                Point3d c = (Point3d)mesh.Vertices[face.C];
                double size = Vector3d.CrossProduct(b - a, c - a).Length;
                if (!(size > largest)) continue;
                largest = size;
                centroid = new Point3d((a.X + b.X + c.X) / 3, (a.Y + b.Y + c.Y) / 3, 0);
            }
        }
        return centroid;
    }

    /// <summary>
    /// Distance from a point to a segment, using the projection clamped to the ends. Example:
    /// segment (0,0)-(10,0) and point (12,3) clamp to (10,0), distance 3.606. A segment shorter
    /// than 1e-6 is treated as its start point.
    /// </summary>
    private static double DistanceToSegment(Point2d start, Point2d end, double x, double y) {
        double dx = end.X - start.X, dy = end.Y - start.Y, lengthSquared = dx * dx + dy * dy;
        double t = lengthSquared < 1e-12 ? 0 : Math.Max(0, Math.Min(1, ((x - start.X) * dx + (y - start.Y) * dy) / lengthSquared));
        double offsetX = start.X + t * dx - x, offsetY = start.Y + t * dy - y;
        return Math.Sqrt(offsetX * offsetX + offsetY * offsetY);
    }

    /// <summary>
    /// Even-odd ray test: each edge that straddles the point's Y and crosses to the right of the
    /// point toggles the result. The straddle test guarantees the two Y values differ, so the
    /// division is never by zero. Works with or without a repeated closing point.
    /// </summary>
    private static bool PointInPolygon(Point2d[] polygon, double x, double y) {
        bool inside = false;
        for (int i = 0, j = polygon.Length - 1; i < polygon.Length; j = i++) {
            Point2d a = polygon[i], b = polygon[j];
            if (a.Y > y != b.Y > y && x < (b.X - a.X) * (y - a.Y) / (b.Y - a.Y) + a.X) inside = !inside;
        }
        return inside;
    }

    /// <summary>
    /// Reads a cubic, non-rational NURBS surface from the payload. X values run per U index, Y
    /// values per V index, and heights are rows per U. Each direction needs at least 4 control
    /// points and count + 2 knots. Example: 5 points in U need 7 U knots. Any count mismatch or an
    /// invalid result returns null.
    /// </summary>
    private static NurbsSurface ReadSurface(Dictionary<string, object> data) {
        int countU = (int)ApiClient.ToDouble(data[StringTable2.fB()]), countV = (int)ApiClient.ToDouble(data[StringTable2.fb()]);
        double[] knotsU = ApiClient.ToObjectArray(data[StringTable2.fC()]).Select(ApiClient.ToDouble).ToArray(), knotsV = ApiClient.ToObjectArray(data[StringTable2.fc()]).Select(ApiClient.ToDouble).ToArray();
        double[] xs = ApiClient.ToObjectArray(data[StringTable2.fD()]).Select(ApiClient.ToDouble).ToArray(), ys = ApiClient.ToObjectArray(data[StringTable2.fd()]).Select(ApiClient.ToDouble).ToArray();
        object[] heights = ApiClient.ToObjectArray(data[StringTable2.fE()]);
        if (countU < 4 || countV < 4 || xs.Length != countU || ys.Length != countV || heights.Length != countU || knotsU.Length != countU + 2 || knotsV.Length != countV + 2) return null;
        NurbsSurface surface = NurbsSurface.Create(3, false, 4, 4, countU, countV);
        for (int i = 0; i < knotsU.Length; i++) surface.KnotsU[i] = knotsU[i];
        for (int i = 0; i < knotsV.Length; i++) surface.KnotsV[i] = knotsV[i];
        for (int i = 0; i < countU; i++) {
            object[] row = ApiClient.ToObjectArray(heights[i]);
            // X depends only on i and Y only on j, which gives the axis-aligned grid that
            // CreateHeightSampler checks for.
            for (int j = 0; j < countV; j++) surface.Points.SetControlPoint(i, j, new ControlPoint(xs[i], ys[j], ApiClient.ToDouble(row[j])));
        }
        if (!surface.IsValid) return null;
        return surface;
    }

    /// <summary>
    /// Decodes the texture image, saves it, and creates a document material using it. The text
    /// after the first comma of the image string is base64. Bounds become the two texture domains.
    /// If saving to the output folder fails with an IO or access error, the file goes to a temp
    /// folder under a new GUID name. Returns the material index, or -1 when any part is missing,
    /// the base64 is bad, or both writes fail.
    /// </summary>
    private static int AddTextureMaterial(RhinoDoc doc, Dictionary<string, object> data, string fileName, out Interval domainU, out Interval domainV) {
        domainU = Interval.Unset; domainV = Interval.Unset;
        if (!data.TryGetValue(StringTable2.fe(), out object textureValue) || textureValue == null) return -1;
        Dictionary<string, object> texture = ApiClient.ToDictionary(textureValue);
        if (texture == null) return -1;
        string imageData = texture.TryGetValue(StringTable2.fF(), out object imageValue) ? imageValue?.ToString() : null;
        if (string.IsNullOrEmpty(imageData)) return -1;
        int comma = imageData.IndexOf(',');
        if (comma < 0) return -1;
        if (!texture.TryGetValue(StringTable2.ff(), out object boundsValue)) return -1;
        Dictionary<string, object> bounds = ApiClient.ToDictionary(boundsValue);
        if (bounds == null) return -1;
        byte[] bytes;
        try { bytes = Convert.FromBase64String(imageData.Substring(comma + 1)); }
        catch (FormatException) { return -1; }
        // The prefix test ignores case and picks one of two extensions from StringTable2.
        string extension = imageData.StartsWith(StringTable2.fG(), StringComparison.OrdinalIgnoreCase) ? StringTable2.dV() : StringTable2.fg();
        string path;
        try {
            string folder = GetOutputFolder();
            Directory.CreateDirectory(folder);
            path = Path.Combine(folder, fileName + StringTable2.fH() + extension);
            File.WriteAllBytes(path, bytes);
        } catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException) {
            Log(StringTable2.fh() + ex.Message);
            try {
                string tempFolder = Path.Combine(Path.GetTempPath(), StringTable2.GetText050(), StringTable2.fe());
                Directory.CreateDirectory(tempFolder);
                path = Path.Combine(tempFolder, Guid.NewGuid().ToString(StringTable2.fI()) + extension);
                File.WriteAllBytes(path, bytes);
            } catch (Exception tempEx) when (tempEx is IOException || tempEx is UnauthorizedAccessException) {
                Log(StringTable2.fi() + tempEx.Message);
                return -1;
            }
        }
        Material material = new Material { Name = StringTable2.fJ(), DiffuseColor = Color.White };
        material.SetBitmapTexture(path);
        int materialIndex = doc.Materials.Add(material);
        domainU = new Interval(ApiClient.ToDouble(bounds[StringTable2.fj()]), ApiClient.ToDouble(bounds[StringTable2.fK()]));
        domainV = new Interval(ApiClient.ToDouble(bounds[StringTable2.fk()]), ApiClient.ToDouble(bounds[StringTable2.fL()]));
        return materialIndex;
    }

    /// <summary>
    /// Three cases decide the layer. Without the StringTable2.fl key the building goes to the light
    /// grey layer. With the key present but false it goes to the light blue layer, and with it true
    /// to the white layer.
    /// </summary>
    private static (string Name, Color Color) GetBuildingLayer(Dictionary<string, object> buildingInfo) {
        if (!buildingInfo.ContainsKey(StringTable2.fl())) return (StringTable2.fM(), Color.FromArgb(235, 235, 235));
        if (!GetBool(buildingInfo, StringTable2.fl())) return (StringTable2.fm(), Color.FromArgb(173, 216, 230));
        return (StringTable2.fN(), Color.FromArgb(255, 255, 255));
    }

    /// <summary>
    /// Extrudes the footprint into a solid. The bottom is base minus below, and the extrusion is
    /// height plus below, so the top stays at base plus height. Example: base 100, below 2, height
    /// 10 runs from 98 to 110. Holes become inner loops. Only the first planar brep is used. Null
    /// when the outline or extrusion fails.
    /// </summary>
    private static Brep CreateBuildingMass(Dictionary<string, object> buildingInfo) {
        double baseElevation = ApiClient.ToDouble(buildingInfo[StringTable2.eE()]);
        double below = buildingInfo.TryGetValue(StringTable2.fn(), out object belowValue) ? ApiClient.ToDouble(belowValue) : 0.0;
        double height = ApiClient.ToDouble(buildingInfo[StringTable2.ee()]);
        double bottom = baseElevation - below;
        List<Curve> rings = new List<Curve>();
        Curve outline = ReadFlatRing(buildingInfo[StringTable2.fO()], bottom);
        if (outline == null) return null;
        rings.Add(outline);
        if (buildingInfo.TryGetValue(StringTable2.fo(), out object holes)) rings.AddRange(ApiClient.ToObjectArray(holes).Select(h => ReadFlatRing(h, bottom)).Where(c => c != null));
        Brep[] planar = Brep.CreatePlanarBreps(rings, Tolerance);
        if (planar == null || planar.Length == 0) return null;
        LineCurve path = new LineCurve(new Point3d(0, 0, bottom), new Point3d(0, 0, bottom + height + below));
        Brep mass = planar[0].Faces[0].CreateExtrusion(path, true);
        if (mass == null || !mass.IsValid) return null;
        return mass;
    }

    /// <summary>
    /// Builds a fast Z lookup for a surface whose control grid maps linearly onto plan X and Y.
    /// Corner points give the origin and extents, and two interior samples must land within 0.05 of
    /// the linear prediction, otherwise null is returned. Coordinates outside the surface are
    /// clamped to its edge. Example: origin (0,0), width 200, depth 100: (50,25) maps to u 0.25, v
    /// 0.25.
    /// </summary>
    private static Func<double, double, double> CreateHeightSampler(NurbsSurface surface) {
        Interval domainU = surface.Domain(0), domainV = surface.Domain(1);
        Point3d origin = surface.PointAt(domainU.T0, domainV.T0);
        double width = surface.PointAt(domainU.T1, domainV.T0).X - origin.X, depth = surface.PointAt(domainU.T0, domainV.T1).Y - origin.Y;
        // Zero extent in either direction would divide by zero in the lookup, so null is returned
        // instead.
        if (!(Math.Abs(width) > 1e-6) || !(Math.Abs(depth) > 1e-6)) return null;
        foreach ((double fractionU, double fractionV) in new[] { (0.5, 0.5), (0.27, 0.71) }) {
            Point3d sample = surface.PointAt(domainU.ParameterAt(fractionU), domainV.ParameterAt(fractionV));
            if (Math.Abs(sample.X - (origin.X + width * fractionU)) > 0.05 || Math.Abs(sample.Y - (origin.Y + depth * fractionV)) > 0.05) return null;
        }
        return (x, y) => {
            double u = Math.Max(0, Math.Min(1, (x - origin.X) / width)), v = Math.Max(0, Math.Min(1, (y - origin.Y) / depth));
            return surface.PointAt(domainU.ParameterAt(u), domainV.ParameterAt(v)).Z;
        };
    }

    /// <summary>
    /// Yields the outer ring and then each hole ring, lazily and without converting them.
    /// </summary>
    private static IEnumerable<object> GetFootprintRings(Dictionary<string, object> buildingInfo) {
        yield return buildingInfo[StringTable2.fO()];
        if (buildingInfo.TryGetValue(StringTable2.fo(), out object holes)) foreach (object hole in ApiClient.ToObjectArray(holes)) yield return hole;
    }

    /// <summary>
    /// Drapes a ring on the terrain 0.02 above it. Each edge is cut into pieces of at most 2 units.
    /// Example: an edge of 5 gives ceil(2.5) = 3 pieces. Rings with fewer than three points give
    /// null, and the result is closed by repeating its first vertex.
    /// </summary>
    private static Curve DrapeRing(object ring, Func<double, double, double> heightAt) {
        List<Point2d> points = ApiClient.ToObjectArray(ring).Select(p => {
            object[] coordinates = ApiClient.ToObjectArray(p);
            return new Point2d(ApiClient.ToDouble(coordinates[0]), ApiClient.ToDouble(coordinates[1]));
        }).ToList();
        if (points.Count < 3) return null;
        if (points[0].DistanceTo(points[points.Count - 1]) > Tolerance) points.Add(points[0]);
        Polyline polyline = new Polyline();
        for (int i = 0; i + 1 < points.Count; i++) {
            Point2d from = points[i], to = points[i + 1];
            int steps = Math.Max(1, (int)Math.Ceiling(from.DistanceTo(to) / 2));
            for (int step = 0; step < steps; step++) {
                double x = from.X + (to.X - from.X) * step / steps, y = from.Y + (to.Y - from.Y) * step / steps;
                polyline.Add(new Point3d(x, y, heightAt(x, y) + 0.02));
            }
        }
        if (polyline.Count < 3) return null;
        polyline.Add(polyline[0]);
        return new PolylineCurve(polyline);
    }

    /// <summary>
    /// Gives flat copies of every ring at the base and at base plus height. The below depth is
    /// ignored, so the lower outline sits at the base, not at the mass bottom.
    /// </summary>
    private static void GetFootprintOutlines(Dictionary<string, object> buildingInfo, out List<Curve> bottoms, out List<Curve> tops) {
        bottoms = new List<Curve>();
        tops = new List<Curve>();
        double bottom = ApiClient.ToDouble(buildingInfo[StringTable2.eE()]);
        double top = bottom + ApiClient.ToDouble(buildingInfo[StringTable2.ee()]);
        List<object> rings = new List<object> { buildingInfo[StringTable2.fO()] };
        if (buildingInfo.TryGetValue(StringTable2.fo(), out object holes)) rings.AddRange(ApiClient.ToObjectArray(holes));
        foreach (object ring in rings) {
            Curve lower = ReadFlatRing(ring, bottom);
            if (lower != null) bottoms.Add(lower);
            Curve upper = ReadFlatRing(ring, top);
            if (upper != null) tops.Add(upper);
        }
    }

    /// <summary>
    /// Flattens a ring to the given Z, closes it, and removes segments shorter than Tolerance. At
    /// least four points (a triangle plus the closing point) and a closed result are required,
    /// otherwise null.
    /// </summary>
    private static Curve ReadFlatRing(object ring, double z) {
        Polyline polyline = new Polyline(ApiClient.ToObjectArray(ring).Select(p => {
            object[] coordinates = ApiClient.ToObjectArray(p);
            return new Point3d(ApiClient.ToDouble(coordinates[0]), ApiClient.ToDouble(coordinates[1]), z);
        }));
        if (polyline.Count < 3) return null;
        if (polyline[0].DistanceTo(polyline[polyline.Count - 1]) > Tolerance) polyline.Add(polyline[0]);
        polyline.DeleteShortSegments(Tolerance);
        if (polyline.Count < 4 || !polyline.IsClosed) return null;
        return polyline.ToNurbsCurve();
    }

    /// <summary>
    /// Same cleanup as ReadFlatRing but keeps each point's own Z. Every point needs three
    /// coordinates, or the indexer throws.
    /// </summary>
    private static Curve ReadClosedPolyline(object ring) {
        Polyline polyline = new Polyline(ApiClient.ToObjectArray(ring).Select(p => {
            object[] coordinates = ApiClient.ToObjectArray(p);
            return new Point3d(ApiClient.ToDouble(coordinates[0]), ApiClient.ToDouble(coordinates[1]), ApiClient.ToDouble(coordinates[2]));
        }));
        if (polyline.Count < 3) return null;
        if (polyline[0].DistanceTo(polyline[polyline.Count - 1]) > Tolerance) polyline.Add(polyline[0]);
        polyline.DeleteShortSegments(Tolerance);
        if (polyline.Count < 4 || !polyline.IsClosed) return null;
        return polyline.ToNurbsCurve();
    }

    /// <summary>
    /// Joins the brep's naked edges into boundary loops. An empty array is returned when there are
    /// none or the join gives null.
    /// </summary>
    private static Curve[] GetBoundaryCurves(Brep brep) {
        Curve[] edges = brep.DuplicateNakedEdgeCurves(true, false);
        if (edges == null || edges.Length == 0) return new Curve[0];
        return Curve.JoinCurves(edges, Tolerance) ?? new Curve[0];
    }

    /// <summary>
    /// Stores model info in the document: name, time, assembly version, elevation offset and scale,
    /// and from the bounds [west, south, east, north] a center and rounded size. Size uses 110540 m
    /// per degree of latitude and 111320 times cos(latitude) per degree of longitude. Example: 0.01
    /// degree spans at latitude 45 give 1105.4 and 787.2, so the size is 1110. Any error is logged.
    /// </summary>
    private static void WriteDocumentMetadata(RhinoDoc doc, Dictionary<string, object> data, string name, bool hasTexture, bool hasBuildings, bool hasParcels, bool hasZones) {
        try {
            double latitude = double.NaN;
            double longitude = double.NaN;
            double size = double.NaN;
            if (data.TryGetValue(StringTable2.fP(), out object boundsValue)) {
                object[] bounds = ApiClient.ToObjectArray(boundsValue);
                if (bounds.Length >= 4) {
                    double west = ApiClient.ToDouble(bounds[0]);
                    double south = ApiClient.ToDouble(bounds[1]);
                    double east = ApiClient.ToDouble(bounds[2]);
                    double north = ApiClient.ToDouble(bounds[3]);
                    latitude = (south + north) / 2.0;
                    longitude = (west + east) / 2.0;
                    double northSouth = (north - south) * 110540.0;
                    double eastWest = (east - west) * 111320.0 * Math.Cos(latitude * Math.PI / 180.0);
                    size = Math.Round(Math.Max(northSouth, eastWest) / 10.0) * 10.0;
                }
            }
            bool hasLocation = !double.IsNaN(latitude) && !double.IsNaN(longitude);
            Version version = typeof(TerrainBuilder).Assembly.GetName().Version;
            string timestamp = DateTime.Now.ToString(StringTable2.fp());
            doc.Strings.SetString(StringTable2.fQ(), name ?? StringTable2.GetText006());
            doc.Strings.SetString(StringTable2.fq(), timestamp);
            doc.Strings.SetString(StringTable2.fR(), version.ToString(3));
            doc.Strings.SetString(StringTable2.fr(), elevationOffset.ToString(StringTable2.Fp(), CultureInfo.InvariantCulture));
            doc.Strings.SetString(StringTable2.fS(), elevationScale.ToString(StringTable2.Fp(), CultureInfo.InvariantCulture));
            if (hasLocation) {
                doc.Strings.SetString(StringTable2.fs(), $"{latitude.ToString(StringTable2.fT())}{StringTable2.dG()}{longitude.ToString(StringTable2.fT())}");
                doc.Strings.SetString(StringTable2.ft(), size.ToString(StringTable2.GetText353()));
            }
            if (hasLocation) {
                EarthAnchorPoint anchor = doc.EarthAnchorPoint;
                // && binds tighter than ||, so an anchor at exactly 0,0 counts as unset alongside
                // NaN or unset values.
                bool anchorUnset = IsUnsetCoordinate(anchor.EarthBasepointLatitude) || IsUnsetCoordinate(anchor.EarthBasepointLongitude) || anchor.EarthBasepointLatitude == 0.0 && anchor.EarthBasepointLongitude == 0.0;
                // A marker string records that the anchor was set by this code, so it is updated
                // on later builds while a user-set anchor is left alone.
                bool anchorOwned = doc.Strings.GetValue(StringTable2.fU()) == StringTable2.fu();
                if (anchorUnset || anchorOwned) {
                    doc.EarthAnchorPoint = new EarthAnchorPoint { EarthBasepointLatitude = latitude, EarthBasepointLongitude = longitude, ModelBasePoint = Point3d.Origin, ModelNorth = Vector3d.YAxis, ModelEast = Vector3d.XAxis, Name = StringTable2.fV() + name };
                    doc.Strings.SetString(StringTable2.fU(), StringTable2.fu());
                }
            }
            // The notes section is replaced through MergeNotes instead of being appended, so
            // repeated builds do not pile up copies.
            doc.Notes = MergeNotes(doc.Notes, BuildNotes(name, timestamp, version, hasLocation, latitude, longitude, size, hasTexture, hasBuildings, hasParcels, hasZones));
        } catch (Exception ex) {
            Log(StringTable2.fv() + ex.Message);
        }
    }

    /// <summary>
    /// Treats NaN, Rhino's unset value, and anything at or below -1e300 as an unset coordinate.
    /// </summary>
    private static bool IsUnsetCoordinate(double value) {
        return double.IsNaN(value) || value == RhinoMath.UnsetValue || value <= -1e+300;
    }

    /// <summary>
    /// Builds the notes section line by line. The elevation line appears only when the offset or
    /// the scale differs from identity by more than 1e-9, and its scale part only when the scale
    /// does. Data source names are listed only for layers that were actually produced.
    /// </summary>
    private static string BuildNotes(string name, string timestamp, Version version, bool hasLocation, double latitude, double longitude, double size, bool hasTexture, bool hasBuildings, bool hasParcels, bool hasZones) {
        List<string> lines = new List<string>();
        lines.Add($"{StringTable2.EB()}{StringTable2.GetText327()}{StringTable2.EC()}{name}{StringTable2.fW()}{timestamp}{StringTable2.fw()}{version.ToString(3)}");
        if (hasLocation) lines.Add($"{StringTable2.fX()}{latitude.ToString(StringTable2.GetText016())}{StringTable2.GetText017()}{longitude.ToString(StringTable2.GetText016())}{StringTable2.fx()}{size.ToString(StringTable2.eC())}{StringTable2.GetText347()}");
        if (Math.Abs(elevationOffset) > 1e-9 || Math.Abs(elevationScale - 1.0) > 1e-9) {
            string scaleText = !(Math.Abs(elevationScale - 1.0) > 1e-9) ? StringTable2.GetText006() : $"{StringTable2.fY()}{elevationScale.ToString(StringTable2.FS())}{StringTable2.fy()}";
            lines.Add($"{StringTable2.fZ()}{elevationOffset.ToString(StringTable2.FS())}{StringTable2.GetText347()}{scaleText}{StringTable2.fz()}");
        }
        lines.Add(StringTable2.GA());
        lines.Add(hasBuildings ? StringTable2.Ga() : StringTable2.GB());
        List<string> sources = new List<string>();
        if (hasTexture) sources.Add(StringTable2.fJ());
        if (hasParcels) sources.Add(StringTable2.Gb());
        if (hasZones) sources.Add(StringTable2.GC());
        if (sources.Count > 0) lines.Add(string.Join(StringTable2.eY(), sources) + StringTable2.Gc());
        lines.Add(StringTable2.GD());
        return string.Join(StringTable2.GetText362(), lines);
    }

    /// <summary>
    /// Finds the start marker and the first end marker after it. When both are present, that span,
    /// the end marker and any newlines right after it are removed. Trailing newlines are trimmed,
    /// then the new block and the end marker are appended after a separator. Without a start and
    /// end pair, the existing notes stay and the block is appended.
    /// </summary>
    private static string MergeNotes(string existing, string block) {
        string startMarker = StringTable2.Gd();
        string endMarker = StringTable2.GE();
        string notes = existing ?? StringTable2.GetText006();
        int start = notes.IndexOf(startMarker, StringComparison.Ordinal);
        if (start >= 0) {
            int end = notes.IndexOf(endMarker, start, StringComparison.Ordinal);
            if (end >= 0) {
                int after = end + endMarker.Length;
                while (after < notes.Length && (notes[after] == '\r' || notes[after] == '\n')) after++;
                notes = notes.Remove(start, after - start);
            }
        }
        notes = notes.TrimEnd('\r', '\n');
        return (notes.Length > 0 ? notes + StringTable2.Ge() : StringTable2.GetText006()) + block + StringTable2.GetText362() + endMarker;
    }

    /// <summary>
    /// Shrinks each face's surface down to its trimmed area. Returns the shrunk copy only when at
    /// least one face shrank and the copy is valid. Otherwise the same instance is returned, which
    /// AddAreaBrep detects by reference.
    /// </summary>
    private static Brep ShrinkFaces(Brep brep) {
        try {
            Brep copy = brep.DuplicateBrep();
            bool shrunk = false;
            foreach (BrepFace face in copy.Faces) {
                if (face.ShrinkFace(BrepFace.ShrinkDisableSide.ShrinkAllSides)) shrunk = true;
            }
            return shrunk && copy.IsValid ? copy : brep;
        } catch (Exception ex) {
            Log(StringTable2.GF() + ex.Message);
            return brep;
        }
    }

    /// <summary>
    /// Collects objects on the direct child layers of the generated parent layer. Layers nested
    /// deeper are not searched.
    /// </summary>
    private static List<Guid> GetGeneratedObjectIds(RhinoDoc doc) {
        List<Guid> ids = new List<Guid>();
        int parentIndex = doc.Layers.FindByFullPath(StringTable2.GetText327(), -1);
        if (parentIndex < 0) return ids;
        Guid parentId = doc.Layers[parentIndex].Id;
        foreach (Layer layer in doc.Layers) {
            if (layer.IsDeleted || layer.ParentLayerId != parentId) continue;
            RhinoObject[] objects = doc.Objects.FindByLayer(layer);
            if (objects != null) ids.AddRange(objects.Select(o => o.Id));
        }
        return ids;
    }

    internal static void SetModelVisibility(RhinoDoc doc, bool visible) {
        foreach (Guid id in GetGeneratedObjectIds(doc)) {
            RhinoObject obj = doc.Objects.FindId(id);
            if (obj == null) continue;
            if (visible) doc.Objects.Show(obj, true);
            else doc.Objects.Hide(obj, true);
        }
    }

    /// <summary>
    /// Deletes all generated objects, then removes groups with the generated name prefix that are
    /// left empty. Errors while cleaning groups are logged and the delete count is still returned.
    /// </summary>
    private static int RemoveGeneratedObjects(RhinoDoc doc) {
        List<Guid> ids = GetGeneratedObjectIds(doc);
        int removed = ids.Count > 0 ? doc.Objects.Delete(ids, true) : 0;
        try {
            for (int i = doc.Groups.Count - 1; i >= 0; i--) {
                string groupName = doc.Groups.GroupName(i);
                if (groupName != null && groupName.StartsWith(StringTable2.EZ())) {
                    RhinoObject[] members = doc.Groups.GroupMembers(i);
                    if (members == null || members.Length == 0) doc.Groups.Delete(i);
                }
            }
        } catch (Exception ex) {
            Log(StringTable2.Gf() + ex.Message);
        }
        return removed;
    }

    /// <summary>
    /// Switches the active viewport to the display mode named StringTable2.GG unless it already
    /// shows that mode or StringTable2.Gg. Nothing happens when there is no active view or the mode
    /// is not installed.
    /// </summary>
    public static void ApplyPreferredDisplayMode(RhinoDoc doc) {
        try {
            RhinoViewport viewport = doc.Views.ActiveView?.ActiveViewport;
            if (viewport == null) return;
            string current = viewport.DisplayMode?.EnglishName;
            if (current == StringTable2.GG() || current == StringTable2.Gg()) return;
            DisplayModeDescription mode = DisplayModeDescription.GetDisplayModes().FirstOrDefault(m => m.EnglishName == StringTable2.GG());
            if (mode != null) viewport.DisplayMode = mode;
        } catch (Exception ex) {
            Log(StringTable2.GH() + ex.Message);
        }
    }

    /// <summary>
    /// Last-resort adding of one face, tried in order. First the face as is. If that fails and the
    /// face has no outer loop, it is split at its loops and the parts are added. Otherwise a
    /// repaired copy is tried, and finally a render mesh. A successful mesh fallback records the
    /// layer so the summary reports it. Returns the first added id or Guid.Empty.
    /// </summary>
    private static Guid AddFaceWithFallbacks(RhinoDoc doc, Brep brep, (string Name, string Layer, Color Color) area, int groupIndex, string label) {
        Guid id = AddToLayer(doc, brep, area.Layer, area.Color, groupIndex);
        if (id != Guid.Empty) return id;
        List<Brep> parts = SplitAtInnerLoops(brep);
        if (parts != null) {
            Guid first = Guid.Empty;
            foreach (Brep part in parts) {
                Guid partId = AddToLayer(doc, part, area.Layer, area.Color, groupIndex);
                // The first non-empty id is kept, so a failed first part does not hide later
                // successes.
                if (first == Guid.Empty) first = partId;
            }
            Log($"{StringTable2.Gh()}{area.Name}{StringTable2.FJ()}{label}{StringTable2.GI()}{parts.Count}{StringTable2.Gi()}");
            return first;
        }
        Brep copy = brep.DuplicateBrep();
        bool valid = copy.IsValidWithLog(out string validationLog);
        double originalArea = AreaMassProperties.Compute(brep)?.Area ?? 0;
        // Repair is tried only on an invalid copy. The log line records the validation text with
        // newlines turned into bars, and the area before and after.
        bool repaired = !valid && copy.Repair(Tolerance);
        if (!valid) Log($"{StringTable2.Gh()}{area.Name}{StringTable2.FJ()}{label}{StringTable2.GJ()}{(validationLog ?? StringTable2.GetText006()).Replace('\n', '|')}{StringTable2.Gj()}{originalArea.ToString(StringTable2.GetText353())}{StringTable2.GK()}{(AreaMassProperties.Compute(copy)?.Area ?? 0).ToString(StringTable2.GetText353())}");
        id = AddToLayer(doc, copy, area.Layer, area.Color, groupIndex);
        if (id != Guid.Empty) {
            Log($"{StringTable2.Gh()}{area.Name}{StringTable2.FJ()}{label}{StringTable2.Gk()}{valid}{StringTable2.GL()}{repaired}{StringTable2.ec()}");
            return id;
        }
        Mesh[] meshes = Mesh.CreateFromBrep(brep, MeshingParameters.QualityRenderMesh);
        if (meshes == null || meshes.Length == 0) return Guid.Empty;
        Mesh mesh = new Mesh();
        foreach (Mesh part in meshes) mesh.Append(part);
        mesh.Normals.ComputeNormals();
        mesh.Compact();
        id = AddToLayer(doc, mesh, area.Layer, area.Color, groupIndex);
        if (id != Guid.Empty) meshFallbackLayers.Add(area.Layer);
        Log($"{StringTable2.Gh()}{area.Name}{StringTable2.FJ()}{label}{StringTable2.Gl()}{mesh.Faces.Count}{StringTable2.GM()}{valid}{StringTable2.GL()}{repaired}{StringTable2.Gm()}{id != Guid.Empty}{StringTable2.ec()}");
        return id;
    }

    /// <summary>
    /// Handles faces that have loops but none marked as outer. The loops are pulled onto the
    /// untrimmed surface and used to split it. Faces under 0.5 in area, invalid, or reaching
    /// outside the loops' plan box are discarded. Returns null when the face does not qualify,
    /// otherwise the kept parts, possibly none.
    /// </summary>
    private static List<Brep> SplitAtInnerLoops(Brep brep) {
        if (brep.Loops.Count == 0 || brep.Loops.Any(l => l.LoopType == BrepLoopType.Outer)) return null;
        List<Brep> parts = new List<Brep>();
        try {
            BoundingBox box = BoundingBox.Empty;
            List<Curve> loopCurves = new List<Curve>();
            foreach (BrepLoop loop in brep.Loops) {
                Curve loopCurve = loop.To3dCurve();
                if (loopCurve == null) continue;
                loopCurves.Add(loopCurve);
                box.Union(loopCurve.GetBoundingBox(true));
            }
            if (loopCurves.Count == 0 || !box.IsValid) return parts;
            // The box grows 0.5 in plan and 1e6 vertically, so only the plan position limits which
            // split faces are kept.
            box.Inflate(0.5, 0.5, 1e+06);
            Brep surfaceBrep = brep.Faces[0].UnderlyingSurface().ToBrep();
            List<Curve> pulled = new List<Curve>();
            foreach (Curve joined in Curve.JoinCurves(loopCurves, 0.05)) pulled.AddRange(joined.PullToBrepFace(surfaceBrep.Faces[0], 0.05) ?? new Curve[0]);
            if (pulled.Count == 0) return parts;
            Brep split = surfaceBrep.Faces[0].Split(pulled, 0.05);
            if (split == null) return parts;
            for (int i = 0; i < split.Faces.Count; i++) {
                Brep face = split.Faces[i].DuplicateFace(false);
                BoundingBox faceBox = face.GetBoundingBox(true);
                if ((AreaMassProperties.Compute(face)?.Area ?? 0) < 0.5 || !face.IsValid) continue;
                if (faceBox.Min.X < box.Min.X || faceBox.Min.Y < box.Min.Y || faceBox.Max.X > box.Max.X || faceBox.Max.Y > box.Max.Y) continue;
                parts.Add(face);
            }
        } catch (Exception ex) {
            Log(StringTable2.GN() + ex.Message);
        }
        return parts;
    }

    /// <summary>
    /// Adds geometry on the generated sublayer of that name, creating it if needed, and joins the
    /// group unless the index is negative. A failed add returns Guid.Empty.
    /// </summary>
    private static Guid AddToLayer(RhinoDoc doc, GeometryBase geometry, string layerName, Color color, int groupIndex) {
        ObjectAttributes attributes = new ObjectAttributes { LayerIndex = FindOrCreateLayer(doc, layerName, color) };
        if (groupIndex >= 0) attributes.AddToGroup(groupIndex);
        return doc.Objects.Add(geometry, attributes);
    }

    /// <summary>
    /// Adds one area brep and returns how many objects were created. Faces whose untrimmed surface
    /// is more than five times the brep's size are added on their own first, and the rest recurses.
    /// Then the shrunk brep is tried, the unshrunk one, single-face fallbacks, and finally each
    /// face on its own. The texture mapping is applied to every object that was added.
    /// </summary>
    private static int AddAreaBrep(RhinoDoc doc, Brep brep, (string Name, string Layer, Color Color) area, int groupIndex, Rhino.Render.TextureMapping mapping) {
        if (brep.Faces.Count > 1) {
            List<int> oversized = FindOversizedFaces(brep);
            if (oversized.Count > 0) {
                Log($"{StringTable2.Gh()}{area.Name}{StringTable2.FJ()}{oversized.Count}{StringTable2.Gn()}{brep.Faces.Count}{StringTable2.GO()}");
                int added = 0;
                foreach (int faceIndex in oversized) added += AddAreaBrep(doc, brep.Faces[faceIndex].DuplicateFace(false), area, groupIndex, mapping);
                Brep rest = brep.DuplicateBrep();
                // oversized holds ascending indices, so removing from the end keeps the remaining
                // indices valid.
                for (int i = oversized.Count - 1; i >= 0; i--) rest.Faces.RemoveAt(oversized[i]);
                if (rest.Faces.Count <= 0) return added;
                return added + AddAreaBrep(doc, rest, area, groupIndex, mapping);
            }
        }
        Brep shrunk = ShrinkFaces(brep);
        Guid id = AddToLayer(doc, shrunk, area.Layer, area.Color, groupIndex);
        // Retrying with the original makes sense only when ShrinkFaces returned a different copy.
        if (id == Guid.Empty && !ReferenceEquals(shrunk, brep)) id = AddToLayer(doc, brep, area.Layer, area.Color, groupIndex);
        if (id == Guid.Empty && brep.Faces.Count == 1) id = AddFaceWithFallbacks(doc, brep, area, groupIndex, StringTable2.Go());
        if (id != Guid.Empty) {
            ApplyTextureMapping(doc, id, mapping);
            return 1;
        }
        Log($"{StringTable2.Gh()}{area.Name}{StringTable2.GP()}{brep.Faces.Count}{StringTable2.Gp()}");
        int count = 0;
        for (int i = 0; i < brep.Faces.Count; i++) {
            Guid faceId = AddFaceWithFallbacks(doc, brep.Faces[i].DuplicateFace(false), area, groupIndex, $"{StringTable2.GQ()}{i}");
            if (faceId == Guid.Empty) Log($"{StringTable2.Gh()}{area.Name}{StringTable2.Gq()}{i}{StringTable2.GR()}");
            else {
                ApplyTextureMapping(doc, faceId, mapping);
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Returns indexes of faces whose untrimmed surface box diagonal is more than five times the
    /// brep's diagonal. Example: a brep diagonal of 100 flags a face whose surface spans 600. Breps
    /// with a diagonal of 0.01 or less return nothing.
    /// </summary>
    private static List<int> FindOversizedFaces(Brep brep) {
        List<int> oversized = new List<int>();
        BoundingBox box = brep.GetBoundingBox(true);
        if (!box.IsValid) return oversized;
        double diagonal = box.Diagonal.Length;
        if (!(diagonal > 0.01)) return oversized;
        for (int i = 0; i < brep.Faces.Count; i++) {
            BoundingBox faceBox = brep.Faces[i].DuplicateSurface()?.GetBoundingBox(true) ?? BoundingBox.Unset;
            if (faceBox.IsValid && faceBox.Diagonal.Length > diagonal * 5.0) oversized.Add(i);
        }
        return oversized;
    }

    /// <summary>
    /// Sets the mapping on channel 1 and commits only when setting it succeeded. A null mapping
    /// does nothing.
    /// </summary>
    private static void ApplyTextureMapping(RhinoDoc doc, Guid id, Rhino.Render.TextureMapping mapping) {
        if (mapping == null) return;
        RhinoObject obj = doc.Objects.FindId(id);
        if (obj != null && obj.SetTextureMapping(1, mapping, Transform.Identity) > 0) obj.CommitChanges();
    }

    /// <summary>
    /// Plane mapping on world XY whose extents are the texture bounds scaled to model units,
    /// matching the scaled objects it is applied to. The Z interval 0 to 1 is fixed.
    /// </summary>
    private static Rhino.Render.TextureMapping CreateTextureMapping(RhinoDoc doc, Interval domainU, Interval domainV) {
        double unitScale = RhinoMath.UnitScale(UnitSystem.Meters, doc.ModelUnitSystem);
        return Rhino.Render.TextureMapping.CreatePlaneMapping(Plane.WorldXY, new Interval(domainU.T0 * unitScale, domainU.T1 * unitScale), new Interval(domainV.T0 * unitScale, domainV.T1 * unitScale), new Interval(0, 1));
    }

    /// <summary>
    /// Maps a 0 to 1 value through three stops: green at 0, tan at 0.55 and white at 1.
    /// </summary>
    internal static Color ColorForElevation(double value) { return InterpolateColor(value, ElevationStops); }

    /// <summary>
    /// Clamps the value, finds the first segment whose end is at or above it (the last segment
    /// catches the rest) and blends RGB linearly with rounding. Example: 0.275 between 0 and 0.55
    /// gives t 0.5 and color (144, 156, 94). Stops must be in ascending order. A single stop
    /// returns that stop's color.
    /// </summary>
    internal static Color InterpolateColor(double value, (double Fraction, Color Color)[] stops) {
        value = Clamp01(value);
        for (int i = 0; i < stops.Length - 1; i++) {
            if (value > stops[i + 1].Fraction && i < stops.Length - 2) continue;
            double span = stops[i + 1].Fraction - stops[i].Fraction;
            double t = span > 1e-9 ? Clamp01((value - stops[i].Fraction) / span) : 0;
            Color from = stops[i].Color, to = stops[i + 1].Color;
            return Color.FromArgb((int)Math.Round(from.R + (to.R - from.R) * t), (int)Math.Round(from.G + (to.G - from.G) * t), (int)Math.Round(from.B + (to.B - from.B) * t));
        }
        return stops[stops.Length - 1].Color;
    }

    /// <summary>
    /// NaN fails both comparisons and is returned unchanged.
    /// </summary>
    internal static double Clamp01(double value) {
        if (value < 0) return 0;
        if (value > 1) return 1;
        return value;
    }

    /// <summary>
    /// Finds the generated sublayer by full path or creates it under the parent layer, creating the
    /// parent too if missing. An existing layer keeps its color, so the color argument matters only
    /// at creation.
    /// </summary>
    private static int FindOrCreateLayer(RhinoDoc doc, string layerName, Color color) {
        int index = doc.Layers.FindByFullPath(StringTable2.Eq() + layerName, -1);
        if (index >= 0) return index;
        int parentIndex = doc.Layers.FindByFullPath(StringTable2.GetText327(), -1);
        if (parentIndex < 0) parentIndex = doc.Layers.Add(new Layer { Name = StringTable2.GetText327(), Color = Color.FromArgb(24, 24, 27) });
        return doc.Layers.Add(new Layer { Name = layerName, Color = color, ParentLayerId = doc.Layers[parentIndex].Id });
    }

    /// <summary>
    /// Resets to offset 0 and scale 1, then reads the offset and a scale from the payload. Scales
    /// of zero or less are ignored, so ToDisplayElevation never divides by zero.
    /// </summary>
    private static void ReadElevationTransform(Dictionary<string, object> data) {
        elevationOffset = 0;
        elevationScale = 1;
        if (data == null || !data.TryGetValue(StringTable2.Gr(), out object transformValue) || transformValue == null) return;
        Dictionary<string, object> transform = ApiClient.ToDictionary(transformValue);
        if (transform.TryGetValue(StringTable2.GS(), out object offsetValue) && offsetValue != null) elevationOffset = ApiClient.ToDouble(offsetValue);
        if (transform.TryGetValue(StringTable2.Gs(), out object scaleValue) && scaleValue != null) {
            double scale = ApiClient.ToDouble(scaleValue);
            if (scale > 0) elevationScale = scale;
        }
    }

    /// <summary>
    /// Formats two required correction numbers, plus an optional third, with invariant culture.
    /// Without them the StringTable2.GetText006 text is returned, which Build treats as nothing to
    /// report because its length is checked.
    /// </summary>
    private static string DescribeCorrection(Dictionary<string, object> data) {
        if (data == null || !data.TryGetValue(StringTable2.GT(), out object correctionValue) || correctionValue == null) return StringTable2.GetText006();
        Dictionary<string, object> correction = ApiClient.ToDictionary(correctionValue);
        if (!correction.TryGetValue(StringTable2.Gt(), out object first) || !correction.TryGetValue(StringTable2.GU(), out object second) || first == null || second == null) return StringTable2.GetText006();
        CultureInfo culture = CultureInfo.InvariantCulture;
        string text = string.Format(culture, StringTable2.Gu(), ApiClient.ToDouble(first), ApiClient.ToDouble(second));
        if (correction.TryGetValue(StringTable2.GV(), out object third) && third != null) text += string.Format(culture, StringTable2.Gv(), ApiClient.ToDouble(third));
        return text + StringTable2.GW();
    }

    /// <summary>
    /// Model Z to shown elevation: divide by the scale, then add the offset. Example: z 50, scale
    /// 2, offset 100 gives 125. ToModelElevation below is its inverse: (125 - 100) * 2 = 50.
    /// </summary>
    private static double ToDisplayElevation(double z) { return z / elevationScale + elevationOffset; }

    private static double ToModelElevation(double elevation) { return (elevation - elevationOffset) * elevationScale; }

    /// <summary>
    /// A real bool is used as is. Any other value is true only when its text equals
    /// StringTable2.Gw, ignoring case.
    /// </summary>
    private static bool GetBool(Dictionary<string, object> data, string key) {
        if (!data.TryGetValue(key, out object value) || value == null) return false;
        if (value is bool flag) return flag;
        return string.Equals(value.ToString(), StringTable2.Gw(), StringComparison.OrdinalIgnoreCase);
    }

    private static string GetString(Dictionary<string, object> data, string key) {
        if (!data.TryGetValue(key, out object value) || value == null) return StringTable2.GetText006();
        return value.ToString();
    }

    /// <summary>
    /// Transforms the point itself, so callers pass unscaled positions. Blank text or an invalid
    /// point adds nothing and returns Guid.Empty, which callers leave out of their label counts.
    /// </summary>
    private static Guid AddTextDot(RhinoDoc doc, string text, Point3d point, string layerName, Color color, int groupIndex, Transform transform) {
        if (string.IsNullOrWhiteSpace(text) || !point.IsValid) return Guid.Empty;
        point.Transform(transform);
        ObjectAttributes attributes = new ObjectAttributes { LayerIndex = FindOrCreateLayer(doc, layerName, color), Name = text };
        if (groupIndex >= 0) attributes.AddToGroup(groupIndex);
        return doc.Objects.AddTextDot(new TextDot(text, point), attributes);
    }

    /// <summary>
    /// Hides a label layer holding more than CrowdedLabelCount dots. A layer that is already hidden
    /// still returns true, so it appears in the summary. A missing layer or an error returns false.
    /// </summary>
    private static bool HideLayerIfCrowded(RhinoDoc doc, string layerName, int count) {
        if (count <= CrowdedLabelCount) return false;
        try {
            int index = doc.Layers.FindByFullPath(StringTable2.Eq() + layerName, -1);
            if (index < 0) return false;
            Layer layer = doc.Layers[index];
            if (!layer.IsVisible) return true;
            layer.IsVisible = false;
            return doc.Layers.Modify(layer, index, true);
        } catch (Exception ex) {
            Log(StringTable2.GX() + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Example with offset 0 and scale 1: minZ 12.3 and interval 5 start at 15, step 5. With scale
    /// 2 and offset 100, minZ 50 is display 125, start model 50, step 10. The 1e-9 keeps an exact
    /// multiple from being pushed up a level by rounding error.
    /// </summary>
    private static (double Start, double DisplayStart, double Step) GetContourStart(double minZ, double interval) {
        double displayStart = Math.Ceiling(ToDisplayElevation(minZ) / interval - 1e-9) * interval;
        return (ToModelElevation(displayStart), displayStart, interval * elevationScale);
    }

    /// <summary>
    /// Major levels are every fifth multiple of the interval, counted from zero. Example: interval
    /// 2 makes 10 major (index 5) and 12 minor (index 6). Math.Abs covers negative remainders below
    /// zero.
    /// </summary>
    private static bool IsMajorContour(double elevation, double interval) { return Math.Abs(Math.Round(elevation / interval) % 5.0) < 0.5; }

    private static string FormatElevation(double elevation) { return elevation.ToString(StringTable2.GetText348(), CultureInfo.InvariantCulture) + StringTable2.dW(); }

    /// <summary>
    /// Builds one mesh per marking kind from its strips. The layer comes from the entry or the
    /// default table, and kinds with neither are skipped. The color comes from the entry, the
    /// default table, or near-white. The StringTable2.ep kind is lifted 0.12 above the terrain,
    /// others 0.05. Returns the number of strips in meshes that were added.
    /// </summary>
    private static int AddRoadMarkings(RhinoDoc doc, Dictionary<string, object> data, Func<double, double, double> heightAt, Transform transform, int groupIndex, Func<double, double, double> originalHeightAt = null) {
        if (!data.TryGetValue(StringTable2.Gx(), out object markingData) || markingData == null) return 0;
        Dictionary<string, object> markings = ApiClient.ToDictionary(markingData);
        int total = 0;
        foreach (KeyValuePair<string, object> entry in markings) {
            string kind = entry.Key;
            Dictionary<string, object> marking = ApiClient.ToDictionary(entry.Value);
            string layerName = GetString(marking, StringTable2.GY());
            if (string.IsNullOrEmpty(layerName) && !MarkingLayers.TryGetValue(kind, out layerName)) continue;
            Color color = ReadColor(marking) ?? (MarkingColors.TryGetValue(kind, out Color defaultColor) ? defaultColor : Color.FromArgb(246, 246, 246));
            double lift = kind == StringTable2.ep() ? 0.12 : 0.05;
            Mesh mesh = new Mesh();
            int strips = 0;
            foreach (Dictionary<string, object> strip in ApiClient.ToObjectArray(marking.TryGetValue(StringTable2.Gy(), out object stripData) ? stripData : null).Select(ApiClient.ToDictionary)) {
                if (AddStrip(mesh, strip, heightAt, lift, originalHeightAt)) strips++;
            }
            if (strips == 0 || mesh.Faces.Count == 0) continue;
            mesh.Normals.ComputeNormals();
            mesh.Compact();
            mesh.Transform(transform);
            ObjectAttributes attributes = new ObjectAttributes { LayerIndex = FindOrCreateLayer(doc, layerName, color), Name = layerName };
            attributes.SetUserString(StringTable2.GZ(), kind == StringTable2.ep() ? StringTable2.gA() : StringTable2.Gz());
            attributes.SetUserString(StringTable2.ga(), strips.ToString(CultureInfo.InvariantCulture));
            if (groupIndex >= 0) attributes.AddToGroup(groupIndex);
            if (doc.Objects.AddMesh(mesh, attributes) != Guid.Empty) total += strips;
        }
        return total;
    }

    /// <summary>
    /// Adds a band between a left and a right line with equal point counts of at least two. Exactly
    /// 2n heights, left then right, are used as given, shifted on rebuild either by the full
    /// terrain change or by BlendedOffset. Otherwise both lines are draped on the terrain, which
    /// requires a sampler. Returns true when at least one triangle was added.
    /// </summary>
    private static bool AddStrip(Mesh mesh, Dictionary<string, object> strip, Func<double, double, double> heightAt, double lift = 0.05, Func<double, double, double> originalHeightAt = null) {
        List<Point2d> left = ReadPoints2d(strip.TryGetValue(StringTable2.gB(), out object leftData) ? leftData : null);
        List<Point2d> right = ReadPoints2d(strip.TryGetValue(StringTable2.gb(), out object rightData) ? rightData : null);
        if (left.Count < 2 || left.Count != right.Count) return false;
        List<Point3d> leftPoints = new List<Point3d>();
        List<Point3d> rightPoints = new List<Point3d>();
        object[] heights = ApiClient.ToObjectArray(strip.TryGetValue(StringTable2.gC(), out object heightData) ? heightData : null);
        if (heights.Length == left.Count * 2) {
            bool refit = originalHeightAt != null && heightAt != null;
            bool followTerrain = GetString(strip, StringTable2.gc()) == StringTable2.gD();
            Point3d Lift(Point2d point, double z) {
                if (!refit) return new Point3d(point.X, point.Y, z);
                return new Point3d(point.X, point.Y, followTerrain ? z + heightAt(point.X, point.Y) - originalHeightAt(point.X, point.Y) : z + BlendedOffset(point.X, point.Y, z, originalHeightAt, heightAt));
            }
            for (int i = 0; i < left.Count; i++) {
                leftPoints.Add(Lift(left[i], ApiClient.ToDouble(heights[i])));
                rightPoints.Add(Lift(right[i], ApiClient.ToDouble(heights[left.Count + i])));
            }
        } else {
            if (heightAt == null) return false;
            for (int i = 0; i + 1 < left.Count; i++) {
                double length = Math.Max(left[i].DistanceTo(left[i + 1]), right[i].DistanceTo(right[i + 1]));
                // Each segment is sampled at most 1 unit apart, using the longer side. Example:
                // length 3.2 gives 4 steps at t 0, 0.25, 0.5, 0.75. The final endpoints are added
                // after the loop.
                int steps = Math.Max(1, (int)Math.Ceiling(length / 1.0));
                for (int step = 0; step < steps; step++) {
                    double t = (double)step / steps;
                    leftPoints.Add(OnTerrain(Lerp(left[i], left[i + 1], t), heightAt, lift));
                    rightPoints.Add(OnTerrain(Lerp(right[i], right[i + 1], t), heightAt, lift));
                }
            }
            leftPoints.Add(OnTerrain(left[left.Count - 1], heightAt, lift));
            rightPoints.Add(OnTerrain(right[right.Count - 1], heightAt, lift));
        }
        List<Point3d> vertices = leftPoints.Concat(rightPoints).ToList();
        // Left points occupy indices 0 to count-1 and right points count onward, offset by
        // vertices already in the shared mesh.
        int vertexOffset = mesh.Vertices.Count;
        foreach (Point3d vertex in vertices) mesh.Vertices.Add(vertex);
        int count = leftPoints.Count;
        int faceCount = 0;
        void AddTriangle(int a, int b, int c) {
            // The plan cross product orders each triangle counter-clockwise seen from above, so
            // all faces point up. Triangles under 1e-6 are skipped.
            double cross = (vertices[b].X - vertices[a].X) * (vertices[c].Y - vertices[a].Y) - (vertices[b].Y - vertices[a].Y) * (vertices[c].X - vertices[a].X);
            if (Math.Abs(cross) < 1e-06) return;
            if (cross > 0) mesh.Faces.AddFace(vertexOffset + a, vertexOffset + b, vertexOffset + c);
            else mesh.Faces.AddFace(vertexOffset + a, vertexOffset + c, vertexOffset + b);
            faceCount++;
        }
        for (int i = 0; i + 1 < count; i++) {
            AddTriangle(i, i + 1, count + i + 1);
            AddTriangle(i, count + i + 1, count + i);
        }
        return faceCount > 0;
    }

    /// <summary>
    /// Unlike ReadPath, entries with fewer than two coordinates are skipped instead of throwing,
    /// and duplicates are kept.
    /// </summary>
    private static List<Point2d> ReadPoints2d(object value) {
        List<Point2d> points = new List<Point2d>();
        foreach (object item in ApiClient.ToObjectArray(value)) {
            object[] coordinates = ApiClient.ToObjectArray(item);
            if (coordinates.Length >= 2) points.Add(new Point2d(ApiClient.ToDouble(coordinates[0]), ApiClient.ToDouble(coordinates[1])));
        }
        return points;
    }

    private static Point2d Lerp(Point2d from, Point2d to, double t) { return new Point2d(from.X + (to.X - from.X) * t, from.Y + (to.Y - from.Y) * t); }

    /// <summary>
    /// Requires a non-null sampler. The lift is added to the sampled terrain height.
    /// </summary>
    private static Point3d OnTerrain(Point2d point, Func<double, double, double> heightAt, double lift) { return new Point3d(point.X, point.Y, heightAt(point.X, point.Y) + lift); }

    /// <summary>
    /// Drapes a closed polygon at the given lift, sampled at most spacing apart, and removes short
    /// segments. A null sampler, fewer than three points, or a result that is not closed gives
    /// null, so callers can fall back.
    /// </summary>
    private static Curve DrapePolygon(List<Point2d> points, Func<double, double, double> heightAt, double lift, double spacing = 2.0) {
        if (heightAt == null || points.Count < 3) return null;
        List<Point2d> ring = new List<Point2d>(points);
        if (ring[0].DistanceTo(ring[ring.Count - 1]) > Tolerance) ring.Add(ring[0]);
        Polyline polyline = new Polyline();
        for (int i = 0; i + 1 < ring.Count; i++) {
            int steps = Math.Max(1, (int)Math.Ceiling(ring[i].DistanceTo(ring[i + 1]) / spacing));
            for (int step = 0; step < steps; step++) polyline.Add(OnTerrain(Lerp(ring[i], ring[i + 1], (double)step / steps), heightAt, lift));
        }
        if (polyline.Count < 3) return null;
        polyline.Add(polyline[0]);
        polyline.DeleteShortSegments(Tolerance);
        if (polyline.Count < 4 || !polyline.IsClosed) return null;
        return new PolylineCurve(polyline);
    }

    /// <summary>
    /// Moves a building by the median terrain change over its outline. Samples are the vertices,
    /// edge midpoints and vertex mean, 2n + 1 in total, so the middle index is the exact median.
    /// below is raised so the mass reaches 0.3 under the lowest new terrain sample, capped at 40.
    /// Example: base 100, change +1.5, lowest 99 gives base 101.5 and below 2.8. A new dictionary
    /// is returned and the input is left unchanged.
    /// </summary>
    private static Dictionary<string, object> RefitBuildingBase(Dictionary<string, object> buildingInfo, Func<double, double, double> originalHeightAt, Func<double, double, double> heightAt) {
        try {
            List<Point2d> outline = ReadPoints2d(buildingInfo[StringTable2.fO()]);
            if (outline.Count < 3) return buildingInfo;
            List<Point2d> samples = new List<Point2d>(outline);
            for (int i = 0; i < outline.Count; i++) samples.Add(Lerp(outline[i], outline[(i + 1) % outline.Count], 0.5));
            samples.Add(new Point2d(outline.Average(p => p.X), outline.Average(p => p.Y)));
            List<double> currentHeights = samples.Select(p => heightAt(p.X, p.Y)).ToList();
            List<double> changes = samples.Select((p, i) => currentHeights[i] - originalHeightAt(p.X, p.Y)).OrderBy(d => d).ToList();
            double medianChange = changes[changes.Count / 2];
            double baseElevation = ApiClient.ToDouble(buildingInfo[StringTable2.eE()]) + medianChange;
            double below = buildingInfo.TryGetValue(StringTable2.fn(), out object belowValue) && belowValue != null ? ApiClient.ToDouble(belowValue) : 0.0;
            below = Math.Min(40, Math.Max(below, baseElevation - currentHeights.Min() + 0.3));
            return new Dictionary<string, object>(buildingInfo) { [StringTable2.eE()] = baseElevation, [StringTable2.fn()] = below };
        }
        catch (Exception ex) { Log(StringTable2.gd() + ex.Message); return buildingInfo; }
    }

    /// <summary>
    /// Adds each bridge's deck mesh, an optional surface mesh and its piers. On rebuild, deck and
    /// surface are fitted using the StringTable2.gf mode. The surface takes the terrain material
    /// and mapping when textured, otherwise a fixed deck color. A deck that fails to load or add
    /// skips that bridge's surface and piers. Returns decks added and piers that produced at least
    /// one solid.
    /// </summary>
    private static (int Decks, int Piers) AddBridges(RhinoDoc doc, Dictionary<string, object> data, Func<double, double, double> heightAt, Transform transform, int groupIndex, int materialIndex, Rhino.Render.TextureMapping mapping, Func<double, double, double> originalHeightAt = null) {
        if (!data.TryGetValue(StringTable2.gE(), out object bridgeData) || bridgeData == null) return (0, 0);
        int decks = 0;
        int piers = 0;
        foreach (Dictionary<string, object> bridge in ApiClient.ToObjectArray(bridgeData).Select(ApiClient.ToDictionary)) {
            Mesh deck = ReadMesh(bridge.TryGetValue(StringTable2.ge(), out object deckData) ? deckData : null);
            if (deck == null) continue;
            string bridgeName = GetString(bridge, StringTable2.gF());
            if (originalHeightAt != null && heightAt != null) FitMeshToTerrain(deck, StringTable2.gf(), originalHeightAt, heightAt);
            deck.Transform(transform);
            ObjectAttributes deckAttributes = CreateBridgeAttributes(doc, bridge, StringTable2.gG(), StructureColor, bridgeName, groupIndex);
            if (doc.Objects.AddMesh(deck, deckAttributes) == Guid.Empty) continue;
            decks++;
            Mesh surfaceMesh = ReadMesh(bridge.TryGetValue(StringTable2.gg(), out object surfaceData) ? surfaceData : null);
            if (surfaceMesh != null) {
                if (originalHeightAt != null && heightAt != null) FitMeshToTerrain(surfaceMesh, StringTable2.gf(), originalHeightAt, heightAt);
                surfaceMesh.Transform(transform);
                string surfaceName = GetString(bridge, StringTable2.gH());
                ObjectAttributes surfaceAttributes = CreateBridgeAttributes(doc, bridge, StringTable2.gG(), StructureColor, surfaceName.Length > 0 ? surfaceName : bridgeName, groupIndex);
                surfaceAttributes.SetUserString(StringTable2.GetText329(), StringTable2.gh());
                if (mapping != null && materialIndex >= 0) {
                    surfaceAttributes.MaterialSource = ObjectMaterialSource.MaterialFromObject;
                    surfaceAttributes.MaterialIndex = materialIndex;
                } else {
                    surfaceAttributes.ColorSource = ObjectColorSource.ColorFromObject;
                    surfaceAttributes.ObjectColor = DeckColor;
                }
                Guid surfaceId = doc.Objects.AddMesh(surfaceMesh, surfaceAttributes);
                if (surfaceId != Guid.Empty) ApplyTextureMapping(doc, surfaceId, mapping);
            }
            foreach (Dictionary<string, object> pier in ApiClient.ToObjectArray(bridge.TryGetValue(StringTable2.gI(), out object pierData) ? pierData : null).Select(ApiClient.ToDictionary)) {
                if (AddPiers(doc, pier, heightAt, transform, groupIndex, StringTable2.gi(), StringTable2.gi(), RailingColor, originalHeightAt)) piers++;
            }
        }
        return (decks, piers);
    }

    /// <summary>
    /// Tags bridge objects with a type user string and copies four known bridge fields as user
    /// strings when they are not empty.
    /// </summary>
    private static ObjectAttributes CreateBridgeAttributes(RhinoDoc doc, Dictionary<string, object> bridge, string layerName, Color color, string name, int groupIndex) {
        ObjectAttributes attributes = new ObjectAttributes { LayerIndex = FindOrCreateLayer(doc, layerName, color), Name = name };
        attributes.SetUserString(StringTable2.GZ(), StringTable2.gJ());
        foreach (string key in new[] { StringTable2.gj(), StringTable2.gK(), StringTable2.gk(), StringTable2.gL() }) {
            string value = GetString(bridge, key);
            if (value.Length > 0) attributes.SetUserString(key, value);
        }
        if (groupIndex >= 0) attributes.AddToGroup(groupIndex);
        return attributes;
    }

    /// <summary>
    /// Reads a mesh from vertex triples and face index lists. Any vertex with fewer than three
    /// coordinates rejects the whole mesh. Faces with fewer than three indices or out-of-range
    /// indices are skipped, and four or more indices make a quad from the first four. Returns null
    /// when no faces remain or the mesh is invalid.
    /// </summary>
    private static Mesh ReadMesh(object value) {
        if (value == null) return null;
        Dictionary<string, object> meshData = ApiClient.ToDictionary(value);
        object[] vertices = ApiClient.ToObjectArray(meshData.TryGetValue(StringTable2.gl(), out object vertexData) ? vertexData : null);
        object[] faces = ApiClient.ToObjectArray(meshData.TryGetValue(StringTable2.gM(), out object faceData) ? faceData : null);
        if (vertices.Length < 3 || faces.Length == 0) return null;
        Mesh mesh = new Mesh();
        foreach (object vertex in vertices) {
            object[] coordinates = ApiClient.ToObjectArray(vertex);
            if (coordinates.Length < 3) return null;
            mesh.Vertices.Add(ApiClient.ToDouble(coordinates[0]), ApiClient.ToDouble(coordinates[1]), ApiClient.ToDouble(coordinates[2]));
        }
        int vertexCount = mesh.Vertices.Count;
        foreach (object face in faces) {
            int[] indices = ApiClient.ToObjectArray(face).Select(i => (int)ApiClient.ToDouble(i)).ToArray();
            if (indices.Length < 3) continue;
            if (indices.Any(i => i < 0 || i >= vertexCount)) continue;
            if (indices.Length >= 4) mesh.Faces.AddFace(indices[0], indices[1], indices[2], indices[3]);
            else mesh.Faces.AddFace(indices[0], indices[1], indices[2]);
        }
        if (mesh.Faces.Count == 0) return null;
        mesh.Normals.ComputeNormals();
        mesh.Compact();
        if (!mesh.IsValid) return null;
        return mesh;
    }

    /// <summary>
    /// Adds every solid from CreatePiers on the given layer, scaled to model units. Returns true
    /// when at least one was added.
    /// </summary>
    private static bool AddPiers(RhinoDoc doc, Dictionary<string, object> pier, Func<double, double, double> heightAt, Transform transform, int groupIndex, string layerName, string name, Color color, Func<double, double, double> originalHeightAt = null) {
        bool added = false;
        foreach (Brep brep in CreatePiers(pier, heightAt, originalHeightAt)) {
            brep.Transform(transform);
            ObjectAttributes attributes = new ObjectAttributes { LayerIndex = FindOrCreateLayer(doc, layerName, color), Name = name };
            if (groupIndex >= 0) attributes.AddToGroup(groupIndex);
            if (doc.Objects.AddBrep(brep, attributes) != Guid.Empty) added = true;
        }
        return added;
    }

    /// <summary>
    /// Builds a pier column, optionally with a cap box on top. On rebuild the top is shifted by
    /// BlendedOffset. With a sampler the bottom goes 1 below the lowest terrain point under the
    /// footprint corners. The column is a capsule when the shape field matches StringTable2.gR,
    /// falling back to a box. A missing key throws, is logged, and returns whatever was built
    /// before.
    /// </summary>
    private static List<Brep> CreatePiers(Dictionary<string, object> pier, Func<double, double, double> heightAt, Func<double, double, double> originalHeightAt = null) {
        List<Brep> result = new List<Brep>();
        try {
            double x = ApiClient.ToDouble(pier[StringTable2.Es()]);
            double y = ApiClient.ToDouble(pier[StringTable2.gm()]);
            double directionX = ApiClient.ToDouble(pier[StringTable2.gN()]);
            double directionY = ApiClient.ToDouble(pier[StringTable2.gn()]);
            double width = ApiClient.ToDouble(pier[StringTable2.gO()]);
            double length = ApiClient.ToDouble(pier[StringTable2.go()]);
            double top = ApiClient.ToDouble(pier[StringTable2.gg()]);
            double bottom = ApiClient.ToDouble(pier[StringTable2.gP()]);
            if (originalHeightAt != null && heightAt != null) top += BlendedOffset(x, y, top, originalHeightAt, heightAt);
            Dictionary<string, object> cap = pier.TryGetValue(StringTable2.gp(), out object capData) && capData != null ? ApiClient.ToDictionary(capData) : null;
            double capHeight = cap != null ? ApiClient.ToDouble(cap[StringTable2.gQ()]) : 0.0;
            Point2d[] footprint = RectangleCorners(x, y, directionX, directionY, width, length);
            if (heightAt != null) bottom = footprint.Min(p => heightAt(p.X, p.Y)) - 1.0;
            Brep column;
            if (GetString(pier, StringTable2.gq()) != StringTable2.gR()) column = CreateBox(footprint, bottom, top - capHeight);
            else column = CreateCapsulePrism(CapsuleOutline(x, y, directionX, directionY, width, length), bottom, top - capHeight) ?? CreateBox(footprint, bottom, top - capHeight);
            if (column == null) return result;
            result.Add(column);
            if (cap != null) {
                // The cap starts 0.01 below the column top, so the two solids overlap slightly
                // instead of just touching.
                Brep capBrep = CreateBox(RectangleCorners(x, y, directionX, directionY, ApiClient.ToDouble(cap[StringTable2.gO()]), ApiClient.ToDouble(cap[StringTable2.gr()])), top - capHeight - 0.01, top);
                if (capBrep != null) result.Add(capBrep);
            }
        } catch (Exception ex) {
            Log(StringTable2.gS() + ex.Message);
        }
        return result;
    }

    /// <summary>
    /// Capsule with its straight sides along the width axis. The radius is half the smaller
    /// dimension, at least 0.1. The two half-circle centers sit width/2 - radius either side of the
    /// center. Example: width 6, length 2 gives radius 1 and centers 2 either side. Each half runs
    /// from -90 to +90 degrees, so the two halves form one continuous loop.
    /// </summary>
    private static List<Point2d> CapsuleOutline(double x, double y, double directionX, double directionY, double width, double length) {
        double radius = Math.Max(0.1, Math.Min(length, width) / 2.0);
        double halfStraight = Math.Max(0.0, width / 2.0 - radius);
        double sideX = -directionY;
        double sideY = directionX;
        List<Point2d> points = new List<Point2d>();
        foreach (double sign in new[] { 1.0, -1.0 }) {
            double centerX = x + sideX * halfStraight * sign;
            double centerY = y + sideY * halfStraight * sign;
            for (int i = 0; i <= CapsuleSegments; i++) {
                double angle = -Math.PI / 2.0 + Math.PI * i / CapsuleSegments;
                double cos = Math.Cos(angle);
                double sin = Math.Sin(angle);
                points.Add(new Point2d(centerX + (sideX * cos + directionX * sin) * sign * radius, centerY + (sideY * cos + directionY * sin) * sign * radius));
            }
        }
        return points;
    }

    /// <summary>
    /// Closes the outline at the bottom, extrudes it to the top and caps it. The result must be a
    /// valid closed solid and is turned outward. A height of 0.1 or less gives null.
    /// </summary>
    private static Brep CreateCapsulePrism(List<Point2d> outline, double bottom, double top) {
        if (!(top - bottom > 0.1) || outline.Count < 3) return null;
        Polyline polyline = new Polyline(outline.Select(p => new Point3d(p.X, p.Y, bottom)));
        polyline.Add(polyline[0]);
        Brep prism = Surface.CreateExtrusion(new PolylineCurve(polyline), new Vector3d(0, 0, top - bottom))?.ToBrep()?.CapPlanarHoles(Tolerance);
        if (prism == null || !prism.IsValid || !prism.IsSolid) return null;
        if (prism.SolidOrientation == BrepSolidOrientation.Inward) prism.Flip();
        return prism;
    }

    /// <summary>
    /// Corners go around a rectangle centered on (x, y), with length along the direction and width
    /// across it. Example: direction (1,0), width 2, length 4 gives (-2,-1), (2,-1), (2,1), (-2,1).
    /// The sizes are exact only for a unit direction.
    /// </summary>
    private static Point2d[] RectangleCorners(double x, double y, double directionX, double directionY, double width, double length) {
        double alongX = directionX * length / 2.0;
        double alongY = directionY * length / 2.0;
        double acrossX = -directionY * width / 2.0;
        double acrossY = directionX * width / 2.0;
        return new[] {
            new Point2d(x - alongX - acrossX, y - alongY - acrossY),
            new Point2d(x + alongX - acrossX, y + alongY - acrossY),
            new Point2d(x + alongX + acrossX, y + alongY + acrossY),
            new Point2d(x - alongX + acrossX, y - alongY + acrossY)
        };
    }

    /// <summary>
    /// The four bottom corners come first, then the same four at the top, which is the eight-corner
    /// order Brep.CreateFromBox takes. Heights of 0.1 or less give null, and inward solids are
    /// flipped.
    /// </summary>
    private static Brep CreateBox(Point2d[] corners, double bottom, double top) {
        if (!(top - bottom > 0.1)) return null;
        Brep box = Brep.CreateFromBox(corners.Select(p => new Point3d(p.X, p.Y, bottom)).Concat(corners.Select(p => new Point3d(p.X, p.Y, top))).ToArray());
        if (box == null || !box.IsValid) return null;
        if (box.SolidOrientation == BrepSolidOrientation.Inward) box.Flip();
        return box;
    }

    /// <summary>
    /// Adds three feature lists. Meshes are fitted by their own mode and anchor on rebuild and
    /// carry their properties as user strings. Solids are built like piers. Polylines need at least
    /// two 3D points and are shifted along their length on rebuild. Only the mesh loop catches
    /// errors per item. Returns the counts of each kind added.
    /// </summary>
    private static (int Meshes, int Solids, int Curves) AddFeatures(RhinoDoc doc, Dictionary<string, object> data, Func<double, double, double> heightAt, Transform transform, int groupIndex, Func<double, double, double> originalHeightAt = null) {
        if (!data.TryGetValue(StringTable2.gs(), out object featureData) || featureData == null) return (0, 0, 0);
        Dictionary<string, object> features = ApiClient.ToDictionary(featureData);
        int meshCount = 0;
        int solidCount = 0;
        int curveCount = 0;
        foreach (Dictionary<string, object> item in ApiClient.ToObjectArray(features.TryGetValue(StringTable2.gT(), out object meshData) ? meshData : null).Select(ApiClient.ToDictionary)) {
            try {
                Mesh mesh = ReadMesh(item.TryGetValue(StringTable2.gt(), out object geometryData) ? geometryData : null);
                if (mesh == null) continue;
                if (originalHeightAt != null && heightAt != null) FitMeshToTerrain(mesh, GetString(item, StringTable2.gc()), originalHeightAt, heightAt, ReadAnchor(item));
                mesh.Transform(transform);
                string layerName = GetString(item, StringTable2.GY());
                ObjectAttributes attributes = new ObjectAttributes { LayerIndex = FindOrCreateLayer(doc, layerName, ReadColor(item) ?? StructureColor), Name = GetString(item, StringTable2.gF()) };
                if (item.TryGetValue(StringTable2.GetText004(), out object properties) && properties != null)
                    foreach (KeyValuePair<string, object> property in ApiClient.ToDictionary(properties))
                        attributes.SetUserString(property.Key, Convert.ToString(property.Value, CultureInfo.InvariantCulture));
                if (groupIndex >= 0) attributes.AddToGroup(groupIndex);
                if (doc.Objects.AddMesh(mesh, attributes) != Guid.Empty) meshCount++;
            } catch (Exception ex) { Log(StringTable2.gU() + ex.Message); }
        }
        foreach (Dictionary<string, object> item in ApiClient.ToObjectArray(features.TryGetValue(StringTable2.gI(), out object solidData) ? solidData : null).Select(ApiClient.ToDictionary)) {
            string layerName = GetString(item, StringTable2.GY());
            if (AddPiers(doc, item, heightAt, transform, groupIndex, layerName.Length > 0 ? layerName : StringTable2.gi(), GetString(item, StringTable2.gF()), ReadColor(item) ?? RailingColor, originalHeightAt)) solidCount++;
        }
        foreach (Dictionary<string, object> item in ApiClient.ToObjectArray(features.TryGetValue(StringTable2.Fu(), out object lineData) ? lineData : null).Select(ApiClient.ToDictionary)) {
            Polyline polyline = new Polyline();
            foreach (object pointData in ApiClient.ToObjectArray(item.TryGetValue(StringTable2.gu(), out object pointsData) ? pointsData : null)) {
                object[] coordinates = ApiClient.ToObjectArray(pointData);
                if (coordinates.Length >= 3) polyline.Add(ApiClient.ToDouble(coordinates[0]), ApiClient.ToDouble(coordinates[1]), ApiClient.ToDouble(coordinates[2]));
            }
            if (polyline.Count < 2) continue;
            if (originalHeightAt != null && heightAt != null) ShiftPolyline(polyline, originalHeightAt, heightAt);
            PolylineCurve curve = new PolylineCurve(polyline);
            curve.Transform(transform);
            ObjectAttributes attributes = new ObjectAttributes { LayerIndex = FindOrCreateLayer(doc, GetString(item, StringTable2.GY()), ReadColor(item) ?? Color.Gray), Name = GetString(item, StringTable2.gF()) };
            if (groupIndex >= 0) attributes.AddToGroup(groupIndex);
            if (doc.Objects.AddCurve(curve, attributes) != Guid.Empty) curveCount++;
        }
        return (meshCount, solidCount, curveCount);
    }

    /// <summary>
    /// Shifts a polyline by the terrain change at its ends, blended by distance along it. Example:
    /// +1 at the start and +3 at the end give +2 halfway. Changes in between are not sampled.
    /// Errors are logged and may leave the polyline partly shifted.
    /// </summary>
    private static void ShiftPolyline(Polyline polyline, Func<double, double, double> originalHeightAt, Func<double, double, double> heightAt) {
        try {
            Point3d first = polyline[0];
            Point3d last = polyline[polyline.Count - 1];
            double startShift = heightAt(first.X, first.Y) - originalHeightAt(first.X, first.Y);
            double endShift = heightAt(last.X, last.Y) - originalHeightAt(last.X, last.Y);
            double totalLength = polyline.Length;
            double travelled = 0.0;
            for (int i = 0; i < polyline.Count; i++) {
                if (i > 0) travelled += polyline[i - 1].DistanceTo(polyline[i]);
                double t = totalLength > 1e-9 ? travelled / totalLength : 0.0;
                polyline[i] = polyline[i] + new Vector3d(0, 0, startShift + (endShift - startShift) * t);
            }
        } catch (Exception ex) {
            Log(StringTable2.gV() + ex.Message);
        }
    }

    /// <summary>
    /// Weights the terrain change by how high the point sits above the original ground: full weight
    /// up to 1.5 above, none at 8 or more, linear in between. Example: 4.75 above gives weight 0.5.
    /// Points below ground get full weight.
    /// </summary>
    private static double BlendedOffset(double x, double y, double z, Func<double, double, double> originalHeightAt, Func<double, double, double> heightAt) {
        double original = originalHeightAt(x, y);
        double weight = Math.Max(0.0, Math.Min(1.0, (8.0 - (z - original)) / 6.5));
        if (weight <= 0.0) return 0.0;
        return (heightAt(x, y) - original) * weight;
    }

    /// <summary>
    /// Adjusts a mesh to edited terrain using one of three modes. The StringTable2.gv mode
    /// translates the whole mesh by the change at the anchor or lowest vertex. The StringTable2.gD
    /// mode moves each vertex by the full change under it. Any other mode moves each vertex by
    /// BlendedOffset. Changes of 0.001 or less are ignored, and errors are logged.
    /// </summary>
    private static void FitMeshToTerrain(Mesh mesh, string mode, Func<double, double, double> originalHeightAt, Func<double, double, double> heightAt, Point2d? anchor = null) {
        try {
            if (mode == StringTable2.gv()) {
                // First throws on a mesh without vertices, and the catch below turns that into a
                // log line.
                Point3d lowest = mesh.Vertices.Select(v => (Point3d)v).OrderBy(p => p.Z).First();
                Point2d reference = anchor ?? new Point2d(lowest.X, lowest.Y);
                double shift = heightAt(reference.X, reference.Y) - originalHeightAt(reference.X, reference.Y);
                if (Math.Abs(shift) > 0.001) mesh.Translate(0, 0, shift);
                return;
            }
            if (mode == StringTable2.gD()) {
                for (int i = 0; i < mesh.Vertices.Count; i++) {
                    Point3f vertex = mesh.Vertices[i];
                    double shift = heightAt(vertex.X, vertex.Y) - originalHeightAt(vertex.X, vertex.Y);
                    if (Math.Abs(shift) > 0.001) mesh.Vertices.SetVertex(i, vertex.X, vertex.Y, vertex.Z + shift);
                }
                mesh.Normals.ComputeNormals();
                return;
            }
            for (int i = 0; i < mesh.Vertices.Count; i++) {
                Point3f vertex = mesh.Vertices[i];
                double shift = BlendedOffset(vertex.X, vertex.Y, vertex.Z, originalHeightAt, heightAt);
                if (Math.Abs(shift) > 0.001) mesh.Vertices.SetVertex(i, vertex.X, vertex.Y, vertex.Z + shift);
            }
            mesh.Normals.ComputeNormals();
        }
        catch (Exception ex) { Log(StringTable2.gV() + ex.Message); }
    }

    /// <summary>
    /// Reads an optional plan anchor. Missing, null or short values give null, so the lowest vertex
    /// is used instead.
    /// </summary>
    private static Point2d? ReadAnchor(Dictionary<string, object> data) {
        if (data == null || !data.TryGetValue(StringTable2.gW(), out object value) || value == null) return null;
        object[] coordinates = ApiClient.ToObjectArray(value);
        return coordinates.Length < 2 ? null : new Point2d(ApiClient.ToDouble(coordinates[0]), ApiClient.ToDouble(coordinates[1]));
    }

    /// <summary>
    /// Reads an RGB triple, with each component rounded and clamped to 0 to 255. Fewer than three
    /// components give null, so callers use their default color.
    /// </summary>
    private static Color? ReadColor(Dictionary<string, object> data) {
        if (data == null || !data.TryGetValue(StringTable2.gw(), out object value) || value == null) return null;
        object[] components = ApiClient.ToObjectArray(value);
        return components.Length < 3 ? null : Color.FromArgb(ToByteColorComponent(components[0]), ToByteColorComponent(components[1]), ToByteColorComponent(components[2]));
    }

    /// <summary>
    /// Process-wide flag read by Build. Set it with SetSolidMode before building.
    /// </summary>
    public static bool IsSolidMode() { return solidMode; }

    public static void SetSolidMode(bool value) { solidMode = value; }

    /// <summary>
    /// The base is 8 percent of the relief, kept between 2 and 20. Examples: height 50 gives 4,
    /// height 10 gives 2, height 400 gives 20.
    /// </summary>
    private static double BaseDepth(double height) { return Math.Max(2.0, Math.Min(20.0, Math.Max(1.0, height * 0.08))); }

    /// <summary>
    /// Builds a base under the unsplit terrain. Each naked edge is ruled down to a plane below the
    /// lowest point, and the projected edges must join into one closed outline that becomes the
    /// bottom. Walls plus bottom are added as base objects. Terrain, walls and bottom are also
    /// joined into one closed solid, which goes on its own layer and that layer is hidden. Any
    /// failure returns 0. Returns the number of objects added.
    /// </summary>
    private static int AddSolidBase(RhinoDoc doc, Brep terrain, Transform transform, int groupIndex) {
        try {
            BoundingBox box = terrain.GetBoundingBox(false);
            double baseZ = box.Min.Z - BaseDepth(box.Max.Z - box.Min.Z);
            Plane basePlane = new Plane(new Point3d(0, 0, baseZ), Vector3d.ZAxis);
            Curve[] edges = terrain.DuplicateNakedEdgeCurves(true, false);
            if (edges == null || edges.Length == 0) return 0;
            List<Brep> walls = new List<Brep>();
            List<Curve> projected = new List<Curve>();
            foreach (Curve edge in edges) {
                Curve flat = Curve.ProjectToPlane(edge, basePlane);
                if (flat == null) return 0;
                NurbsSurface wall = NurbsSurface.CreateRuledSurface(edge, flat);
                if (wall == null) return 0;
                walls.Add(wall.ToBrep());
                projected.Add(flat);
            }
            Curve[] outline = Curve.JoinCurves(projected, Tolerance);
            if (outline == null || outline.Length != 1 || !outline[0].IsClosed) return 0;
            Brep[] bottoms = Brep.CreatePlanarBreps(outline[0], Tolerance);
            if (bottoms == null || bottoms.Length == 0) return 0;
            int added = 0;
            // The first join works on duplicates, leaving walls and bottoms as they were for the
            // solid join below.
            Brep[] baseParts = Brep.JoinBreps(walls.Select(w => w.DuplicateBrep()).Concat(bottoms.Select(b => b.DuplicateBrep())), Tolerance);
            if (baseParts != null && baseParts.Length != 0)
                foreach (Brep part in baseParts) {
                    part.Transform(transform);
                    ObjectAttributes attributes = new ObjectAttributes { LayerIndex = FindOrCreateLayer(doc, StringTable2.gX(), BaseColor), Name = StringTable2.gX() };
                    attributes.SetUserString(StringTable2.gx(), StringTable2.gY());
                    attributes.SetUserString(StringTable2.gy(), baseZ.ToString(StringTable2.Fp(), CultureInfo.InvariantCulture));
                    if (groupIndex >= 0) attributes.AddToGroup(groupIndex);
                    if (doc.Objects.AddBrep(part, attributes) != Guid.Empty) added++;
                }
            List<Brep> solidParts = new List<Brep> { terrain.DuplicateBrep() };
            solidParts.AddRange(walls);
            solidParts.AddRange(bottoms);
            Brep[] joined = Brep.JoinBreps(solidParts, Tolerance);
            if (joined != null && joined.Length == 1 && joined[0].IsSolid) {
                Brep solid = joined[0];
                if (solid.SolidOrientation == BrepSolidOrientation.Inward) solid.Flip();
                solid.Transform(transform);
                int solidLayer = FindOrCreateLayer(doc, StringTable2.gZ(), BaseColor);
                ObjectAttributes solidAttributes = new ObjectAttributes { LayerIndex = solidLayer, Name = StringTable2.gZ() };
                solidAttributes.SetUserString(StringTable2.gx(), StringTable2.gz());
                if (groupIndex >= 0) solidAttributes.AddToGroup(groupIndex);
                if (doc.Objects.AddBrep(solid, solidAttributes) != Guid.Empty) {
                    added++;
                    Layer layer = doc.Layers[solidLayer];
                    if (layer.IsVisible) {
                        layer.IsVisible = false;
                        doc.Layers.Modify(layer, solidLayer, true);
                    }
                }
            } else {
                Log($"{StringTable2.HA()}{(joined != null ? joined.Length : 0)}{StringTable2.Ha()}");
            }
            return added;
        }
        catch (Exception ex) { Log(StringTable2.HB() + ex.Message); return 0; }
    }

    /// <summary>
    /// Diagnostic sink for every log line in this class. It does nothing until a caller assigns a
    /// handler.
    /// </summary>
    public static Action<string> Log = message => { };
    /// <summary>
    /// Each entry holds an area name, its layer and its color. The first is the default terrain
    /// area for unclassified faces. This order decides the order in which area objects are added.
    /// </summary>
    private static readonly (string Name, string Layer, Color Color)[] AreaLayers = new[] {
        (StringTable2.Ey(), StringTable2.Hb(), Color.FromArgb(121, 92, 65)),
        (StringTable2.eN(), StringTable2.HC(), Color.FromArgb(128, 128, 128)),
        (StringTable2.eO(), StringTable2.Hc(), Color.FromArgb(210, 232, 206)),
        (StringTable2.eP(), StringTable2.HD(), Color.FromArgb(122, 207, 224)),
        (StringTable2.ep(), StringTable2.Hd(), Color.FromArgb(140, 130, 120))
    };
    private static readonly Color BoundaryColor = Color.FromArgb(24, 24, 27);
    private static readonly Color MinorContourColor = Color.FromArgb(214, 0, 39);
    /// <summary>
    /// The four named areas, without the default area. Outlines are built and the terrain is split
    /// in this order.
    /// </summary>
    private static readonly string[] AreaNames = new[] { StringTable2.eN(), StringTable2.eO(), StringTable2.eP(), StringTable2.ep() };
    /// <summary>
    /// Order in which areas claim overlapping ground in ResolveOverlaps, and the first-match order
    /// used in ClassifyArea.
    /// </summary>
    private static readonly string[] AreaPriority = new[] { StringTable2.eP(), StringTable2.eN(), StringTable2.eO(), StringTable2.ep() };
    /// <summary>
    /// Layer names that needed a mesh instead of a brep. Cleared at the start of each Build and
    /// reported in its summary.
    /// </summary>
    private static readonly List<string> meshFallbackLayers = new List<string>();
    private static readonly Color FootprintColor = Color.FromArgb(225, 29, 72);
    private static readonly (double Fraction, Color Color)[] ElevationStops = new[] {
        (0.0, Color.FromArgb(92, 148, 79)), (0.55, Color.FromArgb(196, 164, 108)), (1.0, Color.FromArgb(255, 255, 255))
    };
    /// <summary>
    /// Shared with ToDisplayElevation, ToModelElevation, GetContourStart and the metadata.
    /// ReadElevationTransform keeps it positive.
    /// </summary>
    private static double elevationScale = 1.0;
    private static readonly Color LabelColor = Color.FromArgb(30, 30, 30);
    private static readonly Color MajorContourColor = Color.FromArgb(140, 0, 0);
    /// <summary>
    /// Default color per marking kind, used when a marking has no color of its own.
    /// </summary>
    private static readonly Dictionary<string, Color> MarkingColors = new Dictionary<string, Color> {
        [StringTable2.HE()] = Color.FromArgb(246, 246, 246), [StringTable2.He()] = Color.FromArgb(238, 190, 40),
        [StringTable2.HF()] = Color.FromArgb(246, 246, 246), [StringTable2.Hf()] = Color.FromArgb(40, 140, 240),
        [StringTable2.ep()] = Color.FromArgb(78, 78, 84)
    };
    /// <summary>
    /// Default layer per marking kind. A kind missing here is skipped unless the marking names its
    /// own layer.
    /// </summary>
    private static readonly Dictionary<string, string> MarkingLayers = new Dictionary<string, string> {
        [StringTable2.HE()] = StringTable2.HG(), [StringTable2.He()] = StringTable2.Hg(), [StringTable2.HF()] = StringTable2.HH(),
        [StringTable2.Hf()] = StringTable2.Hh(), [StringTable2.ep()] = StringTable2.HI()
    };
    private static readonly Color StructureColor = Color.FromArgb(170, 170, 170);
    private static readonly Color RailingColor = Color.FromArgb(140, 140, 145);
    private static readonly Color DeckColor = Color.FromArgb(90, 90, 95);
    private static readonly Color BaseColor = Color.FromArgb(96, 96, 96);

    /// <summary>
    /// One area's source shapes: paths stored with half their width, polygons, and the outlines
    /// built from them. Outlines is replaced by BuildOutlines and ResolveOverlaps.
    /// </summary>
    private sealed class ContourLayer {
        public readonly List<(Point2d[] Points, double Radius)> Paths = new List<(Point2d[] Points, double Radius)>();
        public readonly List<Point2d[]> Polygons = new List<Point2d[]>();
        public List<Curve> Outlines = new List<Curve>();

        public bool IsEmpty => Paths.Count == 0 && Polygons.Count == 0;

        /// <summary>
        /// A point is inside when it lies within the radius of any path segment or inside any
        /// polygon. Paths always have at least two points, because ReadAreaLayers drops shorter
        /// ones.
        /// </summary>
        public bool Contains(double x, double y) {
            foreach ((Point2d[] points, double radius) in Paths)
                for (int i = 0; i + 1 < points.Length; i++) if (DistanceToSegment(points[i], points[i + 1], x, y) <= radius) return true;
            return Polygons.Any(p => PointInPolygon(p, x, y));
        }
    }

    /// <summary>
    /// Rounds to the nearest integer and clamps to 0 to 255. Examples: 300.4 gives 255, and 127.5
    /// gives 128 because ties round to even.
    /// </summary>
    internal static int ToByteColorComponent(object value) { return Math.Max(0, Math.Min(255, (int)Math.Round(ApiClient.ToDouble(value)))); }
}
