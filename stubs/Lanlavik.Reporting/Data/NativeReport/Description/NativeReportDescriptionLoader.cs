// Stand-in for Lanlavik.Reporting.Data.NativeReport.Description.NativeReportDescriptionLoader: reads a report description.
// The stand-in reads the elements of the description from XML: nested <Element Type="..." Name="..." Value="..." Width="..." Height="..."/>
// under one root element (the report layouts themselves are not part of the product's code).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Linq;

namespace Lanlavik.Reporting.Data.NativeReport.Description
{
    public class NativeReportDescriptionLoader
    {
        public NativeReportDescriptionLoader(Stream stream)
        {
            AllElements = new List<IfmElement>();
            XElement root = XDocument.Load(stream).Root;
            RootVisualElement = Read(root);
        }

        /// <summary>Every element of the description, parents before their children.</summary>
        public List<IfmElement> AllElements { get; }

        /// <summary>The report element, root of the layout.</summary>
        public IfmVisualElement RootVisualElement { get; }

        private IfmVisualElement Read(XElement node)
        {
            var element = new IfmVisualElement
            {
                ElementType = (ComponentIfmType)Enum.Parse(typeof(ComponentIfmType), (string)node.Attribute("Type") ?? nameof(ComponentIfmType.Report)),
                ApplicationName = (string)node.Attribute("Name"),
                Width = int.Parse((string)node.Attribute("Width") ?? "0", CultureInfo.InvariantCulture),
                Height = int.Parse((string)node.Attribute("Height") ?? "0", CultureInfo.InvariantCulture)
            };
            string value = (string)node.Attribute("Value");
            if (value != null)
            {
                element.ElementValue = new IfmElement { ApplicationName = value };
            }
            AllElements.Add(element);

            int order = 0;
            foreach (XElement child in node.Elements("Element"))
            {
                element.OrderedChildrenElements.Add(order++, Read(child));
            }
            return element;
        }
    }
}
