// Stand-in for the maker's framework renderer Lanlavik.IC.Core.DrawBitmap: draws the sheets of a map on a bitmap, each
// object filled with the colour of its aspect, over the zoomed extent. The map covers the engine's device surface
// (DeviceSize); a draw renders the part of it its ViewZone names, on a bitmap of the engine's ViewSize, at most the size
// the renderer was made with (MaxViewSize): a large surface is drawn in tiles (see DrawBitmapTiled).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Lanlavik.IC.Common;
using Lanlavik.IC.Core.Representation;
using NetTopologySuite.Geometries;

namespace Lanlavik.IC.Core
{
    public class DrawBitmap : IDisposable
    {
        private Bitmap _bitmap;

        public DrawBitmap(Size size)
        {
            MaxViewSize = size;
            _bitmap = new Bitmap(size.Width, size.Height);
            Engine = new MapEngine(size);
        }

        public MapEngine Engine { get; }

        /// <summary>The largest part of the surface drawn at once (the size the renderer was made with).</summary>
        public Size MaxViewSize { get; }

        /// <summary>The resolution the map is drawn at, in dots an inch.</summary>
        public float Dpi { get; set; } = 96f;

        /// <summary>Draws the background, then the objects of each sheet in the zoomed extent, in the engine's view zone.</summary>
        public void Draw()
        {
            Size viewSize = Engine.ViewSize;
            if (_bitmap.Width != viewSize.Width || _bitmap.Height != viewSize.Height)
            {
                _bitmap.Dispose();
                _bitmap = new Bitmap(Math.Max(1, viewSize.Width), Math.Max(1, viewSize.Height));
            }
            Size device = Engine.DeviceSize;
            Rectangle zone = Engine.ViewZone;
            using (Graphics graphics = Graphics.FromImage(_bitmap))
            {
                graphics.Clear(Engine.Content.Settings.BackgroundColor);
                Rectangle2d view = Engine.ToolManager.Zoom.View;
                if (view.Width <= 0 || view.Height <= 0 || device.Width <= 0 || device.Height <= 0)
                    return;
                double scaleX = device.Width / view.Width, scaleY = device.Height / view.Height;
                PointF ToPixel(Coordinate c) => new PointF((float)((c.X - view.Left) * scaleX - zone.X), (float)((view.Top - c.Y) * scaleY - zone.Y));
                foreach (SheetRef sheet in Engine.Content.Map.Sheets)
                {
                    foreach (GeoObject geoObject in sheet.Search(view, GeometryOrder.NotOrdered))
                    {
                        AspectRef aspect = Engine.Content.Aspects.Find(geoObject.IdAspect == Guid.Empty ? sheet.IdAspect : geoObject.IdAspect);
                        Color fill = aspect?.Surface?.FillColor ?? Color.Black;
                        for (int i = 0; i < geoObject.Geometry.Geometry.NumGeometries; i++)
                        {
                            if (geoObject.Geometry.Geometry.GetGeometryN(i) is NetTopologySuite.Geometries.Polygon polygon)
                            {
                                using (var path = new System.Drawing.Drawing2D.GraphicsPath(System.Drawing.Drawing2D.FillMode.Alternate))
                                {
                                    path.AddPolygon(polygon.ExteriorRing.Coordinates.Select(ToPixel).ToArray());
                                    foreach (LineString hole in polygon.InteriorRings)
                                        path.AddPolygon(hole.Coordinates.Select(ToPixel).ToArray());
                                    using (var brush = new SolidBrush(fill))
                                        graphics.FillPath(brush, path);
                                    if (aspect?.Surface != null && aspect.Surface.LineStyle != LineStyle.None)
                                        using (var pen = new Pen(fill))
                                            graphics.DrawPath(pen, path);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>A copy of the bitmap as last drawn; the caller disposes it.</summary>
        public Bitmap GetBitmap()
        {
            return new Bitmap(_bitmap);
        }

        public void Dispose()
        {
            _bitmap.Dispose();
        }
    }

    /// <summary>The look of a drawn map: the background colour, and whether the scale bar, the grid and the compass are
    /// drawn, and the size of the rasters' attribution text (the stand-in draws none of them).</summary>
    public class ContentSettings
    {
        public Color BackgroundColor { get; set; } = Color.White;

        public ScaleBarSetting ScaleBar { get; } = new ScaleBarSetting();

        public VisibleSetting Grid { get; } = new VisibleSetting();

        public CompassSetting Compass { get; } = new CompassSetting { Visible = false };

        public RasterAttributionSettings RasterAttributionSettings { get; } = new RasterAttributionSettings();
    }

    /// <summary>Whether the compass is drawn, and its margin from the right edge of the map (in millimetres).</summary>
    public class CompassSetting : VisibleSetting
    {
        public double MarginRight { get; set; }
    }

    /// <summary>How the attribution texts of the rasters shown (their copyright) are written: their size, in millimetres.</summary>
    public class RasterAttributionSettings
    {
        public double Size { get; set; }
    }

    public class VisibleSetting
    {
        public bool Visible { get; set; } = true;
    }

    /// <summary>The units a scale bar measures in.</summary>
    public enum UnitTypes
    {
        Metric,
        Imperial
    }

    /// <summary>Whether the scale bar is drawn, and in which units.</summary>
    public class ScaleBarSetting : VisibleSetting
    {
        public UnitTypes UnitType { get; set; } = UnitTypes.Metric;

        /// <summary>The height of the bar, in millimetres.</summary>
        public double Height { get; set; }
    }

    /// <summary>The extent a map shows: the rectangle zoomed to, widened by <see cref="ZoomToFitAdjust"/> (1: exactly) and
    /// to the bitmap's proportions around its centre.</summary>
    public class ZoomTool
    {
        private Size _size;
        private readonly MapEngineRef _content;

        public ZoomTool(Size size, MapEngineRef content = null)
        {
            _size = size;
            _content = content;
        }

        public double ZoomToFitAdjust { get; set; } = 1;

        /// <summary>Whether the user's zooms (wheel, keys) act on the map.</summary>
        public bool Active { get; set; }

        /// <summary>The smallest scale the user may zoom to; 0: no bound.</summary>
        public double ScaleMin { get; set; }

        /// <summary>The size of the surface the map is drawn on, in pixels.</summary>
        public Size DeviceSize
        {
            get => _size;
            internal set => _size = value;
        }

        public Rectangle2d View { get; private set; }

        /// <summary>Zooms to the box around the geometries of the visible sheets (nothing changes when they hold none).</summary>
        public void ZoomToFitMap() => ZoomToFitSheets(_content == null ? Enumerable.Empty<SheetRef>() : _content.Map.Sheets.Where(sheet => sheet.IsVisible));

        /// <summary>Zooms to the box around the geometries of those sheets (nothing changes when they hold none).</summary>
        public void ZoomToFitSheets(IEnumerable<Guid> sheetIds) => ZoomToFitSheets(_content == null ? Enumerable.Empty<SheetRef>() : sheetIds.Select(_content.Map.Sheets.Get).Where(sheet => sheet != null));

        private void ZoomToFitSheets(IEnumerable<SheetRef> sheets) => ZoomToFitBoxes(sheets.Where(sheet => sheet.Count != 0).Select(sheet => sheet.Bounding.Rect).ToList());

        /// <summary>Zooms to the box around those geometries of that sheet (nothing changes when it holds none of them).</summary>
        public void ZoomToFitGeometries(Guid sheetId, IEnumerable<Guid> ids)
        {
            SheetRef sheet = _content?.Map.Sheets.Get(sheetId);
            if (sheet == null)
                return;
            ZoomToFitBoxes(ids.Select(sheet.Get).Where(item => item?.Bounding != null && !item.Bounding.Empty).Select(item => item.Bounding.Rect).ToList());
        }

        private void ZoomToFitBoxes(List<Rectangle2d> boxes)
        {
            if (boxes.Count == 0)
                return;
            ZoomToFit(Rectangle2d.Union(boxes));
        }

        /// <summary>Metres of the map a metre of the screen (96 dots an inch) shows; setting it widens or narrows the view around its centre.</summary>
        public double Scale
        {
            get => _size.Width <= 0 || View.Width <= 0 ? _scale : View.Width / (_size.Width / 96.0 * 0.0254);
            set
            {
                _scale = value;
                if (_size.Width <= 0 || View.Width <= 0)
                    return;
                double width = value * _size.Width / 96.0 * 0.0254, height = width * _size.Height / _size.Width;
                double centreX = (View.Left + View.Right) / 2, centreY = (View.Bottom + View.Top) / 2;
                View = new Rectangle2d(centreX - width / 2, centreY - height / 2, width, height);
            }
        }

        private double _scale;

        /// <summary>The character zooming to the whole map; null: none.</summary>
        public char? ZoomToFitKeyChar { get; set; } = '*';

        /// <summary>A character typed on the map: the zoom-to-fit one zooms to the whole map.</summary>
        public void OnKeyChar(char keyChar)
        {
            if (ZoomToFitKeyChar == keyChar)
                ZoomToFitMap();
        }

        /// <summary>Whether a zoom keeps the scale between the bounds of the active sheet.</summary>
        public bool CoerceActiveSheetScale { get; set; } = true;

        /// <summary>Zooms to the whole map: the box around the geometries of the visible sheets.</summary>
        public void ZoomToFit() => ZoomToFitMap();

        public void ZoomToFit(Rectangle2d rect)
        {
            double width = rect.Width * ZoomToFitAdjust, height = rect.Height * ZoomToFitAdjust;
            double ratio = (double)_size.Width / _size.Height;
            if (width / ratio > height)
                height = width / ratio;
            else
                width = height * ratio;
            double centreX = (rect.Left + rect.Right) / 2, centreY = (rect.Bottom + rect.Top) / 2;
            View = new Rectangle2d(centreX - width / 2, centreY - height / 2, width, height);
            SheetRef active = CoerceActiveSheetScale ? _content?.Map.ActiveSheet : null;
            if (active?.MinScale != null && Scale < active.MinScale.Value)
                Scale = active.MinScale.Value;
            else if (active?.MaxScale != null && Scale > active.MaxScale.Value)
                Scale = active.MaxScale.Value;
        }
    }

    /// <summary>How the objects of a drawn map naming an aspect are drawn.</summary>
    public class AspectRef
    {
        public AspectRef(Guid id)
        {
            Id = id;
        }

        public Guid Id { get; }

        public AspectSurfaceRef Surface { get; set; }

        /// <summary>How points are drawn (an icon or a mark); null when the aspect draws none.</summary>
        public AspectPointRef Point { get; set; }
    }

    /// <summary>How the points of an aspect are drawn: the icon (by id in the engine's images) laid with its relative
    /// position on the point, blended with a colour, or a mark of that colour; sizes in tenths of a millimetre (a width
    /// of 0 keeps the icon's proportions from its height).</summary>
    public class AspectPointRef
    {
        public Color Color { get; set; }

        /// <summary>Id of the icon in the engine's images; empty for none.</summary>
        public string IconId { get; set; } = string.Empty;

        public double Width { get; set; }

        public double Height { get; set; }

        /// <summary>The colour the icon is blended with (white: as it is).</summary>
        public Color IconBlendColor { get; set; } = Color.White;

        /// <summary>The point of the icon laid on the point, from its bottom left (0, 0) to its top right (1, 1).</summary>
        public Point2d IconRelativePos { get; set; } = new Point2d(0.5, 0.5);

        internal AspectPointRef Clone() => (AspectPointRef)MemberwiseClone();
    }

    public class AspectSurfaceRef
    {
        public Color FillColor { get; set; }

        public LineStyle LineStyle { get; set; }

        public Color LineColor { get; set; }

        /// <summary>Width of the outline, in tenths of a millimetre.</summary>
        public double LineWidth { get; set; }

        public Color PatternColor { get; set; }

        /// <summary>Id of the icon the surface is hatched with; empty for none.</summary>
        public string PatternIconId { get; set; } = string.Empty;

        internal AspectSurfaceRef Clone() => (AspectSurfaceRef)MemberwiseClone();
    }

    public class AspectRefCollection : List<AspectRef>
    {
        public bool Contains(Guid id) => this.Any(item => item.Id == id);

        public AspectRef Find(Guid id) => this.FirstOrDefault(item => item.Id == id);

        /// <summary>Takes the aspect of that id out; false when there is none.</summary>
        public bool Remove(Guid id) => RemoveAll(item => item.Id == id) != 0;

        public AspectRef Add(Guid id)
        {
            var aspect = new AspectRef(id);
            Add(aspect);
            return aspect;
        }
    }
}
