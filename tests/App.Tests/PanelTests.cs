/*
 * Drives the settings panel that ColorizeCommand opens against the GeoServerFixture server, using
 * the same Eto callbacks and control events a user would trigger. The panel's private fields are
 * read by reflection, and its service work is awaited through the form's Running task. Sign-in
 * follows the address the panel shows in its account label. The host starts once for the class,
 * each test runs the command again on a new document, and the fixture shares one token so the
 * panel signs in only once.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using App.Picking;
using App.Resources;
using Eto;
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.PlugIns;
using Xunit;
using Command = Rhino.Commands.Command;

namespace App.Tests
{
    /// <summary>The panel as the command opens it, driven through its controls' Eto callbacks.</summary>
    public sealed class PanelTests : IClassFixture<GeoServerFixture>
    {
        /// <summary>
        /// Static, so the host starts once for the class and every test reuses the same
        /// ColorizeCommand.
        /// </summary>
        private static readonly Command Colorize = RhinoHost.Host.Start(typeof(MapPlugIn).Assembly.Location, out RhinoDoc _, out LoadReturnCode _).OfType<ColorizeCommand>().Single();
        private readonly SurfaceSettingsForm form;
        private readonly MapControl map;

        public PanelTests(GeoServerFixture fixture)
        {
            Assert.Equal(Result.Success, Command.Run(Colorize, RhinoDoc.Create()));
            // The panel is kept in the static _instance field; reading it gives the same form the
            // command showed.
            form = (SurfaceSettingsForm)typeof(SurfaceSettingsForm).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            map = Get<MapControl>("_map");
            // Only the first test signs in through the panel; later ones store the cached token
            // again, since a test may sign out.
            if (fixture.Token == null) { SignIn(); fixture.Token = ApiClient.LoadToken(); }
            ApiClient.SaveToken(fixture.Token);
        }

        private T Get<T>(string field) => (T)typeof(SurfaceSettingsForm).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);

        private string Text(string label) => Get<Label>(label).Text;

        /// <summary>Waits until the panel's service calls, and the ones they start, are done.</summary>
        private void Idle()
        {
            Task running;
            // A finished task may have started more work and replaced form.Running, so the wait
            // repeats until a completed task is still the current one; each wait allows up to 60
            // seconds.
            do { running = form.Running; Assert.True(running.Wait(60000)); } while (running != form.Running);
        }

        private void Click(string button)
        {
            Get<Button>(button).PerformClick();
            Idle();
        }

        private void SignIn()
        {
            // Earlier calls must finish first, so the click starts a fresh sign-in.
            Idle();
            Get<Button>("_signInButton").PerformClick();
            Stopwatch watch = Stopwatch.StartNew();
            while (!Text("_accountLabel").Contains("http") && watch.ElapsedMilliseconds < 10000) Thread.Sleep(20);
            using (HttpClient browser = new HttpClient()) browser.GetStringAsync(Text("_accountLabel").Split(' ').Last()).Wait();
            Idle();
        }

        private void Mouse(Action<Control.ICallback, MouseEventArgs> callback, float x, float y, MouseButtons buttons = MouseButtons.Primary, float wheel = 0)
        {
            // Calls the map's Eto callback directly, as the platform would, with the wheel step
            // carried as the vertical delta.
            callback((Control.ICallback)((ICallbackSource)map).Callback, new MouseEventArgs(buttons, Keys.None, new PointF(x, y), new SizeF(0, wheel)));
            Idle();
        }

        private (double, double) ClickMap(float x, float y)
        {
            // A press and a release at the same pixel make a click, which picks a site; the map's
            // coordinates are read afterwards.
            Mouse((c, e) => c.OnMouseDown(map, e), x, y);
            Mouse((c, e) => c.OnMouseUp(map, e), x, y);
            return (map.GetLatitude(), map.GetLongitude());
        }

        [Fact]
        public void CommandOpensOnePanel()
        {
            Assert.True(form.Visible);
            // A second run, even from a new command instance, must keep the existing panel rather
            // than open another.
            Assert.Equal(Result.Success, Command.Run(new ColorizeCommand(), RhinoDoc.ActiveDoc));
            Assert.Same(form, typeof(SurfaceSettingsForm).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
        }

        [Fact]
        public void SignInShowsTheAccountAndSignOutForgetsIt()
        {
            // Deleting the token forces a real sign-in through the panel.
            ApiClient.DeleteToken();
            SignIn();
            Assert.StartsWith("Plan ", Text("_accountLabel"));
            Assert.Matches(@"^Free plan: \d+ of 25 sites left\.$", Text("_noticeLabel"));
            Click("_signOutButton");
            Assert.Equal("Not signed in", Text("_accountLabel"));
            Assert.Null(ApiClient.LoadToken());
        }

        [Fact]
        public void SearchThenPickCentresTheMapOnTheResult()
        {
            SearchAndPick("Salzburg");

            // The map's coordinates must equal the result's exactly, and the site label carries
            // the id that LookupPlaceId gives for Salzburg.
            Assert.Equal((47.8095, 13.0550), (map.GetLatitude(), map.GetLongitude()));
            Assert.Contains(", value ", Text("_siteLabel"));
            Assert.EndsWith("place id 1004", Text("_siteLabel"));
        }

        [Fact]
        public void GenerateBuildsTheSiteIntoTheDocumentThenModelToolsWork()
        {
            PickSalzburgAndClickItsCentre();
            Click("_generateButton");
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            Assert.True(TerrainBuilder.IsDocumentReady(doc));
            // The result label starts with the site's latitude to five decimals in invariant
            // format.
            Assert.StartsWith(map.GetLatitude().ToString("0.00000", CultureInfo.InvariantCulture), Text("_resultLabel"));

            Get<NumericStepper>("_interval").Value = 10;
            Click("_contoursButton");
            Assert.StartsWith(StringTable2.EO(), Text("_resultLabel"));

            Get<DropDown>("_colorMode").SelectedIndex = 1;
            // Colour mode index 1 draws the terrain once with false colours and index 0 draws
            // nothing, without the test calling a redraw.
            Assert.Equal("DrawMeshFalseColors", Assert.Single(doc.Views.ActiveView.DisplayPipeline.Drawn).Call);
            Get<DropDown>("_colorMode").SelectedIndex = 0;
            Assert.Empty(doc.Views.ActiveView.DisplayPipeline.Drawn);

            Get<CheckBox>("_showModel").Checked = false;
            // Unchecking the box hides every object in the document; checking it shows them all
            // again.
            Assert.All(doc.Objects, o => Assert.True(o.IsHidden));
            Get<CheckBox>("_showModel").Checked = true;
            Assert.All(doc.Objects, o => Assert.False(o.IsHidden));
        }

        [Fact]
        public void DownloadShowsTheSavedFile()
        {
            PickSalzburgAndClickItsCentre();
            if (Directory.Exists(GeoServerFixture.Downloads)) Directory.Delete(GeoServerFixture.Downloads, true);
            Click("_downloadButton");
            Assert.StartsWith("Saved ", Text("_resultLabel"));
            // The prefix Saved plus its space is six characters, so Substring(6) leaves the file
            // path, which must exist.
            Assert.True(File.Exists(Text("_resultLabel").Substring(6)));
        }

        /// <summary>Centres the map on a search result, then clicks the map's centre to pick it.</summary>
        private void PickSalzburgAndClickItsCentre()
        {
            SearchAndPick("Salzburg");
            // The search centred the map on the place, so clicking the map's centre picks that
            // place.
            ClickMap(map.Width / 2f, map.Height / 2f);
            Assert.Contains(", value ", Text("_siteLabel"));
        }

        private void SearchAndPick(string query)
        {
            Get<TextBox>("_searchBox").Text = query;
            Click("_searchButton");
            // Clearing the selection first makes index 0 a change even when an earlier search left
            // it selected, so the pick always runs.
            Get<ListBox>("_results").SelectedIndex = -1;
            Get<ListBox>("_results").SelectedIndex = 0;
            Idle();
        }

        [Fact]
        public void MapClicksPickDragsPanAndTheWheelZoomsAboutTheCursor()
        {
            map.SetCenter(47.0, 11.0);
            (double lat, double lon) = ClickMap(100, 100);
            // The pick must differ from the centre just set and appear in the site label to five
            // decimals.
            Assert.NotEqual((47.0, 11.0), (lat, lon));
            Assert.StartsWith("Site " + lat.ToString("0.00000", CultureInfo.InvariantCulture), Text("_siteLabel"));

            // A press that moves 4 px is still a click; one that moves further pans without picking.
            Mouse((c, e) => c.OnMouseDown(map, e), 200, 150);
            Mouse((c, e) => c.OnMouseMove(map, e), 202, 152);
            Mouse((c, e) => c.OnMouseUp(map, e), 202, 152);
            // The small move still counts as a click, so the pick changes.
            Assert.NotEqual(lat, map.GetLatitude());
            (double clickedLat, double clickedLon) = (map.GetLatitude(), map.GetLongitude());
            Mouse((c, e) => c.OnMouseDown(map, e), 200, 150);
            Mouse((c, e) => c.OnMouseMove(map, e), 260, 190);
            Mouse((c, e) => c.OnMouseUp(map, e), 260, 190);
            // After the 60 by 40 pixel drag the coordinates are unchanged, so the test expects
            // these getters to report the last pick, not the view.
            Assert.Equal((clickedLat, clickedLon), (map.GetLatitude(), map.GetLongitude()));

            // The wheel keeps the point under the cursor where it was.
            (double beforeLat, double beforeLon) = ClickMap(300, 80);
            // One wheel step at (300, 80); clicks at that pixel before and after must land on the
            // same place to seven decimals.
            Mouse((c, e) => c.OnMouseWheel(map, e), 300, 80, MouseButtons.None, 1);
            (double afterLat, double afterLon) = ClickMap(300, 80);
            Assert.Equal(beforeLat, afterLat, 7);
            Assert.Equal(beforeLon, afterLon, 7);

            // Past the deepest and the widest zoom a wheel step changes nothing, so a click lands
            // where it did.
            foreach (float step in new[] { 1f, -1f })
            {
                // Twenty steps in one direction are expected to reach that direction's zoom limit.
                // A further step, even at another cursor position, must then leave the view
                // unchanged, and with it the click at (50, 50).
                for (int i = 0; i < 20; i++) Mouse((c, e) => c.OnMouseWheel(map, e), 200, 160, MouseButtons.None, step);
                (double limitLat, double limitLon) = ClickMap(50, 50);
                Mouse((c, e) => c.OnMouseWheel(map, e), 50, 300, MouseButtons.None, step);
                Assert.Equal((limitLat, limitLon), ClickMap(50, 50));
            }
        }
    }
}
