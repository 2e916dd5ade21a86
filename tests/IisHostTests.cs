/*
 * Tests ClIIsInfo and ClIisMIME against a MetaBase.xml written fresh for each case. Every case
 * first calls Metabase, which writes the file and points windir and PATH at it and at the cmd.exe
 * built beside the tests. It then calls one job and checks what the job returns. Where a job
 * writes to the metabase, the case reads the stored attribute back through Attribute. The cases
 * share one file path, so each Metabase call replaces the keys left by the case before it.
 */
using System;
using System.IO;
using System.Xml;
using IISConfig;
using Xunit;

// The jobs find the metabase through windir and cmd.exe through PATH, which are the whole process's.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IISConfig.Tests
{
    public class IisHostTests
    {
        /// <summary>
        /// Site 2 comes before site 1 in document order, so the appcmd listing starts with
        /// Intranet. The default-site case still expects the name of the site whose ID is 1.
        /// </summary>
        private const string Sites =
            "<IIsWebServer Location='/LM/W3SVC/2' ServerComment='Intranet' />" +
            "<IIsWebServer Location='/LM/W3SVC/1' ServerComment='Default Web Site' />";
        /// <summary>
        /// A fixed folder under the temp path, reused by every case rather than made new for each
        /// one.
        /// </summary>
        private static readonly string Windir = Path.Combine(Path.GetTempPath(), "iisconfig-tests-windir");
        private static readonly string MetabaseFile = Path.Combine(Windir, "system32", "inetsrv", "MetaBase.xml");

        /// <summary>
        /// Writes a MetaBase.xml of the given keys into the temporary windir, and puts the cmd.exe
        /// stand-in, built beside the tests, first on PATH.
        /// </summary>
        private static void Metabase(string keys)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(MetabaseFile));
            // Keys are found by their Location attribute wherever they sit, so the wrapper element
            // names play no part in any lookup.
            File.WriteAllText(MetabaseFile, "<configuration><MBProperty>" + keys + "</MBProperty></configuration>");
            Environment.SetEnvironmentVariable("windir", Windir);
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            string path = Environment.GetEnvironmentVariable("PATH");
            // Only a PATH that already begins with bin and the separator is left as it is. This
            // keeps repeated Metabase calls from stacking the folder onto PATH again and again.
            if (!path.StartsWith(bin + Path.PathSeparator))
                Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + path);
        }

        private static string Attribute(string location, string name)
        {
            XmlDocument metabase = new XmlDocument();
            metabase.Load(MetabaseFile);
            // The XPath match on Location is exact and case-sensitive, so callers pass the
            // location spelled as in the keys. An attribute the key lacks comes back as an empty
            // string.
            return ((XmlElement)metabase.SelectSingleNode("//*[@Location='" + location + "']")).GetAttribute(name);
        }

        [Fact]
        public void ServerTypeFollowsMajorVersionNumber()
        {
            // MajorIISVersionNumber 6 gives IIS6 and 7 gives IIS7. A key without the attribute
            // gives IIS5.
            Metabase("<IIsWebInfo Location='/LM/W3SVC/Info' MajorIISVersionNumber='6' />");
            Assert.Equal(WebServerTypes.IIS6, ClIIsInfo.GetIISServerType());
            Metabase("<IIsWebInfo Location='/LM/W3SVC/Info' MajorIISVersionNumber='7' />");
            Assert.Equal(WebServerTypes.IIS7, ClIIsInfo.GetIISServerType());
            Metabase("<IIsWebInfo Location='/LM/W3SVC/Info' />");
            Assert.Equal(WebServerTypes.IIS5, ClIIsInfo.GetIISServerType());
        }

        [Fact]
        public void WebSiteNameIsItsServerComment()
        {
            Metabase(Sites + "<IIsWebServer Location='/LM/W3SVC/3' />");
            Assert.Equal("Default Web Site", ClIIsInfo.GetDefaultWebSiteName("IIS://localhost/W3SVC/1"));
            // Site 3 has no ServerComment, so its property collection is empty and the name comes
            // back null.
            Assert.Null(ClIIsInfo.GetDefaultWebSiteName("IIS://localhost/W3SVC/3"));
        }

        [Fact]
        public void AppcmdDefaultSiteIsTheOneWithIdOne()
        {
            Metabase(Sites);
            // The name comes back in lower case, although ServerComment is written as Default Web
            // Site.
            Assert.Equal("default web site", ClIIsInfo.GetDefaultWebSiteNameByCmd());
            Metabase("<IIsWebServer Location='/LM/W3SVC/2' ServerComment='Intranet' />");
            // With no site of ID 1 the result is an empty string, not null.
            Assert.Equal("", ClIIsInfo.GetDefaultWebSiteNameByCmd());
        }

        [Fact]
        public void AppcmdDefaultPoolIsTheFirst()
        {
            Metabase("<IIsApplicationPool Location='/LM/W3SVC/AppPools/DefaultAppPool' />" +
                     "<IIsApplicationPool Location='/LM/W3SVC/AppPools/Other' />");
            // The first pool in document order wins, and its name also comes back in lower case.
            Assert.Equal("defaultapppool", ClIIsInfo.GetDefaultPoolName());
            // Only the container key, whose class is IIsApplicationPools, is present. The appcmd
            // listing is therefore empty and the job returns "".
            Metabase("<IIsApplicationPools Location='/LM/W3SVC/AppPools' />");
            Assert.Equal("", ClIIsInfo.GetDefaultPoolName());
        }

        [Fact]
        public void EnableFrameWorkEnablesOnlyFrameworkExtensions()
        {
            // The &#xA; entity puts a line break in the attribute, which splits it into two
            // "status,path" entries, both disabled.
            Metabase("<IIsWebService Location='/LM/W3SVC' WebSvcExtRestrictionList='" +
                     @"0,C:\WINDOWS\system32\inetsrv\httpodbc.dll&#xA;" +
                     @"0,C:\WINDOWS\Microsoft.NET\Framework\v4.0.30319\aspnet_isapi.dll' />");
            Assert.True(ClIIsInfo.EnableFrameWork());
            string list = Attribute("/LM/W3SVC", "WebSvcExtRestrictionList");
            Assert.Contains(@"1,C:\WINDOWS\Microsoft.NET\Framework\v4.0.30319\aspnet_isapi.dll", list);
            Assert.Contains(@"0,C:\WINDOWS\system32\inetsrv\httpodbc.dll", list);
        }

        [Fact]
        public void SetMimeAddsOrReplacesTheDirectorysMapping()
        {
            const string Site = Sites + "<IIsWebVirtualDir Location='/LM/W3SVC/2/ROOT' />";
            Metabase(Site + "<IIsWebVirtualDir Location='/LM/W3SVC/2/ROOT/Docs' MimeMap='.css,text/css' />");
            Assert.True(ClIisMIME.SetMime("Docs", ".json", "application/json"));
            // The new mapping is added after the existing .css line.
            Assert.Equal(".css,text/css\n.json,application/json", Attribute("/LM/W3SVC/2/ROOT/Docs", "MimeMap"));

            // Here .json already exists with another type. The stored result is the same as
            // before: .css first, then the .json line with the new type.
            Metabase(Site + "<IIsWebVirtualDir Location='/LM/W3SVC/2/ROOT/Docs' MimeMap='.json,text/plain&#xA;.css,text/css' />");
            Assert.True(ClIisMIME.SetMime("Docs", ".json", "application/json"));
            Assert.Equal(".css,text/css\n.json,application/json", Attribute("/LM/W3SVC/2/ROOT/Docs", "MimeMap"));

            // In this case the mapping sits on ROOT and Docs has none. The call still returns
            // true, and Docs's own MimeMap stays empty.
            Metabase(Sites + "<IIsWebVirtualDir Location='/LM/W3SVC/2/ROOT' MimeMap='.json,text/plain' />" +
                     "<IIsWebVirtualDir Location='/LM/W3SVC/2/ROOT/Docs' />");
            Assert.True(ClIisMIME.SetMime("Docs", ".json", "application/json"));
            Assert.Equal("", Attribute("/LM/W3SVC/2/ROOT/Docs", "MimeMap"));

            Assert.False(ClIisMIME.SetMime("Missing", ".json", "application/json"));
        }
    }
}
