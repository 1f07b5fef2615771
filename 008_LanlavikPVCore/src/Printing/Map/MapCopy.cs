/*
 * Copies map content from one ToolManager to another. Map copies sheets with their display
 * settings and geometry, while Icons, ImageFilters and Aspects each copy one other kind of data
 * and are called on their own. Map first adds every source sheet id to the destination, then walks
 * both sheet iterators together and copies each pair. The pairing depends on both iterators giving
 * sheets in the same order.
 */
using Lanlavik.IC.Core.Tools;
using System;

namespace Lanlavik.PV.Core.Printing.Map
{
    /// <summary>
    /// Helper that duplicates map data from a source ToolManager to a destination ToolManager.
    /// </summary>
    public static class MapCopy
    {
        public static void Map(ToolManager src, ToolManager dst)
        {
            foreach (var sheetId in src.Sheet.GetSheetsIds())
            {
                dst.Sheet.Add(sheetId);
            }

            using (var itSrc = src.Sheet.GetSheetIterator(new AllSheets()))
            using (var itDst = dst.Sheet.GetSheetIterator(new AllSheets()))
            {
                while (itSrc.MoveNext())
                {
                    // The result of this MoveNext is not checked. Each destination position is
                    // taken to match the current source sheet.
                    itDst.MoveNext();

                    itDst.Opacity = itSrc.Opacity;
                    itDst.ScaleMin = itSrc.ScaleMin;
                    itDst.ScaleMax = itSrc.ScaleMax;
                    itDst.DisplayKeepObjectOrder = itSrc.DisplayKeepObjectOrder;
                    itDst.BackSheet = itSrc.BackSheet;
                    itDst.Visible = itSrc.Visible;

                    // Source label styles are added to whatever styles the destination sheet
                    // already holds, not assigned over them.
                    itDst.VisibleLabelStyles.Add(itSrc.VisibleLabelStyles);
                    itDst.AspectRef = itSrc.AspectRef;

                    Sheet(src, dst, itSrc.Id);
                }
            }
        }

        public static void Sheet(ToolManager src, ToolManager dst, Guid idSheet)
        {
            using (var itGeo = src.IO.GetGeometryIterator(new WholeSheets(idSheet)))
            {
                while (itGeo.MoveNext())
                {
                    // Each geometry keeps its source id and aspect id and is loaded under the same
                    // sheet id.
                    dst.IO.LoadGeometry(idSheet,new Lanlavik.IC.Core.GeoObject(itGeo.IdGeometry, itGeo.GeometryRef, itGeo.IdAspect));
                }
            }
        }

        public static void Icons(ToolManager src, ToolManager dst)
        {
            foreach (var icoId in src.IO.GetIconIds())
            {
                // Each icon image is disposed once it has been loaded into the destination.
                using (var image = src.IO.GetIcon(icoId))
                {
                    dst.IO.LoadIcon(icoId, image);
                }
            }
        }

        public static void ImageFilters(ToolManager src, ToolManager dst)
        {
            // Destination filters are created first from the id list, then filled one by one with
            // source content.
            dst.IO.CreateImageFilters(src.IO.GetImageFilterIds());
            foreach (var imgfId in src.IO.GetImageFilterIds())
            {
                dst.IO.UpdateImageFilter(imgfId, src.IO.GetImageFilter(imgfId));
            }
        }

        public static void Aspects(ToolManager src, ToolManager dst)
        {
            foreach (var aspectId in src.Aspect.GetAspectIds())
            {
                dst.Aspect.Create(aspectId);
            }

            using (var it1 = src.Aspect.GetAspectIterator(src.Aspect.GetAspectIds()))
            using (var it2 = dst.Aspect.GetAspectIterator(src.Aspect.GetAspectIds()))
            {
                while (it1.MoveNext())
                {
                    it2.MoveNext();
                    AspectIterator.Copy(it1, it2);
                }
            }
        }
    }
}
