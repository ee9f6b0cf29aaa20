// Stand-in for RhinoCommon's Rhino.Geometry: points, vectors, meshes with their vertex, face and
// normal lists, and lights. It holds geometry and computes nothing.
using System.Collections.Generic;
using System.Drawing;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    /// <summary>
    /// This stub defines only Render, while RhinoCommon's MeshType also has Default, Analysis,
    /// Preview and Any.
    /// </summary>
    public enum MeshType
    {
        Render
    }

    /// <summary>
    /// This stub has only three styles, while RhinoCommon's LightStyle also has camera-space and
    /// rectangular lights.
    /// </summary>
    public enum LightStyle
    {
        WorldPoint,
        WorldDirectional,
        WorldSpot
    }

    public record struct Point3f(float X, float Y, float Z);

    public record struct Vector3f(float X, float Y, float Z);

    public record struct Point3d(double X, double Y, double Z);

    public record struct Vector3d(double X, double Y, double Z);

    /// <summary>A triangle repeats its third index as the fourth (C == D).</summary>
    public record struct MeshFace(int A, int B, int C, int D)
    {
        public bool IsQuad => C != D;
    }

    public class Mesh
    {
        public MeshVertexList Vertices { get; } = new MeshVertexList();

        public MeshFaceList Faces { get; } = new MeshFaceList();

        public MeshVertexNormalList Normals { get; } = new MeshVertexNormalList();
    }

    public class Light
    {
        public string Name { get; set; }

        public bool IsEnabled { get; set; } = true;

        public LightStyle LightStyle { get; set; }

        public Point3d Location { get; set; }

        public Vector3d Direction { get; set; }

        public Color Diffuse { get; set; } = Color.White;

        public double Intensity { get; set; } = 1;

        public double SpotAngleRadians { get; set; }
    }
}

namespace Rhino.Geometry.Collections
{
    public class MeshVertexList : List<Point3f>
    {
        public int Add(double x, double y, double z)
        {
            Add(new Point3f((float)x, (float)y, (float)z));
            return Count - 1;
        }
    }

    public class MeshFaceList : List<MeshFace>
    {
        public int AddFace(int vertex1, int vertex2, int vertex3) => AddFace(vertex1, vertex2, vertex3, vertex3);

        public int AddFace(int vertex1, int vertex2, int vertex3, int vertex4)
        {
            Add(new MeshFace(vertex1, vertex2, vertex3, vertex4));
            return Count - 1;
        }
    }

    public class MeshVertexNormalList : List<Vector3f>
    {
        public int Add(float x, float y, float z)
        {
            Add(new Vector3f(x, y, z));
            return Count - 1;
        }
    }
}
