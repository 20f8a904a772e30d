/*
 * Keeps a static reference to the loaded plug-in and appends timestamped lines to a crash log
 * under the user's application data folder. On load it subscribes to unhandled exceptions and logs
 * only those whose stack trace passes through this assembly.
 */
using System;
using System.IO;
using Rhino.PlugIns;

namespace App.Picking
{
    public class MapPlugIn : PlugIn
    {
        private static MapPlugIn _instance;
        /// <summary>
        /// The static instance is set from the constructor, so GetInstance returns null until the
        /// host has created the plug-in.
        /// </summary>
        public MapPlugIn() { SetInstance(this); }

        public static MapPlugIn GetInstance() => _instance;
        private static void SetInstance(MapPlugIn plugIn) => _instance = plugIn;

        public static readonly string LogFilePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "LandformStudio99", "crash.log");

        /// <summary>
        /// Creates the log folder if needed and appends one line. Any I/O error is swallowed so
        /// logging can never throw into a crash handler.
        /// </summary>
        public static void WriteLog(string detail)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath));
                File.AppendAllText(LogFilePath, $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {detail}{Environment.NewLine}");
            }
            catch { }
        }

        protected override LoadReturnCode OnLoad(ref string errorMessage)
        {
            // The handler is attached for the whole process, so it also sees exceptions from other
            // code and filters them with IsOurCode.
            AppDomain.CurrentDomain.UnhandledException += (s, e) =>
            {
                var ex = e.ExceptionObject as Exception;
                if (ex == null || !IsOurCode(ex)) return;
                WriteLog(ex.ToString());
            };
            return LoadReturnCode.Success;
        }

        /// <summary>
        /// True if any frame of the exception's stack trace has a method declared in this plug-in's
        /// assembly; a null frame array is treated as empty.
        /// </summary>
        static bool IsOurCode(Exception ex)
        {
            var asm = typeof(MapPlugIn).Assembly;
            var frames = new System.Diagnostics.StackTrace(ex).GetFrames() ?? new System.Diagnostics.StackFrame[0];
            foreach (var f in frames)
                if ((f.GetMethod()?.DeclaringType)?.Assembly == asm) return true;
            return false;
        }
    }
}
