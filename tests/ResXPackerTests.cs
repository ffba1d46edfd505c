/*
 * Each test copies the sample solution into its own temporary folder, may edit its files, calls
 * ResXPacker.RefreshPrjs through Run and reads the resulting pack.xml back. Assertions then cover
 * the pack, the rewritten .resx and project files, the per-project callback counts collected in
 * shown, and log4net messages caught by one static MemoryAppender. To change a pack, a test edits
 * the returned SlnVal, stores it with Save and runs again with write set. Dispose moves the
 * current directory out of the folder and then deletes it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Resources;
using System.Xml.Linq;
using log4net;
using log4net.Appender;
using log4net.Config;
using Xunit;
using ResXPackerNs;

namespace ResXPackerTests
{
  /// <summary>
  /// The jobs of ResXPacker, each run on a copy of the example's sample solution. They stay in one
  /// class, so they run one at a time: RefreshPrjs moves the process's current directory.
  /// </summary>
  public class ResXPackerTests : IDisposable
  {
    /// <summary>
    /// One appender serves every instance, so the constructor clears it and Logged sees only the
    /// current test's events.
    /// </summary>
    static MemoryAppender appender=new MemoryAppender();
    static ILog log=LogManager.GetLogger(typeof(ResXPackerTests));
    static XNamespace msbuild="http://schemas.microsoft.com/developer/msbuild/2003";
    /// <summary>
    /// Unique per instance, and Dispose deletes the whole tree, including the repository, bin and
    /// working copy made by the Subversion test.
    /// </summary>
    string root=Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
    /// <summary>
    /// Solution folder used by every helper; the Subversion test points it at its working copy.
    /// </summary>
    string dir;
    /// <summary>
    /// Callback entries of the form "project=count", in call order.
    /// </summary>
    List<string> shown=new List<string>();

    static ResXPackerTests()
    {
      BasicConfigurator.Configure(appender);
    }

    public ResXPackerTests()
    {
      appender.Clear();
      dir=Path.Combine(root, "sln");
      CopyDir(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample"), dir);
    }

    public void Dispose()
    {
      Environment.CurrentDirectory=Path.GetTempPath();
      Directory.Delete(root, true);
    }

    [Fact]
    public void BuildsPackOfTranslatableStrings()
    {
      // The copy differs in one value, and the asserts expect a count of 4 for it against 3 for
      // Sample.
      CopyDir(Path.Combine(dir, "Sample"), Path.Combine(dir, "Copy"));
      Edit("Copy/Form1.resx", "<value>True</value>", "<value>False</value>");
      AddProject("Copy\\Sample.csproj");
      // With at set to "", Path.Combine("", "Sample.sln") yields "Sample.sln", so the solution is
      // found relative to this directory.
      Environment.CurrentDirectory=dir;

      ResXPacker.SlnVal pack=Run(false, ".", "");

      ResXPacker.ResVal form=Res(pack, "Form1.resx");
      Assert.Equal(new[] { "$this.Text", "label1.Text" }, form.ListStrings.Select(str => str.Name));
      Assert.Equal("Hello", Str(pack, "Form1.resx", "label1.Text").Value);
      Assert.Equal("Greeting on the form", Str(pack, "Form1.resx", "label1.Text").Comment);
      Assert.Equal("Hello, {0}!", Str(pack, "Properties/Resources.resx", "Greeting").Value);
      Assert.Null(Res(pack, "Form1.fr.resx"));
      // The second project is expected to list only Properties/Resources.resx.
      Assert.Equal(new[] { "Properties/Resources.resx" }, pack.Prjs[1].Resxs.Select(res => res.Name));
      Assert.Equal(new[] { "Sample\\Sample.csproj=3", "Copy\\Sample.csproj=4" }, shown);
    }

    [Fact]
    public void RefreshesPackFromChangedSolution()
    {
      ResXPacker.SlnVal pack=Run(false);
      Str(pack, "Form1.resx", "label1.Text").Change("Hallo");
      Save(pack);
      // Changes the base text, removes $this.Text, adds label2.Text with an existing German value,
      // and renames the Resources item so it is no longer a .resx.
      Edit("Sample/Form1.resx", "<value>Hello</value>", "<value>Hello there</value>");
      XDocument form=XDocument.Load(Path.Combine(dir, "Sample/Form1.resx"));
      form.Root.Elements("data").First(data => (string)data.Attribute("name")=="$this.Text").Remove();
      form.Root.Add(new XElement("data", new XAttribute("name", "label2.Text"), new XElement("value", "Two")));
      form.Save(Path.Combine(dir, "Sample/Form1.resx"));
      ResXResourceWriter writer=new ResXResourceWriter(Path.Combine(dir, "Sample/Form1.de.resx"));
      writer.AddResource("label2.Text", "Zwei");
      writer.Close();
      Edit("Sample/Sample.csproj", "Properties\\Resources.resx", "Properties\\Resources.txt");

      pack=Run(false);

      ResXPacker.StrVal changed=Str(pack, "Form1.resx", "label1.Text");
      Assert.Equal("Hello there", changed.Value);
      // A changed base text keeps the old translation but marks it untranslated.
      Assert.False(changed.Translated);
      Assert.Equal("Hallo", changed.Translation);
      Assert.Null(Str(pack, "Form1.resx", "$this.Text"));
      Assert.Equal("Zwei", Str(pack, "Form1.resx", "label2.Text").Translation);
      Assert.Null(Res(pack, "Properties/Resources.resx"));

      File.Delete(Path.Combine(dir, "pack.xml"));
      // With baseext ".fr", values come from Form1.fr.resx; a translation made against an
      // unchanged value keeps Translated true on the next run.
      pack=Run(false, ".fr");
      Assert.Equal("Bonjour", Str(pack, "Form1.resx", "label1.Text").Value);
      Str(pack, "Form1.resx", "label1.Text").Change("Hallo");
      Save(pack);
      pack=Run(false, ".fr");
      Assert.Equal("Bonjour", Str(pack, "Form1.resx", "label1.Text").Value);
      Assert.True(Str(pack, "Form1.resx", "label1.Text").Translated);
    }

    [Fact]
    public void WritesTranslationBack()
    {
      // Edit replaces every occurrence, so each item with a Generator element gets this Link.
      Edit("Sample/Sample.csproj", "<Generator>", "<Link>Properties\\Resources.resx</Link><Generator>");
      // An item and an empty file that the asserts expect to be gone from the project and the disk
      // after writing.
      Edit("Sample/Sample.csproj", "<Import", "<ItemGroup><EmbeddedResource Include=\"Gone.de.resx\" /></ItemGroup><Import");
      File.WriteAllText(Path.Combine(dir, "Sample/Gone.de.resx"), "");
      ResXPacker.SlnVal pack=Run(false);
      Str(pack, "Form1.resx", "label1.Text").Change("Hallo");
      Str(pack, "Form1.resx", "label1.Text").Comment="Greeting on the main form";
      Str(pack, "Properties/Resources.resx", "Greeting").Translation="Hallo, {0}!";
      Save(pack);

      Run(true);

      Assert.Equal(new[] { "label1.Text=Hallo" }, Values("Sample/Form1.de.resx"));
      Assert.Equal(new[] { "Greeting=Hallo, {0}!" }, Values("Sample/Properties/Resources.de.resx"));
      Dictionary<string, ResXDataNode> form=Resx("Sample/Form1.resx");
      Assert.Equal("Greeting on the main form", form["label1.Text"].Comment);
      // The non-string resource must keep its type after Form1.resx is rewritten with the new
      // comment.
      Assert.StartsWith("System.Drawing.Point", form["label1.Location"].GetValueTypeName((ITypeResolutionService)null));
      XElement[] items=XDocument.Load(Path.Combine(dir, "Sample/Sample.csproj")).Descendants(msbuild+"EmbeddedResource").ToArray();
      XElement form_de=items.Single(item => (string)item.Attribute("Include")=="Form1.de.resx");
      Assert.Equal("Form1.cs", (string)form_de.Element(msbuild+"DependentUpon"));
      Assert.Equal("Designer", (string)form_de.Element(msbuild+"SubType"));
      XElement resources_de=items.Single(item => (string)item.Attribute("Include")=="Properties\\Resources.de.resx");
      Assert.Equal("Properties\\Resources.de.resx", (string)resources_de.Element(msbuild+"Link"));
      Assert.Null(resources_de.Element(msbuild+"Generator"));
      Assert.Equal("Resources.Designer.cs", (string)resources_de.Element(msbuild+"LastGenOutput"));
      Assert.DoesNotContain(items, item => (string)item.Attribute("Include")=="Gone.de.resx");
      Assert.False(File.Exists(Path.Combine(dir, "Sample/Gone.de.resx")));
      Assert.True(File.Exists(Path.Combine(dir, "Sample/Sample.csproj.bak")));
      Assert.Contains("INFO Not translated strings found: 2.", Logged());

      // A second write with the same pack must leave these files byte for byte unchanged.
      string[] files={ "Sample/Sample.csproj", "Sample/Form1.de.resx", "Sample/Properties/Resources.de.resx" };
      string[] before=files.Select(file => File.ReadAllText(Path.Combine(dir, file))).ToArray();
      Run(true);
      Assert.Equal(before, files.Select(file => File.ReadAllText(Path.Combine(dir, file))));
    }

    [Fact]
    public void ReadsSharedResxOnce()
    {
      Directory.CreateDirectory(Path.Combine(dir, "Other"));
      // The second project embeds the same Resources.resx through a relative path.
      File.WriteAllText(Path.Combine(dir, "Other/Other.csproj"), "<Project xmlns=\""+msbuild+"\"><ItemGroup>"
       +"<EmbeddedResource Include=\"..\\Sample\\Properties\\Resources.resx\" /></ItemGroup></Project>");
      AddProject("Other\\Other.csproj");

      ResXPacker.SlnVal pack=Run(false);

      // Index 1 is Resources.resx; only its first reading carries strings, and the later one is
      // flagged Dubl and left empty.
      Assert.False(pack.Prjs[0].Resxs[1].Dubl);
      Assert.Single(pack.Prjs[0].Resxs[1].ListStrings);
      Assert.True(pack.Prjs[1].Resxs.Single().Dubl);
      Assert.Empty(pack.Prjs[1].Resxs.Single().ListStrings);
    }

    [Fact]
    public void CountsPackStatistics()
    {
      ResXPacker.ResVal res=new ResXPacker.ResVal();
      res.ListStrings.Add(new ResXPacker.StrVal("a", "Hello"));
      res.ListStrings.Add(new ResXPacker.StrVal("b", "World"));
      res.ListStrings.Add(new ResXPacker.StrVal("c", "Bye"));
      res.ListStrings[0].Change("Hallo");
      res.ListStrings[1].Translation="Welt";
      res.ListStrings[2].Translated=true;
      ResXPacker packer=new ResXPacker();
      packer.Slns.Prjs.Add(new ResXPacker.PrjVal());
      packer.Slns.Prjs[0].Resxs.Add(res);

      Assert.Equal(2, packer.GetNumTranslatedStrs());
      Assert.Equal(3, packer.GetNumInputStrs());
      // 13 is 5 + 5 + 3, the lengths of "Hello", "World" and "Bye".
      Assert.Equal(13, packer.GetNumInputChrs());
      // The expected 5 equals the length of "Hallo" alone.
      Assert.Equal(5, packer.GetNumOutputChars());
    }

    [Fact]
    public void AppliesEditingRules()
    {
      ResXPacker.StrVal str=new ResXPacker.StrVal("a", "Hello");
      // An empty translation counts as neither translated nor for writing, and a translation equal
      // to the value is not for writing either.
      str.Change("");
      Assert.False(str.IsTranslated());
      Assert.False(str.IsForWriting());
      str.Translation="Hello";
      Assert.False(str.IsForWriting());
      str.Translation="Hallo";
      Assert.True(str.IsForWriting());
      str.Change("Hello");
      Assert.True(str.IsForWriting());

      ResXPacker.ResVal res=new ResXPacker.ResVal();
      res.ListStrings.Add(str);
      res.ListStrings.Add(new ResXPacker.StrVal("b", "World"));
      // The values are, in order: one for writing ("a"), one not translated, and two strings in
      // all.
      Assert.Equal(new[] { 1, 1, 2 }, new[] { res.GetNumForWriting(), res.GetNumNotTranslated(), res.GetNumAll() });

      // Placeholders must match as a set: order does not matter, but {2} in place of {1}, or a
      // missing one, fails.
      Assert.True(ResXPacker.IsParamsEq("{0} of {1}", "{1} von {0}"));
      Assert.False(ResXPacker.IsParamsEq("{0} of {1}", "{0} von {2}"));
      Assert.False(ResXPacker.IsParamsEq("{0} of {1}", "{0}"));
    }

    [Fact]
    public void AddsNewTranslatedResxToSubversion()
    {
      string repo=Path.Combine(root, "repo"), bin=Path.Combine(root, "bin");
      Sh("svnadmin", "create "+repo);
      Sh("svn", "import -q -m init "+dir+" file://"+repo);
      dir=Path.Combine(root, "wc");
      Sh("svn", "checkout -q file://"+repo+" "+dir);
      Directory.CreateDirectory(bin);
      // The link is named svn.exe and the PATH entry uses ':', so this test needs a Unix host with
      // /usr/bin/svn.
      Sh("ln", "-s /usr/bin/svn "+Path.Combine(bin, "svn.exe"));
      Environment.SetEnvironmentVariable("PATH", bin+":"+Environment.GetEnvironmentVariable("PATH"));
      Assert.True(ResXPacker.SvnTry());
      ResXPacker.SlnVal pack=Run(false);
      Str(pack, "Form1.resx", "label1.Text").Change("Hallo");
      Str(pack, "Properties/Resources.resx", "Greeting").Change("Hallo, {0}!");
      Save(pack);

      Run(true);

      // "A" in svn status marks a file scheduled for addition.
      Assert.Matches("(?m)^A +\\S*Sample/Form1\\.de\\.resx$", Sh("svn", "status "+dir));
    }

    [Fact]
    public void LogsBrokenPackAndResxAndKeepsPackOnWrite()
    {
      // An unreadable pack and a truncated resx; reading must log both and go on with Form1.resx.
      File.WriteAllText(Path.Combine(dir, "pack.xml"), "not a pack");
      File.WriteAllText(Path.Combine(dir, "Sample/Properties/Resources.resx"), "<root><data");

      ResXPacker.SlnVal pack=Run(false);

      Assert.Contains("ERROR Error at reading localization pack.", Logged());
      Assert.Contains("FATAL Error at resource "+Path.Combine(dir, "Sample/Properties/Resources.resx")+" parse", Logged());
      Assert.Equal("Hello", Str(pack, "Form1.resx", "label1.Text").Value);
      Assert.Null(Res(pack, "Properties/Resources.resx"));
      // The read run has rewritten pack.xml, so it is broken again before the write run, which
      // must throw and leave the file untouched.
      File.WriteAllText(Path.Combine(dir, "pack.xml"), "not a pack");
      Assert.Throws<InvalidOperationException>(() => Run(true));
      Assert.Contains("FATAL Error occurred at pack deserialize.", Logged());
      Assert.Equal("not a pack", File.ReadAllText(Path.Combine(dir, "pack.xml")));
    }

    /// <summary>
    /// With at null, paths are rooted at dir, and the target extension is always ".de". The pack is
    /// read back by a fresh ResXPacker.
    /// </summary>
    ResXPacker.SlnVal Run(bool write, string baseext=".", string at=null)
    {
      ResXPacker.RefreshPrjs(Path.Combine(at ?? dir, "Sample.sln"), Path.Combine(at ?? dir, "pack.xml"), baseext, ".de", log,
        delegate(string prj_name, int without) { shown.Add(prj_name+"="+without); }, write);
      ResXPacker packer=new ResXPacker();
      packer.Reader(Path.Combine(dir, "pack.xml"), log, false);
      return packer.Slns;
    }

    void Save(ResXPacker.SlnVal pack)
    {
      ResXPacker packer=new ResXPacker();
      packer.Slns=pack;
      packer.Writer(Path.Combine(dir, "pack.xml"), log);
    }

    /// <summary>
    /// Returns the first match across all projects, or null; Str then fails on a missing resx but
    /// returns null for a missing key.
    /// </summary>
    static ResXPacker.ResVal Res(ResXPacker.SlnVal pack, string resx)
    {
      return pack.Prjs.SelectMany(prj => prj.Resxs).FirstOrDefault(res => res.Name==resx);
    }

    static ResXPacker.StrVal Str(ResXPacker.SlnVal pack, string resx, string key)
    {
      return ResXPacker.StrVal.GetStr(Res(pack, resx).ListStrings, key);
    }

    /// <summary>
    /// UseResXDataNodes keeps comments and type names; a repeated key keeps its last node.
    /// </summary>
    Dictionary<string, ResXDataNode> Resx(string file)
    {
      ResXResourceReader reader=new ResXResourceReader(Path.Combine(dir, file));
      reader.UseResXDataNodes=true;
      Dictionary<string, ResXDataNode> nodes=new Dictionary<string, ResXDataNode>();
      foreach(DictionaryEntry entry in reader) nodes[(string)entry.Key]=(ResXDataNode)entry.Value;
      reader.Close();
      return nodes;
    }

    IEnumerable<string> Values(string file)
    {
      return Resx(file).Select(node => node.Key+"="+node.Value.GetValue((ITypeResolutionService)null));
    }

    static string Logged()
    {
      // Lines such as "INFO message" joined by "\n", so Contains matches a message with its level.
      return string.Join("\n", appender.GetEvents().Select(ev => ev.Level+" "+ev.RenderedMessage));
    }

    void Edit(string file, string old_text, string new_text)
    {
      string path=Path.Combine(dir, file);
      File.WriteAllText(path, File.ReadAllText(path).Replace(old_text, new_text));
    }

    void AddProject(string prj_path)
    {
      // Appends a Project entry named P with a fresh GUID after the file's existing text.
      File.AppendAllText(Path.Combine(dir, "Sample.sln"), "Project(\"{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}\") = \"P\", \""
       +prj_path+"\", \"{"+Guid.NewGuid()+"}\"\nEndProject\n");
    }

    static void CopyDir(string from, string to)
    {
      foreach(string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
      {
        // The suffix keeps its leading separator, so plain concatenation gives "/tmp/x/sln" +
        // "/Sample/Form1.resx"; Path.Combine would treat that rooted suffix as the whole path.
        // Only files are copied, so empty folders are not.
        Directory.CreateDirectory(Path.GetDirectoryName(to+file.Substring(from.Length)));
        File.Copy(file, to+file.Substring(from.Length));
      }
    }

    static string Sh(string file, string args)
    {
      // Runs without a shell and returns stdout only; stderr and the exit code are ignored. Stdout
      // is read to the end before WaitForExit.
      ProcessStartInfo info=new ProcessStartInfo(file, args);
      info.UseShellExecute=false;
      info.RedirectStandardOutput=true;
      Process proc=Process.Start(info);
      string output=proc.StandardOutput.ReadToEnd();
      proc.WaitForExit();
      return output;
    }
  }
}
