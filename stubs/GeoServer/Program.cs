// Stands in for the remote geo service that App.Picking.GeoService calls: device sign-in, search,
// account details, point value, place id, terrain data and the site archive, served on
// HttpListener at 127.0.0.1. Every route, JSON key and file name is the StringTable2 accessor
// GeoService (or TerrainBuilder, for the terrain data) uses.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;
using App.Resources;

namespace GeoServer;

/// <summary>
/// Main starts a Server on the port given as the first argument (5099 otherwise), prints its
/// address and then sleeps forever while a background thread answers requests. Handle matches each
/// request's path in a fixed order: first the verify page and the three routes that need no token,
/// then a bearer-token check, then the token-guarded routes. An exception thrown while handling is
/// turned into a 400 reply carrying its message. Reply chooses the content type from the body's
/// kind: HTML for a string, a zip for a byte array and JSON for anything else. A device entry is
/// approved through its verify page and can then be exchanged once for a token, which a later call
/// can remove. Terrain and archive replies are computed from a fixed height formula rather than
/// stored data, and the archive wraps the same JSON in a single zip entry.
/// </summary>
internal static class Program
{
  private static void Main(string[] args)
  {
    Server server = Server.Start(args.Length > 0 ? int.Parse(args[0]) : 5099);
    Console.WriteLine(server.Address);
    Thread.Sleep(Timeout.Infinite);
  }
}

/// <summary>
/// The service on one listener thread, so its state needs no locks. One free-plan account whose
/// remaining count falls with each terrain or archive served.
/// </summary>
public sealed class Server
{
  private const int Quota = 25;
  private readonly HttpListener listener = new HttpListener();
  private readonly Dictionary<string, (string UserCode, bool Approved, DateTime Expires)> devices = new Dictionary<string, (string, bool, DateTime)>();
  private readonly HashSet<string> tokens = new HashSet<string>();
  private readonly JsonElement[] places = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "places.json"))).RootElement.EnumerateArray().ToArray();
  private int remaining = Quota;

  public string Address { get; }

  private Server(int port) => this.Address = $"http://127.0.0.1:{port}/";

  public static Server Start(int port)
  {
    Server server = new Server(port);
    server.listener.Prefixes.Add(server.Address);
    server.listener.Start();
    new Thread(server.Run) { IsBackground = true }.Start();
    return server;
  }

  public void Stop() => this.listener.Close();

  private void Run()
  {
    while (true)
    {
      HttpListenerContext context;
      try
      {
        context = this.listener.GetContext();
      }
      catch (Exception)
      {
        return;
      }
      try
      {
        (int status, object body, string fileName) = this.Handle(context.Request);
        Server.Reply(context.Response, status, body, fileName);
      }
      catch (Exception ex)
      {
        try { Server.Reply(context.Response, 400, new { error = ex.Message }, null); } catch (Exception) { }
      }
    }
  }

  private (int, object, string) Handle(HttpListenerRequest request)
  {
    string path = request.RawUrl.TrimStart('/');
    JsonElement body = request.HasEntityBody ? JsonDocument.Parse(request.InputStream).RootElement : default;
    if (path.StartsWith("verify/"))
    {
      string code = Uri.UnescapeDataString(path.Substring(7));
      string device = this.devices.Keys.FirstOrDefault(k => this.devices[k].UserCode == code);
      if (device == null)
        return (404, "<p>Unknown code.</p>", null);
      this.devices[device] = this.devices[device] with { Approved = true };
      return (200, $"<p>Code {code} approved. You can close this page.</p>", null);
    }
    if (path == StringTable2.GetText007())
    {
      string device = Guid.NewGuid().ToString("N");
      string userCode = new string(Enumerable.Range(0, 8).Select(_ => (char) ('A' + Random.Shared.Next(26))).ToArray());
      this.devices[device] = (userCode, false, DateTime.UtcNow.AddSeconds(600));
      return (200, new Dictionary<string, object>
      {
        [StringTable2.GetText008()] = device, [StringTable2.GetText009()] = this.Address + "verify/" + userCode,
        [StringTable2.GetText010()] = userCode, [StringTable2.GetText011()] = 2, [StringTable2.GetText012()] = 600
      }, null);
    }
    if (path == StringTable2.GetText013())
    {
      string device = body.GetProperty(StringTable2.GetText008()).GetString();
      if (!this.devices.TryGetValue(device, out var entry) || entry.Expires < DateTime.UtcNow)
        return (400, new { error = "unknown or expired device code" }, null);
      if (!entry.Approved)
        return (202, new { }, null);
      this.devices.Remove(device);
      string token = Guid.NewGuid().ToString("N");
      this.tokens.Add(token);
      return (200, new Dictionary<string, object> { [StringTable2.GetText014()] = token }, null);
    }
    if (path.StartsWith(StringTable2.GetText018()))
    {
      string query = Uri.UnescapeDataString(path.Substring(StringTable2.GetText018().Length));
      return (200, new Dictionary<string, object>
      {
        [StringTable2.GetText019()] = this.places.Where(p => (p.GetProperty("name").GetString() + " " + p.GetProperty("description").GetString()).Contains(query, StringComparison.OrdinalIgnoreCase)).Select(p => new Dictionary<string, object>
        {
          [StringTable2.GetText020()] = p.GetProperty("name").GetString(), [StringTable2.GetText021()] = p.GetProperty("description").GetString(),
          [StringTable2.GetText022()] = p.GetProperty("lat").GetDouble(), [StringTable2.GetText023()] = p.GetProperty("lon").GetDouble()
        }).ToArray()
      }, null);
    }
    string header = request.Headers["Authorization"];
    string bearer = header != null && header.StartsWith("Bearer ") ? header.Substring(7) : null;
    if (bearer == null || !this.tokens.Contains(bearer))
      return (401, new { error = "unknown token" }, null);
    if (path == StringTable2.GetText015())
    {
      this.tokens.Remove(bearer);
      return (200, new { }, null);
    }
    if (path == StringTable2.GetText003())
      return (200, new Dictionary<string, object> { [StringTable2.GetText004()] = new Dictionary<string, object> { [StringTable2.GetText005()] = $"Free plan: {this.remaining} of {Quota} sites left." } }, null);
    if (path == StringTable2.GetText039())
    {
      // Minimum and Maximum are the service's sample sizes in metres, Limit the free plan's.
      return (200, new Dictionary<string, object>
      {
        [StringTable2.GetText041()] = true, [StringTable2.GetText042()] = 100, [StringTable2.GetText043()] = 5000, [StringTable2.GetText044()] = "Free",
        [StringTable2.GetText045()] = this.remaining, [StringTable2.GetText046()] = Quota, [StringTable2.GetText047()] = 2000
      }, null);
    }
    if (path == StringTable2.GetText036())
      return (200, new Dictionary<string, object> { [StringTable2.GetText037()] = Math.Round(Server.Height(body.GetProperty("First").GetDouble(), body.GetProperty("Second").GetDouble()), 1) }, null);
    if (path == StringTable2.GetText033())
    {
      string name = body.GetProperty("Value").GetString();
      JsonElement place = this.places.FirstOrDefault(p => string.Equals(p.GetProperty("name").GetString(), name, StringComparison.OrdinalIgnoreCase));
      return place.ValueKind == JsonValueKind.Undefined ? (404, new { error = "no such place" }, null) : (200, new Dictionary<string, object> { [StringTable2.GetText034()] = place.GetProperty("id").GetString() }, null);
    }
    if (path != StringTable2.GetText032() && path != StringTable2.GetText049())
      return (404, new { error = "no such route" }, null);
    if (this.remaining <= 0)
      return (429, new { error = "no sites left on this plan" }, null);
    Dictionary<string, object> data = Server.Terrain(body);
    this.remaining--;
    if (path == StringTable2.GetText032())
      return (200, data, null);
    using MemoryStream zip = new MemoryStream();
    using (ZipArchive archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
    using (Stream entry = archive.CreateEntry(StringTable2.GetText054()).Open())
      JsonSerializer.Serialize(entry, data);
    return (200, zip.ToArray(), string.Create(CultureInfo.InvariantCulture, $"site_{body.GetProperty(StringTable2.GetText022()).GetDouble():0.#####}_{body.GetProperty(StringTable2.GetText023()).GetDouble():0.#####}.zip"));
  }

  private static void Reply(HttpListenerResponse response, int status, object body, string fileName)
  {
    byte[] bytes = body as byte[] ?? (body is string html ? Encoding.UTF8.GetBytes(html) : JsonSerializer.SerializeToUtf8Bytes(body));
    response.StatusCode = status;
    response.ContentType = body is byte[] ? "application/zip" : body is string ? "text/html; charset=utf-8" : "application/json";
    if (fileName != null)
      response.AddHeader("Content-Disposition", $"attachment; filename=\"{fileName}\"");
    response.ContentLength64 = bytes.Length;
    response.OutputStream.Write(bytes);
    response.Close();
  }

  /// <summary>Ground height in metres, a smooth function of world position.</summary>
  private static double Height(double latitude, double longitude)
  {
    double north = latitude * 110540.0, east = longitude * 111320.0 * Math.Cos(latitude * Math.PI / 180.0);
    return 120.0 + 45.0 * Math.Sin(east / 830.0) * Math.Cos(north / 1170.0) + 18.0 * Math.Sin((east - north) / 410.0) + 6.0 * Math.Cos(east / 150.0 + north / 230.0);
  }

  /// <summary>
  /// Terrain data for a square of the requested size around the point, in metres east (x) and
  /// north (y) of it. The grid is a clamped degree-3 NURBS (count + 2 knots) with its control
  /// points at the knots' Greville abscissae, so x and y map linearly to the parameters.
  /// </summary>
  private static Dictionary<string, object> Terrain(JsonElement request)
  {
    double latitude = request.GetProperty(StringTable2.GetText022()).GetDouble(), longitude = request.GetProperty(StringTable2.GetText023()).GetDouble();
    double size = request.GetProperty(StringTable2.GetText024()).GetDouble(), half = size / 2.0;
    double metresEast = 111320.0 * Math.Cos(latitude * Math.PI / 180.0);
    bool Option(string key) => request.TryGetProperty(key, out JsonElement value) && value.ValueKind == JsonValueKind.True;
    // The requested detail level sets the grid: 3 spans per level.
    int spans = 3 * Math.Max(2, request.GetProperty(StringTable2.GetText025()).GetInt32());
    double[] knots = Enumerable.Range(0, spans + 5).Select(i => -half + size * Math.Clamp(i - 2, 0, spans) / spans).ToArray();
    double[] greville = Enumerable.Range(0, spans + 3).Select(i => (knots[i] + knots[i + 1] + knots[i + 2]) / 3.0).ToArray();
    double Ground(double x, double y) => Server.Height(latitude + y / 110540.0, longitude + x / metresEast);
    double offset = Math.Floor(greville.Min(x => greville.Min(y => Ground(x, y))) / 10.0) * 10.0;
    double Z(double x, double y) => Ground(x, y) - offset;
    double[] At(double x, double y) => new[] { x, y, Z(x, y) };
    double[][] Ring(double x0, double y0, double x1, double y1) => new[] { At(x0, y0), At(x1, y0), At(x1, y1), At(x0, y1) };
    double[][] road = Enumerable.Range(0, 5).Select(i => new[] { -half + size * i / 4.0, size * (-0.15 + 0.04 * Math.Sin(i * Math.PI / 2.0)) }).ToArray();
    Dictionary<string, object> Mesh(double[][] vertices, params int[][] faces) => new Dictionary<string, object> { [StringTable2.gl()] = vertices, [StringTable2.gM()] = faces };
    // A box footprint across x: width along y, length along x; from the ground up to top.
    Dictionary<string, object> Pier(double x, double y, double width, double length, double top) => new Dictionary<string, object>
    {
      [StringTable2.Es()] = x, [StringTable2.gm()] = y, [StringTable2.gN()] = 1.0, [StringTable2.gn()] = 0.0,
      [StringTable2.gO()] = width, [StringTable2.go()] = length, [StringTable2.gg()] = top, [StringTable2.gP()] = Z(x, y)
    };
    // The bridge crosses the road where it meets x = 0: a deck 6 m wide, 24 m long and 1 m thick
    // whose top is 6 m over the road, the deck's top face as its surface, and a pier either side.
    double roadY = road[2][1], deckTop = Z(0.0, roadY) + 6.0;
    double[][] Deck(double z) => new[] { new[] { -3.0, roadY - 12.0, z }, new[] { 3.0, roadY - 12.0, z }, new[] { 3.0, roadY + 12.0, z }, new[] { -3.0, roadY + 12.0, z } };
    // The features stand north-west of the site centre: a pyramid, a kiosk and a fence.
    double fx = -0.3 * size, fy = 0.3 * size, fz = Z(fx, fy);
    Dictionary<string, object> data = new Dictionary<string, object>
    {
      [StringTable2.GetText329()] = new Dictionary<string, object>
      {
        [StringTable2.fB()] = greville.Length, [StringTable2.fb()] = greville.Length, [StringTable2.fC()] = knots, [StringTable2.fc()] = knots,
        [StringTable2.fD()] = greville, [StringTable2.fd()] = greville, [StringTable2.fE()] = greville.Select(x => greville.Select(y => Math.Round(Z(x, y), 3)).ToArray()).ToArray()
      },
      [StringTable2.Et()] = new Dictionary<string, object>
      {
        [StringTable2.eN()] = new Dictionary<string, object> { [StringTable2.Fu()] = new[] { new Dictionary<string, object> { [StringTable2.FV()] = road, [StringTable2.Fv()] = 8.0 } } },
        [StringTable2.eP()] = new Dictionary<string, object> { [StringTable2.Et()] = new[] { Enumerable.Range(0, 8).Select(i => new[] { size * (0.22 + 0.1 * Math.Cos(i * Math.PI / 4.0)), size * (0.2 + 0.1 * Math.Sin(i * Math.PI / 4.0)) }).ToArray() } }
      },
      [StringTable2.fP()] = new[] { longitude - half / metresEast, latitude - half / 110540.0, longitude + half / metresEast, latitude + half / 110540.0 },
      [StringTable2.Gr()] = new Dictionary<string, object> { [StringTable2.GS()] = offset },
      [StringTable2.gE()] = new[]
      {
        new Dictionary<string, object>
        {
          [StringTable2.gF()] = "Road bridge",
          [StringTable2.ge()] = Mesh(Deck(deckTop - 1.0).Concat(Deck(deckTop)).ToArray(), new[] { 0, 3, 2, 1 }, new[] { 4, 5, 6, 7 }, new[] { 0, 1, 5, 4 }, new[] { 1, 2, 6, 5 }, new[] { 2, 3, 7, 6 }, new[] { 3, 0, 4, 7 }),
          [StringTable2.gg()] = Mesh(Deck(deckTop), new[] { 0, 1, 2, 3 }),
          [StringTable2.gI()] = new[] { Pier(0.0, roadY - 9.0, 1.2, 5.0, deckTop - 1.0), Pier(0.0, roadY + 9.0, 1.2, 5.0, deckTop - 1.0) }
        }
      },
      [StringTable2.gs()] = new Dictionary<string, object>
      {
        [StringTable2.gT()] = new[]
        {
          new Dictionary<string, object>
          {
            [StringTable2.GY()] = "Features", [StringTable2.gF()] = "Monument", [StringTable2.gc()] = StringTable2.gv(),
            [StringTable2.gt()] = Mesh(new[] { At(fx - 2.0, fy - 2.0), At(fx + 2.0, fy - 2.0), At(fx + 2.0, fy + 2.0), At(fx - 2.0, fy + 2.0), new[] { fx, fy, fz + 5.0 } }, new[] { 0, 1, 4 }, new[] { 1, 2, 4 }, new[] { 2, 3, 4 }, new[] { 3, 0, 4 })
          }
        },
        [StringTable2.gI()] = new[] { new Dictionary<string, object>(Pier(fx + 10.0, fy, 2.0, 2.0, Z(fx + 10.0, fy) + 3.0)) { [StringTable2.GY()] = "Features", [StringTable2.gF()] = "Kiosk" } },
        [StringTable2.Fu()] = new[]
        {
          new Dictionary<string, object>
          {
            [StringTable2.GY()] = "Features", [StringTable2.gF()] = "Fence",
            [StringTable2.gu()] = Enumerable.Range(0, 5).Select(i => At(fx + 5.0 * i, fy + 8.0)).Select(p => new[] { p[0], p[1], p[2] + 1.0 }).ToArray()
          }
        }
      }
    };
    if (Option(StringTable2.GetText027()))
      data[StringTable2.GetText308()] = Enumerable.Range(0, 3).Select(i =>
      {
        double x = size * (-0.3 + 0.1 * i), y = size * -0.02, w = size * 0.02, height = 6.0 + 3.0 * i;
        double[][] footprint = Ring(x - w, y - w, x + w, y + w);
        return new Dictionary<string, object>
        {
          [StringTable2.eE()] = footprint.Min(p => p[2]), [StringTable2.ee()] = height, [StringTable2.fO()] = footprint,
          [StringTable2.GetText020()] = $"{height} m", [StringTable2.ed()] = new[] { x, y }
        };
      }).ToArray();
    if (Option(StringTable2.GetText026()))
      data[StringTable2.Gx()] = new Dictionary<string, object>
      {
        [StringTable2.HE()] = new Dictionary<string, object>
        {
          [StringTable2.Gy()] = new[] { new Dictionary<string, object> { [StringTable2.gB()] = road.Select(p => new[] { p[0], p[1] + 0.08 }).ToArray(), [StringTable2.gb()] = road.Select(p => new[] { p[0], p[1] - 0.08 }).ToArray() } }
        }
      };
    if (Option(StringTable2.GetText028()))
    {
      double low = greville.Min(x => greville.Min(y => Z(x, y))), high = greville.Max(x => greville.Max(y => Z(x, y)));
      byte[] png = Server.Png(32, (column, row) =>
      {
        double t = (Z(-half + size * (column + 0.5) / 32.0, half - size * (row + 0.5) / 32.0) - low) / Math.Max(1e-9, high - low);
        return new[] { (byte) (92 + 104 * t), (byte) (148 + 16 * t), (byte) (79 + 29 * t) };
      });
      data[StringTable2.fe()] = new Dictionary<string, object>
      {
        [StringTable2.fF()] = StringTable2.fG() + ";base64," + Convert.ToBase64String(png),
        [StringTable2.ff()] = new Dictionary<string, object> { [StringTable2.fj()] = -half, [StringTable2.fK()] = half, [StringTable2.fk()] = -half, [StringTable2.fL()] = half }
      };
    }
    if (Option(StringTable2.GetText029()))
      data[StringTable2.eH()] = Enumerable.Range(0, 3).Select(i => new Dictionary<string, object>
      {
        [StringTable2.eh()] = Ring(size * (0.05 + 0.1 * i), size * -0.45, size * (0.15 + 0.1 * i), size * -0.3),
        [StringTable2.ei()] = $"{i + 1}", [StringTable2.ed()] = new[] { size * (0.1 + 0.1 * i), size * -0.375 }
      }).ToArray();
    if (Option(StringTable2.GetText030()))
      data[StringTable2.GetText320()] = new[] { new Dictionary<string, object> { [StringTable2.eh()] = Ring(size * -0.36, size * -0.06, size * -0.04, size * 0.02) } };
    return data;
  }

  /// <summary>An 8-bit RGB PNG of the given side, one colour per pixel.</summary>
  private static byte[] Png(int side, Func<int, int, byte[]> pixel)
  {
    byte[] raw = new byte[side * (side * 3 + 1)];
    for (int row = 0; row < side; row++)
      for (int column = 0; column < side; column++)
        pixel(column, row).CopyTo(raw, row * (side * 3 + 1) + 1 + column * 3);
    MemoryStream compressed = new MemoryStream();
    using (ZLibStream zlib = new ZLibStream(compressed, CompressionLevel.Optimal, true))
      zlib.Write(raw);
    byte[] header = new byte[13];
    BinaryPrimitives.WriteInt32BigEndian(header, side);
    BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), side);
    header[8] = 8;
    header[9] = 2;
    MemoryStream png = new MemoryStream();
    png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
    foreach ((string type, byte[] content) in new[] { ("IHDR", header), ("IDAT", compressed.ToArray()), ("IEND", new byte[0]) })
    {
      byte[] chunk = Encoding.ASCII.GetBytes(type).Concat(content).ToArray();
      uint crc = 0xFFFFFFFF;
      foreach (byte b in chunk)
      {
        crc ^= b;
        for (int k = 0; k < 8; k++)
          crc = (crc >> 1) ^ (0xEDB88320 & (0u - (crc & 1)));
      }
      byte[] number = new byte[4];
      BinaryPrimitives.WriteInt32BigEndian(number, content.Length);
      png.Write(number);
      png.Write(chunk);
      BinaryPrimitives.WriteUInt32BigEndian(number, ~crc);
      png.Write(number);
    }
    return png.ToArray();
  }
}
