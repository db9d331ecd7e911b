/*
 * Tells a client which APK in the ~/M/App/upgrade folder is newest. GetVersion lists the .apk
 * files whose names start with AppName and turns each into a Version. At each step it keeps the
 * higher of two through Compare. ProcessRequest writes the survivor as JSON, or null when no file
 * matches.
 */
using System;
using System.Web;
using System.IO;
using Newtonsoft.Json;

namespace BRALALIN.M.App.ashx
{
    /// <summary>
    /// Upgrade 的摘要描述
    /// </summary>
    public class Upgrade : IHttpHandler
    {
        private class Version
        {
            public string VerName;
            public string ApkName;

            public Version(string VerName, string ApkName)
            {
                this.VerName = VerName;
                this.ApkName = ApkName;
            }
        }

        private string AppName = "eAI-Mobile_";


        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            context.Response.Write(JsonConvert.SerializeObject(GetVersion()));
        }

        private Version GetVersion()
        {
            Version version = null;

            foreach (string apk in Directory.GetFiles(HttpContext.Current.Server.MapPath("~/M/App/upgrade"), AppName + "*.apk"))
            {
                // For the prefix followed by 1.2.10.apk, VerName is 1.2.10 and ApkName is the full
                // file name. Replace removes the prefix wherever it occurs in the name, not only
                // at the start.
                if (version == null)
                    version = new Version(Path.GetFileNameWithoutExtension(apk).Replace(AppName, ""), Path.GetFileName(apk));
                else
                {
                    version = Compare(version, new Version(Path.GetFileNameWithoutExtension(apk).Replace(AppName, ""), Path.GetFileName(apk)));
                }
            }


            return version;
        }

        /// <summary>
        /// Compares dot-separated segments as integers, so 1.10 beats 1.9 (10 against 9). If all
        /// shared segments tie, the one with more segments wins, so 1.2.1 beats 1.2. A full tie
        /// keeps the first argument. Every segment must parse as an int, or int.Parse throws.
        /// </summary>
        private Version Compare(Version firstVersion ,Version secondVersion)
        {
            string[] first = firstVersion.VerName.Split('.');
            string[] second = secondVersion.VerName.Split('.');

            for (int i = 0; i < first.Length && i < second.Length; i++)
            {
                if (int.Parse(first[i]) > int.Parse((second[i])))
                    return firstVersion;

                if (int.Parse(first[i]) < int.Parse(second[i]))
                    return secondVersion;
            }

            return second.Length > first.Length ? secondVersion : firstVersion;
        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
