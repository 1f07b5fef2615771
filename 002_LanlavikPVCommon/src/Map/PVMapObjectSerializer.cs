using System;
using System.IO;
using System.Linq;
using System.Text;

using Lanlavik.IC.Common;
using Lanlavik.IC.Core.Geometries;

namespace Lanlavik.PV.Common.Map
{
    /// <summary>
    /// Uses delta encoding. Each serialized object writes only the fields that differ from the
    /// previous object passed through this instance, and reading fills the missing fields from the
    /// previous object read. An instance therefore carries state: reading needs a fresh instance
    /// fed in the same order as writing. Serialize and Deserialize both update _lastPVMapObject.
    /// </summary>
    public class PVMapObjectSerializer
    {
        private PVMapObject _lastPVMapObject;

        public PVMapObjectSerializer()
        {
            _lastPVMapObject = null;
        }

        public PVMapObject Deserialize(Stream stream)
        {
            int error = 0;
            // The first short is the flag set that tells which fields follow.
            PVMapObjectStreamContent content = (PVMapObjectStreamContent)SerializerHelper.ReadShortFromStream(stream, out error);

            if (error == 0)
            {
                return null;
            }

            PVMapObject pvMapObject = new PVMapObject();
            this.ReadData(stream, content, pvMapObject);
            // The object becomes the reference for the next call only once it has been fully read.
            _lastPVMapObject = pvMapObject;

            return _lastPVMapObject;
        }

        private void ReadData(Stream stream, PVMapObjectStreamContent content, PVMapObject pvMapObject)
        {
            int error = 0;

            //Id Always exist
            pvMapObject.Id = SerializerHelper.ReadGuidFromStream(stream, out error);

            // The read order must match the write order in Serialize exactly: Id, Wkb,
            // GeometryType, Bounding, Area, Label, LabelPosition, IdAspect, SrsId, SheetId,
            // ObjectBusinessKindId, OwnerId.
            if ((content & PVMapObjectStreamContent.Geom) == PVMapObjectStreamContent.Geom)
            {
                pvMapObject.Wkb = SerializerHelper.ReadBytesArrayFromStream(stream, out error);
            }

            // A missing flag means "same as the previous object". With no previous object, the
            // field keeps its default.
            if ((content & PVMapObjectStreamContent.GeometryType) == PVMapObjectStreamContent.GeometryType)
            {
                pvMapObject.GeometryType = (GeometryType)SerializerHelper.ReadIntFromStream(stream, out error);
            }
            else if (_lastPVMapObject != null)
            {
                pvMapObject.GeometryType = _lastPVMapObject.GeometryType;
            }

            if ((content & PVMapObjectStreamContent.Bouding) == PVMapObjectStreamContent.Bouding)
            {
                pvMapObject.Bounding = ReadBoundingFromStream(stream);
            }
            else if (_lastPVMapObject != null)
            {
                pvMapObject.Bounding = _lastPVMapObject.Bounding;
            }

            if ((content & PVMapObjectStreamContent.Area) == PVMapObjectStreamContent.Area)
            {
                pvMapObject.Area = SerializerHelper.ReadDoubleFromStream(stream, out error);
            }
            else if (_lastPVMapObject != null)
            {
                pvMapObject.Area = _lastPVMapObject.Area;
            }

            // Label is never inherited. A missing flag or a length of 0 both give null.
            if ((content & PVMapObjectStreamContent.Label) == PVMapObjectStreamContent.Label)
            {
                // The length prefix counts chars, not bytes.
                int stringSize = SerializerHelper.ReadIntFromStream(stream, out error);
                int i = 0;
                char[] chars = new char[stringSize];
                for (i = 0; i < stringSize; i++)
                {
                    chars[i] = SerializerHelper.ReadCharFromStream(stream, out error);
                }

                if (stringSize > 0)
                {
                    pvMapObject.Label = new String(chars);
                }
                else
                {
                    pvMapObject.Label = null;
                }
            }
            else
            {
                pvMapObject.Label = null;
            }

            // LabelPosition is never inherited either, so a missing flag leaves it unset.
            if ((content & PVMapObjectStreamContent.LabelPosition) == PVMapObjectStreamContent.LabelPosition)
            {
                pvMapObject.LabelPosition = new Map.Labels.LabelPosition();
                pvMapObject.LabelPosition.Anchor = new IC.Common.Point2d(SerializerHelper.ReadDoubleFromStream(stream, out error),
                    SerializerHelper.ReadDoubleFromStream(stream, out error));
                pvMapObject.LabelPosition.Base = new IC.Common.Point2d(SerializerHelper.ReadDoubleFromStream(stream, out error),
                    SerializerHelper.ReadDoubleFromStream(stream, out error));
            }

            if ((content & PVMapObjectStreamContent.IdApsect) == PVMapObjectStreamContent.IdApsect)
            {
                pvMapObject.IdAspect = SerializerHelper.ReadGuidFromStream(stream, out error);
            }
            else if (_lastPVMapObject != null)
            {
                pvMapObject.IdAspect = _lastPVMapObject.IdAspect;
            }

            if ((content & PVMapObjectStreamContent.SrsId) == PVMapObjectStreamContent.SrsId)
            {
                int sSize = SerializerHelper.ReadIntFromStream(stream, out error);
                int i = 0;
                char[] chars = new char[sSize];
                for (i = 0; i < sSize; i++)
                {
                    chars[i] = SerializerHelper.ReadCharFromStream(stream, out error);
                }

                pvMapObject.SrsId = new String(chars);
            }
            else if (_lastPVMapObject != null)
            {
                pvMapObject.SrsId = _lastPVMapObject.SrsId;
            }

            if ((content & PVMapObjectStreamContent.SheetId) == PVMapObjectStreamContent.SheetId)
            {
                pvMapObject.SheetId = SerializerHelper.ReadGuidFromStream(stream, out error);
            }
            else if (_lastPVMapObject != null)
            {
                pvMapObject.SheetId = _lastPVMapObject.SheetId;
            }

            if ((content & PVMapObjectStreamContent.ObjectBusinessKindId) == PVMapObjectStreamContent.ObjectBusinessKindId)
            {
                pvMapObject.ObjectBusinessKindId = SerializerHelper.ReadGuidFromStream(stream, out error);
            }
            else if (_lastPVMapObject != null)
            {
                pvMapObject.ObjectBusinessKindId = _lastPVMapObject.ObjectBusinessKindId;
            }

            if ((content & PVMapObjectStreamContent.OwnerId) == PVMapObjectStreamContent.OwnerId)
            {
                pvMapObject.OwnerId = SerializerHelper.ReadGuidFromStream(stream, out error);
            }
            else if (_lastPVMapObject != null)
            {
                pvMapObject.OwnerId = _lastPVMapObject.OwnerId;
            }
        }

        public byte[] Serialize(PVMapObject pvMapObject)
        {
            MemoryStream memoryStream = new MemoryStream();
            PVMapObjectStreamContent streamContent = 0;

            // Without geometry, only Id and possibly SheetId are written. The reader takes every
            // other field from the previous object.
            if (pvMapObject.Wkb != null)
            {
                streamContent = PVMapObjectStreamContent.Geom;

                // A null Bounding is never written, so the reader keeps the previous bounding
                // rather than null.
                if (pvMapObject.Bounding != null && (_lastPVMapObject == null || pvMapObject.Bounding != _lastPVMapObject.Bounding)
                    || (pvMapObject.Bounding != null && _lastPVMapObject == null))
                {
                    streamContent |= PVMapObjectStreamContent.Bouding;
                }

                // When there is no previous object, GeometryType, IdAspect and Area are always
                // written.
                if ((_lastPVMapObject != null && pvMapObject.GeometryType != _lastPVMapObject.GeometryType) || _lastPVMapObject == null)
                {
                    streamContent |= PVMapObjectStreamContent.GeometryType;
                }

                if ((_lastPVMapObject != null && pvMapObject.IdAspect != _lastPVMapObject.IdAspect) || _lastPVMapObject == null)
                {
                    streamContent |= PVMapObjectStreamContent.IdApsect;
                }

                if (pvMapObject.Label != null)
                {
                    streamContent |= PVMapObjectStreamContent.Label;
                }

                if (pvMapObject.LabelPosition != null)
                {
                    streamContent |= PVMapObjectStreamContent.LabelPosition;
                }

                // A null SrsId is never written, so the reader keeps the previous value.
                if ((pvMapObject.SrsId != null && _lastPVMapObject != null && pvMapObject.SrsId != _lastPVMapObject.SrsId)
                    || (pvMapObject.SrsId != null && _lastPVMapObject == null))
                {
                    streamContent |= PVMapObjectStreamContent.SrsId;
                }

                if ((_lastPVMapObject != null && pvMapObject.Area != _lastPVMapObject.Area) || _lastPVMapObject == null)
                {
                    streamContent |= PVMapObjectStreamContent.Area;
                }

                // Empty guids are not written, so the reader cannot reset these ids to empty and
                // inherits the previous ones instead.
                if ((!GuidHelper.IsNullOrEmpty(pvMapObject.ObjectBusinessKindId) && _lastPVMapObject != null && pvMapObject.ObjectBusinessKindId != _lastPVMapObject.ObjectBusinessKindId)
                    || (!GuidHelper.IsNullOrEmpty(pvMapObject.ObjectBusinessKindId) && _lastPVMapObject == null))
                {
                    streamContent |= PVMapObjectStreamContent.ObjectBusinessKindId;
                }

                if ((!GuidHelper.IsNullOrEmpty(pvMapObject.OwnerId) && _lastPVMapObject != null && pvMapObject.OwnerId != _lastPVMapObject.OwnerId)
                    || (!GuidHelper.IsNullOrEmpty(pvMapObject.OwnerId) && _lastPVMapObject == null))
                {
                    streamContent |= PVMapObjectStreamContent.OwnerId;
                }
            }

            if ((!GuidHelper.IsNullOrEmpty(pvMapObject.SheetId) && _lastPVMapObject != null && pvMapObject.SheetId != _lastPVMapObject.SheetId)
                || (!GuidHelper.IsNullOrEmpty(pvMapObject.SheetId) && _lastPVMapObject == null))
            {
                streamContent |= PVMapObjectStreamContent.SheetId;
            }

            // The reference is stored before writing. Later calls compare against this same
            // object, so changing it after the call changes what counts as unchanged next time.
            _lastPVMapObject = pvMapObject;

            BinaryWriter paramWriter = new BinaryWriter(memoryStream);
            // The flags are written as a short and read back as one, so every flag value must fit
            // in 16 bits.
            paramWriter.Write((short)streamContent);

            //Header Id Always exist
            paramWriter.Write(pvMapObject.Id);

            if ((streamContent & PVMapObjectStreamContent.Geom) == PVMapObjectStreamContent.Geom)
            {
                // An Int32 byte count is written, then the raw bytes.
                paramWriter.Write(pvMapObject.Wkb.Length);
                paramWriter.Write(pvMapObject.Wkb);
            }

            if ((streamContent & PVMapObjectStreamContent.GeometryType) == PVMapObjectStreamContent.GeometryType)
            {
                paramWriter.Write((int)pvMapObject.GeometryType);
            }

            if ((streamContent & PVMapObjectStreamContent.Bouding) == PVMapObjectStreamContent.Bouding)
            {
                paramWriter.Write(pvMapObject.Bounding.Left);
                paramWriter.Write(pvMapObject.Bounding.Right);
                paramWriter.Write(pvMapObject.Bounding.Bottom);
                paramWriter.Write(pvMapObject.Bounding.Top);
            }

            if ((streamContent & PVMapObjectStreamContent.Area) == PVMapObjectStreamContent.Area)
            {
                paramWriter.Write(pvMapObject.Area);
            }

            if ((streamContent & PVMapObjectStreamContent.Label) == PVMapObjectStreamContent.Label)
            {
                paramWriter.Write(pvMapObject.Label.Length);

                int i = 0;
                for (i = 0; i < pvMapObject.Label.Length; i++)
                {
                    // Each char is written as its 2 bytes from BitConverter, in machine byte
                    // order.
                    paramWriter.Write(BitConverter.GetBytes(pvMapObject.Label[i]));
                }
            }

            if ((streamContent & PVMapObjectStreamContent.LabelPosition) == PVMapObjectStreamContent.LabelPosition)
            {
                paramWriter.Write(pvMapObject.LabelPosition.Anchor.X);
                paramWriter.Write(pvMapObject.LabelPosition.Anchor.Y);
                paramWriter.Write(pvMapObject.LabelPosition.Base.X);
                paramWriter.Write(pvMapObject.LabelPosition.Base.Y);
            }

            if ((streamContent & PVMapObjectStreamContent.IdApsect) == PVMapObjectStreamContent.IdApsect)
            {
                paramWriter.Write(pvMapObject.IdAspect.ToByteArray());
            }

            if ((streamContent & PVMapObjectStreamContent.SrsId) == PVMapObjectStreamContent.SrsId)
            {
                paramWriter.Write(pvMapObject.SrsId.Length);

                int i = 0;
                for (i = 0; i < pvMapObject.SrsId.Length; i++)
                {
                    paramWriter.Write(BitConverter.GetBytes(pvMapObject.SrsId[i]));
                }
            }

            if ((streamContent & PVMapObjectStreamContent.SheetId) == PVMapObjectStreamContent.SheetId)
            {
                paramWriter.Write(pvMapObject.SheetId);
            }

            if ((streamContent & PVMapObjectStreamContent.ObjectBusinessKindId) == PVMapObjectStreamContent.ObjectBusinessKindId)
            {
                paramWriter.Write(pvMapObject.ObjectBusinessKindId);
            }

            if ((streamContent & PVMapObjectStreamContent.OwnerId) == PVMapObjectStreamContent.OwnerId)
            {
                paramWriter.Write(pvMapObject.OwnerId);
            }

            return memoryStream.ToArray();
        }

        /// <summary>
        /// The order is Left, Right, Bottom, Top, matching Serialize.
        /// </summary>
        private static Rectangle2d ReadBoundingFromStream(Stream stream)
        {
            int error = 0;
            double b1, b2, b3, b4;
            b1 = SerializerHelper.ReadDoubleFromStream(stream, out error);
            b2 = SerializerHelper.ReadDoubleFromStream(stream, out error);
            b3 = SerializerHelper.ReadDoubleFromStream(stream, out error);
            b4 = SerializerHelper.ReadDoubleFromStream(stream, out error);

            return new Rectangle2d { Left = b1, Right = b2, Bottom = b3, Top = b4 };
        }
    }
}
