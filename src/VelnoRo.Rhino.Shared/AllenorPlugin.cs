/*
 * Plugin entry point that keeps a static reference to its latest instance, prints the version
 * constant when loaded, and always reports a successful load.
 */
using Rhino;
using Rhino.PlugIns;

namespace VelnoRo.Rhino
{
    public class AllenorPlugin : PlugIn
    {
        public const string Version = "1.3.8";

        public static AllenorPlugin Instance { get; private set; }

        public AllenorPlugin()
        {
            Instance = this;
        }

        protected override LoadReturnCode OnLoad(ref string errorMessage)
        {
            RhinoApp.WriteLine($"Allenor GLB Exporter v{Version} loaded.");
            return LoadReturnCode.Success;
        }
    }
}
