/*
 * Points a Codemasters game's hardware settings XML at this machine for UDP telemetry and reports
 * whether that setup is present. Subclasses supply the XPath of the UDP container and the accepted
 * element names. GetSettingFilePath yields the candidate files, by default one under the user's
 * documents folder built from GameName. ConfigureGame and GetInstallStatus both walk those files,
 * skip any that do not exist, collect UDP nodes through GetUdpNodes, and write or compare the
 * attribute set from UDPNodeValid.
 */
using GameReaderCommon;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace CodemastersReader
{
    public abstract class CodeMastersInstallManagerBase : GameInstallManagerBase
    {
        /// <summary>
        /// Part of the default settings path, so it must be set before GetSettingFilePath is
        /// enumerated.
        /// </summary>
        protected string GameName;

        /// <summary>
        /// XPath of the UDP container element; if it is absent, ConfigureGame adds an element named
        /// after its last segment under /hardware_settings_config.
        /// </summary>
        public abstract string UdpNodesPath();

        /// <summary>
        /// The first name is the element name used when ConfigureGame has to create a new UDP node.
        /// </summary>
        public abstract IEnumerable<string> UdpNodesName();

        /// <summary>
        /// A missing file yields null, which callers treat as "skip this file"; load errors from an
        /// existing file are not caught here.
        /// </summary>
        protected XmlDocument getXml(String filename)
        {
            if (File.Exists(filename))
            {
                var doc = new XmlDocument();
                doc.Load(filename);
                return doc;
            }
            return null;
        }

        protected virtual IEnumerable<string> GetSettingFilePath()
        {
            yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "My Games", GameName, "hardwaresettings", "hardware_settings_config.xml");
        }
        protected void saveXml(XmlDocument doc, String filename)
        {
            doc.Save(filename);
        }

        /// <summary>
        /// Each property name becomes an attribute name, and values are compared as strings, so a
        /// matching node must hold exactly this text.
        /// </summary>
        protected virtual object UDPNodeValid()
        {
            return new
            {
                enabled = "true",
                extradata = "3",
                ip = "127.0.0.1",
                port = UDPPort.ToString(),
                protocol = "1"
            };
        }

        public bool ConfigureGame()
        {
            // Every existing settings file is rewritten independently.
            foreach (var filepath in GetSettingFilePath())
            {
                var doc = getXml(filepath);
                if (doc != null)
                {
                    dynamic attr = UDPNodeValid();
                    var path = UdpNodesPath();
                    if (doc.SelectSingleNode(UdpNodesPath()) == null)
                    {
                        var root = doc.SelectSingleNode("/hardware_settings_config");
                        var lastPath = path.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Last();
                        XmldocumentHelper.AddXmlNode(root, lastPath);
                    }
                    // Existing UDP nodes are all disabled first, so only the reader node ends up
                    // enabled.
                    var nodes = GetUdpNodes(doc);
                    foreach (var node in nodes)
                    {
                        XmldocumentHelper.SetAttribute(node, "enabled", "false");
                    }
                    // Reuses the first node found, in UdpNodesName order, rather than adding
                    // another.
                    var readerNode = nodes.FirstOrDefault();
                    if (readerNode == null)
                    {
                        readerNode = XmldocumentHelper.AddXmlNode(doc.SelectSingleNode(UdpNodesPath()), UdpNodesName().First(), attr);
                    }
                    // Overwrites every attribute so a reused node matches UDPNodeValid exactly,
                    // which is what GetInstallStatus checks.
                    foreach (var item in attr.GetType().GetProperties())
                    {
                        XmldocumentHelper.SetAttribute(readerNode, item.Name, item.GetValue(attr).ToString());
                    }
                    XmldocumentHelper.SetAttribute(readerNode, "enabled", "true");
                    saveXml(doc, filepath);
                }

            }
            // Returns true even when no settings file exists.
            return true;
        }

        private List<XmlNode> GetUdpNodes(XmlDocument doc)
        {
            var result = new List<XmlNode>();
            foreach (var nodeName in UdpNodesName())
            {
                result.AddRange(doc.SelectNodes(UdpNodesPath() + "/" + nodeName).Cast<XmlNode>());
            }
            return result;
        }


        /// <summary>
        /// A file counts as ready when any one UDP node matches every attribute; the overall result
        /// is ready only if all existing files are ready, e.g. one matching file and one
        /// non-matching file give DisabledForGame.
        /// </summary>
        public GameInstallStatus GetInstallStatus()
        {
            try
            {
                List<GameInstallStatus> res = new List<GameInstallStatus>();
                foreach (var filepath in GetSettingFilePath())
                {
                    var doc = getXml(filepath);
                    dynamic attr = UDPNodeValid();
                    if (doc != null)
                    {

                        var nodes = GetUdpNodes(doc);
                        XmlNode matchingNode = null;
                        foreach (var node in nodes)
                        {
                            bool allMatch = true;
                            foreach (var item in attr.GetType().GetProperties())
                            {
                                if (item.GetValue(attr).ToString() != XmldocumentHelper.GetAttributeValue(node, item.Name))
                                {
                                    allMatch = false;
                                }
                            }
                            if (allMatch)
                            {
                                matchingNode = node;
                                break;
                            }
                        }
                        if (matchingNode == null)
                        {
                            res.Add(GameInstallStatus.DisabledForGame);
                        }
                        else
                        {
                            res.Add(GameInstallStatus.ReadyForGame);
                        }
                    }

                }
                if (res.Count > 0)
                {
                    if (res.All(i => i == GameInstallStatus.ReadyForGame))
                    {
                        return GameInstallStatus.ReadyForGame;
                    }
                    else
                    {
                        return GameInstallStatus.DisabledForGame;
                    }
                }
            }
            catch (Exception e)
            {
                SimHub.Logging.Current.Error(e.ToString());
            }
            // Reached when no settings file exists or when an exception was logged.
            return GameInstallStatus.NotInstalled;
        }
    }
}
