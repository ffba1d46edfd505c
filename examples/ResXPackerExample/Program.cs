using System;
using log4net;
using log4net.Config;
using ResXPackerNs;

namespace ResXPackerExample
{
  /// <summary>
  /// Refreshes the localization pack of a solution; with "write" it writes the translation back.
  /// Arguments: solution pack baseext lanext [write], e.g. Sample.sln pack.xml . .de write
  /// </summary>
  class Program
  {
    static void Main(string[] args)
    {
      BasicConfigurator.Configure();
      ILog log=LogManager.GetLogger(typeof(Program));

      log.InfoFormat("svn.exe found: {0}.", ResXPacker.SvnTry());
      ResXPacker.RefreshPrjs(args[0], args[1], args[2], args[3], log,
        delegate(string prj_name, int without)
        { Console.WriteLine("Project {0}: {1} strings not translated so far.", prj_name, without); },
        args.Length > 4 && args[4]=="write");
    }
  }
}
