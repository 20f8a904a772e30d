using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mime;
using System.Text.Json;
using System.Threading;

#nullable disable
namespace App.Picking;

/// <summary>
/// HTTP and JSON plumbing for GeoService. The service address comes from the GEO_SERVICE_URL
/// environment variable, and the access token is kept in one file beside the log file.
/// </summary>
internal static class ApiClient
{
  /// <summary>
  /// Read on every access, so a changed variable applies to the next request; when it is unset, the
  /// fallback is a fixed local port.
  /// </summary>
  private static string BaseAddress => Environment.GetEnvironmentVariable("GEO_SERVICE_URL") ?? "http://127.0.0.1:5099/";

  /// <summary>
  /// Recomputed on each use: a file named "token" in the folder that holds MapPlugIn.LogFilePath.
  /// </summary>
  private static string TokenPath => Path.Combine(Path.GetDirectoryName(MapPlugIn.LogFilePath), "token");

  public static string LoadToken()
  {
    // Because of Trim, a file holding only whitespace counts as no token, and a trailing newline
    // is not sent in the Bearer header.
    string token = File.Exists(TokenPath) ? File.ReadAllText(TokenPath).Trim() : "";
    return token.Length > 0 ? token : null;
  }

  public static void SaveToken(string token)
  {
    // Creating the folder first keeps the first save from failing when the log folder does not
    // exist yet; an existing token file is overwritten.
    Directory.CreateDirectory(Path.GetDirectoryName(TokenPath));
    File.WriteAllText(TokenPath, token);
  }

  public static void DeleteToken()
  {
    // Deleting when no file exists does nothing.
    if (File.Exists(TokenPath))
      File.Delete(TokenPath);
  }

  public static ApiResponse SendGet(string path, string token, int timeoutMs)
  {
    // With no body Send leaves the method as GET, and the default token can never cancel, so this
    // call ends only by an answer, an error or the timeout.
    return ToResponse(Send(path, null, token, timeoutMs, default));
  }

  public static ApiResponse SendRequest(string path, object body, string token, int timeoutMs, CancellationToken cancellationToken)
  {
    return ToResponse(Send(path, body, token, timeoutMs, cancellationToken));
  }

  public static DownloadResponse SendBinaryRequest(string path, object body, string token, int timeoutMs, CancellationToken cancellationToken)
  {
    (int status, byte[] content, string disposition) = Send(path, body, token, timeoutMs, cancellationToken);
    DownloadResponse download = new DownloadResponse() { StatusCode = status, Content = content };
    // Dividing by 100 accepts any status from 200 to 299. On success a missing header leaves
    // FileName null. On failure the bytes go through ToResponse so the service's JSON error text
    // reaches Error: a 429 with {"error":"x"} gives "x (HTTP 429)".
    if (status / 100 == 2)
      download.FileName = disposition == null ? null : new ContentDisposition(disposition).FileName;
    else
      download.Error = ToResponse((status, content, disposition)).ErrorMessage();
    return download;
  }

  /// <summary>
  /// One request like MapControl's tile loader. A body makes it a JSON POST; non-2xx answers are
  /// returned, and a cancel aborts the request and throws OperationCanceledException.
  /// </summary>
  private static (int Status, byte[] Content, string Disposition) Send(string path, object body, string token, int timeoutMs, CancellationToken cancellationToken)
  {
    HttpWebRequest request = (HttpWebRequest) WebRequest.Create(BaseAddress.TrimEnd('/') + "/" + path);
    // Timeout bounds GetRequestStream and GetResponse, and ReadWriteTimeout bounds the stream
    // reads and writes; both use the same milliseconds.
    request.Timeout = timeoutMs;
    request.ReadWriteTimeout = timeoutMs;
    if (token != null)
      request.Headers[HttpRequestHeader.Authorization] = "Bearer " + token;
    // The registration aborts the request on cancel, and it runs at once if the token is already
    // cancelled. Disposing it when the call ends stops a later cancel from touching a finished
    // request.
    using (cancellationToken.Register(request.Abort))
    {
      try
      {
        if (body != null)
        {
          // Method and content type must be set before GetRequestStream, since the headers are
          // sent when the stream opens.
          request.Method = "POST";
          request.ContentType = "application/json";
          byte[] json = JsonSerializer.SerializeToUtf8Bytes(body, body.GetType());
          using (Stream stream = request.GetRequestStream())
            stream.Write(json, 0, json.Length);
        }
        HttpWebResponse response;
        try
        {
          response = (HttpWebResponse) request.GetResponse();
        }
        catch (WebException ex) when (ex.Response is HttpWebResponse failed)
        {
          // GetResponse throws for 4xx and 5xx answers but attaches the response, so those become
          // normal returns. Failures with no response, such as DNS errors or timeouts, still
          // propagate.
          response = failed;
        }
        using (response)
        using (MemoryStream memory = new MemoryStream())
        {
          // The whole body is buffered, because ToResponse parses it and SendBinaryRequest keeps
          // it. The header value is null when absent.
          response.GetResponseStream().CopyTo(memory);
          return ((int) response.StatusCode, memory.ToArray(), response.Headers["Content-Disposition"]);
        }
      }
      catch (WebException) when (cancellationToken.IsCancellationRequested)
      {
        // An abort surfaces as a WebException; when the token asked for it, the error is rethrown
        // as a cancellation carrying that token, so callers can tell a cancel from a network
        // failure.
        throw new OperationCanceledException(cancellationToken);
      }
    }
  }

  private static ApiResponse ToResponse((int Status, byte[] Content, string Disposition) answer)
  {
    // Body stays null for empty or non-JSON content (an HTML error page throws JsonException) and
    // for JSON whose root is not an object, because the as-cast then gives null.
    ApiResponse response = new ApiResponse() { StatusCode = answer.Status };
    try
    {
      using (JsonDocument document = JsonDocument.Parse(answer.Content))
        response.Body = ToPlain(document.RootElement) as Dictionary<string, object>;
    }
    catch (JsonException)
    {
    }
    return response;
  }

  /// <summary>JSON into plain values: dictionaries, object arrays, doubles, strings, bools, null.</summary>
  private static object ToPlain(JsonElement element)
  {
    switch (element.ValueKind)
    {
      case JsonValueKind.Object:
        return element.EnumerateObject().ToDictionary(p => p.Name, p => ToPlain(p.Value));
      case JsonValueKind.Array:
        return element.EnumerateArray().Select(ToPlain).ToArray();
      case JsonValueKind.Number:
        return element.GetDouble();
      case JsonValueKind.String:
        return element.GetString();
      case JsonValueKind.True:
        return true;
      case JsonValueKind.False:
        return false;
      default:
        return null;
    }
  }

  /// <summary>
  /// An absent or wrongly typed value gives a fresh empty container, so chained lookups need no
  /// null checks.
  /// </summary>
  public static Dictionary<string, object> ToDictionary(object value) => value as Dictionary<string, object> ?? new Dictionary<string, object>();

  public static object[] ToObjectArray(object value) => value as object[] ?? new object[0];

  /// <summary>
  /// The invariant culture matters only for string values, which parse "1.5" the same on any
  /// locale; null gives 0.
  /// </summary>
  public static double ToDouble(object value) => Convert.ToDouble(value, CultureInfo.InvariantCulture);

  public sealed class ApiResponse
  {
    public int StatusCode;
    public Dictionary<string, object> Body;

    /// <summary>The service's "error" text when it sent one, else the status code.</summary>
    public string ErrorMessage()
    {
      // For example, Body {"error":"no sites left"} with status 429 gives "no sites left (HTTP
      // 429)"; no body, or an error of null, gives "HTTP 429".
      return this.Body != null && this.Body.TryGetValue("error", out object error) && error != null ? $"{error} (HTTP {this.StatusCode})" : $"HTTP {this.StatusCode}";
    }
  }

  /// <summary>
  /// Exactly one of FileName and Error is set by SendBinaryRequest, depending on whether the status
  /// was 2xx.
  /// </summary>
  public sealed class DownloadResponse
  {
    public int StatusCode;
    public byte[] Content;
    public string FileName;
    public string Error;
  }
}
