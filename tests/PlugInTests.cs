/*
 * xUnit tests that drive the plug-in end to end as a user would. Each test loads the plug-in,
 * types Allenor, fills the dialog's text boxes and clicks Export, then reads the GLB back with
 * SharpGLTF and the log from disk. Tests run one at a time because they share open windows, the
 * active document, registered commands and Console output. OpenDialog closes leftover windows
 * first, so each test sees only the dialog it opened. Model builds the same millimetre document
 * for every export test.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using Eto.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.PlugIns;
using Rhino.UI;
using SharpGLTF.Schema2;
using VelnoRo.Rhino.UI;
using VelnoRo.Rhino.Utils;
using Xunit;
using Material = Rhino.DocObjects.Material;
using Mesh = Rhino.Geometry.Mesh;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VelnoRo.Rhino.Tests
{
    public class PlugInTests
    {
        /// <summary>Every test runs under a new HOME, so that no earlier run's files are read.</summary>
        [ModuleInitializer]
        internal static void UseTemporaryHome()
        {
            // A module initializer runs once, when the assembly loads and before any test, so
            // every test in one run shares this single temporary home.
            var home = Directory.CreateTempSubdirectory("allenor-home").FullName;
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            Directory.CreateDirectory(Path.Combine(home, ".local", "share"));
            Environment.SetEnvironmentVariable("HOME", home);
            // With XDG_DATA_HOME cleared, .NET on Unix resolves LocalApplicationData to
            // HOME/.local/share, so local data files land inside the temporary home.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
        }

        [Fact]
        public void LoadingThePlugInPrintsItsLineAndSucceeds()
        {
            var result = LoadPlugInResult.ErrorUnknown;
            // The lambda stores the result, so the test can check both the return value and the
            // printed text.
            var output = Capture(() => result = PlugIn.LoadPlugIn(typeof(AllenorPlugin).Assembly.Location, out _));
            Assert.Equal(LoadPlugInResult.Success, result);
            Assert.Contains("Allenor GLB Exporter v1.3.8 loaded.", output);
        }

        [Fact]
        public void CommandNeedsADocumentWithObjectsThenOpensTheDialogOwnedByRhino()
        {
            // With no active document the command prints its reason and fails.
            Assert.Contains("No document open.", Capture(() => OpenDialog(null)));
            Assert.Equal(Result.Failure, Command.LastCommandResult);

            ExportDialog dialog = null;
            // An empty document also fails, and no dialog is left open.
            Assert.Contains("The document is empty.", Capture(() => dialog = OpenDialog(RhinoDoc.Create(null))));
            Assert.Equal(Result.Failure, Command.LastCommandResult);
            Assert.Null(dialog);

            dialog = OpenDialog(Model());
            Assert.Equal(Result.Success, Command.LastCommandResult);
            Assert.Same(RhinoEtoApp.MainWindow, dialog.Owner);
        }

        [Fact]
        public void ExportWritesMeshesMaterialsAndLightsInMetresYUpAndLogsThem()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            var dialog = OpenDialog(Model());
            var output = Capture(() => Export(dialog, "model", folder));
            var path = Path.Combine(folder, "model.glb");
            Assert.Contains(path, output);
            // A successful export closes the dialog.
            Assert.DoesNotContain(dialog, Application.Instance.Windows);

            var model = ModelRoot.Load(path);
            var primitives = model.LogicalMeshes.SelectMany(m => m.Primitives).ToList();
            // The quad gives 2 triangles and the triangle gives 1.
            Assert.Equal(3, primitives.Sum(p => p.GetTriangleIndices().Count()));
            // The vertex (1000, 2000, 3000) mm scales to (1, 2, 3) m, and the swap (x, z, -y)
            // gives (1, 3, -2).
            Assert.Contains(new Vector3(1, 3, -2), primitives[0].GetVertexAccessor("POSITION").AsVector3Array());
            // Quad face 0, 1, 2, 3 is split into 0, 1, 2 and 0, 2, 3.
            Assert.Equal(new uint[] { 0, 1, 2, 0, 2, 3 }, primitives[0].GetIndices());
            // The quad has no normals, so its primitive has no NORMAL accessor. The triangle's
            // normal (0, 0, 1) becomes glTF up.
            Assert.Null(primitives[0].GetVertexAccessor("NORMAL"));
            Assert.Equal(Vector3.UnitY, primitives[1].GetVertexAccessor("NORMAL").AsVector3Array()[0]);

            var red = model.LogicalMaterials.Single(m => m.Name == "Red");
            var glass = model.LogicalMaterials.Single(m => m.Name == "Glass");
            // Color.Red with transparency 0 gives (1, 0, 0) with alpha 1, drawn opaque.
            Assert.Equal(new Vector4(1, 0, 0, 1), red.FindChannel("BaseColor").Value.Color);
            Assert.Equal(AlphaMode.OPAQUE, red.Alpha);
            // Blue with transparency 0.5 gives alpha 0.5, which selects blending.
            Assert.Equal(new Vector4(0, 0, 1, 0.5f), glass.FindChannel("BaseColor").Value.Color);
            Assert.Equal(AlphaMode.BLEND, glass.Alpha);

            // Of the three lights, the disabled one is skipped, so only the point and spot lights
            // are written, in document order.
            Assert.Equal(new[] { PunctualLightType.Point, PunctualLightType.Spot }, model.LogicalPunctualLights.Select(l => l.LightType));
            var spot = model.LogicalNodes.Single(n => n.PunctualLight?.LightType == PunctualLightType.Spot).LocalMatrix;
            // The spot sits 5000 mm up Rhino's Z, which becomes 5 m on glTF's Y.
            Assert.Equal(new Vector3(0, 5, 0), spot.Translation);
            // The node's -Z must run along Rhino's (1, 0, -1) swapped to glTF (1, -1, 0) and
            // normalized, within 1e-5.
            Assert.True(Vector3.Distance(Vector3.Normalize(new Vector3(1, -1, 0)), Vector3.TransformNormal(-Vector3.UnitZ, spot)) < 1e-5f);

            var log = File.ReadAllText(ExportLogger.GetLogFilePath());
            Assert.Contains("Plugin: Allenor Rhino Exporter v1.3.8", log);
            Assert.Contains("EXPORT COMPLETED SUCCESSFULLY", log);
            // Carriage returns are removed so the check also passes on a log written with Windows
            // line endings.
            Assert.Contains("Triangles: 3\n  Materials: 2\n  Lights: 2", log.Replace("\r", ""));
            // The second box of a new dialog shows the folder of the last successful export.
            Assert.Equal(folder, OpenDialog(Model()).Children.OfType<TextBox>().ElementAt(1).Text);
        }

        [Fact]
        public void ExportRefusesAnEmptyFileNameAndReportsAFailedWriteWithTheLogFile()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            var log = ExportLogger.GetLogFilePath();
            var dialog = OpenDialog(Model());
            // The log is read before the blank-name export, so the check after it proves that
            // nothing was appended.
            var logged = File.Exists(log) ? File.ReadAllText(log) : "";
            Assert.Contains("Please enter a file name.", Capture(() => Export(dialog, " ", folder)));
            Assert.Empty(Directory.GetFiles(folder));
            Assert.Equal(logged, File.Exists(log) ? File.ReadAllText(log) : "");
            Assert.Contains(dialog, Application.Instance.Windows);

            // An existing file given as the folder makes the write fail. The message then names
            // the log file, and the dialog stays open.
            var notAFolder = Path.Combine(folder, "file.txt");
            File.WriteAllText(notAFolder, "");
            Assert.Contains(log, Capture(() => Export(dialog, "model", notAFolder)));
            Assert.Contains("EXPORT FAILED", File.ReadAllText(log));
            Assert.Contains(dialog, Application.Instance.Windows);
        }

        private static string Capture(Action action)
        {
            // The original writer is restored in finally, even when the action throws.
            var standardOutput = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try { action(); }
            finally { Console.SetOut(standardOutput); }
            return output.ToString();
        }

        /// <summary>Loads the plug-in and types Allenor on doc; returns the dialog it opened.</summary>
        private static ExportDialog OpenDialog(RhinoDoc doc)
        {
            // Windows left open by earlier tests are closed, so SingleOrDefault sees only the
            // dialog opened here, or null when none opens.
            foreach (var window in Application.Instance.Windows.ToList())
                window.Close();
            // Loading again re-creates the plug-in and replaces its command by name, so each call
            // starts from a new command.
            PlugIn.LoadPlugIn(typeof(AllenorPlugin).Assembly.Location, out _);
            RhinoDoc.ActiveDoc = doc;
            RhinoApp.RunScript("Allenor", false);
            return Application.Instance.Windows.OfType<ExportDialog>().SingleOrDefault();
        }

        private static void Export(ExportDialog dialog, string fileName, string folder)
        {
            // The boxes come in layout order: file name first, then folder.
            var boxes = dialog.Children.OfType<TextBox>().ToList();
            boxes[0].Text = fileName;
            boxes[1].Text = folder;
            dialog.Children.OfType<Button>().Single(b => b.Text == "Export").PerformClick();
        }

        /// <summary>Millimetres: a red quad, a half-transparent triangle with normals, a point and a spot light, and a light turned off.</summary>
        private static RhinoDoc Model()
        {
            var doc = RhinoDoc.Create(null);
            doc.ModelUnitSystem = UnitSystem.Millimeters;
            var quad = new Mesh();
            foreach (var (x, y, z) in new[] { (0, 0, 0), (1000, 0, 0), (1000, 2000, 3000), (0, 2000, 3000) })
                quad.Vertices.Add(x, y, z);
            quad.Faces.AddFace(0, 1, 2, 3);
            doc.Objects.AddMesh(quad, Attributes(doc, "Red", Color.Red, 0));

            var triangle = new Mesh();
            foreach (var (x, y) in new[] { (0, 0), (1000, 0), (0, 1000) })
            {
                triangle.Vertices.Add(x, y, 0);
                triangle.Normals.Add(0, 0, 1);
            }
            triangle.Faces.AddFace(0, 1, 2);
            doc.Objects.AddMesh(triangle, Attributes(doc, "Glass", Color.Blue, 0.5));

            doc.Lights.Add(new Light { LightStyle = LightStyle.WorldPoint, Location = new Point3d(0, 0, 5000) });
            doc.Lights.Add(new Light { LightStyle = LightStyle.WorldSpot, Location = new Point3d(0, 0, 5000), Direction = new Vector3d(1, 0, -1), SpotAngleRadians = 0.5 });
            doc.Lights.Add(new Light { IsEnabled = false });
            return doc;
        }

        /// <summary>
        /// Each call adds a new material to doc, so Red gets index 0 and Glass gets 1, and the
        /// attributes point at that index with MaterialFromObject.
        /// </summary>
        private static ObjectAttributes Attributes(RhinoDoc doc, string material, Color color, double transparency) => new ObjectAttributes
        {
            MaterialIndex = doc.Materials.Add(new Material { Name = material, DiffuseColor = color, Transparency = transparency }),
            MaterialSource = ObjectMaterialSource.MaterialFromObject
        };
    }
}
