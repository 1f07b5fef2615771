/*
 * Renders one aspect as a preview bitmap using an off-screen map with a single sheet that holds
 * three hidden sample geometries: a square, a two-point line and a point. Each Execute call makes
 * sure the aspect is in the aspects provider. Draw then picks a sample geometry from the geometry
 * type, or from the aspect's surface and line settings when no type is given. It binds the aspect
 * to that geometry, shows it, zooms to fit it and renders it in tiles into a new bitmap.
 * Afterwards the geometry is hidden again and unbound, so the same drawer can render the next
 * aspect.
 */
using Lanlavik.Data;
using Lanlavik.IC.Common;
using Lanlavik.IC.Common.Linq;
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common.Entities;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Representation;

namespace Lanlavik.PV.Core.Printing.Map
{
    public sealed class AspectDrawer : IDisposable
    {
        /// <summary>
        /// Off-screen drawing surface that the map engine draws on; Dispose sets it to null.
        /// </summary>
        private DrawBitmap _dbmp;
        /// <summary>
        /// Cannot be <see cref="Guid.Empty"/>
        /// </summary>
        private Guid _idSheet;
        private readonly PVMapEngine _mapEngine;
        private readonly ImagesProvider _imagesProvider;
        private readonly AspectsProvider _aspectsProvider;

        /// <summary>
        /// Device size of the drawing engine; Draw sizes each output bitmap from it, so set it
        /// before calling Execute.
        /// </summary>
        public Size Size
        {
            get { return _dbmp.Engine.DeviceSize; }
            set { _dbmp.Engine.DeviceSize = value; }
        }

        public float Dpi
        {
            get { return _dbmp.Dpi; }
            set { _dbmp.Dpi = value; }
        }

        public AspectDrawer()
        {
            // Starts at 128 by 128 pixels until a caller changes Size.
            _dbmp = new DrawBitmap(new Size(128, 128));
            _mapEngine = new PVMapEngine(_dbmp.Engine);
            _imagesProvider = new ImagesProvider();
            _aspectsProvider = new AspectsProvider();
            InitMap();
        }

        private Guid _idSquare;
        private Guid _idLine;
        private Guid _idPoint;

        /// <summary>
        /// Creates a fresh sheet and three sample geometries whose generated ids are kept in
        /// fields, because GetGeometryId returns one of them for every render.
        /// </summary>
        private void InitMap()
        {
            _idSheet = Guid.NewGuid();
            _idSquare = Guid.NewGuid();
            _idLine = Guid.NewGuid();
            _idPoint = Guid.NewGuid();
            _mapEngine.AddSheet(_idSheet);
            _mapEngine.ActiveSheetId = _idSheet;
            var square = new Square
            {
                PointA = new Point2d(-10, 10),
                PointB = new Point2d(10, 10)
            };
            var line = new Line();
            line.Points.Add(new Point2d(-10, -10));
            line.Points.Add(new Point2d(10, 10));
            var point = new Lanlavik.IC.Core.Geometries.Point
            {
                Position = new Point2d(5, 5)
            };
            IList<GeoObject> targets = new List<GeoObject>
            {
                new GeoObject(_idSquare, square),
                new GeoObject(_idLine, line),
                new GeoObject(_idPoint, point),
            };
            _mapEngine.LoadGeometries(_idSheet, _aspectsProvider, _imagesProvider, targets);

            // Hides every graphic on the active sheet, so only the geometry that Draw makes
            // visible ends up in the bitmap.
            foreach (var gr in _mapEngine.Content.Map.ActiveSheet)
            {
                gr.Visible = false;
            }
            // Grid and scale bar are switched off so they never appear in a preview.
            _mapEngine.Engine.Content.Settings.Grid.Visible = false;
            _mapEngine.Engine.Content.Settings.ScaleBar.Visible = false;
            _mapEngine.SetAspectPoint2dOnActiveSheet(preservezoom: true, aspectsProvider: _aspectsProvider, imagesProvider: _imagesProvider);
        }

        ~AspectDrawer()
        {
            Dispose(false);
        }

        /// <summary>
        /// The drawing surface is disposed only on the Dispose() path; from the finalizer the
        /// reference is just dropped, as other managed objects may already have been finalized.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_dbmp != null)
            {
                if (disposing)
                    _dbmp.Dispose();
                _dbmp = null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// This method gets the id of the geometry matching the input parameters. 
        /// </summary>
        /// <param name="aspect">The <see cref="Aspect"/> from which the inforamation will be taken</param>
        /// <param name="geoType">If non null this paramater is used to find the right geometry type corresponding</param>
        /// <returns>The <see cref="Guid"/> of the geometry object matching the aspect. </returns>
        /// <exception cref="NotSupportedException"> is thrown if the geometry type has no matching geometry object.
        /// </exception>
        private Guid GetGeometryId(Aspect aspect, ObjectBusinessKindGeometryType? geoType)
        {
            // With no geometry type, the aspect decides: surface settings select the square,
            // otherwise line settings select the line, and anything else falls back to the point.
            if (!geoType.HasValue)
            {
                if (aspect.AspectSurface != null)
                    return _idSquare;

                else if (aspect.AspectLine != null)
                    return _idLine;

                return _idPoint;
            }

            // All area-like types share the square; any other enum value throws
            // NotSupportedException, which propagates out of Execute.
            switch (geoType.Value)
            {
                //Point
                case ObjectBusinessKindGeometryType.GeoPoint:
                    return _idPoint;
                // Line
                case ObjectBusinessKindGeometryType.GeoLine:
                    return _idLine;
                // Polyline
                case ObjectBusinessKindGeometryType.GeoPolyline:
                // Surface
                case ObjectBusinessKindGeometryType.GeoSurface:
                //GeoRect
                case ObjectBusinessKindGeometryType.GeoRect:
                // Ellipse
                case ObjectBusinessKindGeometryType.GeoEllipse:
                //GeoArea
                case ObjectBusinessKindGeometryType.GeoArea:
                    return _idSquare;
                default:
                    throw new NotSupportedException();
            }
        }

        public Bitmap Execute(Guid idAspect, ObjectBusinessKindGeometryType? geoType, AspectDisplayKind aspectDisplayKind)
        {
            // Loads the aspect only when it is not already cached; the business result of the load
            // is not checked.
            if (!_aspectsProvider.ContainsKey(idAspect))
            {
                BusinessResult businessResult;
                _aspectsProvider.Load(idAspect.Yield(), out businessResult);
            }

            return Draw(idAspect, geoType, aspectDisplayKind);
        }

        public Bitmap Execute(Aspect aspect, ObjectBusinessKindGeometryType? geoType, AspectDisplayKind aspectDisplayKind)
        {
            // Any cached aspect with the same id is replaced, so the instance passed in is the one
            // drawn.
            if (_aspectsProvider.ContainsKey(aspect.Id))
                _aspectsProvider.Remove(aspect.Id);

            _aspectsProvider.Add(aspect.Yield());

            return Draw(aspect.Id, geoType, aspectDisplayKind);
        }

        private Bitmap Draw(Guid idAspect, ObjectBusinessKindGeometryType? geoType, AspectDisplayKind aspectDisplayKind)
        {
            // Both Execute overloads have put the aspect into the provider before this lookup.
            var aspect = _aspectsProvider[idAspect];
            var geoId = GetGeometryId(aspect, geoType);
            // Binds the aspect to the chosen sample geometry on the drawer's sheet.
            _mapEngine.SetAspects(_idSheet, _aspectsProvider, _imagesProvider, new[] { new KeyValuePair<Guid, Guid>(geoId, idAspect) }.ToList());
            Core.Map.UIMapForm.UIMapHelper.SetAspectDisplayKind(_mapEngine.Content.Map.ActiveSheet, aspectDisplayKind);
            var geometry = _mapEngine.Content.Map.ActiveSheet.Get(geoId);

            geometry.Visible = true;
            // Fits the view to this one geometry so it fills the bitmap whatever its coordinates.
            _dbmp.Engine.ToolManager.Zoom.ZoomToFitGeometries(_idSheet, geoId.Yield());
            // A new 32-bit ARGB bitmap is created for each call and handed to the caller, who owns
            // it.
            var bmp = new Bitmap(Size.Width, Size.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            var tiledDrawer = new DrawBitmapTiled(_dbmp, bmp);
            // Each MoveNext call advances the tiled rendering; the loop ends when it returns
            // false.
            while (tiledDrawer.MoveNext())
            {
            }
            // Hides the geometry and binds it to Guid.Empty, returning the sheet to its blank
            // state for the next call.
            geometry.Visible = false;
            _mapEngine.SetAspects(_idSheet, _aspectsProvider, _imagesProvider, new[] { new KeyValuePair<Guid, Guid>(geoId, Guid.Empty) }.ToList());

            // Do not dispose dbmp as we may reuse it
            return bmp;
        }
    }
}
