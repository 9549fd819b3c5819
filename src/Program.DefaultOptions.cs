/*
 * Builds, once per process, the template text that is written out as options.json when that file
 * is missing or carries another version.
 */
using ModsTagLib;
using ModsTagLib.NewtonsoftJson.Linq;
using System;
using System.Runtime.CompilerServices;

namespace BuildTool
{
    partial class Program
    {
        /// <summary>
        /// Static field initializers, VERSION among them, run before this body, so the template
        /// always carries the current version.
        /// </summary>
        static Program()
        {
            JObject json = new JObject();
            json.Add("Version", VERSION);
            json.Add("DebugMode", false);
            json.Add("Async", false);
            json.Add("ToolPath", "");
            json.Add("SitePackagesInstalls", new JArray());
            json.Add("CopyFiles", new JArray());
            // The single sample entry has null PythonDir and Icon, so Data falls back to the
            // "python" folder and adds no icon.
            json.Add("Datas", new JArray()
            {
                new JObject()
                {
                    { "Method", BuildMethodEnum.PyInstaller.ToString() },
                    { "Name", "" },
                    { "Icon", null },
                    { "PythonDir", null },
                    { "Console", true },
                    { "OneFile", true },
                }
            });
            DEFAULT = json.ToString();
        }
    }
}
