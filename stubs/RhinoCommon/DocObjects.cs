// Stand-in for RhinoCommon's Rhino.DocObjects and Rhino.DocObjects.Tables: a document's objects,
// materials, lights and views. Its documents hold mesh objects only; it meshes nothing.
using System;
using System.Collections.Generic;
using System.Drawing;
using Rhino.Display;
using Rhino.Geometry;

namespace Rhino.DocObjects
{
    public enum ObjectMaterialSource
    {
        MaterialFromLayer,
        MaterialFromObject
    }

    public class ObjectAttributes
    {
        public string Name { get; set; }

        public int MaterialIndex { get; set; } = -1;

        public ObjectMaterialSource MaterialSource { get; set; }
    }

    public class Material
    {
        public int Index { get; internal set; } = -1;

        public string Name { get; set; }

        public Color DiffuseColor { get; set; } = Color.White;

        public double Transparency { get; set; }
    }

    public class RhinoObject
    {
        public Guid Id { get; } = Guid.NewGuid();

        public RhinoDoc Document { get; internal set; }

        public ObjectAttributes Attributes { get; internal set; } = new ObjectAttributes();

        /// <summary>
        /// This stub ignores frontMaterial and layers: any source other than the object, or a
        /// negative index, gives a new default Material with Index -1.
        /// </summary>
        public Material GetMaterial(bool frontMaterial) =>
            Attributes.MaterialSource == ObjectMaterialSource.MaterialFromObject && Attributes.MaterialIndex >= 0
                ? Document.Materials[Attributes.MaterialIndex]
                : new Material();

        /// <summary>
        /// This stub always returns no meshes, unlike RhinoCommon, which returns the object's
        /// existing meshes of that type.
        /// </summary>
        public Mesh[] GetMeshes(MeshType meshType) => new Mesh[0];
    }

    public class MeshObject : RhinoObject
    {
        public Mesh MeshGeometry { get; internal set; }
    }

    public class LightObject : RhinoObject
    {
        public Light LightGeometry { get; internal set; }
    }
}

namespace Rhino.DocObjects.Tables
{
    public class ObjectTable : List<RhinoObject>
    {
        private readonly RhinoDoc _doc;

        internal ObjectTable(RhinoDoc doc)
        {
            _doc = doc;
        }

        public Guid AddMesh(Mesh mesh, ObjectAttributes attributes = null)
        {
            var meshObject = new MeshObject { Document = _doc, MeshGeometry = mesh, Attributes = attributes ?? new ObjectAttributes() };
            Add(meshObject);
            return meshObject.Id;
        }
    }

    public class MaterialTable : List<Material>
    {
        public new int Add(Material material)
        {
            material.Index = Count;
            base.Add(material);
            return material.Index;
        }
    }

    public class LightTable : List<LightObject>
    {
        public int Add(Light light)
        {
            Add(new LightObject { LightGeometry = light });
            return Count - 1;
        }
    }

    public class ViewTable
    {
        public RhinoView ActiveView { get; } = new RhinoView();
    }
}
