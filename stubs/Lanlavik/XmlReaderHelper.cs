// Stand-in for the maker's framework class Lanlavik.XmlReaderHelper: reads an element's child elements one by one with
// an XmlReader, the caller reading (or skipping) each child it is given.
using System;
using System.Xml;

namespace Lanlavik
{
    public static class XmlReaderHelper
    {
        /// <summary>
        /// Reads the children of the element the reader stands on: for each child element, calls readChild with the
        /// reader on its start (readChild reads the whole child, or skips it); leaves the reader past the element.
        /// </summary>
        public static void ReadChildren(XmlReader reader, Action readChild)
        {
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }
            int depth = reader.Depth;
            reader.Read();
            while (!reader.EOF && !(reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth))
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    readChild();
                }
                else
                {
                    reader.Read();
                }
            }
            if (reader.NodeType == XmlNodeType.EndElement)
            {
                reader.Read();
            }
        }

        /// <summary>Skips the element the reader stands on, with its children.</summary>
        public static void SkipElement(XmlReader reader)
        {
            reader.Skip();
        }
    }
}
