using System;

using System.Collections;

using System.Collections.Generic;



using System.IO;

using System.Resources;

using System.Diagnostics;



using System.Text.RegularExpressions;



using System.Xml;

using System.Xml.Serialization;



using Microsoft.Build.BuildEngine;



using log4net;

using Property=ResXPackerNs.resxpacker;



namespace ResXPackerNs

{

  /// <summary>

  /// The ResXPacker is a library, which can translate string resources of solution to another language.

  /// Also it may translate another resource files, which are not str resources of source solution,

  /// but are of the same type.

  /// The ResXPacker create XML-file of list of all string resources and translates of it to another language.

  /// By the end of task it rewrite all resource files of solution with another translated files.

  /// This tool is for localization.

  /// For each base solution language it is need to compile different solution.

  /// So it is not for runtime.

  /// </summary>



public class ResXPacker

{

  /// <summary>

  /// The StrVal class describe string resource variable value.

  /// It includes branch name and key the variable, origin value of variable,

  /// translated value of variable.

  /// </summary>

  public class StrVal

  {

    /// <summary>

    /// Name of resource in source resx.

    /// </summary>

    public string  Name="";

    /// <summary>

    /// Value of resource in source untranslated resx.

    /// </summary>

    public string  Value="";

    /// <summary>

    /// Value of resource of translated resource. In particulary "" is allowed.

    /// But property Translated of such StrVal is true.

    /// </summary>

    public string  Translation="";

    /// <summary>

    /// Comment to resource. May be changed in translation.

    /// </summary>

    public string  Comment="";

    /// <summary>

    /// True if value of Translation was checked in deal by user. 

    /// </summary>

    public bool    Translated;

    /// <summary>

    /// Default constructor for serialization.

    /// </summary>



    public StrVal()

    {}



    public StrVal(string nam, string val)

    {

      Name=nam; Value=val;

    }



    /// <summary>

    /// Indicate to change value of Translation.

    /// </summary>

    /// <param name="lt">New translated value.</param>



    public void Change(string lt)

    {

      Translation=lt;

      Translated=lt != "";

    }



    /// <summary>

    /// Interrigate if translation is approved.

    /// </summary>

    public bool IsTranslated()

    {

      return Translated;

    }



    /// <summary>

    /// Interrigate if this string must be written (value differs origin) in resource file.

    /// </summary>

    public bool IsForWriting()

    {

      if(Translated) return true;

      return Translation != Value && Translation != "";

    }



    /// <summary>

    /// Static methode for search.

    /// </summary>

    public static StrVal GetStr(List<StrVal> strs, string key)

    {

      foreach(StrVal str_val in strs) if(str_val.Name == key) return str_val;

      return null;

    }

  }



  /// <summary>

  /// The ResVal describes resx (ResX) contained branch (resource) names and translation values.

  /// </summary>

  public class ResVal

  {

    /// <summary>

    /// Returns number of strings for writing in resource.

    /// </summary>



    public int GetNumForWriting()

    {

      int num=0;

      foreach(StrVal str_val in ListStrings) if(str_val.IsForWriting()) num++;

      return num;

    }



    /// <summary>

    /// Returns number of non translated strings in resource.

    /// </summary>



    public int GetNumNotTranslated()

    {

      int num=0;

      foreach(StrVal str_val in ListStrings) if(!str_val.IsTranslated()) num++;

      return num;

    }



    /// <summary>

    /// Returns number of all strings in resource.

    /// </summary>



    public int GetNumAll()

    {

      return ListStrings.Count;

    }



    public string Name;

    public bool   Dubl;



    /// <summary>

    /// Trivial constructor to support serializator XmlSerializer.

    /// </summary>



    public ResVal()

    {

    }



    /// <summary>

    /// List of names and values of resources in resx.

    /// </summary>



    public List<StrVal> ListStrings=new List<StrVal>();

  }



  /// <summary>

  /// The PrjVal describes project.

  /// </summary>

  public class PrjVal

  {
    /// <summary>

    /// The name (path) of the project.

    /// </summary>

    public string Name;

    /// <summary>

    /// Array of resources (resx).

    /// </summary>

    public List<ResVal>  Resxs=new List<ResVal>();



    /// <summary>

    /// Default constructor for serialization.

    /// </summary>



    public PrjVal()

    {}

  }



  /// <summary>

  /// The SlnVal describes solution.

  /// </summary>

  public class SlnVal

  {

    public string baseext="";

    public string lanext="";

    /// <summary>

    /// Array of projects (Prjs).

    /// </summary>

    public List<PrjVal>  Prjs=new List<PrjVal>();

    /// <summary>

    /// Default constructor for serialization.

    /// </summary>



    public SlnVal()

    {}

  }



  public SlnVal Slns=new SlnVal();



  static ILog static_log=LogManager.GetLogger(typeof(ResXPacker));

  private static bool svn_acs=true; // Flag if access to svn.exe by command line is possible.



  /// <summary>

  /// Returns true if resource file is forbitten to translate.

  /// </summary>



  private bool IsNeedTranslate(Project prj1, BuildItem resitem, string baseext, string lanext)

  {

    string lanext1=GetLanExt(resitem.Include);

    // Return true for cases: variant (de, ...) or invariant (empty) language

    // (baseext equals lanext or lanext=="." or lanext not exist).

    if(lanext1==lanext) return true;



    // Return false if exist variant language that not equals lanext.

    if(lanext1 != "" && lanext1 != baseext) return false;



    // Instead of item.Include.EndsWith("Form1.cs") use item.HasMetadata("DependentUpon")

    if(!resitem.HasMetadata("DependentUpon")) return true;

    string deptitem_name=resitem.GetMetadata("DependentUpon");



    foreach(BuildItemGroup itmgrp in prj1.ItemGroups)

      foreach(BuildItem item in itmgrp)

        if(item.Include.EndsWith(deptitem_name))

        {

          // Only a DependentUpon file whose SubType is neither "Code" nor empty is treated as a
          // designer form. Its resx is translated only when "$this.Localizable" is true or absent.
          if(item.GetMetadata("SubType") != "Code" && item.GetMetadata("SubType") != "")

          {

            // Form

            ResXResourceSet reader=new ResXResourceSet(Path.Combine(

              Path.GetDirectoryName(prj1.FullFileName), resitem.Include));



            foreach(DictionaryEntry de in reader)

            {

              if((string)de.Key=="$this.Localizable") { reader.Close(); return (bool)de.Value; }

            }

            reader.Close();

            return true;



          }

        }



    return true;

  }



  /// <summary>

  /// Returns true if file is resource file which is for translate.

  /// </summary>



  private bool IsResxForTranslate(Project prj1, BuildItem resitem, string baseext, string lanext)

  {

    if(IsResx(resitem.Include) &&

      IsNeedTranslate(prj1, resitem, baseext, lanext) &&

      GetLanExt(resitem.Include)=="") return true;



    return false;

  }



  /// <summary>

  /// Returns true if key-value pair of resource represents string for translate.

  /// </summary>



  private bool IsStringForTranslate(object Key,object Value)

  {

    if(Value != null && Value.GetType()==typeof(string))

    {

      string key=(string)Key;

      if( !key.StartsWith(">>") &&

          key != "$this.Type" &&

          key != "$this.Name") return true;

    }

    return false;

  }



  /// <summary>

  /// Refresh, read and write resources (resx).

  /// </summary>



  private void RefreshStrs(string resx_inv, string ext_in, string ext_out, List<StrVal> strs, ILog log, ref int without, bool write)

  { 

    log.InfoFormat("Read input resx (invariant): {0}.", resx_inv);

    // RefreshStrs changes the process-wide current directory to the folder of the invariant resx,
    // so that file references in the resx resolve. It is not restored, so RefreshPrjs makes its
    // paths full before the first resx is read.
    Environment.CurrentDirectory = Path.GetDirectoryName(resx_inv);



    ResXResourceReader reader_inv=new ResXResourceReader(resx_inv);

    // With data nodes on, each value comes back as a ResXDataNode, so the comment can be read and
    // the node can be written back unchanged when the invariant file is rewritten.
    reader_inv.UseResXDataNodes = true;



    IDictionaryEnumerator enumer_inv=reader_inv.GetEnumerator();



    string resx_out=ChangeLanExt(resx_inv,ext_out);

    ResXResourceSet reader_out=null;

    IDictionaryEnumerator enumer_out=null;

    if(File.Exists(resx_out))

    {

      log.InfoFormat("Read output resx: {0}.", resx_out);

      reader_out=new ResXResourceSet(resx_out);

      enumer_out=reader_out.GetEnumerator();

    }



    string resx_in=ChangeLanExt(resx_inv,ext_in);

    ResXResourceSet reader_in=null;

    IDictionaryEnumerator enumer_in=null;

    if(ext_in != "" && ext_in != "." && File.Exists(resx_in)) 

    {

      log.InfoFormat("Read input resx (given): {0}.", resx_in);

      reader_in=new ResXResourceSet(resx_in);

      enumer_in=reader_in.GetEnumerator();

    }



    int comm=0;

    enumer_inv.Reset();

    while(enumer_inv.MoveNext())

    {

      if(IsStringForTranslate(enumer_inv.Key, ((ResXDataNode)enumer_inv.Value).GetValue((System.ComponentModel.Design.ITypeResolutionService)null)))

      {

        string key=(string)enumer_inv.Key;

        StrVal new_strval=StrVal.GetStr(strs, key);

        string val=(string)((ResXDataNode)enumer_inv.Value).GetValue((System.ComponentModel.Design.ITypeResolutionService)null);

        // With an input language file, its value is the source text that Value keeps (see below).
        if(enumer_in != null) val=(string)reader_in.GetObject(key) ?? val;

        string comment=((ResXDataNode)enumer_inv.Value).Comment;

        if(new_strval != null)

        {

          // A changed source value clears the approval, and the old Translation is kept as a
          // draft. Under IsForWriting that draft is still written if it is non-empty and differs
          // from the new Value.
          if(val != new_strval.Value)

          {

            new_strval.Value=val;

            new_strval.Translated=false;

          }

          // The count only shows that pack comments differ from the invariant file. The pack keeps
          // its own comment, and that comment is pushed into the invariant resx below.
          if(comment != new_strval.Comment) comm++;

        }

        else

        {

          strs.Add(new StrVal(key, val));

          // A string that is new to the pack takes its starting Translation from the existing
          // output resx, so translations already in the project survive the first import. An empty
          // or missing output value is skipped and the Translation stays "".
          if(enumer_out != null && !String.IsNullOrEmpty((string)reader_out.GetObject(key)))

             strs[strs.Count-1].Translation=(string)reader_out.GetObject(key);

          // When a separate input language file exists, its value replaces the invariant value as
          // the source text that the translator sees.
          if(enumer_in !=null)

             strs[strs.Count-1].Value=(string)reader_in.GetObject(key);

          strs[strs.Count-1].Comment=comment;

        }

      }

    }



    // Remove old properties.

    List<StrVal> todel=new List<StrVal>();

    bool f_found;

    foreach(StrVal str_val in strs)

    {

      f_found=false;

      // This is a linear rescan of the invariant file for every pack string, so the cost is
      // strings × keys. Keys that are not translatable strings still count as found here.
      enumer_inv.Reset();

      while(enumer_inv.MoveNext())

      {

        if(str_val.Name == (string)enumer_inv.Key) f_found=true; // Found.

      }

      if(!f_found) todel.Add(str_val); // Not found.

    }

    foreach(StrVal str_val in todel) strs.Remove(str_val);



    reader_inv.Close();

    if(reader_out != null) reader_out.Close();

    if(reader_in != null) reader_in.Close();



    // The readers are closed before this point, so resx_out and resx_inv can be overwritten even
    // though they were just opened for reading.
    if(write)

    {

      log.InfoFormat("Write output resx: {0}.", resx_out);

      ResXResourceWriter writer=new ResXResourceWriter(resx_out);

      // Only strings for which IsForWriting holds are written. For example, with 3 strings of
      // which 1 is approved, 1 has an empty Translation and 1 has Translation equal to Value, the
      // output resx gets 1 entry.
      foreach(StrVal str_val in strs) if(str_val.IsForWriting()) writer.AddResource(str_val.Name, str_val.Translation);

      writer.Generate();

      writer.Close();

    }



    if(write && comm > 0)

    {

      // The invariant resx is rebuilt from the original data nodes, so non-string resources are
      // kept and only the comments are replaced by those from the pack.
      ResXResourceWriter writer=new ResXResourceWriter(resx_inv);

      enumer_inv.Reset();

      while(enumer_inv.MoveNext())

      {

        ResXDataNode node=(ResXDataNode)enumer_inv.Value;

        StrVal str_val=StrVal.GetStr(strs, node.Name);

        if(str_val != null) node.Comment=str_val.Comment;

        writer.AddResource(node);

      }

      writer.Generate();

      writer.Close();



      log.InfoFormat("{0} comments changed. Input resx (invariant) was rewritten.", comm);

    }



    // Number of non translated strings.

    int num_nt=0;

    foreach(StrVal str_val in strs) if(!str_val.IsTranslated()) num_nt++;



    log.InfoFormat("Non translated strings in output resx: {0}.", num_nt);

    // The counter accumulates across every resx and project in the run. The caller sums it and
    // passes it on to the status callback.
    without+=num_nt;

  }



  /// <summary>

  /// Refresh resources (resx) of project prj1name.

  /// </summary>



  public void RefreshResxs(string prj1name, string baseext, string lanext, List<ResVal> lrv, string prjlocname, ILog log, ref int without, bool write)

  {

    log.InfoFormat("Read project: {0}.", prj1name);



    // Load project.

    Project prj1=new Project();



    prj1.Load(prj1name);



    foreach(BuildItemGroup itmgrp in prj1.ItemGroups)

      foreach(BuildItem item in itmgrp)

      {

        if(IsResxForTranslate(prj1, item, baseext, lanext))

        {

          bool f_found=false; // Not found.



          foreach(ResVal resv in lrv)

          {

            if(item.Include == resv.Name)

            {

              f_found=true; // Found.

              // A resx that another project of the pack already holds is marked Dubl. It is
              // counted as found but is never read or written here, so its strings live in one
              // entry only.
              if(resv.Dubl) continue;

              string resx_inv=Path.GetFullPath(Path.Combine(

                      Path.GetDirectoryName(prj1name), item.Include));



              try

              {

                RefreshStrs(resx_inv, baseext, lanext, resv.ListStrings, log, ref without, write);



                log.InfoFormat("Number strings are untranslated/for writing/all in resx: {0}/{1}/{2}.",

                                                                       resv.GetNumNotTranslated(),

                                                                       resv.GetNumForWriting(),

                                                                       resv.GetNumAll());

              }

              catch(Exception ex) { log.FatalFormat(Property.message_error_at_resx, resx_inv, ex); }

            }

          }



          if(!f_found)

          {

            string resx_inv=Path.GetFullPath(Path.Combine(

                    Path.GetDirectoryName(prj1name), item.Include));



            // New resource.

            ResVal r_new=new ResVal();

            r_new.Name=item.Include;

            // CheckExist runs before the new entry is added to lrv, so the resource never matches
            // itself.
            r_new.Dubl=CheckExist(prjlocname, item.Include, log);

            lrv.Add(r_new);

            if(!r_new.Dubl)

            try

            { RefreshStrs(resx_inv, baseext, lanext, lrv[lrv.Count-1].ListStrings, log, ref without, write); }

            catch(Exception ex)

            { log.FatalFormat(Property.message_error_at_resx, resx_inv, ex); lrv.RemoveAt(lrv.Count-1); }

          }

        }

      }



    // Remove deleted resx.

    for(int i=0; i<lrv.Count; i++)

    {

      bool found=false;

      foreach(BuildItemGroup itmgrp in prj1.ItemGroups)

        foreach(BuildItem item in itmgrp)

        {

          // A pack entry is kept only while the project still lists a resx with exactly that
          // Include, compared case-sensitively.
          if(IsResx(item.Include) && item.Include == lrv[i].Name)

          { found=true; break; }

        }

      if(!found)

      {

        // The index is decremented after RemoveAt so that the element that shifted into slot i is
        // not skipped.
        lrv.RemoveAt(i);

        i--;

      }

    }



    if(write)

    {

      // Remove deleted translates of resx from project and file system.

      foreach(BuildItemGroup itmgrp in prj1.ItemGroups)

        for(int i=0; i<itmgrp.Count; i++)

          if(IsResx(itmgrp[i].Include) && GetLanExt(itmgrp[i].Include)==lanext)

          {

            // The language extension is stripped to get the base name. For example, with lanext
            // ".de", "Form1.de.resx" becomes "Form1.resx", which is then looked up among the pack
            // entries.
            string bname=DelLanExt(itmgrp[i].Include);

            bool f_found=false;

            foreach(ResVal resv in lrv)

            {

              if(resv.Name == bname) f_found=true;

            }

            if(!f_found)

            {

              File.Delete(Path.Combine(Path.GetDirectoryName(prj1.FullFileName),

                                              ChangeLanExt(itmgrp[i].Include,lanext)));

              itmgrp.RemoveItemAt(i);

              // Warning: remove action shift the index of items. Do shift back.

              i--;

            }

          }

    }



    if(write)

    {

      // Add new (or deleted) translates of resx in project.

      foreach(ResVal resv in lrv)

      {

        string res_name=ChangeLanExt(resv.Name, lanext);

        bool f_found=false; // Not found.

        foreach(BuildItemGroup itmgrp in prj1.ItemGroups)

          foreach(BuildItem item in itmgrp)

          {

            if(item.Include == res_name) f_found=true;

          }

        // The translated resx is registered as EmbeddedResource. f_found is read again below to
        // decide whether the file is also added to version control.
        if(!f_found) prj1.AddNewItem("EmbeddedResource", res_name);



        // Find default resx.

        BuildItem item_orig=null;

        foreach(BuildItemGroup itmgrp in prj1.ItemGroups)

          foreach(BuildItem item in itmgrp)

          {

            if(item.Include == resv.Name) item_orig=item;

          }



        foreach(BuildItemGroup itmgrp in prj1.ItemGroups)

          foreach(BuildItem item in itmgrp)

            if(item.Include == res_name)

            {

              // Copy settable properties from original to translate.

              item_orig.CopyCustomMetadataTo(item);

              // Extend extenssion with piont and variant language code.

              if(item.GetMetadata("Link") != "")

              {

                // A linked file keeps its link path, but the language code is inserted before the
                // extension. For example, with lanext ".de", "Res\\A.resx" becomes
                // "Res\\A.de.resx".
                item.SetMetadata("Link", AddLanExt(item.GetMetadata("Link"), lanext));

              }

              // The Generator metadata is removed so that the translated resx does not get its own
              // designer class generated.
              item.RemoveMetadata("Generator");

            }

        // Add new resource to subversion storage.

        if(!f_found)

        {

          log.InfoFormat("Will be add resx to svn: {0}.", res_name);

          SvnAdd(Path.GetFullPath(Path.Combine(

                        Path.GetDirectoryName(prj1.FullFileName), res_name)), log);

        }

      }

    }



    if(write)

    {

      log.InfoFormat("Write project: {0}.", prj1name);



      // Only one backup is kept. The previous .bak is deleted first, because File.Move fails when
      // the target already exists.
      File.Delete(prj1name+".bak");

      File.Move(prj1name, prj1name+".bak");

      prj1.Save(prj1name);

    }

  }



  /// <summary>

  /// Read application's resources, which may be translated.

  /// </summary>



  public void Reader(string packname, ILog log, bool write)

  {

    log.InfoFormat("Read localization pack (file: {0}).", packname);



    XmlTextReader reader=null;



    try

    {

      XmlSerializer ser=new XmlSerializer(typeof(SlnVal));



      // The TextReader for the class deserialization.

      reader=new XmlTextReader(packname);

      // Setting XmlResolver to null stops the pack reader from resolving external entities or
      // DTDs.
      reader.XmlResolver=null;



      // Declare an object variable of the type to be deserialized.

      Slns=(SlnVal)ser.Deserialize(reader);

    }

    catch(InvalidOperationException ex)

    {

      log.Error("Error at reading localization pack.", ex);

      // When reading fails, Slns stays as it was. A write run stops here, so the pack file and its
      // translations are kept; otherwise the run goes on and the Writer call makes a new pack.
      if(write) { log.FatalFormat(Property.message_error_at_pack); throw; }

    }

    finally

    { reader.Close(); }

  }



  /// <summary>

  /// Write project settings in XML file.

  /// </summary>



  public void Writer(string packname, ILog log)

  {

    XmlTextWriter writer=new XmlTextWriter(packname, System.Text.Encoding.UTF8);

    XmlSerializer ser=new XmlSerializer(typeof(SlnVal));



    writer.Formatting=Formatting.Indented;



    // Start the XML document.

    writer.WriteStartDocument(true);



    // Serialize the solution object.

    ser.Serialize(writer, Slns);



    // End the XML document.

    writer.WriteEndDocument();



    writer.Close();



    log.InfoFormat("Localization pack was written (file: {0}).", packname);



    log.InfoFormat("Number of translated strings: {0}.", GetNumTranslatedStrs());

    log.InfoFormat("Number of input strings: {0}.", GetNumInputStrs());



    log.InfoFormat("Number of chars in translated strings: {0}.", GetNumOutputChars());

    log.InfoFormat("Number of chars in input strings: {0}.", GetNumInputChrs());

  }



  public delegate void ShowStatusDelegate(string prjname,int without);



  /// <summary>

  /// Solutin's projects does not contain dublicates of theys resources.

  /// Nevertheless some solution may refer to it's subsoluitons (theys projects).

  /// In this second case references to resources will be dublicated. 

  /// </summary>

  /// <param name="solnname">Solution file name (sln).</param>

  /// <param name="packname">XML package name in which state of translation is saved.</param>

  /// <param name="log">Logging.</param>

  /// <param name="show">Callback function for status informing.</param>

  /// <param name="write">Confirmation for writing of translated strings into resources of solution.</param>



  public static void RefreshPrjs(string solnname, string packname,

                                 string baseext, string lanext,

                                 ILog log, ResXPacker.ShowStatusDelegate show, bool write)

  {

    solnname=Path.GetFullPath(solnname);

    packname=Path.GetFullPath(packname);

    StreamReader sr=new StreamReader(solnname);



    ResXPacker resxpk=new ResXPacker();

    resxpk.Reader(packname, log, write);



    int without=0;

    string line;

    while((line=sr.ReadLine()) != null)

    {

      if(line.StartsWith("Project") && line.Contains(".csproj"))

      {

        string[] words=line.Split('"');

        // A solution Project line has the form Project("{type}") = "Name", "path", "{guid}", so
        // when the line is split on quotes, element 5 is the relative project path.
        string prj1name=words[5];



        bool f_found=false;

        foreach(ResXPacker.PrjVal prj1 in resxpk.Slns.Prjs)

        {

          // The lookup uses the relative path as written in the solution file, so the same project
          // reached by a different relative path gets a separate entry.
          if(prj1.Name==prj1name)

          {

            resxpk.RefreshResxs(Path.GetFullPath(

                      Path.Combine(Path.GetDirectoryName(solnname), prj1name)),

                      baseext, lanext, prj1.Resxs, prj1name, log, ref without, write);

            f_found=true;

          }

        }

        if(!f_found)

        {

          // The solutions may contain projects which is already added to another solutions (as dublicate).

          ResXPacker.PrjVal prj1=new ResXPacker.PrjVal();

          prj1.Name=prj1name;

          resxpk.Slns.Prjs.Add(prj1);

          resxpk.RefreshResxs(Path.GetFullPath(

                    Path.Combine(Path.GetDirectoryName(solnname), prj1name)),

                    baseext, lanext, resxpk.Slns.Prjs[resxpk.Slns.Prjs.Count-1].Resxs, prj1name, log, ref without, write);

        }

        // The status callback is called once for each csproj line, and it receives the running
        // total of untranslated strings.
        show(prj1name, without);

      }

    }

    sr.Close();



    resxpk.Slns.baseext=baseext;

    resxpk.Slns.lanext=lanext;



    resxpk.Writer(packname, log);



    if(write && without!=0) log.InfoFormat(Property.message_num_not_translated, without);

  }



  /// <summary>

  /// Check if name of project and name or resource are exist already in the Resx table.

  /// </summary>

  /// <param name="prjname">Resource solution project name.</param>

  /// <param name="resxname">Resource name.</param>

  /// <param name="log">For output about dublicats.</param>

  /// <returns>true if resource is dublicate.</returns>



  public bool CheckExist(string prjname, string resxname, ILog log)

  {

    // Loop on possible projects.



    string resx_fulname=Path.GetFullPath(Path.Combine(Path.GetDirectoryName(prjname), resxname));

    bool is_dubl=false;

    foreach(ResXPacker.PrjVal prj1 in Slns.Prjs)

      foreach(ResXPacker.ResVal rv in prj1.Resxs)

      {

        if(!is_dubl) // Do break if found.

        {

          // Entries are compared by full path, resolved against each project's own directory, so
          // one resx that is shared by several solutions or projects is detected.
          string rv_fulname=Path.GetFullPath(Path.Combine(Path.GetDirectoryName(prj1.Name), rv.Name));

          if(resx_fulname == rv_fulname)

          {

            is_dubl=true;

            log.InfoFormat("Dublicate of resx {0} was find.", resxname);

          }

        }

      }

    return is_dubl;

  }



  

  /// <summary>
  /// The language code is placed before the last extension. For example,
  /// ChangeLanExt("a\\Form1.resx", ".de") gives "a\\Form1.de.resx". With "" or ".",
  /// Path.ChangeExtension strips any existing language code.
  /// </summary>
  private static string ChangeLanExt(string first, string lanext)

  {

    // Change the extension in file name.

    return Path.Combine(Path.GetDirectoryName(first),

      Path.ChangeExtension(Path.GetFileNameWithoutExtension(first),

      lanext)+Path.GetExtension(first));

  }



  /// <summary>

  /// Remove language extension from given file name.

  /// </summary>



  private static string DelLanExt(string first)

  {

    // Delete the extension in file name.

    return Path.Combine(Path.GetDirectoryName(first),

      Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(first))+Path.GetExtension(first));

  }



  public static string AddLanExt(string first, string lanext)

  {

    // Extend the extension in file name.

    return Path.ChangeExtension(first, lanext)+Path.GetExtension(first);

  }



  /// <summary>

  /// Returns language extension of given file name.

  /// </summary>



  public static string GetLanExt(string filename)

  {

    // This returns the second-to-last extension, including its dot. For example, "Form1.de.resx"
    // gives ".de", and "Form1.resx" gives "".
    return Path.GetExtension(Path.GetFileNameWithoutExtension(filename));

  }



  /// <summary>

  /// Return quantity of translated strings in application resources.

  /// </summary>



  public int GetNumTranslatedStrs()

  {

    int num=0;



    // Loop on all solution projects.



    foreach(ResXPacker.PrjVal prj1 in Slns.Prjs)

      foreach(ResXPacker.ResVal rv in prj1.Resxs)

        foreach(ResXPacker.StrVal str_val in rv.ListStrings)

        {

          if(str_val.IsTranslated()) num++;

        }

    return num;

  }



  /// <summary>

  /// Return quantity of input strings in application resources.

  /// </summary>



  public int GetNumInputStrs()

  {

    int num=0;



    // Loop on all solution projects.



    foreach(ResXPacker.PrjVal prj1 in Slns.Prjs)

      foreach(ResXPacker.ResVal rv in prj1.Resxs)

        foreach(ResXPacker.StrVal str_val in rv.ListStrings)

          num++;



    return num;

  }



  /// <summary>

  /// Return number of chars in input strings of applications resources.

  /// </summary>



  public int GetNumInputChrs()

  {

    int num=0;



    // Loop on all solution projects.



    foreach(ResXPacker.PrjVal prj1 in Slns.Prjs)

      foreach(ResXPacker.ResVal rv in prj1.Resxs)

        foreach(ResXPacker.StrVal str_val in rv.ListStrings)

        {

          if(str_val.Value != null) num+=str_val.Value.Length;

        }

    return num;

  }



  /// <summary>

  /// Return number of chars in translated strings of applications resources.

  /// </summary>



  public int GetNumOutputChars()

  {

    int num=0;



    // Loop on all solution projects.



    foreach(ResXPacker.PrjVal prj1 in Slns.Prjs)

      foreach(ResXPacker.ResVal rv in prj1.Resxs)

        foreach(ResXPacker.StrVal str_val in rv.ListStrings)

        {

            // Only approved strings are counted. An approved empty translation adds 0 characters.
            if(str_val.IsTranslated()) num+=str_val.Translation.Length;

        }

    return num;

  }



  /// <summary>

  /// Set path of MS build binaries MSBuild.exe to run it from current directory.

  /// </summary>

  /// <returns>If file not exist return false else return true.</returns>



  public static bool GetPathMSBuild()

  {

    string[] msbuild_files;

    try

    {

      // Set path of MS build binaries MSBuild.exe to run it from current directory.



      msbuild_files=Directory.GetFiles(Environment.SystemDirectory+"\\..\\Microsoft.NET\\",

                                                  "MSBuild.exe", SearchOption.AllDirectories);

      // The first MSBuild.exe found under the framework directory is used. Search order decides
      // which version wins, and when none is found, indexing msbuild_files[0] throws and the method
      // returns false.
      Engine.GlobalEngine.BinPath=Path.GetDirectoryName(msbuild_files[0]);

    }

    catch

    {

      static_log.Fatal(Property.message_msbuild_not_found);

      return false;

    }

    return true;

  }



  public static bool IsParamsEq(string str1, string str2)

  {

    // Only single-digit placeholders such as {0} to {9} are matched. Each one in str1 must match
    // its own one in str2, so a repeat cannot hide a missing one: "{0}{0}" against "{0}{1}"
    // returns false.
    Regex reg= new Regex(@"\{[0-9]\}");

    MatchCollection mtch1=reg.Matches(str1);

    MatchCollection mtch2=reg.Matches(str2);

    if(mtch1.Count==0 && mtch2.Count==0) return true;

    if(mtch1.Count!=mtch2.Count) return false;

    int n=mtch1.Count;

    bool[] used=new bool[n];

    for(int i=0; i<n; i++)

    {

      int j;

      for(j=0; j<n; j++)

      {

        if(!used[j] && mtch1[i].Value==mtch2[j].Value) { used[j]=true; break; }  // Found param in str2.

      }

      if(j==n) return false; // Not found param.

    }

    return true;

  }



  /// <summary>

  /// Add file name in subversion management system. If in CLI impossible then ignore.

  /// </summary>



  public static void SvnAdd(string name, ILog log)

  {

    // SvnAdd does nothing once SvnTry has found that svn.exe cannot be started. Failures of the
    // add itself are logged and not raised.
    if(!svn_acs) return;

    Process proc=null;

    try

    {

      ProcessStartInfo prc_inf=

        new ProcessStartInfo("svn.exe", String.Format("add \"{0}\"", name));

      prc_inf.WindowStyle=ProcessWindowStyle.Hidden;

      proc=Process.Start(prc_inf);



      proc.WaitForExit();

    }

    catch(Exception exc)

    {

      log.ErrorFormat("Error occured at svn.exe call. Exception: {0}", exc);

    }

    finally

    { if(proc != null) proc.Close(); }

  }

  /// <summary>

  /// For test existance subversion management system.

  /// </summary>



  public static bool SvnTry()

  {

    bool f_found=false;

    Process proc=null;

    try

    {

      ProcessStartInfo prc_inf=new ProcessStartInfo("svn.exe");

      prc_inf.WindowStyle=ProcessWindowStyle.Hidden;

      proc=Process.Start(prc_inf);



      proc.WaitForExit();

      f_found=true;

    }

    catch

    { /* Do nothing, return false */ }

    finally

    { if(proc != null) proc.Close(); }



    // The result is cached in a static field, which affects every later SvnAdd call in the
    // process.
    svn_acs=f_found;

    return f_found;

  }



  /// <summary>

  /// Check file extension and returns true if resource file extension is resx.

  /// </summary>



  public static bool IsResx(string file)

  {

    return file.EndsWith(".resx",

            StringComparison.InvariantCultureIgnoreCase);

  }

}



}
