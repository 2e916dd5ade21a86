/*
 * Stand-in for cmd.exe and the two IIS tools that the library types into it, appcmd.exe and
 * iisext.vbs (through cscript), on the metabase of the ADSI stand-in in stubs/IisAdsi. Like cmd
 * reading its commands from a pipe, it prints a prompt, echoes each line it reads, expands
 * %windir% and other variables, and ends at exit; it writes CRLF line ends, as Windows does.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.IO;
using System.Security;
using System.Text.RegularExpressions;

namespace IisStubs
{
    static class Cmd
    {
        static void Main()
        {
            Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { NewLine = "\r\n", AutoFlush = true });
            while (true)
            {
                Console.Write(Directory.GetCurrentDirectory() + ">");
                string line = Console.ReadLine();
                if (line == null)
                    return;
                Console.WriteLine(line);
                line = Environment.ExpandEnvironmentVariables(line).Trim();
                if (line.Equals("exit", StringComparison.OrdinalIgnoreCase))
                    return;
                if (line.Length > 0)
                    Run(line);
                Console.WriteLine();
            }
        }

        static void Run(string line)
        {
            List<string> words = new List<string>();
            foreach (Match word in Regex.Matches(line, "\"[^\"]*\"|\\S+"))
                words.Add(word.Value.Replace("\"", ""));
            string typed = words[0];
            // cscript runs the script named after it.
            if (typed.Equals("cscript", StringComparison.OrdinalIgnoreCase) && words.Count > 1)
                words.RemoveAt(0);
            string program = words[0].Substring(words[0].LastIndexOfAny(new[] { '\\', '/' }) + 1).ToLowerInvariant();
            string arguments = string.Join(" ", words.GetRange(1, words.Count - 1));

            if (program == "appcmd.exe" && (arguments == "list site /xml" || arguments == "list apppool /xml"))
                AppcmdList(words[2]);
            else if (program == "iisext.vbs" && arguments == "/listfile")
                IisextListFile();
            else if (program == "iisext.vbs" && words.Count == 3 && words[1] == "/enfile")
                IisextEnableFile(words[2]);
            else
            {
                Console.WriteLine("'" + typed + "' is not recognized as an internal or external command,");
                Console.WriteLine("operable program or batch file.");
            }
        }

        /// <summary>appcmd list site|apppool /xml: one SITE element for each web server key, or one
        /// APPPOOL element for each application pool key.</summary>
        static void AppcmdList(string objectType)
        {
            Console.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            Console.WriteLine("<appcmd>");
            if (objectType == "site")
            {
                foreach (DirectoryEntry site in new DirectoryEntry("IIS://localhost/W3SVC").Children)
                {
                    if (site.SchemaClassName == "IIsWebServer")
                        Console.WriteLine("    <SITE SITE.NAME=\"{0}\" SITE.ID=\"{1}\" />",
                            SecurityElement.Escape(Convert.ToString(site.Properties["ServerComment"].Value)), SecurityElement.Escape(site.Name));
                }
            }
            else
            {
                foreach (DirectoryEntry pool in new DirectoryEntry("IIS://localhost/W3SVC/AppPools").Children)
                {
                    if (pool.SchemaClassName == "IIsApplicationPool")
                        Console.WriteLine("    <APPPOOL APPPOOL.NAME=\"{0}\" />", SecurityElement.Escape(pool.Name));
                }
            }
            Console.WriteLine("</appcmd>");
        }

        /// <summary>iisext.vbs /listfile: the web service extension files, each with its status (1
        /// enabled, 0 disabled), from the entries "status,path" of WebSvcExtRestrictionList.</summary>
        static void IisextListFile()
        {
            Console.WriteLine("Status / Extension Path");
            Console.WriteLine("------------------------");
            foreach (object entry in new DirectoryEntry("IIS://localhost/W3SVC").Properties["WebSvcExtRestrictionList"])
            {
                string text = entry.ToString();
                int comma = text.IndexOf(',');
                Console.WriteLine(text.Substring(0, comma) + "\t" + text.Substring(comma + 1));
            }
        }

        /// <summary>iisext.vbs /enfile path: sets the status of that file's entry to 1.</summary>
        static void IisextEnableFile(string file)
        {
            DirectoryEntry w3svc = new DirectoryEntry("IIS://localhost/W3SVC");
            PropertyValueCollection list = w3svc.Properties["WebSvcExtRestrictionList"];
            foreach (object entry in list)
            {
                string text = entry.ToString();
                if (text.Substring(text.IndexOf(',') + 1).Equals(file, StringComparison.OrdinalIgnoreCase))
                {
                    list.Remove(entry);
                    list.Add("1," + file);
                    w3svc.CommitChanges();
                    Console.WriteLine("Extension file enabled: " + file);
                    return;
                }
            }
            Console.WriteLine("Extension file not found: " + file);
        }
    }
}
