/*
 * Sets a MIME mapping on an IIS virtual directory through the ADSI metabase. SetMime first asks
 * IsParentHadMime whether the root of a site holding that directory already maps the extension,
 * and in that case writes nothing. Otherwise GetIIsWebVirtualDir finds the first site under W3SVC
 * that contains the directory. SetMime then replaces any entry for the extension there with a new
 * IISOle MimeMapClass, committing each change.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using IISOle;

namespace IISConfig
{
    public class ClIisMIME
    {
        /// <summary>
        /// 读取指定的虚拟目录
        /// </summary>
        public static DirectoryEntry GetIIsWebVirtualDir(string virtualName)
        {
            string adPath = "IIS://localhost/W3SVC";
            DirectoryEntry rootFolder = new DirectoryEntry(adPath);
            using (rootFolder)
            foreach (DirectoryEntry e in rootFolder.Children)
            {
                // Each site is probed by path; a site without the directory makes SchemaClassName
                // throw, which is swallowed so the search goes on.
                using (e)
                if (e.SchemaClassName == "IIsWebServer")
                {
                    string strLocPath = adPath + "/" + e.Name + "/ROOT/" + virtualName;
                    DirectoryEntry vd = new DirectoryEntry(strLocPath);
                    try
                    {
                        if (vd.SchemaClassName == "IIsWebVirtualDir")
                        {
                            return vd;
                        }
                    }
                    catch
                    { ;}
                    vd.Dispose();
                }
            }
            return null;
        }

        /// <summary>
        /// 判断此项目虚拟目录是否已经被父虚拟目录映射MIME类型了
        /// </summary>
        private static bool IsParentHadMime(string v_strVir, string extension)
        {
            // Only plain directory names are checked; a name containing w3svc, in any case,
            // returns false at once.
            if (v_strVir.ToLower().IndexOf("w3svc") < 0)
            {//此处不需要判断是否是网站，如果根网站已经配置了MIME，则实际虚拟目录也会起作用的
                string adPath = "IIS://localhost/W3SVC";
                DirectoryEntry rootFolder = new DirectoryEntry(adPath);
                using (rootFolder)
                foreach (DirectoryEntry e in rootFolder.Children)
                {
                    using (e)
                    if (e.SchemaClassName == "IIsWebServer")
                    {
                        string strLocPath = adPath + "/" + e.Name + "/ROOT/" + v_strVir;
                        DirectoryEntry vd = new DirectoryEntry(strLocPath);
                        using (vd)
                        try
                        {
                            if (vd.SchemaClassName == "IIsWebVirtualDir")
                            {
                                // The MimeMap read is the site ROOT's, not the directory's.
                                strLocPath = adPath + "/" + e.Name + "/ROOT";
                                DirectoryEntry deParent = new DirectoryEntry(strLocPath);
                                PropertyValueCollection theMimeMapping = deParent.Properties["MimeMap"];
                                using (deParent)
                                foreach (object n in theMimeMapping)
                                {
                                    IISMimeType m = (IISMimeType)n;
                                    // Extensions compare case-sensitively, so ".JSON" and ".json"
                                    // count as different.
                                    if (extension == m.Extension)
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                        catch
                        { ;}
                    }
                }
            }
            return false;
        }
        /// <param name="virtualName">虚拟目录名</param>
        /// <param name="extension">扩展名</param>
        /// <param name="mimeType">MIME类型</param>
        public static bool SetMime(string virtualName, string extension, string mimeType)
        {
            // A parent mapping counts as success even when its type differs from mimeType.
            if (IsParentHadMime(virtualName, extension))
            {
                return true;
            }
            DirectoryEntry vd = GetIIsWebVirtualDir(virtualName);
            if (vd == null)
            {
                return false;
            }

            // 获取所有的mime映射
            PropertyValueCollection theMimeMapping = vd.Properties["MimeMap"];

            {
                // 删除已有的
                IISMimeType m = null;
                foreach (object n in theMimeMapping)
                {
                    m = (IISMimeType)n;
                    // The loop stops right after Remove, so the enumeration never continues over a
                    // changed collection and at most one entry is removed.
                    if (extension == m.Extension)
                    {
                        vd.CommitChanges();
                        theMimeMapping.Remove(n);
                        vd.CommitChanges();
                        break;
                    }
                }
            }

            {
                // 添加指定的映射
                MimeMapClass mmc = new MimeMapClass();
                mmc.Extension = extension;
                mmc.MimeType = mimeType;
                // Add and the final commit share one try, so a rejected write returns false.
                try
                {
                    theMimeMapping.Add(mmc);
                    vd.CommitChanges();
                }
                catch
                {
                    vd.Dispose();
                    return false;
                }
            }
            vd.Dispose();
            return true;
        }
    }
}
