// Stand-in for RhinoCommon (Rhino, Rhino.Commands, Rhino.PlugIns, Rhino.Display, Rhino.UI): Rhino is a
// CAD system and is not rebuilt here. It loads a plug-in as Rhino does, holds documents and runs a
// command by its English name on the active document; RhinoApp.WriteLine writes to standard output.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Eto.Forms;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects.Tables;

namespace Rhino
{
    public enum UnitSystem
    {
        Millimeters,
        Centimeters,
        Meters
    }

    public static class RhinoMath
    {
        /// <summary>Scale factor that turns lengths in one unit system into another.</summary>
        public static double UnitScale(UnitSystem from, UnitSystem to) => MetresPer(from) / MetresPer(to);

        private static double MetresPer(UnitSystem units) => units switch
        {
            UnitSystem.Millimeters => 0.001,
            UnitSystem.Centimeters => 0.01,
            _ => 1.0
        };
    }

    public static class RhinoApp
    {
        public static void WriteLine(string message) => Console.WriteLine(message);

        /// <summary>A headless host has no native main window.</summary>
        public static IntPtr MainWindowHandle() => IntPtr.Zero;

        /// <summary>
        /// This stub looks up the whole script as one command name, where Rhino runs it as a macro
        /// with options. True means only that the command was found.
        /// </summary>
        public static bool RunScript(string script, bool echo)
        {
            if (echo)
                WriteLine($"Command: {script}");
            return Command.Run(script);
        }
    }

    public class RhinoDoc
    {
        public static RhinoDoc ActiveDoc { get; set; }

        /// <summary>
        /// This stub ignores the template name and always starts an empty document in millimetres.
        /// </summary>
        public static RhinoDoc Create(string modelTemplateFileName) => new RhinoDoc();

        private RhinoDoc()
        {
            Objects = new ObjectTable(this);
        }

        public string Name { get; set; } = "";

        public UnitSystem ModelUnitSystem { get; set; } = UnitSystem.Millimeters;

        public ObjectTable Objects { get; }

        public MaterialTable Materials { get; } = new MaterialTable();

        public LightTable Lights { get; } = new LightTable();

        public ViewTable Views { get; } = new ViewTable();
    }
}

namespace Rhino.Display
{
    public class RhinoView
    {
        public RhinoViewport ActiveViewport { get; } = new RhinoViewport();
    }

    public class RhinoViewport
    {
        public string Name { get; } = "Perspective";
    }
}

namespace Rhino.UI
{
    public static class RhinoEtoApp
    {
        public static Window MainWindow { get; } = new Form { Title = "Rhino" };
    }
}

namespace Rhino.Commands
{
    public enum Result
    {
        Success,
        Failure
    }

    public enum RunMode
    {
        Interactive
    }

    public abstract class Command
    {
        private static readonly Dictionary<string, Command> Registered =
            new Dictionary<string, Command>(StringComparer.OrdinalIgnoreCase);

        public static Result LastCommandResult { get; private set; }

        public abstract string EnglishName { get; }

        protected abstract Result RunCommand(RhinoDoc doc, RunMode mode);

        internal static void Register(Command command) => Registered[command.EnglishName] = command;

        internal static bool Run(string englishName)
        {
            if (!Registered.TryGetValue(englishName, out var command))
            {
                RhinoApp.WriteLine($"Unknown command: {englishName}");
                return false;
            }
            LastCommandResult = command.RunCommand(RhinoDoc.ActiveDoc, RunMode.Interactive);
            return true;
        }
    }
}

namespace Rhino.PlugIns
{
    public enum LoadReturnCode
    {
        Success
    }

    public enum LoadPlugInResult
    {
        Success,
        ErrorUnknown
    }

    public abstract class PlugIn
    {
        protected virtual LoadReturnCode OnLoad(ref string errorMessage) => LoadReturnCode.Success;

        /// <summary>Loads the plug-in assembly at path: creates its PlugIn, runs OnLoad, creates its commands.</summary>
        public static LoadPlugInResult LoadPlugIn(string path, out Guid plugInId)
        {
            // In this stub, each call creates a new plug-in, runs OnLoad again and replaces any
            // commands with the same name, where Rhino loads an assembly only once and reports
            // SuccessAlreadyLoaded.
            var types = Assembly.LoadFrom(path).GetTypes().Where(t => !t.IsAbstract).ToList();
            var plugIn = (PlugIn)Activator.CreateInstance(types.Single(t => t.IsSubclassOf(typeof(PlugIn))));
            plugInId = plugIn.GetType().GUID;
            var errorMessage = "";
            if (plugIn.OnLoad(ref errorMessage) != LoadReturnCode.Success)
                return LoadPlugInResult.ErrorUnknown;
            foreach (var type in types.Where(t => t.IsSubclassOf(typeof(Command))))
                Command.Register((Command)Activator.CreateInstance(type));
            return LoadPlugInResult.Success;
        }
    }
}
