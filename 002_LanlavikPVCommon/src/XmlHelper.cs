using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Mobility;

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// XmlHelper
    /// </summary>
    public static class XmlHelper
    {
        /// <summary>
        /// Methode served to add a xml attribute.
        /// </summary>
        /// <param name="attributes">full xml node with all attributes</param>
        /// <param name="property">The attribute name</param>
        /// <param name="value">The attribute value</param>
        public static string AddAttribut(string attributes, Enum property, object value)
        {
            if (value != null)
            {
                // Formatting with the invariant culture keeps numbers and dates the same on every
                // machine, for example 1.5 and never 1,5.
                value = ReplaceSpecificCharacters(string.Format(CultureInfo.InvariantCulture, "{0}", value));
            }

            return string.Concat(string.Format(CultureInfo.InvariantCulture, "{0} {1}=\"{2}\"", new object[] { attributes, property, value }));
        }

        /// <summary>
        /// Methode served to update a xml attribute.
        /// </summary>
        /// <param name="attributes">full xml node with all attributes</param>
        /// <param name="property">The attribute name</param>
        /// <param name="value">The attribute value</param>
        public static string UpdateAttribut(string attributes, Enum property, object value)
        {
            if (value != null)
            {
                value = ReplaceSpecificCharacters(string.Format(CultureInfo.InvariantCulture, "{0}", value));
            }

            // The pattern only matches a double-quoted value with no quote inside, which holds
            // because AddAttribut escapes quotes as &quot;. The property name is not escaped for
            // the regex, and every occurrence of name="..." preceded by whitespace is replaced, so
            // longer names that end with the same text are left alone.
            string strPattern = string.Format(CultureInfo.InvariantCulture, "(?<=\\s){0}=\"[^\"]*\"", property);
            string strReplacement = string.Format(CultureInfo.InvariantCulture, "{0}=\"{1}\"", property, value);
            // The 100 ms timeout makes Replace throw RegexMatchTimeoutException instead of running
            // without limit on very large input.
            Regex objRegEx = new Regex(strPattern, RegexOptions.Singleline, TimeSpan.FromMilliseconds(100));

            return objRegEx.Replace(attributes, strReplacement);
        }

        public static PCFormatBooleanValue GetPCFormatBooleanValue(object booleanValue)
        {
            // Null and any type other than short, int or bool give No. A boxed long 1, for
            // example, still gives No.
            PCFormatBooleanValue reponse = PCFormatBooleanValue.No;
            if (booleanValue != null)
            {
                if (booleanValue is short && (short)booleanValue == 0)
                {
                    reponse = PCFormatBooleanValue.No;
                }
                else if (booleanValue is short && (short)booleanValue != 0)
                {
                    reponse = PCFormatBooleanValue.Yes;
                }
                else if (booleanValue is int && (int)booleanValue == 0)
                {
                    reponse = PCFormatBooleanValue.No;
                }
                else if (booleanValue is int && (int)booleanValue != 0)
                {
                    reponse = PCFormatBooleanValue.Yes;
                }
                else if (booleanValue is bool && !(bool)booleanValue)
                {
                    reponse = PCFormatBooleanValue.No;
                }
                else if (booleanValue is bool && (bool)booleanValue)
                {
                    reponse = PCFormatBooleanValue.Yes;
                }
            }

            return reponse;
        }


        /// <summary>
        /// Méthode permettant de remplacer les caractères spéciaux sur une string.
        /// </summary>
        /// <param name="value">la valeur où il faut effectuer le remplacement</param>
        /// <returns>La valeur avec le remplacement</returns>
        public static string ReplaceSpecificCharacters(string value)
        {
            // The ampersand must be replaced first; otherwise the "&" in "&lt;" and the other
            // entities would be escaped a second time.
            StringBuilder tmp = new StringBuilder(value);
            tmp.Replace("&", "&amp;");
            tmp.Replace("<", "&lt;");
            tmp.Replace(">", "&gt;");
            tmp.Replace("\"", "&quot;");
            tmp.Replace("'", "&apos;");
            value = tmp.ToString();
            return value;
        }

        /// <summary>
        /// Read the value of a list of nodes of another node.
        /// </summary>
        /// <param name="node">the parent nodes </param>
        /// <param name="subNode">the child node</param>
        /// <param name="attribute">the attribute</param>
        /// <returns>List of attribute values</returns>
        public static List<TType> GetSubNodeAttributeValues<TType>(string node, string subNode, string attribute) where TType: struct
        {
            List<TType> attributeResult = new List<TType>();
            CommonRule commonRule = new CommonRule();

            // Descendants() goes below the subNode elements, so only their children and deeper
            // elements are read. Each of those must carry the attribute; otherwise Attribute
            // returns null and .Value throws.
            foreach (XElement node1 in XDocument.Parse(@node).Root.Elements(subNode).Descendants())
            {
                attributeResult.Add(commonRule.ConvertStringTo<TType>(node1.Attribute(attribute).Value));
            }

            return attributeResult;
        }
         
        /// <summary>
        /// Read the value of a node
        /// </summary>
        /// <param name="node"> the node to read </param>
        /// <param name="attribute"> the attribute to read</param>
        /// <returns>the value of the attribute</returns>
        public static string GetAttributeValue(string node, string attribute)
        {
            string attributeResult = null;

            if (!string.IsNullOrEmpty(node))
            {
                // Throws when the root has no such attribute, because Attribute returns null. Only
                // an empty or null node gives null.
                attributeResult = XDocument.Parse(@node).Root.Attribute(attribute).Value;
            }

            return attributeResult;
        }

        /// <summary>
        /// Read the value of all attributes of a node
        /// </summary>
        /// <param name="node"> the node to read</param>
        /// <returns>List of string</returns>
        public static List<Dictionary<string, string>> ReadXmlNode(string node)
        {
            Dictionary<string, string> dictionaryResult;
            List<Dictionary<string, string>> listDictionaryResult = new List<Dictionary<string, string>>();

            if (!string.IsNullOrEmpty(node))
            {
                foreach (XElement node1 in XDocument.Parse(@node).Root.Elements())
                {
                    dictionaryResult = new Dictionary<string, string>();
                    foreach (XAttribute attributes in node1.Attributes())
                    {
                        // Add throws on a duplicate key, but XML already forbids two attributes
                        // with the same name on one element.
                        dictionaryResult.Add(attributes.Name.ToString(), attributes.Value);
                    }
                    listDictionaryResult.Add(dictionaryResult);
                }
            }
            return listDictionaryResult;
        }

        /// <summary>
        /// Used to display data that is not very visible to the eyes
        /// </summary>
        public static string FormatXml(string data)
        {
            MemoryStream stream = new MemoryStream();
            XmlDocument document = new XmlDocument();
            // The stream is written as UTF-16, so the StreamReader below must detect that encoding
            // from the byte order mark to read it back.
            XmlTextWriter writer = new XmlTextWriter(stream, Encoding.Unicode);
            document.LoadXml(data);
            writer.Formatting = Formatting.Indented;
            document.WriteContentTo(writer);
            writer.Flush();
            stream.Flush();
            // The stream is rewound so the reader starts at the first written byte and not at the
            // end.
            stream.Position = 0;
            StreamReader sReader = new StreamReader(stream);

            string formattedXml = sReader.ReadToEnd();
            stream.Close();
            writer.Close();
            return formattedXml;
        }
        /// <summary>
        /// Permet de retourner un node parmi un XmlNodeList
        /// </summary>
        public static IXPathNavigable FindNode(XmlNodeList nodeList, string nodeName)
        {
            if (nodeList.Count > 0)
            {
                foreach (XmlNode node in nodeList)
                {
                    if (node.Name.Equals(nodeName))
                    {
                        return node;
                    }
                    if (node.HasChildNodes)
                    {
                        // The result of this recursive call is thrown away, so only the nodes
                        // directly in nodeList can be returned.
                        FindNode(node.ChildNodes, nodeName);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Métohde permettant de fusionner 2 fichiers XML. Le fichier XML en paramètre (sourceXmlDocument) sera fusionné dans le fichier XML (xmlDocument) existant
        /// </summary>
        public static void MergeXmlDocument(this XmlDocument xmlDocument, XmlDocument sourceXmlDocument)
        {
            XmlNode nodeToAdd = null;
            XmlNode node = null;
            XmlNode nodeResult = null;
            XmlNode importNode;

            #region merge with current document
            // Root attributes of the target win; a source attribute is only added when the target
            // lacks it.
            foreach (XmlAttribute attribute in sourceXmlDocument.DocumentElement.Attributes)
            {
                if (!xmlDocument.DocumentElement.HasAttribute(attribute.Name))
                {
                    xmlDocument.DocumentElement.SetAttribute(attribute.Name, attribute.Value);
                }
            }

            foreach (XmlNode nodeSource in sourceXmlDocument.DocumentElement.ChildNodes)
            {
                //Allow merge of xml document without the empty node <node/>, which is in print.xml document
                //Avoid to have 2 same node but with only one have value
                node = FindNode(xmlDocument.DocumentElement.ChildNodes, nodeSource.Name) as XmlNode;

                if (node != null)
                {
                    // The existing node is detached first, so the node appended below replaces it
                    // instead of sitting next to a copy of itself.
                    node.ParentNode.RemoveChild(node);

                    foreach (XmlNode childNodeSource in nodeSource.ChildNodes)
                    {
                        importNode = xmlDocument.ImportNode(childNodeSource, true);
                        node.AppendChild(importNode);
                    }
                    nodeResult = node;
                }
                else
                {
                    nodeResult = nodeSource;
                }

                // ImportNode is needed even for a node of the target document, because nodeSource
                // belongs to the source document and cannot be appended directly.
                nodeToAdd = xmlDocument.ImportNode(nodeResult, true);

                xmlDocument.DocumentElement.AppendChild(nodeToAdd);
            }
            #endregion
        }
    }
}
