// Stand-in for the CAD host's document API (RhinoCommon): the document with its object, layer,
// group, material and string tables, notes, earth anchor, views and undo records, and the host's
// application object. Only what the plug-in calls; the host's macro language is not rebuilt.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;
using Rhino.Render;

namespace Rhino
{
    public sealed class RhinoDoc
    {
        private static uint lastSerialNumber;
        private uint undoRecord;

        /// <summary>The document the host has open; Create makes the new one active.</summary>
        public static RhinoDoc ActiveDoc { get; set; }

        private RhinoDoc()
        {
            RuntimeSerialNumber = ++lastSerialNumber;
            Groups = new GroupTable(this);
            Views = new ViewTable();
        }

        public static RhinoDoc Create()
        {
            ActiveDoc = new RhinoDoc();
            return ActiveDoc;
        }

        public uint RuntimeSerialNumber { get; }
        public UnitSystem ModelUnitSystem { get; set; } = UnitSystem.Meters;
        public ObjectTable Objects { get; } = new ObjectTable();
        public LayerTable Layers { get; } = new LayerTable();
        public GroupTable Groups { get; }
        public MaterialTable Materials { get; } = new MaterialTable();
        public StringTable Strings { get; } = new StringTable();
        public ViewTable Views { get; }
        public string Notes { get; set; } = "";
        public EarthAnchorPoint EarthAnchorPoint { get; set; } = new EarthAnchorPoint();

        /// <summary>Names of the undo records opened so far, in order.</summary>
        public List<string> UndoRecords { get; } = new List<string>();

        public uint BeginUndoRecord(string description)
        {
            UndoRecords.Add(description);
            return ++undoRecord;
        }

        public bool EndUndoRecord(uint undoRecordSerialNumber) { return undoRecordSerialNumber == undoRecord; }
    }

    public static class RhinoApp
    {
        public static void WriteLine(string message) { Console.WriteLine(message); }

        /// <summary>The host's macro language is not rebuilt, so no script runs.</summary>
        public static bool RunScript(string script, bool echo) { return false; }
    }
}

namespace Rhino.DocObjects
{
    [Flags]
    public enum ObjectType : uint
    {
        None = 0, Point = 1, Curve = 4, Surface = 8, Brep = 0x10, Mesh = 0x20, TextDot = 0x2000000,
        PolysrfFilter = 0x40000000, AnyObject = 0xFFFFFFFF
    }

    public enum ObjectColorSource { ColorFromLayer, ColorFromObject }
    public enum ObjectMaterialSource { MaterialFromLayer, MaterialFromObject }

    public sealed class RhinoObject
    {
        internal RhinoObject(GeometryBase geometry, ObjectAttributes attributes)
        {
            Id = Guid.NewGuid();
            Geometry = geometry;
            Attributes = attributes ?? new ObjectAttributes();
        }

        public Guid Id { get; }
        public GeometryBase Geometry { get; internal set; }
        public ObjectAttributes Attributes { get; set; }
        public bool IsHidden { get; internal set; }
        public bool IsDeleted { get; internal set; }
        internal bool Selected;

        public ObjectType ObjectType => Geometry switch
        {
            Mesh => ObjectType.Mesh,
            Surface => ObjectType.Surface,
            Brep brep => brep.Faces.Count == 1 ? ObjectType.Surface : ObjectType.Brep,
            Curve => ObjectType.Curve,
            TextDot => ObjectType.TextDot,
            _ => ObjectType.None
        };

        /// <summary>
        /// Always reports one object selected, and it also selects hidden or deleted objects, while
        /// the host returns 0 for an object it cannot select, such as a hidden one.
        /// </summary>
        public int Select(bool on)
        {
            Selected = on;
            return 1;
        }

        /// <summary>
        /// Writes nothing back and only reports whether the object was deleted, while in the host
        /// this call commits edited attributes and geometry to the document.
        /// </summary>
        public bool CommitChanges() { return !IsDeleted; }

        /// <summary>
        /// Ignores all three arguments and stores no mapping, yet always reports success.
        /// </summary>
        public int SetTextureMapping(int channel, TextureMapping tm, Transform objectTransform) { return 1; }
    }

    public sealed class ObjectAttributes
    {
        private readonly Dictionary<string, string> userStrings = new Dictionary<string, string>();
        private readonly List<int> groups = new List<int>();

        public int LayerIndex { get; set; }
        public string Name { get; set; }
        public ObjectColorSource ColorSource { get; set; }
        public Color ObjectColor { get; set; }
        public ObjectMaterialSource MaterialSource { get; set; }
        public int MaterialIndex { get; set; } = -1;

        public bool SetUserString(string key, string value)
        {
            userStrings[key] = value;
            return true;
        }

        public string GetUserString(string key) { return userStrings.TryGetValue(key, out string value) ? value : null; }

        public void AddToGroup(int groupIndex)
        {
            if (!groups.Contains(groupIndex)) groups.Add(groupIndex);
        }

        public int[] GetGroupList() { return groups.ToArray(); }
    }

    public sealed class ObjRef
    {
        public ObjRef(RhinoObject rhinoObject) { obj = rhinoObject; }

        private readonly RhinoObject obj;

        public Guid ObjectId => obj.Id;

        public RhinoObject Object() { return obj; }
    }

    public sealed class Layer
    {
        public string Name { get; set; }
        public Color Color { get; set; }
        public Guid ParentLayerId { get; set; }
        public Guid Id { get; internal set; }
        public int Index { get; internal set; } = -1;
        public bool IsVisible { get; set; } = true;
        public bool IsDeleted { get; internal set; }
        public int RenderMaterialIndex { get; set; } = -1;
        public string FullPath { get; internal set; }
    }

    public sealed class Material
    {
        public string Name { get; set; }
        public Color DiffuseColor { get; set; }
        public int Index { get; internal set; } = -1;

        /// <summary>
        /// Stores no file name and never checks that the file exists, yet always reports success.
        /// </summary>
        public bool SetBitmapTexture(string filename) { return true; }
    }

    public sealed class EarthAnchorPoint
    {
        public double EarthBasepointLatitude { get; set; }
        public double EarthBasepointLongitude { get; set; }
        public Point3d ModelBasePoint { get; set; }
        public Vector3d ModelNorth { get; set; } = Vector3d.YAxis;
        public Vector3d ModelEast { get; set; } = Vector3d.XAxis;
        public string Name { get; set; } = "";
    }
}

namespace Rhino.DocObjects.Tables
{
    public sealed class ObjectTable : IEnumerable<RhinoObject>
    {
        private readonly List<RhinoObject> objects = new List<RhinoObject>();

        public int Count => objects.Count;

        /// <summary>
        /// Adds a copy of valid geometry; invalid or missing geometry is refused with Guid.Empty, as
        /// the host does.
        /// </summary>
        public Guid Add(GeometryBase geometry, ObjectAttributes attributes)
        {
            if (geometry == null || !geometry.IsValid) return Guid.Empty;
            RhinoObject obj = new RhinoObject(geometry.Duplicate(), attributes);
            objects.Add(obj);
            return obj.Id;
        }

        public Guid AddBrep(Brep brep, ObjectAttributes attributes) { return Add(brep, attributes); }
        public Guid AddCurve(Curve curve, ObjectAttributes attributes) { return Add(curve, attributes); }
        public Guid AddMesh(Mesh mesh, ObjectAttributes attributes) { return Add(mesh, attributes); }
        public Guid AddTextDot(TextDot dot, ObjectAttributes attributes) { return Add(dot, attributes); }

        public RhinoObject FindId(Guid id) { return objects.FirstOrDefault(o => o.Id == id); }

        public RhinoObject[] FindByLayer(Layer layer) { return objects.Where(o => o.Attributes.LayerIndex == layer.Index).ToArray(); }

        public RhinoObject[] FindByGroup(int groupIndex) { return objects.Where(o => o.Attributes.GetGroupList().Contains(groupIndex)).ToArray(); }

        /// <summary>
        /// Removes the object from the table outright, so FindId and enumeration no longer see it,
        /// while the host keeps deleted objects for undo.
        /// </summary>
        public bool Delete(RhinoObject obj, bool quiet)
        {
            if (obj == null || !objects.Remove(obj)) return false;
            obj.IsDeleted = true;
            return true;
        }

        public int Delete(IEnumerable<Guid> objectIds, bool quiet) { return objectIds.Count(id => Delete(FindId(id), quiet)); }

        public bool Replace(ObjRef objref, GeometryBase geometry)
        {
            RhinoObject obj = FindId(objref.ObjectId);
            if (obj == null || geometry == null || !geometry.IsValid) return false;
            obj.Geometry = geometry.Duplicate();
            return true;
        }

        /// <summary>
        /// Both Hide and Show ignore ignoreLayerMode.
        /// </summary>
        public bool Hide(RhinoObject obj, bool ignoreLayerMode) { return SetHidden(obj, true); }
        public bool Show(RhinoObject obj, bool ignoreLayerMode) { return SetHidden(obj, false); }

        private bool SetHidden(RhinoObject obj, bool hidden)
        {
            if (obj == null || !objects.Contains(obj)) return false;
            obj.IsHidden = hidden;
            return true;
        }

        public IEnumerable<RhinoObject> GetSelectedObjects(bool includeLights, bool includeGrips) { return objects.Where(o => o.Selected).ToList(); }

        public bool Select(Guid objectId)
        {
            RhinoObject obj = FindId(objectId);
            return obj != null && obj.Select(true) > 0;
        }

        public int UnselectAll()
        {
            int count = objects.Count(o => o.Selected);
            foreach (RhinoObject obj in objects) obj.Selected = false;
            return count;
        }

        public IEnumerator<RhinoObject> GetEnumerator() { return objects.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public sealed class LayerTable : IEnumerable<Layer>
    {
        private readonly List<Layer> layers = new List<Layer>();

        public Layer this[int index] => layers[index];

        /// <summary>Full paths join the parent's full path and the name with "::".</summary>
        public int Add(Layer layer)
        {
            // Never refuses a layer, so a name already used under the same parent gets a second
            // index, where the host's Add returns -1.
            Layer parent = layers.FirstOrDefault(l => l.Id == layer.ParentLayerId && layer.ParentLayerId != Guid.Empty);
            layer.Index = layers.Count;
            if (layer.Id == Guid.Empty) layer.Id = Guid.NewGuid();
            layer.FullPath = parent == null ? layer.Name : parent.FullPath + "::" + layer.Name;
            layers.Add(layer);
            return layer.Index;
        }

        public int FindByFullPath(string layerPath, int notFoundReturnValue)
        {
            Layer layer = layers.FirstOrDefault(l => !l.IsDeleted && l.FullPath == layerPath);
            return layer != null ? layer.Index : notFoundReturnValue;
        }

        /// <summary>
        /// Copies only color, visibility and render material index, and ignores the name and parent
        /// in newSettings, while the host applies all of the new settings.
        /// </summary>
        public bool Modify(Layer newSettings, int layerIndex, bool quiet)
        {
            if (layerIndex < 0 || layerIndex >= layers.Count) return false;
            Layer layer = layers[layerIndex];
            layer.Color = newSettings.Color;
            layer.IsVisible = newSettings.IsVisible;
            layer.RenderMaterialIndex = newSettings.RenderMaterialIndex;
            return true;
        }

        public IEnumerator<Layer> GetEnumerator() { return layers.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public sealed class GroupTable
    {
        private readonly RhinoDoc doc;
        private readonly List<string> names = new List<string>();

        internal GroupTable(RhinoDoc doc) { this.doc = doc; }

        /// <summary>Deleted groups keep their index, so Count includes them, as in the host.</summary>
        public int Count => names.Count;

        public int Add(string groupName)
        {
            names.Add(groupName);
            return names.Count - 1;
        }

        public string GroupName(int groupIndex) { return groupIndex >= 0 && groupIndex < names.Count ? names[groupIndex] : null; }

        public RhinoObject[] GroupMembers(int groupIndex) { return doc.Objects.FindByGroup(groupIndex); }

        public bool Delete(int groupIndex)
        {
            if (GroupName(groupIndex) == null) return false;
            names[groupIndex] = null;
            return true;
        }
    }

    public sealed class MaterialTable
    {
        private readonly List<Material> materials = new List<Material>();

        public int Add(Material material)
        {
            material.Index = materials.Count;
            materials.Add(material);
            return material.Index;
        }
    }

    public sealed class StringTable
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public string SetString(string key, string value)
        {
            values.TryGetValue(key, out string previous);
            values[key] = value;
            return previous;
        }

        public string GetValue(string key) { return values.TryGetValue(key, out string value) ? value : null; }
    }

    public sealed class ViewTable
    {
        public RhinoView ActiveView { get; set; } = new RhinoView();

        /// <summary>Draws every enabled display conduit into the active view's pipeline.</summary>
        public void Redraw()
        {
            // Draws at once and into the active view only, while the host redraws every open view.
            if (ActiveView == null) return;
            ActiveView.DisplayPipeline.Drawn.Clear();
            foreach (DisplayConduit conduit in DisplayConduit.EnabledConduits.ToList()) conduit.Draw(ActiveView.DisplayPipeline);
        }
    }
}
