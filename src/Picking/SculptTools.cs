/*
 * Lets the user sculpt the heights of a mesh, a surface or a one-face polysurface by dragging a
 * brush over it. Dragging raises, Ctrl-dragging lowers and Shift-dragging smooths the points
 * within a horizontal radius. SelectSculptTarget finds the object. SculptObject wraps a copy of
 * its geometry in an edit target from EditTargetFactory, hides the original and runs the
 * ProportionalDragger loop until Enter, then replaces the object inside one undo record.
 * SculptSurface does the same for a surface in metres, working in model units, and passes the
 * accepted result to TerrainBuilder. Both edit targets address their points by a flat index and
 * write only Z.
 */
using App.Resources;
using EditTargets;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace App.Picking
{
    internal static class SculptTools
    {
        /// <summary>
        /// Returns the preselected object when exactly one sculptable object is selected; with none
        /// or several, it prompts for one. Returns null when the prompt is cancelled or the pick
        /// fails the sculptable test.
        /// </summary>
        public static RhinoObject SelectSculptTarget(RhinoDoc doc)
        {
            List<RhinoObject> selected = (from obj in doc.Objects.GetSelectedObjects(false, false)
                                          where IsSculptable(obj)
                                          select obj).ToList();
            if (selected.Count == 1)
            {
                return selected[0];
            }
            GetObject getObject = new GetObject();
            getObject.SetCommandPrompt(StringTable2.GetText422());
            getObject.GeometryFilter = ObjectType.Surface | ObjectType.PolysrfFilter | ObjectType.Mesh;
            // The type filter still lets multi-face polysurfaces through, so the custom filter
            // applies the same one-face rule as IsSculptable.
            getObject.SetCustomGeometryFilter((RhinoObject o, GeometryBase g, ComponentIndex _) => IsSculptable(g));
            getObject.SubObjectSelect = false;
            getObject.DeselectAllBeforePostSelect = true;
            getObject.OneByOnePostSelect = false;
            getObject.Get();
            if (getObject.CommandResult() != Result.Success)
            {
                return null;
            }
            RhinoObject picked = getObject.Object(0).Object();
            if (picked == null || !IsSculptable(picked))
            {
                return null;
            }
            return picked;
        }

        private static bool IsSculptable(RhinoObject obj)
        {
            return IsSculptable(obj?.Geometry);
        }

        /// <summary>
        /// Accepts any mesh, any surface, or a Brep with exactly one face. Null or any other
        /// geometry gives false, because both `is` tests fail and `as` yields null.
        /// </summary>
        private static bool IsSculptable(GeometryBase geometry)
        {
            if (geometry is Mesh)
            {
                return true;
            }
            if (geometry is Surface)
            {
                return true;
            }
            Brep brep = geometry as Brep;
            return brep != null && brep.Faces.Count == 1;
        }

        /// <summary>
        /// Returns a message for the user. accepted becomes true only when the drag loop ends with
        /// Enter. The edit target holds a duplicate or converted copy, so the document object
        /// changes only through ReplaceObject.
        /// </summary>
        public static string SculptObject(RhinoDoc doc, RhinoObject target, double radius, double strength, double falloff, out bool accepted)
        {
            accepted = false;
            if (target?.Geometry == null)
            {
                return StringTable2.GetText423();
            }
            IPointPicker picker = EditTargetFactory.CreateTarget(target.Geometry);
            if (picker == null)
            {
                return StringTable2.GetText424();
            }
            // The original is hidden so that only the live copy drawn by the dragger is seen while
            // sculpting.
            doc.Objects.Hide(target, true);
            try
            {
                ProportionalDragger dragger = new ProportionalDragger(picker, radius, strength, falloff);
                while (true)
                {
                    dragger.SetCommandPrompt(StringTable2.GetText425());
                    // With AcceptNothing, pressing Enter returns GetResult.Nothing, which the loop
                    // treats as accepting the edit.
                    dragger.AcceptNothing(true);
                    // The constraint is set again on every pass, and the options are cleared and
                    // added again.
                    picker.Constrain(dragger);
                    dragger.ClearCommandOptions();
                    dragger.AddOptionDouble(StringTable2.GetText426(), ref dragger.radiusOption, StringTable2.GetText427());
                    dragger.AddOptionDouble(StringTable2.GetText428(), ref dragger.strengthOption, StringTable2.GetText068());
                    dragger.AddOptionDouble(StringTable2.GetText429(), ref dragger.falloffOption, StringTable2.GetText430());
                    Rhino.Input.GetResult result = dragger.Get();
                    // Edits are already applied in OnMouseMove, so a click only restarts the
                    // prompt. An option change updates the OptionDouble field that the Radius,
                    // Strength and Falloff properties read. Any other result, such as Cancel, ends
                    // the loop with accepted still false.
                    if (result == Rhino.Input.GetResult.Option || result == Rhino.Input.GetResult.Point)
                    {
                        continue;
                    }
                    if (result == Rhino.Input.GetResult.Nothing)
                    {
                        accepted = true;
                    }
                    break;
                }
                if (!accepted)
                {
                    return StringTable2.GetText431();
                }
                // The replacement is one undo step. EndUndoRecord sits in a finally block so the
                // record is closed even if Replace throws.
                uint undoRecord = doc.BeginUndoRecord(StringTable2.GetText432());
                bool replaced;
                try
                {
                    replaced = picker.ReplaceObject(doc, target);
                }
                finally
                {
                    doc.EndUndoRecord(undoRecord);
                }
                return replaced ? StringTable2.GetText434() : StringTable2.GetText433();
            }
            finally
            {
                // On cancel, the hidden original is shown again. On accept, the object is looked
                // up again by its Id and the current object with that Id is shown.
                if (!accepted)
                {
                    doc.Objects.Show(target, true);
                }
                else
                {
                    RhinoObject current = doc.Objects.FindId(target.Id);
                    if (current != null)
                    {
                        doc.Objects.Show(current, true);
                    }
                }
                doc.Views.Redraw();
            }
        }

        /// <summary>
        /// Same drag loop as SculptObject, run on a copy of a surface in metres. exportPath is set
        /// only when BuildTerrainModel runs; otherwise it stays null.
        /// </summary>
        public static string SculptSurface(RhinoDoc doc, NurbsSurface surface, string terrainName, double contourInterval, double radius, double strength, double falloff, Action<string> progress, out bool accepted, out string exportPath)
        {
            accepted = false;
            exportPath = null;
            if (surface == null)
            {
                return StringTable2.GetText435();
            }
            // The surface is in metres. The working copy is scaled into model units, where it is
            // drawn and picked and where the brush radius and strength apply. The edited copy is
            // scaled back to metres for the rebuild.
            Transform metersToModel = Transform.Scale(Point3d.Origin, RhinoMath.UnitScale(UnitSystem.Meters, doc.ModelUnitSystem));
            // For a model in millimetres, the first scale is 1000 and this one is 0.001, so a 2 m
            // height becomes 2000 while sculpting and returns to 2 for the rebuild.
            Transform modelToMeters = Transform.Scale(Point3d.Origin, RhinoMath.UnitScale(doc.ModelUnitSystem, UnitSystem.Meters));
            // Duplicating keeps the caller's surface unchanged whatever the user does.
            NurbsSurface working = (NurbsSurface)surface.Duplicate();
            working.Transform(metersToModel);
            TerrainBuilder.SetModelVisibility(doc, false);
            try
            {
                NurbsSurfaceTarget target = new NurbsSurfaceTarget(working);
                ProportionalDragger dragger = new ProportionalDragger(target, radius, strength, falloff);
                while (true)
                {
                    dragger.SetCommandPrompt(StringTable2.GetText436());
                    dragger.AcceptNothing(true);
                    target.Constrain(dragger);
                    dragger.ClearCommandOptions();
                    dragger.AddOptionDouble(StringTable2.GetText426(), ref dragger.radiusOption, StringTable2.GetText427());
                    dragger.AddOptionDouble(StringTable2.GetText428(), ref dragger.strengthOption, StringTable2.GetText068());
                    dragger.AddOptionDouble(StringTable2.GetText429(), ref dragger.falloffOption, StringTable2.GetText430());
                    Rhino.Input.GetResult result = dragger.Get();
                    if (result == Rhino.Input.GetResult.Option || result == Rhino.Input.GetResult.Point)
                    {
                        continue;
                    }
                    if (result == Rhino.Input.GetResult.Nothing)
                    {
                        accepted = true;
                    }
                    break;
                }
                if (!accepted)
                {
                    return StringTable2.GetText431();
                }
                NurbsSurface edited = (NurbsSurface)working.Duplicate();
                edited.Transform(modelToMeters);
                uint undoRecord = doc.BeginUndoRecord(StringTable2.GetText437() + terrainName);
                string message;
                try
                {
                    // Without source data, the builder is not called and a fixed message is
                    // returned instead.
                    message = TerrainBuilder.HasSourceData(doc) ? TerrainBuilder.BuildTerrainModel(doc, edited, terrainName, contourInterval, progress, out exportPath) : StringTable2.GetText438();
                }
                finally
                {
                    doc.EndUndoRecord(undoRecord);
                }
                // The substitution applies only to the command-line echo; the caller receives the
                // unmodified message.
                RhinoApp.WriteLine(message.Replace(StringTable2.GetText362(), StringTable2.GetText363()));
                return message;
            }
            finally
            {
                // Visibility is restored here only on cancel. After an accepted edit the model
                // stays hidden at this point.
                if (!accepted)
                {
                    TerrainBuilder.SetModelVisibility(doc, true);
                }
                doc.Views.Redraw();
            }
        }

        /// <summary>
        /// A point getter that edits its target from mouse moves while the left button is held. The
        /// option fields are public so the callers can pass them by ref to AddOptionDouble.
        /// </summary>
        private sealed class ProportionalDragger : GetPoint
        {
            private readonly IPointPicker picker;

            /// <summary>
            /// Reset to null whenever the button is up, so a new stroke applies at its first point
            /// without the spacing check.
            /// </summary>
            private Point3d? lastPoint;

            public OptionDouble radiusOption;

            public OptionDouble strengthOption;

            public OptionDouble falloffOption;

            /// <summary>
            /// Set from Shift on every mouse move and read by OnDynamicDraw to pick the brush
            /// colour and label.
            /// </summary>
            private bool smoothing;

            public ProportionalDragger(IPointPicker picker, double radius, double strength, double falloff)
            {
                this.picker = picker;
                // Radius is limited to 0.2–500, strength to 0.01–20 and falloff to 0–1 through the
                // option bounds.
                radiusOption = new OptionDouble(radius, 0.2, 500.0);
                strengthOption = new OptionDouble(strength, 0.01, 20.0);
                falloffOption = new OptionDouble(TerrainBuilder.Clamp01(falloff), 0.0, 1.0);
            }

            private double Radius => radiusOption.CurrentValue;

            private double Strength => strengthOption.CurrentValue;

            private double Falloff => falloffOption.CurrentValue;

            protected override void OnMouseMove(GetPointMouseEventArgs args)
            {
                base.OnMouseMove(args);
                smoothing = args.ShiftKeyDown;
                if (!args.LeftButtonDown)
                {
                    lastPoint = null;
                    return;
                }
                Point3d point = args.Point;
                // Stamps are spaced by 12 percent of the radius. With radius 10, the cursor must
                // move 1.2 units before the brush applies again, so a slow drag does not stack
                // many stamps in one place.
                if (lastPoint.HasValue && lastPoint.Value.DistanceTo(point) < Radius * 0.12)
                {
                    return;
                }
                if (args.ShiftKeyDown)
                {
                    Smooth(point);
                }
                else
                {
                    Raise(point, args.ControlKeyDown);
                }
                lastPoint = point;
            }

            /// <summary>
            /// Distance is measured in XY only, so points move vertically under a vertical brush.
            /// The exponent runs from 1 at falloff 1 to 4 at falloff 0. At half the radius with
            /// falloff 1, t = 0.5 and the weight is 0.5. With falloff 0, t = 0.0625 and the weight
            /// is about 0.011, which gives a sharper peak.
            /// </summary>
            private void Raise(Point3d center, bool lower)
            {
                // The floor of 0.05 keeps distance / radius finite even if the radius option reads
                // very small.
                double radius = Math.Max(Radius, 0.05);
                double amount = (lower ? (-1.0) : 1.0) * Strength;
                int count = picker.Count;
                for (int i = 0; i < count; i++)
                {
                    Point3d point = picker.PointAt(i);
                    double dx = point.X - center.X;
                    double dy = point.Y - center.Y;
                    double distance = Math.Sqrt(dx * dx + dy * dy);
                    if (distance >= radius)
                    {
                        continue;
                    }
                    double t = Math.Pow(1.0 - distance / radius, 1.0 + (1.0 - TerrainBuilder.Clamp01(Falloff)) * 3.0);
                    // This smoothstep gives weight 1 at the centre and 0 at the rim, with zero
                    // slope at both ends, so the edit blends into the untouched area.
                    double weight = t * t * (3.0 - 2.0 * t);
                    picker.SetHeight(i, point.Z + amount * weight);
                }
                picker.Refresh();
            }

            /// <summary>
            /// Computes the weight-averaged Z of all points inside the brush, then moves each point
            /// toward it by half its weight. A centre point (weight 1) at Z 4 with average 2 moves
            /// to 3.
            /// </summary>
            private void Smooth(Point3d center)
            {
                double radius = Math.Max(Radius, 0.05);
                int count = picker.Count;
                double[] weights = new double[count];
                double weightSum = 0.0;
                double weightedZ = 0.0;
                for (int i = 0; i < count; i++)
                {
                    Point3d point = picker.PointAt(i);
                    double dx = point.X - center.X;
                    double dy = point.Y - center.Y;
                    double distance = Math.Sqrt(dx * dx + dy * dy);
                    if (distance >= radius)
                    {
                        // -1 marks points outside the brush. Inside points can have weight 0 at
                        // the rim, so a negative value is needed to tell the two cases apart.
                        weights[i] = -1.0;
                        continue;
                    }
                    double t = Math.Pow(1.0 - distance / radius, 1.0 + (1.0 - TerrainBuilder.Clamp01(Falloff)) * 3.0);
                    double weight = t * t * (3.0 - 2.0 * t);
                    weights[i] = weight;
                    weightSum += weight;
                    weightedZ += weight * point.Z;
                }
                // No point lies inside the brush, so nothing is changed and no refresh is done.
                if (weightSum <= 0.0)
                {
                    return;
                }
                double averageZ = weightedZ / weightSum;
                for (int i = 0; i < count; i++)
                {
                    if (!(weights[i] < 0.0))
                    {
                        Point3d point = picker.PointAt(i);
                        picker.SetHeight(i, point.Z + (averageZ - point.Z) * weights[i] * 0.5);
                    }
                }
                picker.Refresh();
            }

            /// <summary>
            /// Draws the edited geometry and then the brush: a filled inner disc and circle, an
            /// outer circle at the full radius, a label by the cursor and a status line at the top
            /// left of the view.
            /// </summary>
            protected override void OnDynamicDraw(GetPointDrawEventArgs args)
            {
                base.OnDynamicDraw(args);
                picker.DrawHighlight(args.Display, Color.FromArgb(210, 205, 195));
                Color color = (smoothing ? Color.FromArgb(56, 189, 248) : Color.FromArgb(225, 29, 72));
                double radius = Math.Max(Radius, 0.05);
                double exponent = 1.0 + (1.0 - TerrainBuilder.Clamp01(Falloff)) * 3.0;
                // The inner radius is where t = 0.5, which also gives weight 0.5: solving (1 -
                // d/r)^e = 0.5 gives d = r(1 - 0.5^(1/e)). With e = 1 that is half the radius;
                // with e = 4 it is about 0.16 of the radius. The result is kept at 2 percent of
                // the radius or more.
                double innerRadius = Math.Max(radius * (1.0 - Math.Pow(0.5, 1.0 / exponent)), radius * 0.02);
                args.Display.DrawMeshShaded(CreateDisc(args.CurrentPoint, innerRadius), new DisplayMaterial(color, 0.75));
                args.Display.DrawCircle(new Rhino.Geometry.Circle(new Rhino.Geometry.Plane(args.CurrentPoint, Vector3d.ZAxis), innerRadius), color, 1);
                args.Display.DrawCircle(new Rhino.Geometry.Circle(new Rhino.Geometry.Plane(args.CurrentPoint, Vector3d.ZAxis), radius), color, 2);
                string label = (smoothing ? StringTable2.GetText783() : StringTable2.GetText782() + Strength.ToString(StringTable2.GetText556()));
                Point2d screen = args.Display.Viewport.WorldToClient(args.CurrentPoint);
                args.Display.Draw2dText(label, Color.FromArgb(24, 24, 27), new Point2d(screen.X + 16.0, screen.Y + 16.0), false, 13);
                string status = StringTable2.GetText784()
                    + Radius.ToString(StringTable2.GetText348())
                    + StringTable2.GetText785()
                    + Strength.ToString(StringTable2.GetText556())
                    + StringTable2.GetText786()
                    + Falloff.ToString(StringTable2.GetText556())
                    + StringTable2.GetText787();
                args.Display.Draw2dText(status, Color.FromArgb(24, 24, 27), new Point2d(14.0, 34.0), false, 13);
            }

            /// <summary>
            /// A fan of 48 triangles around vertex 0 at the centre. The rim has 49 vertices because
            /// angles 0 and 2π give the same point, which closes the fan. The disc lies flat at the
            /// centre's Z.
            /// </summary>
            private static Mesh CreateDisc(Point3d center, double radius)
            {
                Mesh disc = new Mesh();
                disc.Vertices.Add(center);
                for (int i = 0; i <= 48; i++)
                {
                    double angle = Math.PI * 2.0 * i / 48.0;
                    disc.Vertices.Add(new Point3d(center.X + Math.Cos(angle) * radius, center.Y + Math.Sin(angle) * radius, center.Z));
                }
                for (int i = 1; i <= 48; i++)
                {
                    disc.Faces.AddFace(0, i, i + 1);
                }
                disc.Normals.ComputeNormals();
                return disc;
            }
        }
    }

    internal static class EditTargetFactory
    {
        /// <summary>
        /// Returns an edit target over a copy of the geometry, or null for an unsupported type, a
        /// failed conversion or a Brep with more than one face. The NurbsSurface case must come
        /// before Surface, since a NurbsSurface also matches Surface; here it is duplicated rather
        /// than converted.
        /// </summary>
        public static IPointPicker CreateTarget(GeometryBase geometry)
        {
            switch (geometry)
            {
                case Mesh mesh:
                    return new MeshTarget((Mesh)mesh.Duplicate());
                case NurbsSurface nurbs:
                    return new NurbsSurfaceTarget((NurbsSurface)nurbs.Duplicate());
                case Surface surface:
                    {
                        NurbsSurface converted = surface.ToNurbsSurface();
                        if (converted == null)
                        {
                            return null;
                        }
                        return new NurbsSurfaceTarget(converted);
                    }
                case Brep brep:
                    if (brep.Faces.Count == 1)
                    {
                        Surface face = brep.Faces[0].DuplicateSurface();
                        // The duplicated face may already be a NurbsSurface; otherwise it is
                        // converted, and a null face or failed conversion gives null.
                        if (!(face is NurbsSurface faceNurbs))
                        {
                            NurbsSurface faceConverted = face?.ToNurbsSurface();
                            if (faceConverted == null)
                            {
                                return null;
                            }
                            return new NurbsSurfaceTarget(faceConverted);
                        }
                        return new NurbsSurfaceTarget(faceNurbs);
                    }
                    break;
            }
            return null;
        }
    }
}

namespace EditTargets
{
    using App.Picking;

    /// <summary>
    /// Maps the flat index to the control-point grid as index = u * countV + v. With countV = 5,
    /// index 12 is u = 2, v = 2. The counts are read once, since editing heights never changes the
    /// grid size.
    /// </summary>
    internal sealed class NurbsSurfaceTarget : IPointPicker
    {
        private readonly NurbsSurface surface;

        private readonly int countU;

        private readonly int countV;

        public NurbsSurfaceTarget(NurbsSurface surface)
        {
            this.surface = surface;
            countU = surface.Points.CountU;
            countV = surface.Points.CountV;
        }

        public int Count => countU * countV;

        public Point3d PointAt(int index)
        {
            return surface.Points.GetControlPoint(index / countV, index % countV).Location;
        }

        public void SetHeight(int index, double z)
        {
            int u = index / countV;
            int v = index % countV;
            ControlPoint point = surface.Points.GetControlPoint(u, v);
            // Only Z is replaced. The X, Y position and the weight are kept.
            surface.Points.SetControlPoint(u, v, new ControlPoint(point.X, point.Y, z, point.Weight));
        }

        public void Refresh()
        {
        }

        public void DrawHighlight(Rhino.Display.DisplayPipeline display, Color color)
        {
            display.DrawSurface(surface, color, 24);
        }

        public void Constrain(GetPoint getPoint)
        {
            // Passing false keeps picked points on the surface being edited, so the cursor follows
            // the shape as it is sculpted.
            getPoint.Constrain(surface, false);
        }

        /// <summary>
        /// Puts the edited copy in place of the document object and reports whether Replace
        /// succeeded.
        /// </summary>
        public bool ReplaceObject(RhinoDoc doc, RhinoObject obj)
        {
            return doc.Objects.Replace(new ObjRef(obj), surface);
        }
    }

    /// <summary>
    /// Indexes mesh vertices directly. Vertex coordinates are single precision, so heights are
    /// rounded to float when stored.
    /// </summary>
    internal sealed class MeshTarget : IPointPicker
    {
        private readonly Mesh mesh;

        public MeshTarget(Mesh mesh)
        {
            this.mesh = mesh;
        }

        public int Count => mesh.Vertices.Count;

        public Point3d PointAt(int index)
        {
            return mesh.Vertices[index];
        }

        public void SetHeight(int index, double z)
        {
            Point3f vertex = mesh.Vertices[index];
            mesh.Vertices[index] = new Point3f(vertex.X, vertex.Y, (float)z);
        }

        public void Refresh()
        {
            // Normals are recomputed after each stamp so the shaded preview shows the new shape.
            mesh.Normals.ComputeNormals();
        }

        public void DrawHighlight(Rhino.Display.DisplayPipeline display, Color color)
        {
            display.DrawMeshShaded(mesh, new DisplayMaterial(color));
        }

        public void Constrain(GetPoint getPoint)
        {
            getPoint.Constrain(mesh, false);
        }

        public bool ReplaceObject(RhinoDoc doc, RhinoObject obj)
        {
            return doc.Objects.Replace(new ObjRef(obj), mesh);
        }
    }
}
