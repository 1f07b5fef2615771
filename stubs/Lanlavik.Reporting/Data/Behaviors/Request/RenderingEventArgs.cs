// Stand-in for the request arguments of Lanlavik.Reporting.Data.Behaviors.Request: what the rendering engine hands the behaviours
// (IRequestBehavior) with each request. The requests whose answer the engine reads carry it in settable members; the others
// tell the step alone.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Lanlavik.Reporting.Data.ReportDescription;

namespace Lanlavik.Reporting.Data.Behaviors.Request
{
    /// <summary>A step of the document (its start or end), with the package rendered.</summary>
    public class DocumentEventArgs : EventArgs
    {
        public DocumentPackage Package { get; set; }
    }

    /// <summary>A step of one report of the document (its start or end).</summary>
    public class ReportEventArgs : EventArgs
    {
        public string ReportName { get; set; }
    }

    /// <summary>The engine asks for the schema of a report's data.</summary>
    public class NeedSchemaEventArgs : EventArgs
    {
        public string ReportName { get; set; }
    }

    /// <summary>The engine asks for a file to attach to the document.</summary>
    public class NeedFileAttachmentEventArgs : EventArgs
    {
        public string FileName { get; set; }

        public Stream FileStream { get; set; }
    }

    /// <summary>The engine asks for the data of an occurrence of an array.</summary>
    public class NeedArrayOccurrenceDataEventArgs : EventArgs
    {
        public int OccurrenceNumber { get; set; }

        public List<FieldData> FieldsData { get; } = new List<FieldData>();
    }

    /// <summary>The engine asks for the background of a page.</summary>
    public class NeedBackgroundEventArgs : EventArgs
    {
        public int PageNumber { get; set; }

        public Stream Background { get; set; }
    }

    /// <summary>The engine asks for the fields of a detail.</summary>
    public class NeedDetailFieldsDataEventArgs : EventArgs
    {
        public List<FieldData> FieldsData { get; } = new List<FieldData>();
    }

    /// <summary>The engine asks for the data of an occurrence of a detail.</summary>
    public class NeedDetailOccurrenceDataEventArgs : EventArgs
    {
        public int OccurrenceNumber { get; set; }

        public List<FieldData> FieldsData { get; } = new List<FieldData>();
    }

    /// <summary>The engine asks whether a field's display format is overloaded.</summary>
    public class NeedDisplayFormatOverLoadEventArgs : EventArgs
    {
        public Field Field { get; set; }

        public string DisplayFormat { get; set; }
    }

    /// <summary>The engine asks for the display format styles.</summary>
    public class NeedDisplayFormatStyleEventArgs : EventArgs
    {
        public Dictionary<string, string> Styles { get; } = new Dictionary<string, string>();
    }

    /// <summary>The engine asks for the graphic styles.</summary>
    public class NeedGraphicStyleEventArgs : EventArgs
    {
        public Dictionary<string, string> Styles { get; } = new Dictionary<string, string>();
    }

    /// <summary>The engine asks for the fields of one occurrence (1-based) of an iteration.</summary>
    public class NeedIterationOccurrenceDataEventArgs : EventArgs
    {
        public NeedIterationOccurrenceDataEventArgs(Iteration iteration, int occurrenceNumber, IEnumerable<FieldData> fieldsData)
        {
            Iteration = iteration;
            OccurrenceNumber = occurrenceNumber;
            FieldsData = new List<FieldData>(fieldsData);
        }

        public Iteration Iteration { get; }

        public int OccurrenceNumber { get; }

        public List<FieldData> FieldsData { get; }
    }

    /// <summary>How an image field is cut into tiles: the image's size, the tiles' size and count, the last tile's size,
    /// and the resolution of the destination.</summary>
    public class TilesInfo
    {
        public Size SourceImageSize { get; set; }

        public Size TileSize { get; set; }

        public Size LastTileSize { get; set; }

        public int TileLines { get; set; }

        public int TilesPerLine { get; set; }

        public int DpiDest { get; set; }
    }

    /// <summary>The engine asks how an image field of that destination size is cut into tiles.</summary>
    public class NeedTilesInfoFieldEventArgs : EventArgs
    {
        public NeedTilesInfoFieldEventArgs(Field imageField, Size imageDestSize, int dpiDest)
        {
            ImageField = imageField;
            ImageDestSize = imageDestSize;
            TilesInfo = new TilesInfo { DpiDest = dpiDest };
        }

        public Field ImageField { get; }

        public Size ImageDestSize { get; }

        public TilesInfo TilesInfo { get; }
    }

    /// <summary>The engine asks for the image of one tile (column, line) of an image field.</summary>
    public class NeedTileDataFieldEventArgs : EventArgs
    {
        public NeedTileDataFieldEventArgs(Field imageField, TilesInfo tilesInfo, int tileIndexColumn, int tileIndexLine)
        {
            ImageField = imageField;
            TilesInfo = tilesInfo;
            TileIndexColumn = tileIndexColumn;
            TileIndexLine = tileIndexLine;
        }

        public Field ImageField { get; }

        public TilesInfo TilesInfo { get; }

        public int TileIndexColumn { get; }

        public int TileIndexLine { get; }

        /// <summary>Where the tile's image comes from.</summary>
        public ImageFieldDataSource TileSource { get; set; }

        /// <summary>The tile's image (a stream for a local image).</summary>
        public object TileValue { get; set; }
    }

    /// <summary>Where an image field's image comes from: the value given (a local image) or the data of the report.</summary>
    public enum ImageFieldDataSource
    {
        LocalImage,
        DataImage
    }

    /// <summary>The data of an image field: its value and where its image comes from.</summary>
    public class ImageFieldData : FieldData
    {
        public ImageFieldData(Field field)
            : base(field)
        {
        }

        public ImageFieldDataSource Source { get; set; }
    }

    /// <summary>The renderer asks for the next package of the document: the context handed back by the previous answer
    /// (null for the first), to be replaced by the context of the next one (null once the document is complete).</summary>
    public class NeedDocumentPackageEventArgs : EventArgs
    {
        public object Context { get; set; }

        public DocumentPackage Package { get; set; }
    }
}
