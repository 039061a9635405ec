/*
 * Models one Bézier surface patch, either a tensor-product square or a triangle, placed left or
 * right of the plane x = 0. The constructor lays out flat parameter grids for the control net
 * (Degree) and the display mesh (NumberOfSamples), builds their quad or triangle index lists, then
 * mirrors and shifts both into place. RecomputePatch later re-evaluates the sample points from the
 * current control net, square patches through BilinearCasteljau and triangles through the
 * recursive barycentric deCasteljau. It rewrites only the sample coordinates and relies on
 * producing them in the same order Sample used, so the indices built once in the constructor stay
 * valid.
 */
using OpenTK;
using System;
using System.Collections.Generic;

namespace TensorVSTrianglePatches
{
    /// <summary>
    /// SQUARE has the same value as TENSOR, so a comparison against either name matches the same
    /// patches.
    /// </summary>
    enum type { TENSOR, SQUARE = TENSOR, TRIANGLE }
    enum placement { LEFT, RIGHT }

    class Patch
    {
        #region Data
        public type TypeOfPatch;
        public placement Place;
        /// <summary>
        /// Subdivisions per parameter direction for the display mesh; a square gets (N+1)² points,
        /// a triangle (N+1)(N+2)/2.
        /// </summary>
        public int NumberOfSamples;
        /// <summary>
        /// Polynomial degree in each direction; it sizes the control net the same way
        /// NumberOfSamples sizes the mesh.
        /// </summary>
        public int Degree;
        public CNet ControlNet;

        /// <summary>
        /// Control points are stored row by row in the layout produced by Sample, and Indices draws
        /// the net as quads for a square or upward triangles for a triangle.
        /// </summary>
        public class CNet
        {
            public List<int> Indices;
            public List<Vector3> Coordinates;

            public CNet()
            {
                Indices = new List<int>();
                Coordinates = new List<Vector3>();
            }
        }

        public Sampl Sampling;
        public class Sampl
        {
            public List<int> Indices;
            public List<Vector3> Coordinates;

            public Sampl()
            {
                Indices = new List<int>();
                Coordinates = new List<Vector3>();
            }
        }

        public float[] Color;

        /// <summary>
        /// Control point indices lying on x = 0, the boundary shared by a left and a right patch.
        /// </summary>
        public List<int> CommonEdge;
        /// <summary>
        /// Indices of the next row inward from CommonEdge.
        /// </summary>
        public List<int> ParallelEdge;
        #endregion

        #region Constructor
        public Patch(type _TypeOfPatch, int _Degree, int _NumberOfSamples, float[] _Color, placement _Place)
        {
            TypeOfPatch = _TypeOfPatch;
            NumberOfSamples = _NumberOfSamples;
            Degree = _Degree;
            Color = _Color;
            Place = _Place;

            ControlNet = new CNet();
            Sampling = new Sampl();
            CommonEdge = new List<int>();
            ParallelEdge = new List<int>();

            // Both grids are first built in the flat reference square or triangle spanning [-1,1]
            // and only afterwards mapped into place.
            Sampling.Coordinates = Sample(TypeOfPatch, NumberOfSamples, NumberOfSamples);
            Sampling.Indices = GetIndices(TypeOfPatch, NumberOfSamples, NumberOfSamples, true);

            ControlNet.Coordinates = Sample(TypeOfPatch, Degree, Degree);
            ControlNet.Indices = GetIndices(TypeOfPatch, Degree, Degree, false);

            // The mapping rotates or mirrors the reference shape so that its first row (X = -1 for
            // squares, Y = -1 for triangles) ends at x = 0, then shifts it one unit to its side.
            // Example, LEFT square: (X,Y) becomes (-X,-Y), then x - 1, so X = -1 lands at x = 0.
            Vector3 offset = (Place == placement.LEFT) ? new Vector3(-1, 0, 0) : new Vector3(1, 0, 0);
            float reference = (Place == placement.LEFT) ? -1 : 1;
            // For LEFT a triangle maps (X,Y) to (-Y,-X); for RIGHT a square maps to (X,-Y) and a
            // triangle to (Y,-X), each then moved by +1 in x.
            float sign = (TypeOfPatch == type.SQUARE && reference > 0 || TypeOfPatch == type.TRIANGLE && reference < 0) ? -1 : 1;
            for (int i = 0; i < Sampling.Coordinates.Count; i++)
            {
                if(TypeOfPatch == type.TRIANGLE)
                    Sampling.Coordinates[i] = new Vector3(reference * Sampling.Coordinates[i].Y, sign * (-1) * reference * Sampling.Coordinates[i].X, Sampling.Coordinates[i].Z);
                else if(TypeOfPatch == type.SQUARE)
                    Sampling.Coordinates[i] = new Vector3(reference * Sampling.Coordinates[i].X, sign * reference * Sampling.Coordinates[i].Y, Sampling.Coordinates[i].Z);
                Sampling.Coordinates[i] += offset;
            }

            // The same mapping is applied to the control net, so control points and samples share
            // one frame and RecomputePatch needs no further transform.
            for (int i = 0; i < ControlNet.Coordinates.Count; i++)
            {
                if (TypeOfPatch == type.TRIANGLE)
                    ControlNet.Coordinates[i] = new Vector3(reference * ControlNet.Coordinates[i].Y, sign * (-1) * reference * ControlNet.Coordinates[i].X, ControlNet.Coordinates[i].Z);
                else if (TypeOfPatch == type.SQUARE)
                    ControlNet.Coordinates[i] = new Vector3(reference * ControlNet.Coordinates[i].X, sign * reference * ControlNet.Coordinates[i].Y, ControlNet.Coordinates[i].Z);
                ControlNet.Coordinates[i] += offset;
            }

            // CommonEdge and ParallelEdge is the same for square and triangle patch - beginning with x = -1
            for(int i = 0; i <= Degree; i++) CommonEdge.Add(i);
            // The second row has Degree+1 points in a square grid but only Degree in a triangle,
            // since each triangle row is one shorter. Example, Degree 3: square gives 4..7,
            // triangle gives 4..6.
            int end = TypeOfPatch == type.SQUARE ? 2 * Degree + 1 : 2 * Degree;
            for (int i = Degree + 1; i <= end; i++) ParallelEdge.Add(i);
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Square: row-major with v outer, index v*(eU+1)+u, X taken from v and Y from u. Triangle:
        /// eU alone serves as the degree.
        /// </summary>
        private List<Vector3> Sample(type _TypeOfPatch, int eU, int eV)
        {
            List<Vector3> SampledCoordinates = new List<Vector3>();
            if(_TypeOfPatch == type.SQUARE)
            {
                for (int vIndex = 0; vIndex <= eV; vIndex++)
                    for (int uIndex = 0; uIndex <= eU; uIndex++)
                        SampledCoordinates.Add(new Vector3(-1 + 2.0f * vIndex / eV, -1 + 2.0f * uIndex / eU, 0));
            }
            if (_TypeOfPatch == type.TRIANGLE)
            {
                Vector3 P1 = new Vector3(-1f, -1f, 0.0f);
                Vector3 P2 = new Vector3( 1f, -1f, 0.0f);
                Vector3 P3 = new Vector3( 0f,  1f, 0.0f);

                int deg = eU;
                // Rows run from edge P1-P2 toward apex P3; row div has div+1 points with weights
                // P1 (div-j)/deg, P2 j/deg, P3 (deg-div)/deg. Example, deg 2: three bottom points,
                // two midpoints, then the apex.
                for (int div = deg; div > 0; div--)
                {
                    Vector3 u1 = (float)div / deg * P1 + (float)(deg - div) / deg * P3;
                    Vector3 u2 = (float)div / deg * P2 + (float)(deg - div) / deg * P3;
                    for (int j = 0; j <= div; j++)
                    {
                        SampledCoordinates.Add((float)(div - j) / div * u1 + (float)j / div * u2);
                    }
                }
                // The apex row would have div = 0 and divide by zero inside the loop, so it is
                // added here; with deg 0 it is the only point.
                SampledCoordinates.Add(P3);
                return SampledCoordinates;
            }
            return SampledCoordinates;
            
        }

        /// <summary>
        /// Builds index lists matching Sample's ordering. Squares get four indices per cell, eU*eV
        /// quads, and DrawAll has no effect for them.
        /// </summary>
        private List<int> GetIndices(type _TypeOfPatch, int eU, int eV, bool DrawAll)
        {
            List<int> Indices = new List<int>();
            if (_TypeOfPatch == type.SQUARE)
                for (int v = 0; v < eV; v++)
                    for (int u = 0; u < eU; u++)
                    {
                        Indices.Add(v * (eU + 1) + u);
                        Indices.Add(v * (eU + 1) + u + 1);
                        Indices.Add((v + 1) * (eU + 1) + u + 1);
                        Indices.Add((v + 1) * (eU + 1) + u);
                    }
            if (_TypeOfPatch == type.TRIANGLE)
            {
                // levelindex is the first index of row k and levelGroupSize its length, which
                // shrinks by one per row as in Sample.
                int levelGroupSize = eU + 1;
                int levelindex = 0;

                for (int k = 0; k < eU; k++)
                {
                    for (int j = 0; j < eU - k; j++)
                    {
                        // Upward triangle: points j and j+1 of row k and point j of row k+1. Row k
                        // yields eU-k of them, the size of row k in a grid of degree eU-1, so
                        // triangle i maps to vertex i of the next de Casteljau level.
                        Indices.Add(j + levelindex);
                        Indices.Add(j + 1 + levelindex);
                        Indices.Add(j + levelindex + levelGroupSize);
                    }
                    levelindex += levelGroupSize;
                    levelGroupSize--;
                }

                // Downward triangles fill the gaps for a solid mesh: point j of row k with points
                // j and j-1 of row k+1, eU(eU-1)/2 in all. The control net omits them.
                if (DrawAll)
                {
                    levelGroupSize = eU + 1;
                    levelindex = 0;

                    for (int k = 0; k < eU - 1; k++)
                    {
                        for (int j = 1; j < eU - k; j++)
                        {
                            Indices.Add(j + levelindex);
                            Indices.Add(j + levelindex + levelGroupSize);
                            Indices.Add(j + levelindex + levelGroupSize-1);
                        }
                        levelindex += levelGroupSize;
                        levelGroupSize--;
                    }
                }

                return Indices;
            }
            return Indices;
        }
        #endregion

        #region Methods
        public void RecomputePatch()
        {
            Sampling.Coordinates.Clear();
            if (TypeOfPatch == type.SQUARE)
            {
                for (int eVIndex = 0; eVIndex <= NumberOfSamples; eVIndex++)
                {
                    for (int mUIndex = 0; mUIndex <= NumberOfSamples; mUIndex++)
                    {
                        // Outer v and inner u match Sample's row-major layout, so Sampling.Indices
                        // still pairs with these points.
                        Vector3 NewPoint = BilinearCasteljau((float)mUIndex / NumberOfSamples, (float)eVIndex / NumberOfSamples, Degree, Degree, ControlNet.Coordinates);
                        Sampling.Coordinates.Add(NewPoint);
                    }
                }
            }
            if (TypeOfPatch == type.TRIANGLE)
            {
                for (int mVIndex = 0; mVIndex <= NumberOfSamples; mVIndex++)
                {
                    for (int mUIndex = 0; mUIndex <= NumberOfSamples - mVIndex; mUIndex++)
                    {
                        // Weights (N-u-v)/N, u/N and v/N sum to 1, and row v gets N-v+1 points
                        // ending with the apex, as in Sample. Only the point is kept and the
                        // normal is discarded.
                        Tuple<Vector3, Vector3> res = deCasteljau(ControlNet.Coordinates, GetIndices(TypeOfPatch, Degree, Degree, false), 0, Degree, (float)(NumberOfSamples - mUIndex - mVIndex) / NumberOfSamples, (float)mUIndex / NumberOfSamples, (float)mVIndex / NumberOfSamples);
                        Sampling.Coordinates.Add(res.Item1);
                    }
                }
            }
        }

        /// <summary>
        /// Runs de Casteljau on a curve of degree level starting at ControlPts[index]. It recurses
        /// on both overlapping sub-ranges without caching, so the number of calls roughly doubles
        /// per level.
        /// </summary>
        public Vector3 SimpleCasteljau(float param, int level, int index, List<Vector3> ControlPts)
        {
            if(level == 0) return ControlPts[index];
            if(level == 1) return (1-param)*ControlPts[index] + param*ControlPts[index+1];

            Vector3 a = SimpleCasteljau(param, level - 1, index, ControlPts);
            Vector3 b = SimpleCasteljau(param, level - 1, index + 1, ControlPts);
            return (1-param)*a + param*b;
        }

        /// <summary>
        /// Control points are row-major, with rows of MDeg+1 along u and NDeg+1 rows along v. Each
        /// pass bilinearly blends every 2×2 cell and lowers both degrees by one, until one degree
        /// is zero and the remaining row or column is finished as a curve.
        /// </summary>
        public Vector3 BilinearCasteljau(float paramU, float paramV, int MDeg, int NDeg, List<Vector3> ControlPts)
        {
            if (MDeg == 0) return SimpleCasteljau(paramV, NDeg, 0, ControlPts);
            if (NDeg == 0) return SimpleCasteljau(paramU, MDeg, 0, ControlPts);

            List<Vector3> newControlPoints = new List<Vector3>();
            for (int i = 0; i < (MDeg + 1) * NDeg; i++)
            {
                // Skips the last point of each row, which has no right neighbour. Example, MDeg =
                // NDeg = 1: only i = 0 blends points 0,1,2,3, and the call at (0,0) returns that
                // point.
                if (i % (MDeg + 1) != MDeg)
                {
                    // i -> M, i+1 -> M, i+(MDeg+1) -> M-1, i+(MDeg+2) -> M-1 
                    Vector3 M = (1 - paramU) * ControlPts[i] + paramU * ControlPts[i + 1];
                    Vector3 Mminus = (1 - paramU) * ControlPts[i + MDeg + 1] + paramU * ControlPts[i + MDeg + 2];
                    newControlPoints.Add((1 - paramV) * M + paramV * Mminus);
                }
            }

            return BilinearCasteljau(paramU, paramV, MDeg - 1, NDeg - 1, newControlPoints);
        }

        /// <summary>
        /// Lists barycentric triples (s,t,r) with step 1/n, r fixed per outer row and t along it,
        /// in the order and weights RecomputePatch uses for triangles. Example, n = 2: (1,0,0),
        /// (0.5,0.5,0), (0,1,0), (0.5,0,0.5), (0,0.5,0.5), (0,0,1).
        /// </summary>
        public List<Vector3> GrIndices(int n)
        {
            List<Vector3> tuples = new List<Vector3>();
            float s = 0;
            float t = 0;
            float r = 0;

            for (int i = 0; i <= n; i++)
            {
                r = (float)i / n;
                for (int j = 0; j <= (n - i); j++)
                {
                    t = (float)j / n;
                    s = 1.0f - t - r;
                    tuples.Add(new Vector3(s, t, r));
                }
            }
            return tuples;
        }

        // http://www.gamedev.net/page/resources/_/technical/math-and-physics/a-tutorial-on-barycentric-coordinate-r2513  Calculating the Barycentric Coordinates of a triangle's points -   Section: A Barycentric coordinate solver

        public Vector3 VectorProduct(Vector3 u, Vector3 v)
        {
            // Returns the cross product u × v, which deCasteljau uses for the surface normal.
            return new Vector3(u.Y * v.Z - u.Z * v.Y , u.Z * v.X - u.X * v.Z, u.X * v.Y - u.Y * v.X);
        }
        
        //http://www.cs.cmu.edu/afs/andrew/scs/cs/15-462/web/handouts/casteljau.pdf
        // http://www.cubawiki.com.br/wiki/Algoritmo_de_Casteljau_para_superf%C3%ADcies

        public Tuple<Vector3, Vector3> deCasteljau(List<Vector3> ControlVert, List<int> CastIndices, int level, int degree, float t0, float t1, float t2)
        {
            // At level degree-1 only three points remain; their weighted sum is the surface point,
            // and the normal of the plane through them is the surface normal there.
            if(level == degree - 1)
            {
                Vector3 P = t0 * ControlVert[CastIndices[0]] + t1 * ControlVert[CastIndices[1]] + t2 * ControlVert[CastIndices[2]];
                Vector3 N = VectorProduct(ControlVert[CastIndices[1]] - ControlVert[CastIndices[0]], ControlVert[CastIndices[2]] - ControlVert[CastIndices[0]]);
                N.Normalize();
                return new Tuple<Vector3, Vector3>(P, N);
            }

            List<Vector3> Vertices = new List<Vector3>();
            // Each triple in CastIndices is one upward triangle. There are
            // (degree-level)(degree-level+1)/2 of them, the point count of a triangular grid of
            // degree degree-level-1.
            for (int i = 0; i < (degree - level) * (degree - level + 1) / 2; i++)   // number of samples for each row
            {
                // t0 weights the triangle's first corner, t1 the next point along its row and t2
                // the point in the row above.
                Vertices.Add(t0 * ControlVert[CastIndices[3 * i]] + t1 * ControlVert[CastIndices[3 * i + 1]] + t2 * ControlVert[CastIndices[3 * i + 2]]);
            }

            // Indices for the smaller grid just built, so the next level can find its triangles;
            // the first call passes the indices for the full Degree.
            List<int> Indices = GetIndices(TypeOfPatch, degree - level - 1, degree - level - 1, false);

            return deCasteljau(Vertices, Indices, level + 1, degree, t0, t1, t2);

        }
        #endregion
    }
}
