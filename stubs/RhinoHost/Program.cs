// Stand-in for the CAD host program: it starts the host's (headless) Eto platform, makes a
// document, loads the plug-in assembly and its PlugIn class, lists the plug-in's commands and runs
// the one whose name is typed on standard input.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Rhino;
using Rhino.Commands;
using Rhino.PlugIns;
using Rhino.UI;

namespace RhinoHost
{
    public static class Host
    {
        /// <summary>Starts the platform once, opens a new document and loads the plug-in's commands.</summary>
        public static Command[] Start(string pluginPath, out RhinoDoc doc, out LoadReturnCode loaded)
        {
            if (Eto.Forms.Application.Instance == null) new Eto.Forms.Application(new HeadlessPlatform());
            doc = RhinoDoc.Create();
            Assembly assembly = Assembly.LoadFrom(pluginPath);
            PlugIn.Load(assembly, out loaded, out string error);
            if (error != null) Console.WriteLine(error);
            return assembly.GetTypes().Where(t => !t.IsAbstract && typeof(Command).IsAssignableFrom(t))
                .Select(t => (Command)Activator.CreateInstance(t)).ToArray();
        }

        public static int Main(string[] args)
        {
            string pluginPath = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "App.dll");
            Command[] commands = Start(pluginPath, out RhinoDoc doc, out LoadReturnCode loaded);
            Console.WriteLine($"Plug-in loaded: {loaded}");
            Console.WriteLine("Commands: " + string.Join(", ", commands.Select(c => c.EnglishName)));
            Console.WriteLine("Type a command name, or an empty line to quit.");
            string line;
            while (!string.IsNullOrWhiteSpace(line = Console.ReadLine()))
            {
                Command command = commands.FirstOrDefault(c => string.Equals(c.EnglishName, line.Trim(), StringComparison.OrdinalIgnoreCase));
                Console.WriteLine(command == null ? $"Unknown command: {line.Trim()}" : $"{command.EnglishName}: {Command.Run(command, doc)}");
            }
            return 0;
        }
    }
}
