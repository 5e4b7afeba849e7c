/*
 * Reads values from an XML document whose elements share its root's namespace. Callers write plain
 * paths, and the code adds the ns1 prefix for them. The constructor copies the document and
 * registers its root namespace URI as ns1. GetString prefixes each unprefixed step and selects the
 * first match, returning null when nothing matches or the path is invalid. GetByte and GetBool
 * build on GetString and turn every failure into 0 or false.
 */
using System;
using System.Text.RegularExpressions;
using System.Xml;

namespace calviVik.Support
{
    class XmlEdit
    {
        const bool logNodeNotFoundWarnings = true;

        XmlDocument xDoc;
        XmlNamespaceManager xnm;

        public XmlEdit(XmlDocument xmlDoc)
        {
            xDoc = new XmlDocument();
            if (xDoc != null)
            {
                // Reparsing OuterXml gives this instance its own copy, so later changes to the
                // passed document are not seen.
                xDoc.LoadXml(xmlDoc.OuterXml);
                xnm = new XmlNamespaceManager(xDoc.NameTable);

                if (xnm != null)
                    xnm.AddNamespace("ns1", xDoc.DocumentElement.NamespaceURI);
                else
                    Global.log.Warning("Failed to create an instance of XmlNamespaceManager");
            }
            else
                Global.log.Warning("Failed to create an instance of XmlDocument");
        }
        public string GetString(string sNode)
        {
            string result = null;
            try
            {
                // Each path step that starts with a word character and has no prefix gets ns1:.
                // For example, "Config/Gps/Enabled" becomes "ns1:Config/ns1:Gps/ns1:Enabled",
                // while "a:b/c" becomes "a:b/ns1:c" and an "@id" step is left alone.
                string path = Regex.Replace(sNode, @"(?<=/|^)(?=\w)(?!\w+:)", "ns1:");
                XmlNode node = xDoc.SelectSingleNode(path, xnm);
                // When no node matches, node is null and this line throws, which the catch turns
                // into a warning and a null result.
                result = node.InnerText;
            }
            catch
            {
                Global.log.Warning("Node Not Found:" + sNode);
            }
            return result;
        }

        public byte GetByte(string sNode)
        {
            byte result = 0;
            string sResult = GetString(sNode);
            if (sResult == null)
            {
                return 0;
            }

            try
            {
                // Values outside 0 to 255, or text that isn't a number, throw here and leave the
                // result at 0. For example, "300" gives 0.
                result = Convert.ToByte(sResult);
            }
            catch
            {

            }
            return result;
        }
        public bool GetBool(string sNode)
        {
            bool result = false;

            string sResult = GetString(sNode);
            if (sResult == null)
            {
                return false;
            }
            
            // The check ignores case, so "TRUE", "On" and "yes" give true, while "1" or any other
            // text gives false.
            if (sResult.ToLower() == "true" ||
                    sResult.ToLower() == "on" ||
                    sResult.ToLower() == "yes")
            {
                result = true;
            }

            return result;
        }
    }
}
