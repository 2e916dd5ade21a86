/*
 * The library's example: calls each job of IISConfig and prints what it returns.
 */
using System;
using IISConfig;

namespace Example
{
    class Program
    {
        static void Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.WriteLine("usage: Example.exe SITE_METABASE_PATH VIRTUAL_DIRECTORY EXTENSION MIME_TYPE");
                return;
            }
            Console.WriteLine("IIS version from the metabase: " + ClIIsInfo.GetIISServerType());
            Console.WriteLine("IIS version from the registry: " + ClIIsInfo.GetIIsVersionFromReg());
            Console.WriteLine("Web site at " + args[0] + ": " + ClIIsInfo.GetDefaultWebSiteName(args[0]));
            Console.WriteLine("Default web site through appcmd: " + ClIIsInfo.GetDefaultWebSiteNameByCmd());
            Console.WriteLine("Default application pool: " + ClIIsInfo.GetDefaultPoolName());
            Console.WriteLine("Framework extensions enabled: " + ClIIsInfo.EnableFrameWork());
            // SetMime is the only call here that writes to the metabase. The printed result is
            // what it returns, which the tests expect to be false for a directory that does not
            // exist.
            Console.WriteLine("MIME mapping " + args[2] + " " + args[3] + " set on " + args[1] + ": " + ClIisMIME.SetMime(args[1], args[2], args[3]));
        }
    }
}
