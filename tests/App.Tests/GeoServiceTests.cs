/*
 * Runs GeoService and ApiClient end to end against a GeoServer Server that GeoServerFixture starts
 * on a free loopback port and publishes through the GEO_SERVICE_URL environment variable. xUnit
 * gives the class one fixture, so its Token field carries a single sign-in's access token across
 * tests. Each test's constructor deletes the stored token, and UseToken stores the shared one
 * again. Tests that need a different address swap the variable through WithAddress, which always
 * restores the fixture's address. Disposing the fixture stops the server and deletes any stored
 * token.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using App.Picking;
using App.Resources;
using GeoServer;
using Rhino;
using Xunit;

namespace App.Tests
{
    /// <summary>The replacement on a free loopback port, with GEO_SERVICE_URL pointing at it.</summary>
    public sealed class GeoServerFixture : IDisposable
    {
        /// <summary>
        /// Started during field initialisation, so the server listens before the constructor points
        /// GEO_SERVICE_URL at its address.
        /// </summary>
        public readonly Server Replacement = Server.Start(GeoServerFixture.FreePort());
        /// <summary>
        /// Null until the class first signs in; after that, tests store this copy instead of
        /// signing in again.
        /// </summary>
        public string Token;

        /// <summary>
        /// The folder the download test empties before and after its run; its last two path parts
        /// come from StringTable2.
        /// </summary>
        public static string Downloads => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), StringTable2.GetText050(), StringTable2.GetText051());

        /// <summary>
        /// The variable is process-wide, so every GeoService call in the process goes to this
        /// server until WithAddress or another fixture changes it.
        /// </summary>
        public GeoServerFixture() => Environment.SetEnvironmentVariable("GEO_SERVICE_URL", this.Replacement.Address);

        /// <summary>
        /// Binding port 0 lets the OS choose an unused loopback port; the probe is stopped so the
        /// caller can bind that port itself.
        /// </summary>
        public static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            this.Replacement.Stop();
            // Leaves no token stored after the class, whichever test ran last.
            ApiClient.DeleteToken();
        }
    }

    public sealed class GeoServiceTests : IClassFixture<GeoServerFixture>
    {
        /// <summary>
        /// The same name and coordinates a search for innsbruck must return, so the site also
        /// serves as the expected search result.
        /// </summary>
        private static readonly GeoService.LatLonPoint Site = new GeoService.LatLonPoint { Name = "Innsbruck", Latitude = 47.2692, Longitude = 11.4041 };
        private readonly GeoServerFixture fixture;

        public GeoServiceTests(GeoServerFixture fixture)
        {
            this.fixture = fixture;
            // Each test starts signed out; tests that need a token call UseToken.
            ApiClient.DeleteToken();
        }

        /// <summary>Signs in as the panel does, with the verification address opened by a GET.</summary>
        private static bool SignIn()
        {
            GeoService.AuthSession session = GeoService.StartSession();
            // The GET plays the user's browser visit and completes before the wait starts, so
            // WaitForSession is expected to find the session done, store the token and return
            // true.
            using (HttpClient browser = new HttpClient()) browser.GetStringAsync(session.VerificationUri).Wait();
            return GeoService.WaitForSession(session, CancellationToken.None);
        }

        /// <summary>Stores the class's access token, signing in once.</summary>
        private void UseToken()
        {
            // The first caller does a full sign-in and caches the token; later callers put the
            // cached token back, since the constructor deleted it.
            if (this.fixture.Token == null) { Assert.True(SignIn()); this.fixture.Token = ApiClient.LoadToken(); }
            else ApiClient.SaveToken(this.fixture.Token);
        }

        /// <summary>Runs a call with the service address pointing elsewhere.</summary>
        private void WithAddress(string address, Action call)
        {
            Environment.SetEnvironmentVariable("GEO_SERVICE_URL", address);
            // The finally puts the fixture's address back even when an assertion inside the call
            // fails, so later tests never use the other address.
            try { call(); }
            finally { Environment.SetEnvironmentVariable("GEO_SERVICE_URL", this.fixture.Replacement.Address); }
        }

        [Fact]
        public void SignInStoresTokenAndSignOutDeletesIt()
        {
            Assert.True(SignIn());
            Assert.NotNull(ApiClient.LoadToken());
            // Signing out must also delete the stored token.
            GeoService.EndSession();
            Assert.Null(ApiClient.LoadToken());
        }

        [Fact]
        public void GetAccountInfoReadsThePlan()
        {
            UseToken();
            GeoService.AccountInfo info = GeoService.GetAccountInfo();
            Assert.Null(info.ErrorText);
            Assert.True(info.IsEnabled && info.HasQuota && info.Remaining > 0 && info.Remaining <= info.Quota);
            Assert.False(string.IsNullOrEmpty(info.PlanName));

            // With no sites left, the plan's limit still reads as a limit.
            Server spent = Server.Start(GeoServerFixture.FreePort());
            WithAddress(spent.Address, () =>
            {
                Assert.True(SignIn());
                while (GeoService.SubmitPointQuery(Site, 100, false, false, false, false, false).StatusCode == 200) { }
                info = GeoService.GetAccountInfo();
                Assert.True(info.Remaining == 0 && info.HasLimit && info.Limit == 2000);
            });
            spent.Stop();
        }

        [Fact]
        public void FetchRemoteStringReturnsTheNotice()
        {
            UseToken();
            GeoService.AccountInfo info = GeoService.GetAccountInfo();
            // The notice must use the same remaining and quota counts that GetAccountInfo reports.
            Assert.Equal($"Free plan: {info.Remaining} of {info.Quota} sites left.", GeoService.FetchRemoteString());
        }

        [Fact]
        public void SearchLocationsFindsPlacesAndReadsCoordinates()
        {
            // No token is stored here, so place search must work while signed out.
            GeoService.LatLonPoint found = Assert.Single(GeoService.SearchLocations("innsbruck"));
            Assert.Equal((Site.Name, Site.Latitude, Site.Longitude), (found.Name, found.Latitude, found.Longitude));
            // Even with the address set to port 1 on loopback, a query written as a latitude,
            // longitude pair must come back as one point: 46.5, 7.9 gives latitude 46.5 and
            // longitude 7.9.
            WithAddress("http://127.0.0.1:1/", () =>
            {
                GeoService.LatLonPoint point = Assert.Single(GeoService.SearchLocations("46.5, 7.9"));
                Assert.Equal((46.5, 7.9), (point.Latitude, point.Longitude));
            });
        }

        [Fact]
        public void QueryPointValueGivesTheHeight()
        {
            UseToken();
            // The value arrives as text and must parse to a positive number, with error left null.
            string value = GeoService.QueryPointValue(Site, 500, out string error);
            Assert.Null(error);
            Assert.True(double.Parse(value) > 0);
        }

        [Fact]
        public void LookupPlaceIdFindsListedPlacesOnly()
        {
            UseToken();
            // A listed name maps to the server's id text; an unknown name gives null rather than
            // an error.
            Assert.Equal("1004", GeoService.LookupPlaceId("Salzburg"));
            Assert.Null(GeoService.LookupPlaceId("Atlantis"));
        }

        [Fact]
        public void SubmitPointQueryBuildsAModel()
        {
            UseToken();
            ApiClient.ApiResponse response = GeoService.SubmitPointQuery(Site, 500, true, true, true, true, true);
            Assert.Equal(200, response.StatusCode);
            RhinoDoc doc = RhinoDoc.Create();
            // The response body goes straight into BuildFromDictionary. Each Contains below checks
            // one count in the builder's summary, framed by StringTable2 pieces: 3 in the first
            // two checks, 1 or 2 in the rest.
            string result = TerrainBuilder.BuildFromDictionary(doc, response.Body, Site.Name, 5.0, true, null, out _);
            Assert.True(TerrainBuilder.IsDocumentReady(doc));
            Assert.Contains($"{StringTable2.er()}3{StringTable2.eS()}", result);
            Assert.Contains($"{StringTable2.eT()}3{StringTable2.es()}", result);
            Assert.Contains($"{StringTable2.et()}1{StringTable2.es()}", result);
            Assert.Contains($"{StringTable2.eU()}1{StringTable2.eu()}2", result);
            Assert.Contains($"{StringTable2.eV()}1{StringTable2.eu()}1{StringTable2.ev()}1", result);
        }

        [Fact]
        public void DownloadArchiveReturnsTheExtractedFile()
        {
            UseToken();
            string downloads = GeoServerFixture.Downloads;
            // Emptying the folder first means the file checked below must come from this download;
            // the folder is deleted again at the end.
            if (Directory.Exists(downloads)) Directory.Delete(downloads, true);
            GeoService.DownloadResult result = GeoService.DownloadArchive(Site, 500, true, false, false, "v", false, false);
            Assert.Equal(200, result.StatusCode);
            Assert.Equal(StringTable2.GetText054(), Path.GetFileName(result.FilePath));
            Assert.True(new FileInfo(result.FilePath).Length > 0);
            Directory.Delete(downloads, true);
        }

        [Fact]
        public void ErrorPaths()
        {
            // No token: the authenticated jobs answer 401 or the sign-in text without a call.
            WithAddress("http://127.0.0.1:1/", () =>
            {
                Assert.Equal(401, GeoService.SubmitPointQuery(Site, 500, false, false, false, false, false).StatusCode);
                Assert.Equal(401, GeoService.DownloadArchive(Site, 500, false, false, false, "v", false, false).StatusCode);
                Assert.Equal(StringTable2.GetText035(), GeoService.GetAccountInfo().ErrorText);
                // QueryPointValue returns null and passes the sign-in text back through its out
                // parameter.
                Assert.Null(GeoService.QueryPointValue(Site, 500, out string error));
                Assert.Equal(StringTable2.GetText035(), error);
                Assert.Null(GeoService.FetchRemoteString());
                Assert.Null(GeoService.LookupPlaceId(Site.Name));
            });
            // A revoked token is refused and the stored copy deleted.
            Assert.True(SignIn());
            string revoked = ApiClient.LoadToken();
            GeoService.EndSession();
            // EndSession deleted the stored token, so the revoked one is written back to make the
            // next call present it.
            ApiClient.SaveToken(revoked);
            Assert.Null(GeoService.FetchRemoteString());
            Assert.Null(ApiClient.LoadToken());
            // A cancelled wait gives up.
            using (CancellationTokenSource cancel = new CancellationTokenSource())
            {
                cancel.Cancel();
                // The token is cancelled before the wait begins, so WaitForSession must return
                // false even though a session was started.
                Assert.False(GeoService.WaitForSession(GeoService.StartSession(), cancel.Token));
            }
            // A search result without latitude throws.
            using HttpListener other = new HttpListener();
            string address = $"http://127.0.0.1:{GeoServerFixture.FreePort()}/";
            other.Prefixes.Add(address);
            other.Start();
            // Answers exactly one request with a JSON object built from StringTable2 keys, holding
            // one entry, then closes the response; the listener is disposed when the method ends.
            Task.Run(() =>
            {
                HttpListenerContext context = other.GetContext();
                context.Response.OutputStream.Write(JsonSerializer.SerializeToUtf8Bytes(new Dictionary<string, object[]> { [StringTable2.GetText019()] = new object[] { new Dictionary<string, object> { [StringTable2.GetText020()] = "x", [StringTable2.GetText023()] = 1 } } }));
                context.Response.Close();
            });
            // The missing key must surface as a KeyNotFoundException from SearchLocations rather
            // than as an empty result.
            WithAddress(address, () => Assert.Throws<KeyNotFoundException>(() => GeoService.SearchLocations("x")));
        }
    }
}
