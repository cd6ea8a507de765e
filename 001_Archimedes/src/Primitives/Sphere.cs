/*
 * Builds the sphere's positions as a grid of numSlices rings by numCuts points and uses the unit
 * position as each point's normal. Each grid cell is joined into two triangles, and the data is
 * uploaded once from the constructor.
 */
using System;
using System.Collections.Generic;
using Archimedes.Mesh;
using OpenTK;

namespace Archimedes.Primitives
{
    /// <summary>
    /// UV sphere built from rings of latitude (slices) and points around each ring (cuts); Draw
    /// renders its mesh.
    /// </summary>
    public class Sphere : Mesh.Mesh, IPrimitive
    {
        private readonly float _radius;
        private readonly int _numSlices;
        private readonly int _numCuts;

        public Sphere(string name, float radius, int numSlices, int numCuts) : base(name, 0)
        {
            _radius = radius;
            _numSlices = numSlices;
            _numCuts = numCuts;
            Initialize();
        }

        private void Initialize()
        {
            List<float> vertexData = new List<float>();
            List<float> normalData = new List<float>();
            // Dividing by numSlices - 1 puts the first ring at the top pole and the last at the
            // bottom; for 3 slices, the rings sit at y = r, 0 and -r.
            double dTheta = System.Math.PI/(_numSlices - 1);
            // Dividing by numCuts - 1 makes the last point repeat the first, at 2π. With numCuts
            // 5, the points fall at 0°, 90°, 180°, 270° and 360°.
            double dPhi = (System.Math.PI*2)/(_numCuts - 1);
            for (int i = 0; i < _numSlices; i++)
            {
                double r1 = System.Math.Sin(i*dTheta)*_radius;
                double y = System.Math.Cos(i*dTheta)*_radius;

                for (int j = 0; j < _numCuts; j++)
                {
                    double x = r1*System.Math.Sin(j*dPhi);
                    double z = r1*System.Math.Cos(j*dPhi);

                    vertexData.Add((float) x);
                    vertexData.Add((float) y);
                    vertexData.Add((float) z);
                    // At the poles r1 is 0, so every point there is (0, ±radius, 0) and its normal
                    // is straight up or down.
                    var normal = Vector3.Normalize(new Vector3((float) x, (float) y, (float) z));
                    normalData.Add(normal.X);
                    normalData.Add(normal.Y);
                    normalData.Add(normal.Z);
                }
            }
            List<int> indices = new List<int>();
            // Point (i, j) has index i*numCuts + j. With numCuts 5, cell (0,0) gives the triangles
            // (1,0,5) and (1,5,6).
            for (int i = 0; i < _numSlices - 1; i++)
            {
                for (int j = 0; j < _numCuts - 1; j++)
                {
                    indices.AddRange(new[] {i*_numCuts + j + 1, i*_numCuts + j, (i + 1)*_numCuts + j});
                    indices.AddRange(new[] {i*_numCuts + j + 1, (i + 1)*_numCuts + j, (i + 1)*_numCuts + j + 1});
                }
            }
            SetVertexData(AttributeLocation.VertexPosition, vertexData.ToArray());
            SetVertexData(AttributeLocation.Normal, normalData.ToArray());
            SetIndices(indices.ToArray());
            Upload();
        }

        public void Draw()
        {
            Render();
        }
    }
}
