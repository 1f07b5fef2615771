using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using Lanlavik.IC.Common;
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common.Map;
using Microsoft.Data.SqlClient;
using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.Map
{
    public class MapObjectStreamParameter
    {
        public ReadingDataMode ReadingDataMode { get; set; }

        public SqlDataReader StreamDataReader { get; set; }

        public List<PVMapObject> MapObjects { get; set; }

        public Dictionary<Guid, Lanlavik.PV.Common.Map.Labels.LabelMapDescription> DicLabels { get; set; }

        public Dictionary<Guid, Guid> DicAspects { get; set; }
        /// <summary>
        /// Indique s'il s'agit d'une synchronisation PUSH sur une entreprise PRIVEESUPERVISEE
        /// La différence porte sur l'utilisation du champ CHANGE_ID
        /// Pour les entreprises privées, cela permet de récupérer les carthos que l'on a supprimées depuis le référentiel global
        /// Ensuite on veut les supprimer de notre base PRIVEEsupervisée, donc on se sert du CHANGE_ID
        /// Mais pour PUSH cela ne se fait pas cela. On utilise l'Id donc pas de besoin du champ ChangeId
        /// Mais il est renomée en Id donc il y a un conflit avec le champ Id qui contient l'id du mapObject à upload
        /// donc il faut juste ignorer le champ Id dans ChangeId (car Id est déjà initialisé par le champ mapObjectId)
        /// </summary>
        public SyncAction SyncAction { get; set; }
    }

    /// <summary>
    /// A forward-only, read-only stream that serialises map objects on demand. Write, Flush, Seek,
    /// SetLength, Length and setting Position all throw.
    /// </summary>
    public class MapObjectsStream : Stream
    {
        /// <summary>
        /// This memory stream is used to store the last object serialized but which not yet been written in th destination stream
        /// </summary>
        private MemoryStream _nextStreamToWrite;
        private long _totalBytesRead = 0;
        private MapObjectStreamParameter _parameters;

        abstract class ColumnReader
        {
            public int Index { get; private set; }
            public string ColumnName { get; private set; }

            public ColumnReader(int index, string columnName)
            {
                Index = index;
                ColumnName = columnName;
            }
            public abstract void Read(SqlDataReader reader, PVMapObject mo);
        }

        class IdReader : ColumnReader
        {
            public IdReader(int index, string columnName) : base(index, columnName) { }

            public override void Read(SqlDataReader reader, PVMapObject mo)
            {
                mo.Id = reader.GetGuid(Index);
            }
        }

        class WkbReader : ColumnReader
        {
            public WkbReader(int index, string columnName) : base(index, columnName) { }

            public override void Read(SqlDataReader reader, PVMapObject mo)
            {
                // A NULL geometry column yields a null Wkb rather than an empty array.
                mo.Wkb = reader.IsDBNull(Index) ? null : reader.GetSqlBytes(Index).Value;
            }
        }

        class AreaReader : ColumnReader
        {
            public AreaReader(int index, string columnName) : base(index, columnName) { }

            public override void Read(SqlDataReader reader, PVMapObject mo)
            {
                // A NULL surface is read as an area of 0.
                mo.Area = reader.IsDBNull(Index) ? 0 : reader.GetDouble(Index);
            }
        }

        class SrsIdReader : ColumnReader
        {
            public SrsIdReader(int index, string columnName) : base(index, columnName) { }

            public override void Read(SqlDataReader reader, PVMapObject mo)
            {
                mo.SrsId = reader.GetString(Index);
            }
        }

        class SheetIdReader : ColumnReader
        {
            public SheetIdReader(int index, string columnName) : base(index, columnName) { }

            public override void Read(SqlDataReader reader, PVMapObject mo)
            {
                mo.SheetId = reader.GetGuid(Index);
            }
        }

        class ObjectBusinessKindIdReader : ColumnReader
        {
            public ObjectBusinessKindIdReader(int index, string columnName) : base(index, columnName) { }

            public override void Read(SqlDataReader reader, PVMapObject mo)
            {
                mo.ObjectBusinessKindId = reader.GetGuid(Index);
            }
        }

        class XMinReader : ColumnReader
        {
            public XMinReader(int index, string columnName) : base(index, columnName) { }

            public override void Read(SqlDataReader reader, PVMapObject mo)
            {
                // Each bound reader rebuilds the rectangle and copies the three other sides. The
                // four readers can therefore run in any column order without overwriting each
                // other.
                mo.Bounding = new Rectangle2d
                {
                    Left = reader.GetDouble(Index),
                    Right = mo.Bounding.Right,
                    Bottom = mo.Bounding.Bottom,
                    Top = mo.Bounding.Top,
                };
            }
        }

        class XMaxReader : ColumnReader
        {
            public XMaxReader(int index, string columnName) : base(index, columnName) { }

            public override void Read(SqlDataReader reader, PVMapObject mo)
            {
                mo.Bounding = new Rectangle2d
                {
                    Left = mo.Bounding.Left,
                    Right = reader.GetDouble(Index),
                    Bottom = mo.Bounding.Bottom,
                    Top = mo.Bounding.Top,
                };
            }
        }

        class YMinReader : ColumnReader
        {
            public YMinReader(int index, string columnName) : base(index, columnName) { }

            public override void Read(SqlDataReader reader, PVMapObject mo)
            {
                mo.Bounding = new Rectangle2d
                {
                    Left = mo.Bounding.Left,
                    Right = mo.Bounding.Right,
                    Bottom = reader.GetDouble(Index),
                    Top = mo.Bounding.Top,
                };
            }
        }

        class YMaxReader : ColumnReader
        {
            public YMaxReader(int index, string columnName) : base(index, columnName) { }

            public override void Read(SqlDataReader reader, PVMapObject mo)
            {
                mo.Bounding = new Rectangle2d
                {
                    Left = mo.Bounding.Left,
                    Right = mo.Bounding.Right,
                    Bottom = mo.Bounding.Bottom,
                    Top = reader.GetDouble(Index),
                };
            }
        }

        List<ColumnReader> _readers;

        /// <summary>
        /// Column readers are built only in DataBase mode, from the reader's schema.
        /// StreamDataReader must therefore be set and executed before construction. In DataList
        /// mode, MapObjects must be non-null instead.
        /// </summary>
        public MapObjectsStream(MapObjectStreamParameter parameters)
        {
            _parameters = parameters;
            if (_parameters.ReadingDataMode == ReadingDataMode.DataBase)
            {
                _readers = new List<ColumnReader>();
                RecognizeReaderColumns();
            }
            _totalBytesRead = 0;
        }

        protected override void Dispose(bool disposing)
        {
            // Disposing the stream closes the caller-supplied data reader as well. The reader must
            // not be used after the stream is disposed.
            if (_parameters.StreamDataReader != null)
            {
                _parameters.StreamDataReader.Close();
            }
            if (_nextStreamToWrite != null)
            {
                _nextStreamToWrite.Close();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Any column not listed returns null and is ignored by the caller. Matching is
        /// case-sensitive. CHANGE_ID, Id and MapObjectId all fill the same Id property, which is
        /// why duplicates are pruned afterwards.
        /// </summary>
        private static ColumnReader MakeColumnReader(string columnName, int index)
        {
            switch (columnName)
            {
                case "CHANGE_ID":
                case "Id":
                case "MapObjectId":
                    return new IdReader(index, columnName);
                case "BellatroWKB":
                    return new WkbReader(index, columnName);
                case "MapSurface":
                    return new AreaReader(index, columnName);
                case "SrsId":
                    return new SrsIdReader(index, columnName);
                case "SheetId":
                    return new SheetIdReader(index, columnName);
                case "ObjectBusinessKindId":
                    return new ObjectBusinessKindIdReader(index, columnName);
                case "Xmin":
                    return new XMinReader(index, columnName);
                case "Xmax":
                    return new XMaxReader(index, columnName);
                case "Ymin":
                    return new YMinReader(index, columnName);
                case "Ymax":
                    return new YMaxReader(index, columnName);
                default:
                    return null;
            }
        }

        private void RecognizeReaderColumns()
        {
            for(int i = 0; i < _parameters.StreamDataReader.FieldCount; i++)
            {
                string columnName = _parameters.StreamDataReader.GetName(i);
                // CHANGE_ID is skipped when the service-level sync action is Upload, and the Id
                // then comes from Id or MapObjectId. Otherwise the column is mapped.
                if (columnName == "CHANGE_ID" && SyncSqlQueryService.GetSyncAction() == SyncAction.Upload) continue;
                ColumnReader reader = MakeColumnReader(columnName, i);
                if (reader != null)
                {
                    _readers.Add(reader);
                }
            }

            // si on a une requête FastMapObjectQuery.SelectWithoutDeleted :
            // Il peut y avoir deux IdReader, celui pour la colonne "Id" de la table MapObjects et celui pour la colonne CHANGE_ID de la table ChangeLogs
            // La colonne CHANGE_ID contient un nombre croissant servant de marqueur de synchro. Normalement c'est ce que l'on veut pour la synchro, on écarte donc la colonne "Id" de la table MapObjects
            // Mais en utilisation "normale" c'est l'autre colonne Id que l'on veut
            if (_readers.Count(item => item is IdReader) > 1)
            {
                // When both CHANGE_ID and another Id column are mapped, CHANGE_ID wins. Without
                // it, MapObjectId wins. If neither is present, all Id readers stay and the last
                // one in column order sets mo.Id.
                var changeIdReader = _readers.FirstOrDefault(item => item.ColumnName == "CHANGE_ID");
                if (changeIdReader != null)
                {
                    _readers.RemoveAll(item => item is IdReader && item.ColumnName != "CHANGE_ID");
                }
                else
                {
                    var mapObjectIdReader = _readers.FirstOrDefault(item => item.ColumnName == "MapObjectId");
                    if (mapObjectIdReader != null)
                    {
                        _readers.RemoveAll(item => item is IdReader && item.ColumnName != "MapObjectId");
                    }
                }
            }
        }

        /// <summary>
        /// Fills the caller's buffer with up to count bytes at offset: first the bytes still
        /// pending from an object that did not fit last time, then whole objects until the buffer
        /// is full or the source is exhausted. Returning 0 signals end of stream, which happens
        /// only when nothing is pending and the reader or list yields no more objects.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            int nbBytesWritten = 0;

            if (_nextStreamToWrite != null)
            {
                // Have to write bytes from the previous stream
                int streamLength = Convert.ToInt32(_nextStreamToWrite.Length);
                if (streamLength <= count)
                {
                    _nextStreamToWrite.Read(buffer, offset, streamLength);
                    nbBytesWritten += streamLength;
                    _nextStreamToWrite.Close();
                    _nextStreamToWrite = null;
                }
                else
                {
                    _nextStreamToWrite.Read(buffer, offset, count);
                    // The pending bytes are re-wrapped from the unread tail. With 100 bytes
                    // pending and count 40, 40 bytes are copied and the new stream holds the last
                    // 60, so the next Read starts where this one stopped.
                    _nextStreamToWrite = new MemoryStream(_nextStreamToWrite.ToArray(), count, streamLength - count);
                    nbBytesWritten = count;
                }
            }

            PVMapObject pvMapObject;
            // One serializer instance is shared by every object written during this call.
            var pvMapObjectSerializer = new PVMapObjectSerializer();

            switch (_parameters.ReadingDataMode)
            {
                case ReadingDataMode.DataBase:
                    while (nbBytesWritten < count && _parameters.StreamDataReader.Read())
                    {
                        pvMapObject = new PVMapObject();
                        foreach (var reader in _readers)
                        {
                            reader.Read(_parameters.StreamDataReader, pvMapObject);
                        }
                        // In Upload mode, objects are sent as read from the columns, with no
                        // geometry parsing, label or aspect lookup.
                        if (_parameters.SyncAction != SyncAction.Upload)
                        {
                            // The geometry type is derived from the stored WKB and SrsId. Labels
                            // and aspects are looked up by the Id chosen above, so a CHANGE_ID
                            // value only matches if the dictionaries are keyed the same way.
                            GeometryBase geometryBase = GeometryBase.FromWKB(pvMapObject.Wkb, pvMapObject.SrsId);
                            pvMapObject.GeometryType = geometryBase.GeometryType;
                            if (_parameters.DicLabels != null && _parameters.DicLabels.TryGetValue(pvMapObject.Id, out Lanlavik.PV.Common.Map.Labels.LabelMapDescription labelMapDescription))
                            {
                                pvMapObject.Label = labelMapDescription.LabelContent;
                                pvMapObject.LabelPosition = labelMapDescription.LabelPosition;
                            }
                            if (_parameters.DicAspects != null && _parameters.DicAspects.TryGetValue(pvMapObject.Id, out Guid idAspect))
                            {
                                pvMapObject.IdAspect = idAspect;
                            }
                        }
                        nbBytesWritten = SerializeMapObject(buffer, offset, count, nbBytesWritten, pvMapObjectSerializer, pvMapObject);
                    }
                    break;
                case ReadingDataMode.DataList:
                    // The list is consumed from the front as objects are serialised. The caller's
                    // list is emptied, and the stream cannot be read twice.
                    while (nbBytesWritten < count && _parameters.MapObjects.Count > 0)
                    {
                        pvMapObject = new PVMapObject();
                        // In Upload mode, only the Id is carried over, and every other property
                        // keeps its default.
                        pvMapObject.Id = _parameters.MapObjects[0].Id;
                        // On fait une petite manipulation pour avoir 2 WKB, l'un pour le serveur et l'autre pour les carthos. 
                        // 2 WKB sont nécessaires car ils sont complementaires (si ton, ils ont bien le même sens de parcours, je sais pas si c'est bien ça mais il y a une perte suite au passage WKB invalide -> GeoObject -> WKB, il faut donc conserver au moins un deux de ces wkb )
                        if (_parameters.SyncAction != SyncAction.Upload)
                        {
                            GeometryBase geom = GeometryBase.FromWKB(_parameters.MapObjects[0].Wkb, _parameters.MapObjects[0].SrsId);
                            // The geometry is reversed before building the object, and the
                            // reversed WKB is stored with it. The ring direction sent differs from
                            // the one in the list.
                            geom.Reverse();
                            // GeoObjectToPVMapObject returns a fresh object, so sheet, kind and
                            // owner are copied back from the source afterwards.
                            pvMapObject = MapToolHelper.GeoObjectToPVMapObject(new GeoObject(pvMapObject.Id, geom));
                            pvMapObject.Wkb = geom.ToWKB();
                            pvMapObject.SheetId = _parameters.MapObjects[0].SheetId;
                            pvMapObject.ObjectBusinessKindId = _parameters.MapObjects[0].ObjectBusinessKindId;
                            pvMapObject.OwnerId = _parameters.MapObjects[0].OwnerId;
                        }
                        _parameters.MapObjects.RemoveAt(0);
                        nbBytesWritten = SerializeMapObject(buffer, offset, count, nbBytesWritten, pvMapObjectSerializer, pvMapObject);
                    }
                    break;
                default:
                    break;
            }

            // The running total includes leftover bytes from a previous call, so it equals the
            // total returned by all Read calls.
            _totalBytesRead += nbBytesWritten;
            return nbBytesWritten;
        }

        private int SerializeMapObject(byte[] buffer, int offset, int count, int nbBytesWritten, PVMapObjectSerializer serializer, PVMapObject pvMapObject)
        {
            byte[] pvMapObjectBuffer = serializer.Serialize(pvMapObject);
            // An object that exactly fills the remaining space takes the else branch. That leaves
            // a zero-length pending stream, which the next Read drains as zero bytes before
            // serialising further objects.
            if (pvMapObjectBuffer.Length < count - nbBytesWritten)
            {
                Array.Copy(pvMapObjectBuffer, 0, buffer, offset + nbBytesWritten, pvMapObjectBuffer.Length);
                nbBytesWritten += pvMapObjectBuffer.Length;
            }
            else
            {
                // Not enough room for the whole mapObject. Write a part before storing the remaining part in the next stream to write
                Array.Copy(pvMapObjectBuffer, 0, buffer, offset + nbBytesWritten, count - nbBytesWritten);
                // Keeps the part that did not fit. With count 50, 30 bytes already written and an
                // 80-byte object, 20 bytes are copied now and the remaining 60 start at index 20
                // of the object buffer.
                _nextStreamToWrite = new MemoryStream(pvMapObjectBuffer, count - nbBytesWritten, pvMapObjectBuffer.Length - (count - nbBytesWritten));
                // The buffer is now full, so the loops in Read stop after this object.
                nbBytesWritten = count;
            }

            return nbBytesWritten;

        }

        #region Called functions from the framework (when inheriting a Stream)
        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override void Flush()
        {
            throw new Exception("This stream does not support writing.");
        }

        public override long Length
        {
            get { throw new Exception("This stream does not support the Length property."); }
        }

        public override long Position
        {
            // Counts the bytes handed out by Read so far. This count is only readable, because the
            // stream cannot seek.
            get { return _totalBytesRead; }
            set { throw new Exception("This stream does not support the setting the Position property."); }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new Exception("This stream does not support seeking.");
        }

        public override void SetLength(long value)
        {
            throw new Exception("This stream does not support setting the Length.");
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new Exception("This stream does not support writing.");
        }
        #endregion
    }
}
