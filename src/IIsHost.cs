using System;
using System.DirectoryServices;
using System.Diagnostics;
using System.Globalization;
using System.Xml;
using Microsoft.Win32;
namespace IISConfig
{
    /// <summary>
    /// Values are the major version times ten plus the minor, so IIS 7.5 is 75; Unknown (0) is what
    /// detection returns when nothing matches.
    /// </summary>
    public enum WebServerTypes
    {
        Unknown = 0,
        IIS4    = 40,//This is IIS4 as an application hosted on Windows NT4.
	    IIS5    = 50, //This is IIS5.0 or IIS5.1
	    IIS6    = 60, //This is IIS6.0 as part of Win2k3
	    IIS7    = 70, //This is IIS7.0 as part of Longhorn(GoldenBits)
        //IIS7.5 Win7,windows2008 R2
        IIS75 = 75, //iis7.5 for win7
        IIS8 = 80, //This is IIS8.0 for Win8
    }
    public class ClIIsInfo
    {
        public static WebServerTypes GetIISServerType()
        {
            string ACCESS_STRING = "IIS://LOCALHOST/W3SVC/INFO";
            DirectoryEntry deRoot = null;
            // The starting 5 never reaches the switch, because a failed read returns early.
            int intMajorVersion = 5;

            try
            {
                deRoot = new DirectoryEntry(ACCESS_STRING);
            }
            catch
            {
                return WebServerTypes.Unknown;
            }

            // A metabase entry that lacks MajorIISVersionNumber, or whose value is not a boxed
            // Int32, lands in the catch and is reported as IIS5.
            try
            {
                intMajorVersion = (Int32)deRoot.Properties["MajorIISVersionNumber"].Value;
            }
            catch
            {
                return WebServerTypes.IIS5;
            }

            // Only 6 maps to IIS6; 7 and every other major number come back as IIS7, so this
            // method never yields IIS75 or IIS8.
            switch (intMajorVersion)
            {
                case 6:
                    return WebServerTypes.IIS6;
                case 7:
                    return WebServerTypes.IIS7;
                default:
                    return WebServerTypes.IIS7;
            }
        }

        public static WebServerTypes GetIIsVersionFromReg()
        {
            try
            {
                // A missing INetStp key makes OpenSubKey return null, so GetValue throws and the
                // catch leads to Unknown.
                RegistryKey regVersion = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\INetStp", false);

                string strVersion = regVersion.GetValue("VersionString", "").ToString();
                regVersion.Close();
                Console.WriteLine(strVersion);
                // Drops the first eight characters and parses the rest with the invariant culture;
                // for a value such as "Version 7.5" this leaves "7.5", parsed to 7.5, which lies
                // between 7.4 and 7.9 and gives IIS75.
                strVersion = strVersion.Substring(8, strVersion.Length - 8);
                float fVersion = float.Parse(strVersion, CultureInfo.InvariantCulture);
                // The ranges are open at both ends and checked in order; a value matching none of
                // them falls through to Unknown.
                if (4.9 < fVersion && fVersion < 6)
                {
                    return WebServerTypes.IIS5;
                }
                else if (5.9 < fVersion && fVersion < 7)
                {
                    return WebServerTypes.IIS6;
                }
                else if (6.9 < fVersion && fVersion < 7.4)
                {
                    return WebServerTypes.IIS7;
                }
                else if (7.4 < fVersion && fVersion < 7.9)
                {
                    return WebServerTypes.IIS75;
                }
                else if (7.9 < fVersion) 
                {
                    return WebServerTypes.IIS8;
                }
            }
            catch (System.Exception err)
            {
                Console.WriteLine(err.ToString());
            }
            return WebServerTypes.Unknown;
        }

        public static string GetDefaultWebSiteName(string v_strMetaDataPath)
        {
            DirectoryEntry deVir = new DirectoryEntry(v_strMetaDataPath);
            try
            {
                // When the entry has no ServerComment value the indexer throws and null is
                // returned.
                return string.Concat(deVir.Properties["ServerComment"][0]);
            }
            catch(Exception err)
            {
                Console.WriteLine(err.ToString());
            }
            return null;
        }

        private static XmlDocument GetAppcmdXmlFromString(string v_strHostXml)
        {
            try
            {
                string strResult = v_strHostXml;
                XmlDocument xmlSites = new XmlDocument();
                // Captured console text also holds the prompt and the echoed commands, so only the
                // span from the first <appcmd> to the end of the next </appcmd> is kept; without
                // <appcmd> the Substring throws and null is returned.
                int nStart = strResult.IndexOf("<appcmd>");
                strResult = strResult.Substring(nStart, strResult.Length - nStart);
                nStart = strResult.IndexOf("</appcmd>") + "</appcmd>".Length;
                strResult = strResult.Substring(0, nStart);

                Console.WriteLine(nStart + "[GetDefaultWebSiteNameByCmd]Get sites xml:\n" + strResult);

                // Lowercasing makes element and attribute names match the lowercase keys the
                // callers use, and it lowercases the values too, so returned names are in lower
                // case.
                strResult = strResult.ToLower();
                xmlSites.LoadXml(strResult);
                return xmlSites;
            }
            catch (System.Exception err)
            {
                Console.WriteLine(err.ToString());
            }
            return null;
        }

        public static string GetDefaultWebSiteNameByCmd()
        {
            string strResult;
            try
            {
                System.Diagnostics.Process process = new System.Diagnostics.Process();
                process.StartInfo.FileName = "cmd.exe";
                process.StartInfo.RedirectStandardOutput = true;
                //以下两行通过管道方式输入命令,成功
                process.StartInfo.RedirectStandardInput = true;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                process.Start();
                // Writing exit after the command ends the shell, which lets ReadToEnd return;
                // reading before WaitForExit keeps a full output pipe from stalling the child.
                process.StandardInput.WriteLine("%windir%\\system32\\inetsrv\\appcmd.exe list site /xml");
                process.StandardInput.WriteLine("exit");
                strResult = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                process.Close();

                // A null document, or a site without the expected attributes, throws here and ends
                // in the catch with an empty string.
                XmlDocument xmlSites = GetAppcmdXmlFromString(strResult);
                XmlNodeList nodeSites = xmlSites.ChildNodes[0].ChildNodes;
                for (int i = 0; i < nodeSites.Count; i++)
                {
                    // The site whose id is 1 is taken as the default; if none has it, the loop
                    // ends and an empty string is returned.
                    if ("1".Equals(nodeSites[i].Attributes["site.id"].Value ?? ""))
                    {
                        return (nodeSites[i].Attributes["site.name"].Value ?? "");
                    }
                }
            }
            catch (System.Exception err)
            {
                Console.WriteLine(err.ToString() + "\n");
            }
            return "";
        }

        public static string GetDefaultPoolName()
        {
            string strResult;
            try
            {
                System.Diagnostics.Process process = new System.Diagnostics.Process();
                process.StartInfo.FileName = "cmd.exe";
                process.StartInfo.RedirectStandardOutput = true;
                //以下两行通过管道方式输入命令,成功
                process.StartInfo.RedirectStandardInput = true;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                process.Start();
                process.StandardInput.WriteLine("%windir%\\system32\\inetsrv\\appcmd.exe list apppool /xml");
                process.StandardInput.WriteLine("exit");
                strResult = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                process.Close();

                XmlDocument xmlPools = GetAppcmdXmlFromString(strResult);
                // The first pool listed is taken as the default; an empty list throws and yields
                // an empty string.
                return (xmlPools.ChildNodes[0].ChildNodes[0].Attributes["apppool.name"].Value ?? "");
            }
            catch (System.Exception err)
            {
                Console.WriteLine(err.ToString() + "\n");
            }
            return "";
        }

        public static bool EnableFrameWork()
        {
            try
            {
                System.Diagnostics.Process process = new System.Diagnostics.Process();
                process.StartInfo.FileName = "cmd.exe";
                process.StartInfo.RedirectStandardOutput = true;
                //以下两行通过管道方式输入命令,成功
                process.StartInfo.RedirectStandardInput = true;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                process.Start();
                process.StandardInput.WriteLine("cscript %windir%\\system32\\iisext.vbs /listfile");
                process.StandardInput.WriteLine("exit");
                string strResult = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                process.Close();

                // Skips the last run of dashes plus two more characters; with no dashes,
                // LastIndexOf gives -1 and parsing starts at the fifth character.
                strResult = strResult.Substring(strResult.LastIndexOf("---")+5);
                string[] files = strResult.Split('\r');
                foreach (string strFile in files)
                {
                    string strLine = strFile.Replace('\t', ' ').Trim();
                    // The first line starting with neither 0 nor 1 ends the listing, so a blank
                    // line stops the loop.
                    if (!strLine.StartsWith("0") && !strLine.StartsWith("1"))
                        break;
                    if (strLine.StartsWith("0"))
                    {
                        // Cuts the line back to the drive letter; for "0 C:\a\framework\b.dll",
                        // ":\" is at index 3, so Substring(2) keeps "C:\a\framework\b.dll".
                        int nFilePos = strLine.IndexOf(":\\");
                        if (nFilePos > 0)
                            strLine = strLine.Substring(nFilePos - 1);
                        // The match on "framework" ignores case. DoCommand reports no success, so
                        // true only means the listing was parsed.
                        if (strLine.ToLower().IndexOf("framework") > -1)
                            ClFuncs.DoCommand("cscript %windir%\\system32\\iisext.vbs /enfile \"" + strLine.Replace("\"", "") + "\"");
                    }
                }
                return true;
            }
            catch (System.Exception err)
            {
                Console.WriteLine(err.ToString() + "\n");
            }
            return false;
        }
    }
}
