/*
 * Holds the whole parsed options file: global flags, tool location, the package and copy lists,
 * and one Data per build entry. The constructor reads each field from the JSON object and copies
 * each array element into a new list.
 */
using ModsTagLib;
using ModsTagLib.NewtonsoftJson.Linq;
using System;
using System.Collections.Generic;

namespace BuildTool
{
    readonly partial struct Config
    {
        public readonly string Version;
        public readonly bool DebugMode;
        public readonly bool Async;
        public readonly string ToolPath;
        public readonly List<string> SitePackagesInstalls;
        public readonly List<string> CopyFiles;
        public readonly List<Data> Datas;
        public Config(JObject obj)
        {
            Version = obj.GetValue<string>("Version");
            DebugMode = obj.GetValue<bool>("DebugMode");
            Async = obj.GetValue<bool>("Async");
            ToolPath = obj.GetValue<string>("ToolPath");
            SitePackagesInstalls = new List<string>();
            foreach (var item in obj.GetArray("SitePackagesInstalls"))
                SitePackagesInstalls.Add(item.ToValue<string>());
            CopyFiles = new List<string>();
            foreach (var item in obj.GetArray("CopyFiles"))
                CopyFiles.Add(item.ToValue<string>());
            Datas = new List<Data>();
            // Entries are built in array order, which keeps Data's warning counter aligned with
            // each entry's index.
            foreach (var item in obj.GetArray("Datas"))
                Datas.Add(new Data(item.ToObject()));
        }
    }
}
