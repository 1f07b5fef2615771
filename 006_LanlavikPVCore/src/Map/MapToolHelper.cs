using Lanlavik.IC.Common;
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Operations.BoundingBoxes;
using Lanlavik.IC.Projections;
using Lanlavik.PV.Common.Map;

namespace Lanlavik.PV.Core.Map
{
    /// <summary>
    /// Provides basic methods for map manipulation.
    /// </summary>
    public static class MapToolHelper
    {
        /// <summary>Converts a <see cref="GeoObject"/> into a <see cref="PVMapObject"/>.</summary>
        /// <param name="geoObject">The <see cref="GeoObject"/> to convert.</param>
        /// <returns>A new instance of <see cref="PVMapObject"/>.</returns>
        public static PVMapObject GeoObjectToPVMapObject(this GeoObject geoObject)
        {
            GeometryBase geometry = geoObject.Geometry;
            Rectangle2d boundingBox;
            // The transformation cache is disposed as soon as the bounding box is computed.
            using (var transformationCache = new TransformationCache())
            {
                // The bounding box is computed in EPSG:3857, whatever SrsId the geometry itself
                // carries.
                GeoBoundingSrsComputer computer = new GeoBoundingSrsComputer(transformationCache, "EPSG:3857");
                boundingBox = computer.Compute(geometry, null);
            }
            var newPVMapObject = new PVMapObject()
            {
                Area = geoObject.Geometry.Area(),
                Bounding = boundingBox,
                GeometryType = geoObject.Geometry.GeometryType,
                Id = geoObject.Id,
                IdAspect = geoObject.IdAspect,
                SrsId = geoObject.Geometry.SrsId,
                Label = geoObject.Label != null ? geoObject.Label.Text : null,
                Wkb = geoObject.Geometry.ToWKB()
            };

            return newPVMapObject;
        }

        /// <summary>
        /// Creates PVMapObject from a GeometryRef object.
        /// </summary>
        /// <param name="geo">GeometryRef to convert to PVMapObject</param>
        /// <returns>The newly made PVMapObject</returns>
        public static PVMapObject MakePVMapObject(this GeometryRef geo)
        {
            var newPVMapObject = new PVMapObject()
            {
                Area = geo.Geometry.Area(),
                Bounding = geo.Bounding.Rect,
                GeometryType = geo.Geometry.GeometryType,
                Id = geo.Id,
                IdAspect = geo.IdAspect,
                SrsId = geo.Geometry.SrsId,
                Wkb = geo.Geometry.ToWKB()
            };

            return newPVMapObject;
        }
    }
}
