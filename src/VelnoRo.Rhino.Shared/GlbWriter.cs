/*
 * Builds a binary glTF file from a Rhino document with SharpGLTF and returns the file size with
 * triangle, material and light counts. Write first turns each object that has faces into one glTF
 * mesh on its own scene node. Positions, and normals where every vertex has one, go through ToGltf
 * into metres with Y up, and faces become 32-bit triangle indices. UseMaterial caches one glTF
 * material per Rhino material index, and Vertices and Buffer copy the arrays into buffer views.
 * Each enabled light then becomes a punctual light on a node that is placed and aimed with the
 * same axis swap, and the model is saved to disk only at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Runtime.InteropServices;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using SharpGLTF.Memory;
using SharpGLTF.Schema2;
using GltfMaterial = SharpGLTF.Schema2.Material;
using Material = Rhino.DocObjects.Material;

namespace VelnoRo.Rhino
{
    /// <summary>
    /// Writes a document's meshes, materials and lights as binary glTF 2.0, in metres with Y up.
    /// </summary>
    public static class GlbWriter
    {
        /// <summary>
        /// FileSize is read back from disk after saving. Triangles counts a quad as two. Materials
        /// counts distinct Rhino material indices, not objects.
        /// </summary>
        public static (long FileSize, int Triangles, int Materials, int Lights) Write(RhinoDoc doc, string path)
        {
            // Positions are multiplied by this factor. For a document in centimetres it is 0.01,
            // so 120 cm becomes 1.2 m. Normals and directions pass 1 instead, because units do not
            // change a direction.
            var scale = RhinoMath.UnitScale(doc.ModelUnitSystem, UnitSystem.Meters);
            var model = ModelRoot.CreateModel();
            model.Asset.Generator = $"Allenor GLB Exporter v{AllenorPlugin.Version}";
            var scene = model.UseScene(0);
            // The cache is keyed by Rhino material index, so objects that share a material share
            // one glTF material, and its Count is the reported material count.
            var materials = new Dictionary<int, GltfMaterial>();
            var triangles = 0;

            foreach (var obj in doc.Objects)
            {
                // A mesh object exports its own mesh, and any other object exports its render
                // meshes. Meshes with no faces are dropped, and an object left with none gets no
                // mesh and no node.
                var meshes = (obj is MeshObject meshObject ? new[] { meshObject.MeshGeometry } : obj.GetMeshes(MeshType.Render))
                    .Where(m => m.Faces.Count > 0).ToList();
                if (meshes.Count == 0) continue;

                var material = UseMaterial(model, materials, obj.GetMaterial(true));
                var gltfMesh = model.CreateMesh(obj.Attributes.Name);
                foreach (var mesh in meshes)
                {
                    // A quad A, B, C, D is split along A–C into ABC and ACD, so face (0, 1, 2, 3)
                    // gives 0, 1, 2, 0, 2, 3. A triangle uses only A, B, C, because its D repeats
                    // C.
                    var indices = mesh.Faces.SelectMany(f => f.IsQuad ? new[] { f.A, f.B, f.C, f.A, f.C, f.D } : new[] { f.A, f.B, f.C })
                        .Select(i => (uint)i).ToArray();
                    var primitive = gltfMesh.CreatePrimitive();
                    primitive.SetVertexAccessor("POSITION", Vertices(model, mesh.Vertices.Select(v => ToGltf(v.X, v.Y, v.Z, scale))));
                    // glTF needs every attribute of a primitive to have as many entries as
                    // POSITION, so normals are left out unless there is exactly one per vertex.
                    if (mesh.Normals.Count == mesh.Vertices.Count)
                        primitive.SetVertexAccessor("NORMAL", Vertices(model, mesh.Normals.Select(n => ToGltf(n.X, n.Y, n.Z, 1))));
                    var indexAccessor = model.CreateAccessor();
                    indexAccessor.SetIndexData(Buffer(model, indices, BufferMode.ELEMENT_ARRAY_BUFFER), 0, indices.Length, IndexEncodingType.UNSIGNED_INT);
                    primitive.SetIndexAccessor(indexAccessor);
                    primitive.Material = material;
                    // Every three indices make one triangle, so a quad adds 2 here and a triangle
                    // adds 1.
                    triangles += indices.Length / 3;
                }
                // Vertices are already written in world coordinates, so the node only names the
                // mesh and carries no transform of its own.
                scene.CreateNode(obj.Attributes.Name).Mesh = gltfMesh;
            }

            var lights = 0;
            // Disabled lights get no node and are not counted.
            foreach (var light in doc.Lights.Select(l => l.LightGeometry).Where(l => l.IsEnabled))
            {
                // Any style other than spot or directional is written as a point light.
                var type = light.LightStyle == LightStyle.WorldSpot ? PunctualLightType.Spot
                    : light.LightStyle == LightStyle.WorldDirectional ? PunctualLightType.Directional
                    : PunctualLightType.Point;
                var punctual = model.CreatePunctualLight(light.Name, type);
                // Rhino's 0–255 channels become glTF's 0–1 range, for example white (255, 255,
                // 255) becomes (1, 1, 1).
                punctual.Color = new Vector3(light.Diffuse.R, light.Diffuse.G, light.Diffuse.B) / 255f;
                punctual.Intensity = (float)light.Intensity;
                if (type == PunctualLightType.Spot)
                    punctual.SetSpotCone(0, (float)light.SpotAngleRadians);

                // glTF lights shine along their node's -Z.
                var location = ToGltf(light.Location.X, light.Location.Y, light.Location.Z, scale);
                // The direction is normalized after the axis swap. Point lights never use it,
                // since they take only the translation below.
                var direction = Vector3.Normalize(ToGltf(light.Direction.X, light.Direction.Y, light.Direction.Z, 1));
                // CreateWorld needs an up vector that is not parallel to the forward direction, so
                // a light aimed almost straight along ±Y takes Z as its up.
                var up = Math.Abs(direction.Y) > 0.99f ? Vector3.UnitZ : Vector3.UnitY;
                var node = scene.CreateNode(light.Name);
                node.PunctualLight = punctual;
                // CreateWorld puts the node's Z axis opposite to the forward vector, so the node's
                // -Z runs along the light's direction. A Rhino direction (1, 0, -1) thus shines
                // along glTF (1, -1, 0) normalized.
                node.LocalMatrix = type == PunctualLightType.Point
                    ? Matrix4x4.CreateTranslation(location)
                    : Matrix4x4.CreateWorld(location, direction, up);
                lights++;
            }

            // Nothing reaches the disk before this call, and any write error leaves Write as an
            // exception.
            model.SaveGLB(path);
            return (new FileInfo(path).Length, triangles, materials.Count, lights);
        }

        /// <summary>Rhino's (x, y, z) is glTF's (x, z, -y).</summary>
        private static Vector3 ToGltf(double x, double y, double z, double scale) =>
            new Vector3((float)(x * scale), (float)(z * scale), (float)(-y * scale));

        private static GltfMaterial UseMaterial(ModelRoot model, Dictionary<int, GltfMaterial> materials, Material material)
        {
            // Every Rhino material with the same Index reuses the first glTF material made for it,
            // and the name and colour of later ones are not read.
            if (materials.TryGetValue(material.Index, out var used)) return used;

            // Transparency runs from 0 to 1, so 0 gives alpha 1 (opaque) and 0.5 gives alpha 0.5
            // (blended).
            var alpha = (float)(1 - material.Transparency);
            used = model.CreateMaterial(material.Name);
            used.InitializePBRMetallicRoughness();
            var baseColor = used.FindChannel("BaseColor").Value;
            var diffuse = material.DiffuseColor;
            baseColor.Color = new Vector4(diffuse.R / 255f, diffuse.G / 255f, diffuse.B / 255f, alpha);
            // The material is made non-metallic, and roughness keeps the value it was initialized
            // with.
            used.FindChannel("MetallicRoughness").Value.SetFactor("MetallicFactor", 0);
            used.Alpha = alpha < 1 ? AlphaMode.BLEND : AlphaMode.OPAQUE;
            // Faces are drawn from both sides, whatever their winding.
            used.DoubleSided = true;
            materials[material.Index] = used;
            return used;
        }

        private static Accessor Vertices(ModelRoot model, IEnumerable<Vector3> values)
        {
            var array = values.ToArray();
            var accessor = model.CreateAccessor();
            accessor.SetVertexData(Buffer(model, array, BufferMode.ARRAY_BUFFER), 0, array.Length, new AttributeFormat(DimensionType.VEC3));
            return accessor;
        }

        /// <summary>
        /// The array is reinterpreted as raw bytes and copied: 12 bytes per Vector3 and 4 per uint.
        /// Each call adds a new buffer view.
        /// </summary>
        private static BufferView Buffer<T>(ModelRoot model, T[] values, BufferMode mode) where T : struct =>
            model.UseBufferView(MemoryMarshal.AsBytes(values.AsSpan()).ToArray(), 0, null, 0, mode);
    }
}
