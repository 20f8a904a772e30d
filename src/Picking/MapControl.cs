/*
 * A pannable, zoomable slippy-map control that draws 256-pixel Web Mercator tiles around a center
 * kept in two forms: geographic (_centerLat/_centerLon) and world-pixel (_centerPixelX/Y) at the
 * current zoom. Drags and zooms move only the pixel center. A click outside the buttons moves only
 * the geographic center, where the sample square is drawn, and raises the view-changed handlers.
 * Paint asks GetTile for each visible tile. Missing tiles are downloaded in the background and
 * inserted into a bounded cache on the UI thread, which then repaints. Until a tile arrives, the
 * cached parent tile is scaled up in its place.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Rhino;
using Rhino.Geometry;
using Rhino.Input.Custom;
using Rhino.UI;
using Eto.Drawing;
using Eto.Forms;

#nullable disable

namespace App.Picking
{
    #region City Map

    internal sealed class MapControl : Drawable
    {
        /// <summary>
        /// Edge length in pixels of one tile; the world is TileSize * 2^zoom pixels wide at each
        /// zoom.
        /// </summary>
        private const int TileSize = 256;
        private const int MinZoom = 5;
        /// <summary>
        /// Manual zoom may reach 19, but SetCenter caps its computed zoom at 17.
        /// </summary>
        private const int MaxZoom = 19;

        private double _centerPixelX;
        private double _centerPixelY;
        private int _zoom = 15;
        private double _centerLat = 37.5665;
        private double _centerLon = 126.9780;
        private int _scaleMeters = 500;
        private bool _secondaryMode;
        /// <summary>
        /// Set on primary mouse down and cleared on mouse up; a value means a press is in progress
        /// that may become a drag or a click.
        /// </summary>
        private PointF? _dragOrigin;
        private double _dragStartCenterX;
        private double _dragStartCenterY;
        /// <summary>
        /// Stays false until the pointer travels more than 4 pixels, so a small jitter still counts
        /// as a click.
        /// </summary>
        private bool _dragMoved;

        private EventHandler _viewChanged;
        /// <summary>
        /// (-1, -1) means the pointer is outside the control; the button hover checks test X &gt;=
        /// 0 before using it.
        /// </summary>
        private PointF _hoverPoint = new PointF(-1, -1);
        /// <summary>
        /// Tile cache keyed by mode, zoom, x and y. Only the UI thread reads or writes it;
        /// downloads hand their results back through AsyncInvoke.
        /// </summary>
        private readonly Dictionary<string, Bitmap> _tiles = new Dictionary<string, Bitmap>();
        /// <summary>
        /// Insertion order of cached keys, used to evict the oldest tiles first once the count
        /// passes 400.
        /// </summary>
        private readonly Queue<string> _tileOrder = new Queue<string>();
        /// <summary>
        /// Keys with a download in flight, so repeated paints do not start a second download of the
        /// same tile.
        /// </summary>
        private readonly ConcurrentDictionary<string, bool> _pending = new ConcurrentDictionary<string, bool>();
        /// <summary>
        /// Caps concurrent tile downloads at six.
        /// </summary>
        private readonly SemaphoreSlim _gate = new SemaphoreSlim(6);
        private bool _disposed;
        private bool _overlayVisible;

        public MapControl()
        {
            BackgroundColor = Color.FromArgb(229, 231, 235, 255);
            CanFocus = true;
            RecalculateCenterPixel();
            MouseDown += HandleMouseDown;
            MouseMove += HandleMouseMove;
            MouseUp += HandleMouseUp;
            MouseWheel += HandleMouseWheel;
            MouseLeave += HandleMouseLeave;
        }

        public void AddViewChanged(EventHandler handler)
        {
            _viewChanged += handler;
        }

        public void RemoveViewChanged(EventHandler handler)
        {
            _viewChanged -= handler;
        }

        public double GetLatitude() => _centerLat;
        public double GetLongitude() => _centerLon;
        public bool IsOverlayVisible() => _overlayVisible;
        /// <summary>
        /// Once set to true, this code never sets it back to false.
        /// </summary>
        private void SetOverlayVisible(bool value) => _overlayVisible = value;

        public int GetScaleDistance() => _scaleMeters;

        public void SetScaleDistance(int value)
        {
            _scaleMeters = value;
            Invalidate();
        }

        /// <summary>
        /// Sets the geographic center and picks a zoom at which the sample square spans about 55%
        /// of the shorter side. Example: an 800x800 control gives 440 sample pixels; 500 m / 440 =
        /// 1.136 m per pixel; 156543.03392 (meters per pixel at zoom 0 on the equator) *
        /// cos(37.5665°) ≈ 124,100; divided by 1.136 ≈ 109,200; log2 ≈ 16.7; floor gives 16.
        /// </summary>
        public void SetCenter(double lat, double lon)
        {
            _centerLat = lat;
            _centerLon = lon;
            SetOverlayVisible(true);
            // Math.Max(1, ...) keeps the divisor nonzero before the control has a size.
            double samplePixels = Math.Max(1, Math.Min(Width, Height)) * 0.55;
            double metersPerScreenPixel = _scaleMeters / samplePixels;
            int zoom = (int)Math.Floor(Math.Log(156543.03392 * Math.Cos(lat * Math.PI / 180.0) / metersPerScreenPixel) / Math.Log(2.0));
            _zoom = Math.Max(MinZoom, Math.Min(17, zoom));
            // The pixel center depends on the zoom, so it must be recomputed after _zoom changes.
            RecalculateCenterPixel();
            Invalidate();
        }

        private void RecalculateCenterPixel()
        {
            _centerPixelX = LonToPixelX(_centerLon, _zoom);
            _centerPixelY = LatToPixelY(_centerLat, _zoom);
        }

        private static double ScaleAt(int zoom) => TileSize * Math.Pow(2, zoom);

        /// <summary>
        /// Maps -180..180 longitude linearly onto 0..world width; at zoom 0, longitude 0 gives x =
        /// 128.
        /// </summary>
        private static double LonToPixelX(double lon, int zoom) => (lon + 180.0) / 360.0 * ScaleAt(zoom);

        private static double LatToPixelY(double lat, int zoom)
        {
            // Clamped to the Web Mercator limit of about ±85.0511°, where the map becomes square;
            // at ±90° the log term would be infinite.
            double clamped = Math.Max(-85.0511, Math.Min(85.0511, lat));
            double sinLat = Math.Sin(clamped * Math.PI / 180);
            return (0.5 - Math.Log((1 + sinLat) / (1 - sinLat)) / (4 * Math.PI)) * ScaleAt(zoom);
        }

        private static double PixelXToLon(double x, int zoom) => (x / ScaleAt(zoom)) * 360.0 - 180.0;

        /// <summary>
        /// Inverse of LatToPixelY: y = 0 gives about 85.05°N and y = world height gives about
        /// 85.05°S.
        /// </summary>
        private static double PixelYToLat(double y, int zoom)
        {
            double n = Math.PI - 2.0 * Math.PI * y / ScaleAt(zoom);
            return 180.0 / Math.PI * Math.Atan(Math.Sinh(n));
        }

        /// <summary>
        /// Converts a location to control coordinates by offsetting its world pixel from the pixel
        /// center, which sits at the middle of the control.
        /// </summary>
        private PointF LocationToScreen(double lat, double lon)
        {
            double tx = LonToPixelX(lon, _zoom);
            double ty = LatToPixelY(lat, _zoom);
            return new PointF((float)(tx - _centerPixelX + Width / 2.0), (float)(ty - _centerPixelY + Height / 2.0));
        }

        private RectangleF ZoomInRect() => new RectangleF(Width - 48, 16, 32, 32);
        private RectangleF ZoomOutRect() => new RectangleF(Width - 48, 49, 32, 32);
        private RectangleF ModeSeoulRect() => new RectangleF(16, 16, 56, 30);
        private RectangleF ModeBusanRect() => new RectangleF(72, 16, 56, 30);

        /// <summary>
        /// Used only to choose the pointer cursor when no drag is in progress.
        /// </summary>
        private bool IsButtonAt(PointF p) => ZoomInRect().Contains(p) || ZoomOutRect().Contains(p) || ModeSeoulRect().Contains(p) || ModeBusanRect().Contains(p);

        private void HandleMouseDown(object sender, MouseEventArgs e)
        {
            // Only a press of the primary button alone starts a drag or click.
            if (e.Buttons != MouseButtons.Primary) return;
            Focus();
            _dragOrigin = e.Location;
            _dragStartCenterX = _centerPixelX;
            _dragStartCenterY = _centerPixelY;
            _dragMoved = false;
            e.Handled = true;
        }

        private void HandleMouseMove(object sender, MouseEventArgs e)
        {
            _hoverPoint = e.Location;
            if (_dragOrigin.HasValue && e.Buttons == MouseButtons.Primary)
            {
                float dx = e.Location.X - _dragOrigin.Value.X;
                float dy = e.Location.Y - _dragOrigin.Value.Y;
                // Uses the Manhattan distance from the press point. Example: moving 3 px right and
                // 2 px down gives 5 > 4, so it becomes a drag.
                if (!_dragMoved && (Math.Abs(dx) + Math.Abs(dy)) > 4)
                    _dragMoved = true;
                if (_dragMoved)
                {
                    // The map follows the pointer: dragging right by dx moves the center left by
                    // dx world pixels, relative to where the center was at mouse down.
                    _centerPixelX = _dragStartCenterX - dx;
                    _centerPixelY = _dragStartCenterY - dy;
                    Cursor = Cursors.Move;
                }
            }
            else
            {
                Cursor = IsButtonAt(e.Location) ? Cursors.Pointer : Cursors.Crosshair;
            }
            Invalidate();
        }

        private void HandleMouseUp(object sender, MouseEventArgs e)
        {
            // A click is a press that never passed the drag threshold; releasing after a drag only
            // ends the pan.
            bool click = _dragOrigin.HasValue && !_dragMoved;
            _dragOrigin = null;
            _dragMoved = false;
            Cursor = Cursors.Crosshair;
            if (!click) return;

            var p = e.Location;
            if (ZoomInRect().Contains(p)) { Zoom(new PointF(Width / 2f, Height / 2f), 1); return; }
            if (ZoomOutRect().Contains(p)) { Zoom(new PointF(Width / 2f, Height / 2f), -1); return; }
            // Switching mode changes which tile server GetTile uses and which cache keys it reads;
            // already cached tiles of the other mode stay in memory.
            if (ModeSeoulRect().Contains(p)) { _secondaryMode = false; Invalidate(); return; }
            if (ModeBusanRect().Contains(p)) { _secondaryMode = true; Invalidate(); return; }

            // Turns the clicked screen point into world pixels and then into latitude and
            // longitude. The pixel center is not changed, so the view stays put while the sample
            // square moves to the clicked point.
            _centerLon = PixelXToLon(_centerPixelX + p.X - Width / 2.0, _zoom);
            _centerLat = PixelYToLat(_centerPixelY + p.Y - Height / 2.0, _zoom);
            SetOverlayVisible(true);
            Invalidate();
            // Only this path raises the view-changed handlers; button clicks, drags, wheel zooms
            // and SetCenter do not.
            _viewChanged?.Invoke(this, EventArgs.Empty);
        }

        private void HandleMouseWheel(object sender, MouseEventArgs e)
        {
            Zoom(e.Location, e.Delta.Height > 0 ? 1 : -1);
            e.Handled = true;
        }

        /// <summary>
        /// Zooms one level while keeping the world point under the anchor fixed on screen. The
        /// anchor's world pixel is scaled by 2^(next - current), and the anchor's screen offset is
        /// subtracted back. Example: zooming in with the anchor 100 px right of center makes the
        /// new center 2*(center+100) - 100.
        /// </summary>
        private void Zoom(PointF anchor, int delta)
        {
            int nextZoom = Math.Max(MinZoom, Math.Min(MaxZoom, _zoom + delta));
            // At either zoom limit nothing changes and no repaint is requested.
            if (nextZoom == _zoom) return;
            double anchorX = _centerPixelX + anchor.X - Width / 2.0;
            double anchorY = _centerPixelY + anchor.Y - Height / 2.0;
            double scale = Math.Pow(2, nextZoom - _zoom);
            _centerPixelX = anchorX * scale - (anchor.X - Width / 2.0);
            _centerPixelY = anchorY * scale - (anchor.Y - Height / 2.0);
            _zoom = nextZoom;
            Invalidate();
        }

        private string TileUrl(int zoom, int x, int y)
        {
            // The two servers use different path layouts: one takes zoom/y/x and the other
            // zoom/x/y.
            return _secondaryMode
                ? $"https://a.basemaps.cartocdn.com/light_all/{zoom}/{y}/{x}"
                : $"https://tile.openstreetmap.org/{zoom}/{x}/{y}.png";
        }

        /// <summary>
        /// Returns the cached bitmap, or null while it is loading. TryAdd makes sure only the first
        /// request for a key starts a download.
        /// </summary>
        private Bitmap GetTile(int zoom, int x, int y)
        {
            // The key prefix tracks the mode, so tiles from the two servers never share a cache
            // entry.
            string key = $"{(_secondaryMode ? "national" : "seoul")}-{zoom}-{x}-{y}";
            Bitmap tile;
            if (_tiles.TryGetValue(key, out tile)) return tile;
            if (_pending.TryAdd(key, true))
            {
                string url = TileUrl(zoom, x, y);
                Task.Run(() => LoadTileAsync(key, url));
            }
            return null;
        }

        /// <summary>
        /// Runs off the UI thread. Any download failure leaves data null. The pending flag is still
        /// cleared on the UI thread, so a later paint asks for the tile again.
        /// </summary>
        private async Task LoadTileAsync(string key, string url)
        {
            await _gate.WaitAsync().ConfigureAwait(false);
            byte[] data = null;
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.UserAgent = "LandformStudio99ReferenceMap/1.0";
                request.Timeout = 15000;
                using (var response = request.GetResponse())
                using (var stream = response.GetResponseStream())
                using (var memory = new MemoryStream())
                {
                    stream.CopyTo(memory);
                    data = memory.ToArray();
                }
            }
            catch { }
            finally { _gate.Release(); }

            // Cache changes happen on the UI thread, where OnPaint and Dispose also use the cache.
            Application.Instance.AsyncInvoke(() =>
            {
                bool ignored;
                _pending.TryRemove(key, out ignored);
                // Results arriving after Dispose are dropped so no bitmap is added to a cleared
                // cache.
                if (_disposed || data == null) return;
                try
                {
                    var bmp = new Bitmap(new MemoryStream(data));
                    _tiles[key] = bmp;
                    _tileOrder.Enqueue(key);
                    // First-in, first-out eviction: the oldest keys are removed and their bitmaps
                    // disposed until at most 400 remain queued.
                    while (_tileOrder.Count > 400)
                    {
                        string old = _tileOrder.Dequeue();
                        Bitmap oldBmp;
                        if (_tiles.TryGetValue(old, out oldBmp)) { _tiles.Remove(old); oldBmp.Dispose(); }
                    }
                    Invalidate();
                }
                catch { }
            });
        }

        /// <summary>
        /// Works out the range of tile indices that covers the visible window in world pixels. Rows
        /// outside the world are skipped and columns wrap around the antimeridian.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            int w = Width, h = Height;
            int tileCount = 1 << _zoom;
            double left = _centerPixelX - w / 2.0;
            double top = _centerPixelY - h / 2.0;
            int firstX = (int)Math.Floor(left / TileSize);
            int firstY = (int)Math.Floor(top / TileSize);
            int lastX = (int)Math.Floor((left + w) / TileSize);
            int lastY = (int)Math.Floor((top + h) / TileSize);

            for (int ty = firstY; ty <= lastY; ty++)
            {
                if (ty < 0 || ty >= tileCount) continue;
                for (int tx = firstX; tx <= lastX; tx++)
                {
                    // Wraps in both directions. Example: at zoom 15 there are 32768 columns, so tx
                    // = -1 becomes 32767.
                    int wrappedX = ((tx % tileCount) + tileCount) % tileCount;
                    var rect = new RectangleF((float)(tx * TileSize - left), (float)(ty * TileSize - top), TileSize, TileSize);
                    var bmp = GetTile(_zoom, wrappedX, ty);
                    if (bmp != null) { g.DrawImage(bmp, rect); continue; }

                    // Fallback: scale from parent tile while waiting for the network tile.
                    if (_zoom <= MinZoom) continue;
                    // A tile's parent is at zoom - 1 with both indices halved; ty is never
                    // negative here because of the row check above.
                    string parentKey = $"{(_secondaryMode ? "national" : "seoul")}-{_zoom - 1}-{wrappedX / 2}-{ty / 2}";
                    Bitmap parent;
                    if (_tiles.TryGetValue(parentKey, out parent))
                    {
                        // Picks the parent quadrant that covers this tile. Example: an odd
                        // wrappedX and an even ty give the source square (128, 0, 128, 128), which
                        // is stretched to full tile size.
                        float sx = (wrappedX % 2) * TileSize / 2f;
                        float sy = (ty % 2) * TileSize / 2f;
                        g.DrawImage(parent, new RectangleF(sx, sy, TileSize / 2f, TileSize / 2f), rect);
                    }
                }
            }

            g.AntiAlias = true;
            if (IsOverlayVisible()) DrawSampleArea(g);
            DrawAttribution(g);
        }

        /// <summary>
        /// Draws a square about _scaleMeters on each side centered on the geographic center, using
        /// 111,320 m per degree of latitude and shrinking longitude degrees by cos(latitude).
        /// Example: 500 m gives a half-side of 250 m, about 0.00225° of latitude.
        /// </summary>
        private void DrawSampleArea(Graphics g)
        {
            double radius = _scaleMeters / 2.0;
            double latDelta = radius / 111320.0;
            // The 0.01 floor keeps the longitude span finite near the poles.
            double lonDelta = radius / (111320.0 * Math.Max(0.01, Math.Cos(_centerLat * Math.PI / 180.0)));
            PointF nw = LocationToScreen(_centerLat + latDelta, _centerLon - lonDelta);
            PointF se = LocationToScreen(_centerLat - latDelta, _centerLon + lonDelta);
            var rect = new RectangleF(nw, se);
            g.FillRectangle(Color.FromArgb(225, 29, 72, 28), rect);
            g.DrawRectangle(new Pen(Theme.DangerColor, 2), rect);

            PointF center = LocationToScreen(_centerLat, _centerLon);
            g.FillEllipse(Colors.White, new RectangleF(center.X - 6, center.Y - 6, 12, 12));
            g.FillEllipse(Theme.DangerColor, new RectangleF(center.X - 4, center.Y - 4, 8, 8));

            // Below 1000 the value is shown in meters; otherwise in kilometers with at most one
            // decimal. Example: 1500 shows "1.5 km sample".
            string scaleText = _scaleMeters < 1000 ? $"{_scaleMeters} m sample" : $"{_scaleMeters / 1000.0:0.#} km sample";
            var labelFont = Theme.BoldFont(8.5f);
            var labelSize = labelFont.MeasureString(scaleText);
            var label = new RectangleF(rect.X, rect.Y - labelSize.Height - 10, labelSize.Width + 14, labelSize.Height + 6);
            Theme.FillRoundRect(g, label, 5, Theme.DangerColor, null);
            g.DrawText(labelFont, Colors.White, label.X + 7, label.Y + 3, scaleText);
        }

        private void DrawAttribution(Graphics g)
        {
            // The toggle background covers both mode rectangles, which sit side by side.
            var modeRect = new RectangleF(ModeSeoulRect().X, ModeSeoulRect().Y, ModeSeoulRect().Width + ModeBusanRect().Width, ModeSeoulRect().Height);
            Theme.FillRoundRect(g, modeRect, 8, Colors.White, Theme.LightBorder);
            var activeRect = _secondaryMode ? ModeBusanRect() : ModeSeoulRect();
            // The active mode gets a dark inset pill, and its label is drawn in white to contrast
            // with it.
            Theme.FillRoundRect(g, new RectangleF(activeRect.X + 3, activeRect.Y + 3, activeRect.Width - 6, activeRect.Height - 6), 6, Theme.InkColor, null);
            var modeFont = Theme.DefaultFont(9);
            DrawCentered(g, modeFont, _secondaryMode ? Theme.InkColor : Colors.White, ModeSeoulRect(), "서울");
            DrawCentered(g, modeFont, _secondaryMode ? Colors.White : Theme.InkColor, ModeBusanRect(), "부산");

            var zoomRect = new RectangleF(ZoomInRect().X, ZoomInRect().Y, ZoomInRect().Width, ZoomInRect().Height * 2 + 1);
            Theme.FillRoundRect(g, zoomRect, 8, Colors.White, Theme.LightBorder);
            g.DrawLine(new Pen(Theme.LightBorder, 1), zoomRect.X + 6, ZoomOutRect().Y, zoomRect.Right - 6, ZoomOutRect().Y);
            var plusFont = Theme.DefaultFont(13);
            // A zoom button is highlighted only while the pointer is over it; _hoverPoint.X < 0
            // means the pointer has left the control.
            DrawCentered(g, plusFont, _hoverPoint.X >= 0 && ZoomInRect().Contains(_hoverPoint) ? Theme.DangerColor : Theme.InkColor, ZoomInRect(), "+");
            DrawCentered(g, plusFont, _hoverPoint.X >= 0 && ZoomOutRect().Contains(_hoverPoint) ? Theme.DangerColor : Theme.InkColor, ZoomOutRect(), "−");

            string model = IsOverlayVisible() ? "Model area · 배포 기준" : "Current input point";
            var smallFont = Theme.DefaultFont(9);
            var size = smallFont.MeasureString(model);
            var badge = new RectangleF(16, Height - size.Height - 28, size.Width + 20, size.Height + 12);
            Theme.FillRoundRect(g, badge, 8, Color.FromArgb(255, 255, 255, 235), Theme.LightBorder);
            g.DrawText(smallFont, Theme.InkColor, badge.X + 10, badge.Y + 6, model);

            // The credit text changes with the tile server in use.
            string attribution = _secondaryMode ? "© OpenStreetMap contributors · CARTO" : "© OpenStreetMap contributors";
            var attrFont = Theme.DefaultFont(7.5f);
            var attrSize = attrFont.MeasureString(attribution);
            g.FillRectangle(Color.FromArgb(255, 255, 255, 200), new RectangleF(Width - attrSize.Width - 10, Height - attrSize.Height - 4, attrSize.Width + 10, attrSize.Height + 4));
            g.DrawText(attrFont, Theme.MutedText, Width - attrSize.Width - 5, Height - attrSize.Height - 2, attribution);
        }

        private static void DrawCentered(Graphics g, Font font, Color color, RectangleF rect, string text)
        {
            var size = font.MeasureString(text);
            g.DrawText(font, color, rect.X + (rect.Width - size.Width) / 2f, rect.Y + (rect.Height - size.Height) / 2f, text);
        }

        protected override void Dispose(bool disposing)
        {
            // Set before anything else so tile callbacks already queued see the control as gone.
            _disposed = true;
            if (disposing)
            {
                foreach (var bmp in _tiles.Values) bmp.Dispose();
                _tiles.Clear();
            }
            base.Dispose(disposing);
        }

        private void HandleMouseLeave(object sender, MouseEventArgs e)
        {
            // Resets the hover marker so no zoom button stays highlighted after the pointer
            // leaves.
            _hoverPoint = new PointF(-1, -1);
            Invalidate();
        }

    }

    #endregion
}
