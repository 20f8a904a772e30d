// Stand-in for the CAD host's command and plug-in base classes (RhinoCommon). The host program
// (stubs/RhinoHost) creates them and calls their protected entry points.
using System;
using System.Reflection;

namespace Rhino.Commands
{
    public enum Result { Success, Cancel, Nothing, Failure, UnknownCommand }

    public enum RunMode { Interactive, Scripted }

    public abstract class Command
    {
        public abstract string EnglishName { get; }

        protected abstract Result RunCommand(RhinoDoc doc, RunMode mode);

        /// <summary>What the host does when the user types the command's name.</summary>
        public static Result Run(Command command, RhinoDoc doc) { return command.RunCommand(doc, RunMode.Interactive); }
    }
}

namespace Rhino.PlugIns
{
    public enum LoadReturnCode { Success, ErrorShowDialog, ErrorNoDialog }

    public abstract class PlugIn
    {
        protected virtual LoadReturnCode OnLoad(ref string errorMessage) { return LoadReturnCode.Success; }

        /// <summary>What the host does when it loads a plug-in assembly: create its PlugIn class and load it.</summary>
        public static PlugIn Load(Assembly assembly, out LoadReturnCode code, out string errorMessage)
        {
            errorMessage = null;
            foreach (Type type in assembly.GetTypes())
            {
                if (type.IsAbstract || !typeof(PlugIn).IsAssignableFrom(type)) continue;
                PlugIn plugIn = (PlugIn)Activator.CreateInstance(type);
                code = plugIn.OnLoad(ref errorMessage);
                return plugIn;
            }
            code = LoadReturnCode.ErrorNoDialog;
            return null;
        }
    }
}
