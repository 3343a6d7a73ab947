// Stand-in for the TPDotnet.Base host framework's application settings: the XML file named after
// the program, read from the base directory.
namespace TPDotnet.Base.Service
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Xml;
    using TPDotnet.Base.SystemEnvironment;

    public class TPApplConfig
    {
        private XmlDocument xmlDocument = new XmlDocument();

        /// <summary>
        /// Loads <BaseDirectory>/<entry assembly's name>.xml when bLoadConfig is true.
        /// </summary>
        public TPApplConfig(bool bLoadConfig)
        {
            if (bLoadConfig)
            {
                string szFileName = Assembly.GetEntryAssembly().GetName().Name + ".xml";
                xmlDocument.Load(Path.Combine(TPBaseSysConfig.BaseDirectory, szFileName));
            }
        }

        public XmlNode MyXmlRootNode
        {
            get
            {
                return xmlDocument.DocumentElement;
            }
        }

        public XmlNodeList GetNodeList(string szXPath, XmlNode node)
        {
            return node.SelectNodes(szXPath);
        }

        /// <summary>
        /// Sets value from the first node that szXPath matches; leaves it untouched when none does.
        /// </summary>
        public void GetUniqueParameterByXPath<T>(string szXPath, ref T value)
        {
            XmlNode node = xmlDocument.SelectSingleNode(szXPath);
            if (node != null)
            {
                value = (T)Convert.ChangeType(node.InnerText, typeof(T));
            }
        }
    }
}
