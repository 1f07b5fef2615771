using System.IO;
using System.Xml.Serialization;

namespace Lanlavik.PV.Engine.Printing.Map
{
    /// <summary>Writes a <see cref="ClientMap"/> as XML into the map image column of a print, and reads it back on the client.</summary>
    public static class ClientMapXmlSerializer
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(ClientMap));

        public static void Write(Stream stream, ClientMap clientMap)
        {
            Serializer.Serialize(stream, clientMap);
        }

        public static ClientMap Read(Stream stream)
        {
            return (ClientMap)Serializer.Deserialize(stream);
        }
    }
}
