// The start: does Rhino's part on the RhinoCommon stand-in (a document, the plug-in's load, the typed
// command), then presses Export in the dialog that opened, as the user would.
using System.Drawing;
using System.Linq;
using Eto.Forms;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.PlugIns;
using VelnoRo.Rhino;
using VelnoRo.Rhino.UI;

var doc = RhinoDoc.Create(null);
doc.Name = "Table.3dm";
doc.ModelUnitSystem = UnitSystem.Centimeters;
var oak = doc.Materials.Add(new Material { Name = "Oak", DiffuseColor = Color.FromArgb(166, 118, 70) });

void AddPanel(string name, params Point3d[] corners)
{
    var mesh = new Mesh();
    foreach (var corner in corners)
        mesh.Vertices.Add(corner.X, corner.Y, corner.Z);
    if (corners.Length == 4) mesh.Faces.AddFace(0, 1, 2, 3);
    else mesh.Faces.AddFace(0, 1, 2);
    doc.Objects.AddMesh(mesh, new ObjectAttributes { Name = name, MaterialIndex = oak, MaterialSource = ObjectMaterialSource.MaterialFromObject });
}

AddPanel("Top", new Point3d(0, 0, 75), new Point3d(120, 0, 75), new Point3d(120, 80, 75), new Point3d(0, 80, 75));
AddPanel("Left leg", new Point3d(0, 0, 0), new Point3d(0, 80, 0), new Point3d(0, 40, 75));
AddPanel("Right leg", new Point3d(120, 0, 0), new Point3d(120, 80, 0), new Point3d(120, 40, 75));
doc.Lights.Add(new Light
{
    Name = "Lamp", LightStyle = LightStyle.WorldSpot, Location = new Point3d(60, 40, 250),
    Direction = new Vector3d(0, 0, -1), SpotAngleRadians = 0.6, Intensity = 5
});
// The command runs on the active document, so the document must be set before the script is typed.
RhinoDoc.ActiveDoc = doc;

// Loading registers the plug-in's commands; typing Allenor before this only prints an
// unknown-command line.
PlugIn.LoadPlugIn(typeof(AllenorPlugin).Assembly.Location, out _);
RhinoApp.RunScript("Allenor", true);
// Single throws unless the command left exactly one export dialog open and it has exactly one
// Export button.
Application.Instance.Windows.OfType<ExportDialog>().Single()
    .Children.OfType<Button>().Single(button => button.Text == "Export").PerformClick();
