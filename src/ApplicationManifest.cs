/*
 * Loads an appx manifest XML file into memory, lets callers fetch elements by XPath with the
 * manifest namespace bound to the prefix ns, and writes the changed document back to the same
 * path. The constructor must load the document before building the namespace manager, which uses
 * the loaded document's name table.
 */
using System;
using System.IO;
using System.Xml;

namespace Installer
{
  public class ApplicationManifest
  {
    private string location;

    private XmlNamespaceManager nsMgr;

    private XmlDocument document;

    public ApplicationManifest (string location)
    {
      this.location    = location;

      this.LoadDocument();
      this.CreateNamespaceManager();
    }

    public XmlElement GetElement (string name)
    {
      return this.document.SelectSingleNode (name, this.nsMgr) as XmlElement;
    }

    public void Save()
    {
      // Truncate requires the file to exist and empties it before the new content is written.
      using (Stream stream = File.Open (this.location, FileMode.Truncate))
      {
        this.document.Save (stream);
      }
    }

    private void LoadDocument()
    {
      string xml = String.Empty;

      using (FileStream stream = File.Open (this.location, FileMode.Open))
      {
        xml = new StreamReader (stream).ReadToEnd ();
      }

      this.document = new XmlDocument();
      // With no resolver, external references in the XML are not fetched.
      this.document.XmlResolver = null;
      this.document.LoadXml (xml);
    }

    private void CreateNamespaceManager()
    {
      this.nsMgr = new XmlNamespaceManager (this.document.NameTable);
      this.nsMgr.AddNamespace ("ns", "http://schemas.microsoft.com/appx/2010/manifest");
    }
  }
}
