/*
 * Static client for a remote web service, built on ApiClient's token store and HTTP helpers.
 * Sign-in works in stages: StartSession opens a session, WaitForSession polls until a token is
 * saved, and EndSession notifies the server and deletes the stored token whatever the outcome. The
 * other request methods, apart from SearchLocations, load that token first. When it is absent they
 * return a signed-out result without a network call, and whenever the server answers 401 they
 * delete the token, so later calls behave as signed out. DownloadArchive also saves and unpacks a
 * zip under the user's Documents folder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Threading;
using App.Resources;

#nullable disable
namespace App.Picking;

internal static class GeoService
{
  /// <summary>
  /// Returns null when signed out or when the server rejects the token, which is then deleted; any
  /// other non-200 status throws. On success it reads a value nested one level inside the body and
  /// falls back to the default text when that value is null; a missing key throws from the
  /// dictionary indexer.
  /// </summary>
  public static string FetchRemoteString()
  {
    string token = ApiClient.LoadToken();
    if (token == null)
      return null;
    ApiClient.ApiResponse response = ApiClient.SendGet(StringTable2.GetText003(), token, 15000);
    if (response.StatusCode == 401)
    {
      ApiClient.DeleteToken();
      return null;
    }
    if (response.StatusCode != 200 || response.Body == null)
      throw new InvalidOperationException(response.ErrorMessage());
    return ApiClient.ToDictionary(response.Body[StringTable2.GetText004()])[StringTable2.GetText005()]?.ToString() ?? StringTable2.GetText006();
  }

  /// <summary>
  /// Starts sign-in without any stored token and throws on any non-200 reply, so callers must
  /// catch; the returned session carries the values WaitForSession needs.
  /// </summary>
  public static AuthSession StartSession()
  {
    ApiClient.ApiResponse response = ApiClient.SendRequest(StringTable2.GetText007(), new { }, null, 30000, default);
    if (response.StatusCode != 200 || response.Body == null)
      throw new InvalidOperationException(response.ErrorMessage());
    AuthSession session = new AuthSession();
    session.Token = response.Body[StringTable2.GetText008()].ToString();
    session.VerificationUri = response.Body[StringTable2.GetText009()].ToString();
    session.UserCode = response.Body[StringTable2.GetText010()].ToString();
    // The poll interval is truncated to whole seconds and floored at 2, e.g. 0.5 becomes 2 and 5.9
    // becomes 5, so polling never runs faster than every two seconds.
    session.IntervalSeconds = Math.Max(2, (int) ApiClient.ToDouble(response.Body[StringTable2.GetText011()]));
    // Expiry arrives as a relative number of seconds and is turned into an absolute UTC time,
    // which bounds the polling loop.
    session.ExpiresAt = DateTime.UtcNow.AddSeconds(ApiClient.ToDouble(response.Body[StringTable2.GetText012()]));
    return session;
  }

  /// <summary>Polls the device authorization request until approval.</summary>
  public static bool WaitForSession(AuthSession session, CancellationToken cancellationToken)
  {
    while (DateTime.UtcNow < session.ExpiresAt)
    {
      // Waits one interval before each poll; WaitOne returns true only when cancellation is
      // signalled, and that ends polling with false.
      if (cancellationToken.WaitHandle.WaitOne(TimeSpan.FromSeconds(session.IntervalSeconds)))
        return false;
      ApiClient.ApiResponse response;
      try
      {
        response = ApiClient.SendRequest(StringTable2.GetText013(), new Dictionary<string, object>()
        {
          [StringTable2.GetText008()] = session.Token
        }, null, 15000, default);
      }
      catch
      {
        // A transport error counts as transient: the loop waits and polls again until expiry.
        continue;
      }
      // A 202 means still pending and keeps the loop going; any other status ends polling.
      if (response.StatusCode != 202)
      {
        // Only a 200 that carries the access token key counts as approval; the token is persisted
        // so that later calls can load it.
        if (response.StatusCode == 200 && response.Body != null && response.Body.TryGetValue(StringTable2.GetText014(), out object accessToken))
        {
          ApiClient.SaveToken(accessToken.ToString());
          return true;
        }
        return false;
      }
    }
    return false;
  }

  /// <summary>
  /// The server notification is best effort and its errors are swallowed; the local token is
  /// deleted either way.
  /// </summary>
  public static void EndSession()
  {
    string token = ApiClient.LoadToken();
    if (token != null)
    {
      try
      {
        ApiClient.SendRequest(StringTable2.GetText015(), new { }, token, 10000, default);
      }
      catch
      {
      }
    }
    ApiClient.DeleteToken();
  }

  public static List<LatLonPoint> SearchLocations(string query)
  {
    string[] parts = query.Split(',');
    double latitude;
    double longitude;
    // Input of exactly two comma-separated invariant-culture numbers within latitude and longitude
    // ranges is used directly, without a request. For example "47.5, 8.25" yields one point, while
    // "95, 10" fails the range check and is sent as a search.
    if (parts.Length == 2 && double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out latitude) && double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out longitude) && Math.Abs(latitude) <= 90.0 && Math.Abs(longitude) <= 180.0)
    {
      return new List<LatLonPoint>()
      {
        new LatLonPoint()
        {
          Name = $"{latitude.ToString(StringTable2.GetText016())}{StringTable2.GetText017()}{longitude.ToString(StringTable2.GetText016())}",
          Latitude = latitude,
          Longitude = longitude
        }
      };
    }
    // Search sends no token; the query is URL-escaped, and non-200 replies throw.
    ApiClient.ApiResponse response = ApiClient.SendGet($"{StringTable2.GetText018()}{Uri.EscapeDataString(query)}", null, 30000);
    if (response.StatusCode != 200 || response.Body == null)
      throw new InvalidOperationException(response.ErrorMessage());
    List<LatLonPoint> locations = new List<LatLonPoint>();
    if (response.Body.TryGetValue(StringTable2.GetText019(), out object results))
    {
      foreach (object item in ApiClient.ToObjectArray(results))
      {
        Dictionary<string, object> result = ApiClient.ToDictionary(item);
        LatLonPoint location = new LatLonPoint();
        object name;
        // A result without a name takes the query text, and one without a description takes the
        // default text; latitude and longitude are required, and a missing key throws.
        location.Name = result.TryGetValue(StringTable2.GetText020(), out name) && name != null ? name.ToString() : query;
        object description;
        location.Description = result.TryGetValue(StringTable2.GetText021(), out description) && description != null ? description.ToString() : StringTable2.GetText006();
        location.Latitude = ApiClient.ToDouble(result[StringTable2.GetText022()]);
        location.Longitude = ApiClient.ToDouble(result[StringTable2.GetText023()]);
        locations.Add(location);
      }
    }
    return locations;
  }

  /// <summary>
  /// Sends a point request with a ten-minute timeout and returns the raw response, so callers must
  /// check the status themselves; with no token it returns a made-up 401 without contacting the
  /// server.
  /// </summary>
  public static ApiClient.ApiResponse SubmitPointQuery(
    LatLonPoint point,
    int resolution,
    bool includeBuildings,
    bool includeRoadMarkings,
    bool includeTexture,
    bool includeParcels,
    bool includeZones,
    CancellationToken cancellationToken = default)
  {
    string token = ApiClient.LoadToken();
    if (token == null)
      return new ApiClient.ApiResponse() { StatusCode = 401 };
    // The level value depends only on resolution: up to 1000 sends 4 and anything above sends 6,
    // e.g. 1000 gives 4 and 1001 gives 6.
    Dictionary<string, object> request = new Dictionary<string, object>()
    {
      [StringTable2.GetText022()] = point.Latitude,
      [StringTable2.GetText023()] = point.Longitude,
      [StringTable2.GetText024()] = resolution,
      [StringTable2.GetText025()] = resolution > 1000 ? 6 : 4,
      [StringTable2.GetText026()] = includeRoadMarkings,
      [StringTable2.GetText027()] = includeBuildings,
      [StringTable2.GetText028()] = includeTexture,
      [StringTable2.GetText029()] = includeParcels,
      [StringTable2.GetText030()] = includeZones,
      [StringTable2.GetText031()] = point.Name
    };
    ApiClient.ApiResponse response = ApiClient.SendRequest(StringTable2.GetText032(), request, token, 600000, cancellationToken);
    // A rejected token is deleted, and the 401 response is still returned.
    if (response.StatusCode == 401)
      ApiClient.DeleteToken();
    return response;
  }

  /// <summary>
  /// Returns null for every failure alike: no token, a non-200 status, or a missing or null id in
  /// the body.
  /// </summary>
  public static string LookupPlaceId(string name)
  {
    string token = ApiClient.LoadToken();
    if (token == null)
      return null;
    ApiClient.ApiResponse response = ApiClient.SendRequest(StringTable2.GetText033(), new { Value = name }, token, 10000, default);
    if (response.StatusCode == 401)
      ApiClient.DeleteToken();
    return response.StatusCode != 200 || response.Body == null || !response.Body.TryGetValue(StringTable2.GetText034(), out object placeId) || placeId == null ? null : placeId.ToString();
  }

  /// <summary>
  /// Failures are reported through error rather than exceptions, and each null return assigns
  /// error.
  /// </summary>
  public static string QueryPointValue(LatLonPoint point, int resolution, out string error)
  {
    error = null;
    string token = ApiClient.LoadToken();
    if (token == null)
    {
      error = StringTable2.GetText035();
      return null;
    }
    ApiClient.ApiResponse response = ApiClient.SendRequest(StringTable2.GetText036(), new { First = point.Latitude, Second = point.Longitude, Third = resolution }, token, 30000, default);
    if (response.StatusCode == 401)
      ApiClient.DeleteToken();
    if (response.StatusCode != 200 || response.Body == null)
    {
      error = response.ErrorMessage();
      return null;
    }
    if (response.Body.TryGetValue(StringTable2.GetText037(), out object value) && value != null)
      return value.ToString();
    error = StringTable2.GetText038();
    return null;
  }

  /// <summary>
  /// HTTP failures do not throw: each one comes back as an AccountInfo with ErrorText set and the
  /// other fields left at their defaults.
  /// </summary>
  public static AccountInfo GetAccountInfo()
  {
    string token = ApiClient.LoadToken();
    if (token == null)
      return new AccountInfo() { ErrorText = StringTable2.GetText035() };
    ApiClient.ApiResponse response = ApiClient.SendRequest(StringTable2.GetText039(), new { }, token, 15000, default);
    if (response.StatusCode == 401)
    {
      ApiClient.DeleteToken();
      return new AccountInfo() { ErrorText = StringTable2.GetText040() };
    }
    if (response.StatusCode != 200 || response.Body == null)
      return new AccountInfo() { ErrorText = response.ErrorMessage() };
    Dictionary<string, object> body = response.Body;
    AccountInfo info = new AccountInfo();
    info.IsEnabled = ReadBool(body, StringTable2.GetText041());
    info.Minimum = ReadInt(body, StringTable2.GetText042());
    info.Maximum = ReadInt(body, StringTable2.GetText043());
    object plan;
    info.PlanName = body.TryGetValue(StringTable2.GetText044(), out plan) && plan != null ? plan.ToString() : StringTable2.GetText006();
    info.Remaining = ReadInt(body, StringTable2.GetText045());
    // Quota and limit have separate Has flags so that an absent value can be told apart from zero,
    // unlike the ReadInt fields, which read an absent value as 0.
    if (body.TryGetValue(StringTable2.GetText046(), out object quota) && quota != null)
    {
      info.Quota = (int) ApiClient.ToDouble(quota);
      info.HasQuota = true;
    }
    if (body.TryGetValue(StringTable2.GetText047(), out object limit) && limit != null)
    {
      info.Limit = (int) ApiClient.ToDouble(limit);
      info.HasLimit = true;
    }
    return info;
  }

  /// <summary>
  /// Sends the same payload as SubmitPointQuery plus a variant, with a fifteen-minute timeout, and
  /// returns the path of a file extracted from the downloaded zip.
  /// </summary>
  public static DownloadResult DownloadArchive(
    LatLonPoint point,
    int resolution,
    bool includeBuildings,
    bool includeRoadMarkings,
    bool includeTexture,
    string variant,
    bool includeParcels,
    bool includeZones,
    CancellationToken cancellationToken = default)
  {
    string token = ApiClient.LoadToken();
    if (token == null)
      return new DownloadResult() { StatusCode = 401 };
    Dictionary<string, object> request = new Dictionary<string, object>()
    {
      [StringTable2.GetText022()] = point.Latitude,
      [StringTable2.GetText023()] = point.Longitude,
      [StringTable2.GetText024()] = resolution,
      [StringTable2.GetText048()] = variant,
      [StringTable2.GetText025()] = resolution > 1000 ? 6 : 4,
      [StringTable2.GetText026()] = includeRoadMarkings,
      [StringTable2.GetText027()] = includeBuildings,
      [StringTable2.GetText028()] = includeTexture,
      [StringTable2.GetText029()] = includeParcels,
      [StringTable2.GetText030()] = includeZones,
      [StringTable2.GetText031()] = point.Name
    };
    ApiClient.DownloadResponse download = ApiClient.SendBinaryRequest(StringTable2.GetText049(), request, token, 900000, cancellationToken);
    if (download.StatusCode == 401)
      ApiClient.DeleteToken();
    if (download.StatusCode != 200 || download.Content == null)
      return new DownloadResult() { StatusCode = download.StatusCode, ErrorMessage = download.Error };
    // Each download gets its own folder under Documents, named from the current UTC time, and both
    // the archive and its extracted contents go there.
    string documentsFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
    string appFolder = Path.Combine(documentsFolder, StringTable2.GetText050());
    string downloadsFolder = Path.Combine(appFolder, StringTable2.GetText051());
    string targetFolder = Path.Combine(downloadsFolder, DateTime.UtcNow.ToString(StringTable2.GetText052()));
    Directory.CreateDirectory(targetFolder);
    // The server's filename is sanitized before use; when the server gives no name, the default
    // archive name is used.
    string archivePath = Path.Combine(targetFolder, SanitizeFileName(download.FileName ?? StringTable2.GetText053()));
    File.WriteAllBytes(archivePath, download.Content);
    ZipFile.ExtractToDirectory(archivePath, targetFolder);
    // The first file matching the pattern anywhere under the folder is returned; if none matches,
    // the result is a 400 with a fixed message.
    string[] files = Directory.GetFiles(targetFolder, StringTable2.GetText054(), SearchOption.AllDirectories);
    for (int index = 0; index < files.Length; ++index)
    {
      string filePath = files[index];
      DownloadResult result = new DownloadResult();
      result.StatusCode = 200;
      result.FilePath = filePath;
      return result;
    }
    return new DownloadResult() { StatusCode = 400, ErrorMessage = StringTable2.GetText055() };
  }

  /// <summary>Make a download safe as a Windows filename.</summary>
  private static string SanitizeFileName(string fileName)
  {
    // Each invalid character becomes an underscore, e.g. "a:b?.zip" becomes "a_b_.zip" on Windows;
    // a blank result falls back to the default archive name.
    foreach (char invalidFileNameChar in Path.GetInvalidFileNameChars())
      fileName = fileName.Replace(invalidFileNameChar, '_');
    return string.IsNullOrWhiteSpace(fileName) ? StringTable2.GetText053() : fileName;
  }

  /// <summary>
  /// Missing or null keys read as 0, and the cast truncates numbers toward zero, e.g. 12.9 becomes
  /// 12.
  /// </summary>
  private static int ReadInt(Dictionary<string, object> values, string key)
  {
    return !values.TryGetValue(key, out object value) || value == null ? 0 : (int) ApiClient.ToDouble(value);
  }

  /// <summary>
  /// Missing or null keys read as false.
  /// </summary>
  private static bool ReadBool(Dictionary<string, object> values, string key)
  {
    return values.TryGetValue(key, out object value) && value != null && Convert.ToBoolean(value);
  }

  /// <summary>
  /// StartSession fills these fields; WaitForSession sends Token back under the same key and uses
  /// IntervalSeconds and ExpiresAt to pace and bound polling.
  /// </summary>
  public sealed class AuthSession
  {
    public string Token;
    public string VerificationUri;
    public string UserCode;
    public int IntervalSeconds;
    public DateTime ExpiresAt;
  }

  public sealed class LatLonPoint
  {
    public string Name;
    public string Description;
    public double Latitude;
    public double Longitude;

    /// <summary>
    /// Shows only the name when there is no description, otherwise the name, a separator and the
    /// description.
    /// </summary>
    public override string ToString()
    {
      return string.IsNullOrEmpty(this.Description) ? this.Name : this.Name + StringTable2.GetText345() + this.Description;
    }
  }

  /// <summary>
  /// StatusCode 200 comes with FilePath; other codes may carry ErrorMessage, and a 401 is also
  /// produced locally when no token is stored.
  /// </summary>
  public sealed class DownloadResult
  {
    public int StatusCode;
    public string FilePath;
    public string ErrorMessage;
  }

  public sealed class AccountInfo
  {
    public bool IsEnabled;
    public int Minimum;
    public int Maximum;
    public int Quota;
    public bool HasQuota;
    public string PlanName;
    public int Remaining;
    public int Limit;
    public bool HasLimit;
    public string ErrorText;
  }
}
