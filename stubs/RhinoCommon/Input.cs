// Stand-in for the CAD host's interactive input (RhinoCommon): point and object getters and their
// options. The user's input comes from InputQueue, which a caller fills before a command runs:
// mouse moves, a point pick, an object pick, Enter or Escape.
using System;
using System.Collections.Generic;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.Input
{
    public enum GetResult { NoResult, Cancel, Nothing, Option, Number, Point, Object }
}

namespace Rhino.Input.Custom
{
    public static class InputQueue
    {
        internal enum Kind { Move, Pick, PickObject, Enter, Escape }

        internal sealed record Entry(Kind Kind, Point3d Point, bool LeftButton, bool Shift, bool Control, RhinoObject Object);

        private static readonly Queue<Entry> entries = new Queue<Entry>();

        public static void MouseMove(Point3d point, bool leftButton = true, bool shift = false, bool control = false) { entries.Enqueue(new Entry(Kind.Move, point, leftButton, shift, control, null)); }
        public static void PickPoint(Point3d point) { entries.Enqueue(new Entry(Kind.Pick, point, false, false, false, null)); }
        public static void PickObject(RhinoObject obj) { entries.Enqueue(new Entry(Kind.PickObject, Point3d.Unset, false, false, false, obj)); }
        public static void Enter() { entries.Enqueue(new Entry(Kind.Enter, Point3d.Unset, false, false, false, null)); }
        public static void Escape() { entries.Enqueue(new Entry(Kind.Escape, Point3d.Unset, false, false, false, null)); }
        public static void Clear() { entries.Clear(); }

        /// <summary>An empty queue reads as Escape, so no getter waits for ever.</summary>
        internal static Entry Next() { return entries.Count > 0 ? entries.Dequeue() : new Entry(Kind.Escape, Point3d.Unset, false, false, false, null); }
    }

    public sealed class OptionDouble
    {
        private readonly double lowerLimit;
        private readonly double upperLimit;
        private double currentValue;

        public OptionDouble(double initialValue, double lowerLimit, double upperLimit)
        {
            this.lowerLimit = lowerLimit;
            this.upperLimit = upperLimit;
            CurrentValue = initialValue;
        }

        public double CurrentValue
        {
            get => currentValue;
            set => currentValue = Math.Max(lowerLimit, Math.Min(upperLimit, value));
        }
    }

    public abstract class GetBaseClass
    {
        protected GetResult result = GetResult.NoResult;
        private int optionCount;

        /// <summary>
        /// The prompt is dropped in this stub, whereas RhinoCommon shows it on the command line
        /// while the getter waits for input.
        /// </summary>
        public void SetCommandPrompt(string prompt) { }

        /// <summary>
        /// This stub only counts options and returns the new count; the name, the prompt and the
        /// option's limits reach no input. In RhinoCommon the option appears on the command line,
        /// where the user can pick it and type a new value.
        /// </summary>
        public int AddOptionDouble(string englishName, ref OptionDouble numberValue, string prompt) { return ++optionCount; }

        public void ClearCommandOptions() { optionCount = 0; }

        public Result CommandResult() { return result == GetResult.Cancel || result == GetResult.NoResult ? Result.Cancel : Result.Success; }
    }

    public class GetPointMouseEventArgs : EventArgs
    {
        internal GetPointMouseEventArgs(Point3d point, bool leftButton, bool shift, bool control)
        {
            Point = point;
            LeftButtonDown = leftButton;
            ShiftKeyDown = shift;
            ControlKeyDown = control;
        }

        public Point3d Point { get; }
        public bool LeftButtonDown { get; }
        public bool ShiftKeyDown { get; }
        public bool ControlKeyDown { get; }
    }

    public class GetPointDrawEventArgs : EventArgs
    {
        internal GetPointDrawEventArgs(DisplayPipeline display, Point3d currentPoint)
        {
            Display = display;
            CurrentPoint = currentPoint;
        }

        public DisplayPipeline Display { get; }
        public Point3d CurrentPoint { get; }
    }

    public class GetPoint : GetBaseClass
    {
        private bool acceptNothing;

        /// <summary>The pipeline that dynamic drawing goes to.</summary>
        public DisplayPipeline DynamicDisplay { get; } = new DisplayPipeline();

        public void AcceptNothing(bool enable) { acceptNothing = enable; }

        /// <summary>Queued points are taken as they are, so a constraint changes nothing.</summary>
        public bool Constrain(Surface surface, bool allowPickingPointOffObject) { return true; }
        public bool Constrain(Mesh mesh, bool allowPickingPointOffObject) { return true; }

        protected virtual void OnMouseMove(GetPointMouseEventArgs e) { }
        protected virtual void OnDynamicDraw(GetPointDrawEventArgs e) { }

        /// <summary>
        /// Feeds queued mouse moves to OnMouseMove and OnDynamicDraw; returns on a point pick, on
        /// Enter when nothing is accepted, or cancels.
        /// </summary>
        public GetResult Get()
        {
            while (true)
            {
                InputQueue.Entry entry = InputQueue.Next();
                switch (entry.Kind)
                {
                    case InputQueue.Kind.Move:
                        OnMouseMove(new GetPointMouseEventArgs(entry.Point, entry.LeftButton, entry.Shift, entry.Control));
                        OnDynamicDraw(new GetPointDrawEventArgs(DynamicDisplay, entry.Point));
                        continue;
                    case InputQueue.Kind.Pick:
                        return result = GetResult.Point;
                    case InputQueue.Kind.Enter when acceptNothing:
                        return result = GetResult.Nothing;
                    default:
                        return result = GetResult.Cancel;
                }
            }
        }
    }

    public delegate bool GetObjectGeometryFilter(RhinoObject rhObject, GeometryBase geometry, ComponentIndex componentIndex);

    public class GetObject : GetBaseClass
    {
        private GetObjectGeometryFilter customFilter;
        private ObjRef picked;

        public ObjectType GeometryFilter { get; set; }
        /// <summary>
        /// Get here never reads SubObjectSelect, DeselectAllBeforePostSelect or OneByOnePostSelect,
        /// so they change nothing in this stub, while in RhinoCommon they shape how objects get
        /// selected.
        /// </summary>
        public bool SubObjectSelect { get; set; } = true;
        public bool DeselectAllBeforePostSelect { get; set; } = true;
        public bool OneByOnePostSelect { get; set; }

        public void SetCustomGeometryFilter(GetObjectGeometryFilter filter) { customFilter = filter; }

        /// <summary>Takes a queued object pick that passes the filters; anything else cancels.</summary>
        public GetResult Get()
        {
            InputQueue.Entry entry = InputQueue.Next();
            RhinoObject obj = entry.Object;
            bool accepted = entry.Kind == InputQueue.Kind.PickObject && obj != null
                && (GeometryFilter == ObjectType.None || (GeometryFilter & obj.ObjectType) != 0)
                && (customFilter == null || customFilter(obj, obj.Geometry, new ComponentIndex()));
            picked = accepted ? new ObjRef(obj) : null;
            return result = accepted ? GetResult.Object : GetResult.Cancel;
        }

        /// <summary>
        /// The index is ignored and the last accepted pick comes back, or null after a cancel;
        /// RhinoCommon returns the object at that index of the selection.
        /// </summary>
        public ObjRef Object(int index) { return picked; }
    }
}
