/*
 * Holds one entry of the options file's Datas array and turns it into a PyInstaller command line.
 * A bad method or icon only logs a warning, and the entry is still kept.
 */
using ModsTagLib;
using ModsTagLib.NewtonsoftJson.Linq;
using System;
using System.Collections.Generic;

namespace BuildTool
{
    partial struct Config
    {
        internal readonly partial struct Data : ICData
        {
            /// <summary>
            /// Counts every Data built in the process and is never reset. It therefore matches the
            /// entry's array position in warnings only while each entry is built once, in order.
            /// </summary>
            private static int index = 0;

            public readonly BuildMethodEnum Method;
            public readonly string Name;
            public readonly string Icon;
            public readonly string PythonDir;
            public readonly bool Console;
            public readonly bool OneFile;
            public Data(JObject obj)
            {
                // A missing or unknown name leaves Method at its zero value, PyInstaller. Nuitka
                // parses but is still warned about.
                if (!Enum.TryParse(obj.GetValue<string>("Method"), false, out Method) || Method == BuildMethodEnum.Nuitka)
                    Program.Log.Write($"options.json:[\"Datas\"][{index}][\"Method\"]", LogLevel.Warn);

                Name = obj.GetValue<string>("Name");

                Icon = obj.GetValue<string>("Icon");
                if(Icon != null && !Icon.EndsWith(".ico") && !Icon.EndsWith(".exe"))
                    Program.Log.Write($"options.json:[\"Datas\"][{index}][\"Icon\"]", LogLevel.Warn);

                PythonDir = obj.GetValue<string>("PythonDir") ?? "python";
                Console = obj.GetValue<bool>("Console");
                OneFile = obj.GetValue<bool>("OneFile");
                index++;
            }

            string ICData.GetArgument() => this.GetArgument();

            public string GetArgument()
            {
                // With Name "app", Console true, OneFile false and no Icon, this joins to:
                // "main\app.py" --specpath "spec" --distpath "compiled" --log-level "WARN"
                // --console --onedir.
                List<string> args = new List<string>()
                {
                    $"\"main\\{Name}.py\"",
                    "--specpath \"spec\"",
                    "--distpath \"compiled\"",
                    "--log-level \"WARN\"",
                    Console ? "--console" : "--noconsole",
                    OneFile ? "--onefile" : "--onedir"
                };
                // A null Icon adds no --icon argument and also skips the extension warning above.
                if (Icon != null)
                    args.Add($"--icon \"..\\icon\\{Icon}\"");
                return String.Join(" ", args);
            }
        }
    }
}
