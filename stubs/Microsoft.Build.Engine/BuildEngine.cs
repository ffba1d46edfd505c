// Stand-in for .NET Framework's MSBuild engine (Microsoft.Build.BuildEngine); under Debian's Mono
// engine AddNewItem never reaches the saved project. It holds only what ResXPacker calls: it reads
// and writes the item groups of the project file's own XML; imports, properties and conditions are
// not evaluated. Item paths are handed out with this system's directory separator and written back
// with '\'.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Microsoft.Build.BuildEngine
{
  /// <summary>
  /// The engine; only the path of the MSBuild binaries is kept.
  /// </summary>
  public class Engine
  {
    public static readonly Engine GlobalEngine=new Engine();
    public string BinPath;
  }

  /// <summary>
  /// A project file.
  /// </summary>
  public class Project
  {
    XmlDocument doc=new XmlDocument();
    public string FullFileName;

    public void Load(string name)
    {
      doc.Load(name);
      FullFileName=Path.GetFullPath(name);
    }

    public void Save(string name)
    {
      doc.Save(name);
    }

    /// <summary>
    /// The ItemGroup elements of the project, in file order.
    /// </summary>
    public IEnumerable<BuildItemGroup> ItemGroups
    {
      get
      {
        List<BuildItemGroup> groups=new List<BuildItemGroup>();
        foreach(XmlNode node in doc.DocumentElement.ChildNodes)
          if(node.LocalName=="ItemGroup") groups.Add(new BuildItemGroup((XmlElement)node));
        return groups;
      }
    }

    /// <summary>
    /// Adds an item to the first group holding items of that name, else to a new group.
    /// </summary>
    public void AddNewItem(string name, string include)
    {
      XmlElement group=null;
      foreach(BuildItemGroup itmgrp in ItemGroups)
        foreach(BuildItem item in itmgrp)
          if(group==null && item.element.LocalName==name) group=itmgrp.element;
      if(group==null)
        group=(XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("ItemGroup", doc.DocumentElement.NamespaceURI));
      XmlElement new_item=(XmlElement)group.AppendChild(doc.CreateElement(name, doc.DocumentElement.NamespaceURI));
      new_item.SetAttribute("Include", include.Replace(Path.DirectorySeparatorChar, '\\'));
    }
  }

  /// <summary>
  /// An ItemGroup element.
  /// </summary>
  public class BuildItemGroup : IEnumerable<BuildItem>
  {
    internal XmlElement element;

    internal BuildItemGroup(XmlElement element)
    {
      this.element=element;
    }

    List<BuildItem> Items()
    {
      List<BuildItem> items=new List<BuildItem>();
      foreach(XmlNode node in element.ChildNodes)
        if(node is XmlElement) items.Add(new BuildItem((XmlElement)node));
      return items;
    }

    public int Count
    {
      get { return Items().Count; }
    }

    public BuildItem this[int index]
    {
      get { return Items()[index]; }
    }

    public void RemoveItemAt(int index)
    {
      element.RemoveChild(Items()[index].element);
    }

    public IEnumerator<BuildItem> GetEnumerator()
    {
      return Items().GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }
  }

  /// <summary>
  /// An item; its metadata are its child elements.
  /// </summary>
  public class BuildItem
  {
    internal XmlElement element;

    internal BuildItem(XmlElement element)
    {
      this.element=element;
    }

    public string Include
    {
      get { return element.GetAttribute("Include").Replace('\\', Path.DirectorySeparatorChar); }
    }

    XmlElement Metadata(string name)
    {
      foreach(XmlNode node in element.ChildNodes)
        if(node.LocalName==name) return (XmlElement)node;
      return null;
    }

    public bool HasMetadata(string name)
    {
      return Metadata(name) != null;
    }

    public string GetMetadata(string name)
    {
      XmlElement meta=Metadata(name);
      return meta==null ? "" : meta.InnerText;
    }

    public void SetMetadata(string name, string value)
    {
      XmlElement meta=Metadata(name);
      if(meta==null) meta=(XmlElement)element.AppendChild(element.OwnerDocument.CreateElement(name, element.NamespaceURI));
      meta.InnerText=value;
    }

    public void RemoveMetadata(string name)
    {
      XmlElement meta=Metadata(name);
      if(meta != null) element.RemoveChild(meta);
    }

    public void CopyCustomMetadataTo(BuildItem dest)
    {
      foreach(XmlNode node in element.ChildNodes)
        if(node is XmlElement) dest.SetMetadata(node.LocalName, node.InnerText);
    }
  }
}
