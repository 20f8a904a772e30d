/*
 * ShowOrActivate keeps at most one panel open, and the constructor wires every control to a
 * handler. Handlers that call the service hand the work to Run, which runs it on the thread pool
 * and posts the result back through AsyncInvoke. Picking a search result and moving the map both
 * go through SetSite, which stores _site. Generate and Download refuse to start without a site,
 * and they copy the site, size and option flags first, so UI changes cannot alter a request in
 * flight. Contours, visibility, colours and sculpting run directly on the UI thread against
 * RhinoDoc.ActiveDoc, and sculpting reuses the _modelName that the last successful Generate
 * stored.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Rhino;
using Rhino.DocObjects;
using Eto.Drawing;
using Eto.Forms;

#nullable disable

namespace App.Picking
{
    /// <summary>
    /// The plug-in's one panel. It joins the service, the map, the terrain build and the model tools
    /// to the active document; service calls run on a task and report back on the UI thread.
    /// </summary>
    internal sealed class SurfaceSettingsForm : Form
    {
        /// <summary>
        /// Set while the panel is open and cleared by its Closed handler.
        /// </summary>
        private static SurfaceSettingsForm _instance;

        private readonly Label _accountLabel = new Label { Text = "Not signed in" };
        private readonly Label _noticeLabel = new Label();
        private readonly Button _signInButton = new Button { Text = "Sign in" };
        private readonly Button _signOutButton = new Button { Text = "Sign out" };
        private readonly TextBox _searchBox = new TextBox { PlaceholderText = "Place, or lat,lon" };
        private readonly Button _searchButton = new Button { Text = "Search" };
        private readonly ListBox _results = new ListBox { Height = 80 };
        private readonly MapControl _map = new MapControl { Size = new Size(420, 320) };
        private readonly NumericStepper _sampleSize = new NumericStepper { Increment = 100 };
        private readonly Label _siteLabel = new Label { Text = "No site picked" };
        /// <summary>
        /// The order matters: Generate and Download pass options[0] to options[4] positionally to
        /// the service calls. Reordering this array changes which flag each box sets.
        /// </summary>
        private readonly CheckBox[] _options =
        {
            new CheckBox { Text = "Buildings" }, new CheckBox { Text = "Road markings" }, new CheckBox { Text = "Texture" },
            new CheckBox { Text = "Parcels" }, new CheckBox { Text = "Zones" }
        };
        private readonly NumericStepper _interval = new NumericStepper { Value = 5, DecimalPlaces = 1 };
        private readonly CheckBox _solidBase = new CheckBox { Text = "Solid base" };
        private readonly Button _generateButton = new Button { Text = "Generate" };
        private readonly Button _downloadButton = new Button { Text = "Download" };
        private readonly Button _cancelButton = new Button { Text = "Cancel", Enabled = false };
        private readonly Label _resultLabel = new Label();
        private readonly Button _contoursButton = new Button { Text = "Contours" };
        private readonly CheckBox _showModel = new CheckBox { Text = "Show model", Checked = true };
        /// <summary>
        /// ShowColors maps index 1 to HighlightMode.Hover and index 2 to HighlightMode.Selected;
        /// index 0 turns the preview off.
        /// </summary>
        private readonly DropDown _colorMode = new DropDown { Items = { "Off", "Height", "Slope" }, SelectedIndex = 0 };
        private readonly Button _sculptTerrainButton = new Button { Text = "Sculpt terrain" };
        private readonly Button _sculptObjectButton = new Button { Text = "Sculpt object" };
        /// <summary>
        /// These bounds limit the radius, strength and falloff values handed to SculptTools.
        /// </summary>
        private readonly NumericStepper _radius = new NumericStepper { Value = 20, MinValue = 0.2, MaxValue = 500, DecimalPlaces = 1 };
        private readonly NumericStepper _strength = new NumericStepper { Value = 1, MinValue = 0.01, MaxValue = 20, DecimalPlaces = 2 };
        private readonly NumericStepper _falloff = new NumericStepper { Value = 0.5, MinValue = 0, MaxValue = 1, DecimalPlaces = 2, Increment = 0.1 };
        private readonly VertexColorConduit _conduit = new VertexColorConduit();
        /// <summary>
        /// Kept parallel to _results, so list index i is _found[i]; PickResult depends on this.
        /// </summary>
        private readonly List<GeoService.LatLonPoint> _found = new List<GeoService.LatLonPoint>();
        /// <summary>
        /// Null until a site is picked; HasSite gates Generate and Download on it.
        /// </summary>
        private GeoService.LatLonPoint _site;
        /// <summary>
        /// Null until a Generate succeeds; SculptTerrain passes it on as is.
        /// </summary>
        private string _modelName;
        /// <summary>
        /// The source of the latest cancellable call only; non-cancellable calls never replace it.
        /// </summary>
        private CancellationTokenSource _cancel;

        /// <summary>The running service call, or a completed task when idle.</summary>
        internal Task Running { get; private set; } = Task.CompletedTask;

        public static void ShowOrActivate()
        {
            if (_instance == null)
            {
                _instance = new SurfaceSettingsForm();
                // Once the panel is closed, nothing here can reach the conduit again, so its
                // colour mode is set to Off first. Clearing _instance makes the next
                // ShowOrActivate build a new panel.
                _instance.Closed += (s, e) => { _instance._conduit.ColorMode = HighlightMode.Off; _instance = null; };
                _instance.Show();
            }
            else
            {
                _instance.BringToFront();
            }
        }

        private SurfaceSettingsForm()
        {
            Title = "Terrain site";
            _sampleSize.Value = _map.GetScaleDistance();
            // A stored token triggers the account fetch at once; whether it is still valid shows
            // only in the answer.
            if (ApiClient.LoadToken() != null) ShowAccount();
            _signInButton.Click += (s, e) => SignIn();
            // EndSession runs on the task; afterwards the label reads "Not signed in" and the
            // notice is cleared.
            _signOutButton.Click += (s, e) => Run(_ => { GeoService.EndSession(); return "Not signed in"; }, text => { _accountLabel.Text = text; _noticeLabel.Text = ""; });
            _searchButton.Click += (s, e) => Search();
            _results.SelectedIndexChanged += (s, e) => PickResult();
            // Each view change makes the map centre the site, named by its coordinates to 5
            // decimals, such as "47.37690,8.54170", and each change starts SetSite's two service
            // queries.
            _map.AddViewChanged((s, e) => SetSite(new GeoService.LatLonPoint
            {
                Name = Format(_map.GetLatitude()) + "," + Format(_map.GetLongitude()),
                Latitude = _map.GetLatitude(),
                Longitude = _map.GetLongitude()
            }));
            _sampleSize.ValueChanged += (s, e) => _map.SetScaleDistance((int)_sampleSize.Value);
            _generateButton.Click += (s, e) => Generate();
            _downloadButton.Click += (s, e) => Download();
            // The null check covers clicks before any cancellable call has started.
            _cancelButton.Click += (s, e) => _cancel?.Cancel();
            // Contours are built synchronously. Redraw then reloads the colour mesh only if a
            // preview is on.
            _contoursButton.Click += (s, e) => { Report(TerrainBuilder.BuildContourLines(RhinoDoc.ActiveDoc, _interval.Value)); Redraw(RhinoDoc.ActiveDoc); };
            // Checked is nullable, so == true treats an unset box as unchecked.
            _showModel.CheckedChanged += (s, e) => { TerrainBuilder.SetModelVisibility(RhinoDoc.ActiveDoc, _showModel.Checked == true); Redraw(RhinoDoc.ActiveDoc); };
            _solidBase.CheckedChanged += (s, e) => TerrainBuilder.SetSolidMode(_solidBase.Checked == true);
            _colorMode.SelectedIndexChanged += (s, e) => ShowColors();
            _sculptTerrainButton.Click += (s, e) => SculptTerrain();
            _sculptObjectButton.Click += (s, e) => SculptObject();

            Content = new StackLayout
            {
                Padding = 10,
                Spacing = 6,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                Items =
                {
                    new GroupBox { Text = "Account", Content = new StackLayout { Spacing = 4, Items = { Row(_signInButton, _signOutButton), _accountLabel, _noticeLabel } } },
                    new GroupBox { Text = "Site", Content = new StackLayout { Spacing = 4, Items = { Row(_searchBox, _searchButton), _results, _map, Row(new Label { Text = "Sample size (m)" }, _sampleSize), _siteLabel } } },
                    new GroupBox { Text = "Build", Content = new StackLayout { Spacing = 4, Items = { Row(_options), Row(new Label { Text = "Contour interval (m)" }, _interval, _solidBase), Row(_generateButton, _downloadButton, _cancelButton), _resultLabel } } },
                    new GroupBox { Text = "Model", Content = new StackLayout { Spacing = 4, Items = { Row(_contoursButton, _showModel, new Label { Text = "Colours" }, _colorMode), Row(_sculptTerrainButton, _sculptObjectButton), Row(new Label { Text = "Radius" }, _radius, new Label { Text = "Strength" }, _strength, new Label { Text = "Falloff" }, _falloff) } } }
                }
            };
        }

        private static StackLayout Row(params Control[] controls)
        {
            StackLayout row = new StackLayout { Orientation = Orientation.Horizontal, Spacing = 6, VerticalContentAlignment = VerticalAlignment.Center };
            foreach (Control control in controls) row.Items.Add(control);
            return row;
        }

        /// <summary>
        /// The invariant culture keeps "." as the decimal mark, so a name such as
        /// "47.37690,8.54170" cannot mix up decimal and separator commas under a comma-decimal
        /// locale.
        /// </summary>
        private static string Format(double degrees) => degrees.ToString("0.00000", CultureInfo.InvariantCulture);

        /// <summary>
        /// Runs a service call on a task; its result, or the error's message, comes back on the UI
        /// thread. A long call can be cancelled with the cancel button until it ends.
        /// </summary>
        private void Run<T>(Func<CancellationToken, T> work, Action<T> done, bool cancellable = false)
        {
            // Each call gets its own source. Only a cancellable call stores it in _cancel, so
            // tokens of the other calls are never cancelled.
            CancellationTokenSource cancel = new CancellationTokenSource();
            if (cancellable)
            {
                _cancel = cancel;
                _cancelButton.Enabled = true;
            }
            // Running is replaced on every call, so it tracks only the newest one; earlier calls
            // keep running untracked.
            Running = Task.Run(() =>
            {
                T result = default(T);
                Exception error = null;
                // Every exception is caught here, so a failed call never skips the UI callback.
                try { result = work(cancel.Token); }
                catch (Exception ex) { error = ex; }
                Application.Instance.AsyncInvoke(() =>
                {
                    // Only the call that still owns _cancel turns the button off, so an older call
                    // finishing late cannot disable Cancel for a newer one.
                    if (_cancel == cancel) _cancelButton.Enabled = false;
                    // After a cancel request, any error reads "Cancelled" whatever its actual
                    // message; done is never called for a failed call.
                    if (error != null) Report(cancel.IsCancellationRequested ? "Cancelled" : error.Message);
                    else done(result);
                });
            });
        }

        /// <summary>Redraws the document; a colour preview that is on is taken from the current terrain.</summary>
        private void Redraw(RhinoDoc doc)
        {
            // Index above 0 means a preview is on; reloading keeps its colours on the terrain as
            // it is now.
            if (_colorMode.SelectedIndex > 0) _conduit.LoadMesh(doc);
            doc.Views.Redraw();
        }

        private void Report(string text)
        {
            _resultLabel.Text = text;
            RhinoApp.WriteLine(text);
        }

        private void SignIn()
        {
            // Cancellable, so the Cancel button can stop the wait for approval. If the wait then
            // throws, Run reports "Cancelled" in the result label while the account label keeps
            // showing the code.
            Run(token =>
            {
                GeoService.AuthSession session = GeoService.StartSession();
                // The code is posted separately because the task is about to block in
                // WaitForSession and done runs only after it returns.
                Application.Instance.AsyncInvoke(() => _accountLabel.Text = $"Enter code {session.UserCode} at {session.VerificationUri}");
                return GeoService.WaitForSession(session, token);
            }, signedIn =>
            {
                _accountLabel.Text = signedIn ? "Signed in" : "Sign-in did not complete";
                if (signedIn) ShowAccount();
            }, true);
        }

        private void ShowAccount()
        {
            // Both requests share one task and come back as a tuple. A non-null ErrorText replaces
            // the whole line. Otherwise, for example, with HasQuota true and HasLimit false it
            // reads "Plan Free, 25 remaining, quota 25, size 100-5000 m".
            Run(_ => (GeoService.GetAccountInfo(), GeoService.FetchRemoteString()), account =>
            {
                GeoService.AccountInfo info = account.Item1;
                _accountLabel.Text = info.ErrorText ?? $"Plan {info.PlanName}, {info.Remaining} remaining"
                    + (info.HasQuota ? $", quota {info.Quota}" : "") + (info.HasLimit ? $", limit {info.Limit}" : "")
                    + $", size {info.Minimum}-{info.Maximum} m" + (info.IsEnabled ? "" : ", disabled");
                _noticeLabel.Text = account.Item2 ?? "";
            });
        }

        private void Search()
        {
            // The text is read on the UI thread before the task starts; null becomes an empty
            // query.
            string query = _searchBox.Text ?? "";
            Run(_ => GeoService.SearchLocations(query), locations =>
            {
                // The list and _found are rebuilt together, so their indices stay aligned.
                _found.Clear();
                _found.AddRange(locations);
                _results.Items.Clear();
                foreach (GeoService.LatLonPoint location in locations) _results.Items.Add(location.ToString());
                Report($"{locations.Count} results");
            });
        }

        private void PickResult()
        {
            int index = _results.SelectedIndex;
            // -1 appears when the selection is cleared; the upper bound also guards any item that
            // has no matching entry in _found.
            if (index < 0 || index >= _found.Count) return;
            GeoService.LatLonPoint location = _found[index];
            _map.SetCenter(location.Latitude, location.Longitude);
            SetSite(location);
        }

        /// <summary>Takes a picked site and asks the service for its value and place id.</summary>
        private void SetSite(GeoService.LatLonPoint site)
        {
            // _site is set at once, so Generate can use the site before the queries below answer.
            _site = site;
            string position = $"{Format(site.Latitude)}, {Format(site.Longitude)}";
            _siteLabel.Text = $"Site {position}";
            int size = (int)_sampleSize.Value;
            // The label shows either the point value or QueryPointValue's error text. The place id
            // is looked up by name, which for a map-picked site is the coordinate text.
            Run(_ => (GeoService.QueryPointValue(site, size, out string error) ?? error, GeoService.LookupPlaceId(site.Name)), answer =>
                _siteLabel.Text = $"Site {position}, value {answer.Item1}" + (answer.Item2 != null ? $", place id {answer.Item2}" : ""));
        }

        private bool HasSite()
        {
            if (_site == null) Report("Pick a site first");
            return _site != null;
        }

        private void Generate()
        {
            if (!HasSite()) return;
            // Copies are taken on the UI thread so the request uses the values at the moment of
            // the click.
            GeoService.LatLonPoint site = _site;
            int size = (int)_sampleSize.Value;
            bool[] options = Array.ConvertAll(_options, o => o.Checked == true);
            Report("Generating...");
            Run(token => GeoService.SubmitPointQuery(site, size, options[0], options[1], options[2], options[3], options[4], token), response =>
            {
                // A non-200 status or a body that was not a JSON object is reported as the
                // service's error text, for example "HTTP 500".
                if (response.StatusCode != 200 || response.Body == null)
                {
                    Report(response.ErrorMessage());
                    return;
                }
                // The active document is read when the answer arrives, which may differ from the
                // one active at the click.
                RhinoDoc doc = RhinoDoc.ActiveDoc;
                _modelName = site.Name;
                // The progress callback writes the label directly; that is valid because done runs
                // on the UI thread. A null exportPath leaves only the summary.
                string summary = TerrainBuilder.BuildFromDictionary(doc, response.Body, site.Name, _interval.Value, true, text => _resultLabel.Text = text, out string exportPath);
                TerrainBuilder.ApplyPreferredDisplayMode(doc);
                Redraw(doc);
                Report(exportPath != null ? summary + Environment.NewLine + exportPath : summary);
            }, true);
        }

        private void Download()
        {
            if (!HasSite()) return;
            GeoService.LatLonPoint site = _site;
            int size = (int)_sampleSize.Value;
            bool[] options = Array.ConvertAll(_options, o => o.Checked == true);
            Report("Downloading...");
            // The sixth argument is passed as null, between the texture flag and the parcels flag.
            // The result reads "Saved <path>" on 200, otherwise for example "Download failed (429)
            // <error>".
            Run(token => GeoService.DownloadArchive(site, size, options[0], options[1], options[2], null, options[3], options[4], token), result =>
                Report(result.StatusCode == 200 ? "Saved " + result.FilePath : $"Download failed ({result.StatusCode}) {result.ErrorMessage}"), true);
        }

        private void ShowColors()
        {
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            // The mesh is reloaded even when Off is chosen, so a later switch starts from the
            // current terrain.
            _conduit.LoadMesh(doc);
            _conduit.ColorMode = _colorMode.SelectedIndex == 1 ? HighlightMode.Hover : _colorMode.SelectedIndex == 2 ? HighlightMode.Selected : HighlightMode.Off;
            doc.Views.Redraw();
        }

        private void SculptTerrain()
        {
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            // Runs on the UI thread. _modelName is null if nothing has been generated since the
            // panel opened, and both out values are discarded.
            string message = SculptTools.SculptSurface(doc, TerrainBuilder.ExtractSourceSurface(doc), _modelName, _interval.Value, _radius.Value, _strength.Value, _falloff.Value, text => _resultLabel.Text = text, out bool _, out string _);
            Redraw(doc);
            Report(message);
        }

        private void SculptObject()
        {
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            RhinoObject target = SculptTools.SelectSculptTarget(doc);
            // The message from SculptTools, or the no-target text, goes to both the label and the
            // command line.
            Report(target == null ? "No mesh or surface picked" : SculptTools.SculptObject(doc, target, _radius.Value, _strength.Value, _falloff.Value, out bool _));
        }
    }
}
