/*
 * An Eto form that gathers a file name and a folder and exports its document as GLB. The
 * constructor proposes a name from the document and the active viewport through FileUtils, and a
 * folder from the last remembered export path. Browse swaps in a folder from the native folder
 * picker. Export checks the name, writes the file through GlbWriter, logs the start and end with
 * ExportLogger, remembers the folder and closes. If any exception is thrown, it logs the failure
 * and stays open with a message that names the log file.
 */
using System;
using System.IO;
using Eto.Forms;
using Rhino;
using VelnoRo.Rhino.Utils;

namespace VelnoRo.Rhino.UI
{
    /// <summary>
    /// The export dialog the Allenor command opens: file name, folder, Browse and Export.
    /// </summary>
    public class ExportDialog : Form
    {
        private readonly RhinoDoc _doc;
        private readonly string _projectName;
        private readonly string _viewName;
        private readonly TextBox _fileNameBox;
        private readonly TextBox _folderBox;

        public ExportDialog(RhinoDoc doc)
        {
            _doc = doc;
            // A document named "Table.3dm" gives "Table", and an unnamed document gives
            // "Untitled".
            _projectName = string.IsNullOrEmpty(doc.Name) ? "Untitled" : Path.GetFileNameWithoutExtension(doc.Name);
            _viewName = doc.Views.ActiveView.ActiveViewport.Name;
            _fileNameBox = new TextBox { Text = FileUtils.GenerateFilename(_projectName, _viewName) };
            _folderBox = new TextBox { Text = FileUtils.GetLastExportPath() };

            var browseButton = new Button { Text = "Browse..." };
            browseButton.Click += (sender, e) => Browse();
            var exportButton = new Button { Text = "Export" };
            exportButton.Click += (sender, e) => Export();

            Title = "Allenor GLB Export";
            Content = new StackLayout
            {
                Items =
                {
                    new Label { Text = "File name" }, _fileNameBox,
                    new Label { Text = "Folder" }, _folderBox, browseButton,
                    exportButton
                }
            };
        }

        private void Browse()
        {
            var folder = WindowsFolderDialog.Show(RhinoApp.MainWindowHandle(), "Choose the export folder");
            // A null result means the picker was cancelled, so the folder box keeps its text.
            if (folder != null)
                _folderBox.Text = folder;
        }

        private void Export()
        {
            var fileName = _fileNameBox.Text;
            // A blank or whitespace name is refused before anything is logged or written, and the
            // dialog stays open.
            if (string.IsNullOrWhiteSpace(fileName))
            {
                MessageBox.Show(this, "Please enter a file name.", MessageBoxType.Warning);
                return;
            }
            // The suffix check ignores case, so "model" becomes "model.glb" while "A.GLB" is kept
            // as it is.
            if (!fileName.EndsWith(".glb", StringComparison.OrdinalIgnoreCase))
                fileName += ".glb";

            var folder = _folderBox.Text;
            ExportLogger.LogExportStart(_projectName, _viewName);
            try
            {
                // This runs inside the try, so a bad folder or file name ends in the catch below.
                // A relative or empty folder resolves against the current directory.
                var path = Path.GetFullPath(Path.Combine(folder, fileName));
                var result = GlbWriter.Write(_doc, path);
                ExportLogger.LogExportEnd(true, result.FileSize, result.Triangles, result.Materials, result.Lights);
                // The folder is remembered only after a successful write, so a failed export
                // leaves the last folder unchanged.
                FileUtils.SaveLastExportPath(folder);
                RhinoApp.WriteLine($"Allenor: exported {path} (triangles: {result.Triangles}, materials: {result.Materials}, lights: {result.Lights}).");
                Close();
            }
            catch (Exception ex)
            {
                ExportLogger.Error("GLB export failed", ex);
                ExportLogger.LogExportEnd(false, error: ex.Message);
                // The dialog is not closed, so the user can change the name or folder and try
                // again.
                MessageBox.Show(this, $"Export failed: {ex.Message}\nSee the log: {ExportLogger.GetLogFilePath()}", MessageBoxType.Error);
            }
        }
    }
}
