/*
 * Registers a Rhino command that checks the active document contains at least one object, then
 * opens the export dialog owned by the main Rhino window. Any exception raised while creating or
 * showing the dialog is written to the command line and to the export log.
 */
using System;
using VelnoRo.Rhino.UI;
using VelnoRo.Rhino.Utils;
using Rhino;
using Rhino.Commands;
using Rhino.UI;

namespace VelnoRo.Rhino
{
    public class AllenorExportCommand : Command
    {
        public static AllenorExportCommand Instance { get; private set; }

        public override string EnglishName => "Allenor";

        public AllenorExportCommand()
        {
            // Each construction replaces the static reference, so Instance points at the most
            // recently created command object.
            Instance = this;
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if (doc == null)
            {
                RhinoApp.WriteLine("No document open.");
                return Result.Failure;
            }

            if (doc.Objects.Count == 0)
            {
                RhinoApp.WriteLine("The document is empty. Add geometry before exporting.");
                return Result.Failure;
            }

            try
            {
                var dialog = new ExportDialog(doc)
                {
                    Owner = RhinoEtoApp.MainWindow
                };
                dialog.Show();
                // Success is returned as soon as Show returns, so it reports only that the dialog
                // opened and not the outcome of any export made from it.
                return Result.Success;
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine($"Allenor export error: {ex.Message}");
                ExportLogger.Error("Export command failed", ex);
                return Result.Failure;
            }
        }
    }
}
