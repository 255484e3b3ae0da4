using System;
using System.Reflection;
using System.Xml;
using System.Text;
using System.Collections.Generic;
using System.Security.Principal;
using System.IO;

namespace IXVEVO.Utility
{
    /// <summary>
    /// Represents an entry in the state file.
    /// </summary>
    public static class StateFileEntry
    {
        /// <summary>
        /// One lock covers every file name. Each call reloads the file from disk, so no document is
        /// shared between calls.
        /// </summary>
        private static object m_FileLock = new object();

        public static XmlElement LoadEntry(String fileName, String entryName)
        {
            lock (m_FileLock)
            {
                XmlElement element = null;

                // get a list of all elements in the document with the specified tag name
                XmlElement root = GetRootElement(fileName);
                // GetElementsByTagName searches all descendants, not just direct children of root.
                XmlNodeList nodes = root.GetElementsByTagName(entryName);

				if (nodes.Count > 0)
                {
	                element = (XmlElement)nodes[0];
                }

                // return first element in the list
                if (element != null)
                {
                    return element;
                }

                // list is empty, create a new entry in the document and return it
                else
                {
                    // The new entry exists only in this in-memory document and reaches disk only
                    // through SaveEntry.
                    element = root.OwnerDocument.CreateElement(entryName);

                    element.SetAttribute("version", Assembly.GetCallingAssembly().GetName().Version.ToString());

                    root.AppendChild(element);
                    return element;
                }
            }
        }

        public static void SaveEntry(String fileName, XmlElement entry)
        {
            lock (m_FileLock)
            {
                LogManager.Log(LoggingLevel.Tracing, string.Format("Saving entry '{0}' to state file '{1}'", entry.Name, fileName));

                XmlElement root = GetRootElement(fileName);

                // get the existing entry - if it does not exist, this will be null
                XmlNodeList nodes = root.GetElementsByTagName(entry.Name);
                XmlElement oldElement = (XmlElement)nodes[0];

                // import the node into the document owning the root element 
                XmlElement copy = (XmlElement)(root.OwnerDocument.ImportNode(entry, deep: true));
                // The version recorded is that of the assembly calling SaveEntry.
                copy.SetAttribute("version", Assembly.GetCallingAssembly().GetName().Version.ToString());

                // ReplaceChild requires oldElement to be a direct child of root.
                if (oldElement != null)
                {
                    // replace the old entry with the new element
                    root.ReplaceChild(copy, oldElement);
                }
                else
                {
                    // make a new entry in the file
                    root.AppendChild(copy);
                }

                Save(fileName, root.OwnerDocument);
            }
        }

        public static bool ContainsEntry(String fileName, string entryName)
        {
            lock (m_FileLock)
            {
                XmlElement element = null;

                // get a list of all elements in the document with the specified tag name
                XmlElement root = GetRootElement(fileName);
                XmlNodeList nodes = root.GetElementsByTagName(entryName);

                if (nodes.Count > 0)
                {
                    element = (XmlElement)nodes[0];
                }

                return element != null;
            }
        }

        public static void DeleteEntry(string fileName, string entryName)
        {
            lock (m_FileLock)
            {
                XmlElement root = GetRootElement(fileName);
                XmlNodeList nodes = root.GetElementsByTagName(entryName);

                if (nodes.Count > 0)
                {
                    root.RemoveChild(nodes[0]);
                }

                // The file is written even when nothing was removed, so a missing file gets
                // created with an empty State root.
                Save(fileName, root.OwnerDocument);
            }
        }

        private static XmlElement GetRootElement(String fileName)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, external DTDs and entities are not fetched during Load.
            doc.XmlResolver = null;

            try
            {
                doc.Load(fileName);
				// Entries are decrypted right after loading, so callers work on plaintext.
				XmlUtil.DecryptXml(doc);
                return doc.DocumentElement;
            }
            catch (FileNotFoundException)
            {
                XmlElement root = doc.CreateElement("State");
                return (XmlElement)doc.AppendChild(root);
            }
        }

        private static void Save(String fileName, XmlDocument doc)
        {
			List<XmlNode> elementsToEncrypt = new List<XmlNode>();

			// The nodes are copied into a list so EncryptXml gets a fixed set instead of the live
			// node list.
			XmlNodeList nodes = doc.GetElementsByTagName("Credentials");
			foreach (XmlNode node in nodes)
			{
				elementsToEncrypt.Add(node);
			}

			XmlUtil.EncryptXml(doc, elementsToEncrypt);
			// The whole document is rewritten as indented UTF-8, replacing the file.
			using (XmlTextWriter writer = new XmlTextWriter(fileName, Encoding.UTF8))
			{
				writer.Formatting = Formatting.Indented;
				doc.Save(writer);
			}
            
        }
    }
}
