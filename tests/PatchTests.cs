/*
 * Checks Patch construction and sampling against Bernstein sums computed here in double precision.
 * Each test builds patches through NewPatch with a fixed sample count. The sampling tests raise
 * one control point's Z to 1 and call RecomputePatch before reading Sampling, so the expected sums
 * cover the changed net. They then compare every sample point and check the index counts and
 * ranges.
 */
using OpenTK;
using System;
using Xunit;

namespace TensorVSTrianglePatches.Tests
{
    public class PatchTests
    {
        /// <summary>
        /// Steps per parameter direction: a tensor patch gives (4+1)^2 = 25 samples, a triangle
        /// patch (4+1)(4+2)/2 = 15.
        /// </summary>
        private const int Samples = 4;

        private static Patch NewPatch(type _TypeOfPatch, int _Degree, placement _Place)
        {
            return new Patch(_TypeOfPatch, _Degree, Samples, new float[] { 0.2f, 0.6f, 0.7f }, _Place);
        }

        /// <summary>
        /// Compares by Euclidean distance, since the patch samples in float while the reference
        /// sums run in double.
        /// </summary>
        private static void AssertNear(Vector3 expected, Vector3 actual)
        {
            Assert.True((expected - actual).Length < 1e-4f, $"expected {expected}, got {actual}");
        }

        /// <summary>
        /// Returns 1 for any n at or below 1, 0 included, so the binomial and trinomial quotients
        /// below are real divisions.
        /// </summary>
        private static double Factorial(int n)
        {
            return n <= 1 ? 1 : n * Factorial(n - 1);
        }

        /// <summary>
        /// For example, n=3, i=1, t=0.25 gives 3 · 0.25 · 0.75² = 0.421875.
        /// </summary>
        private static double Bernstein(int n, int i, double t)
        {
            return Factorial(n) / (Factorial(i) * Factorial(n - i)) * Math.Pow(t, i) * Math.Pow(1 - t, n - i);
        }

        [Theory]
        [InlineData(true, true)]
        [InlineData(true, false)]
        [InlineData(false, false)]
        public void LeftAndRightPatchesShareTheirCommonEdge(bool LeftIsTensor, bool RightIsTensor)
        {
            type Left = LeftIsTensor ? type.TENSOR : type.TRIANGLE;
            type Right = RightIsTensor ? type.TENSOR : type.TRIANGLE;
            Patch left = NewPatch(Left, 3, placement.LEFT);
            Patch right = NewPatch(Right, 3, placement.RIGHT);

            // A degree-3 patch puts 3+1 = 4 control points on the shared edge.
            Assert.Equal(4, left.CommonEdge.Count);
            Assert.Equal(4, right.CommonEdge.Count);
            for (int i = 0; i < left.CommonEdge.Count; i++)
            {
                Vector3 point = left.ControlNet.Coordinates[left.CommonEdge[i]];
                AssertNear(point, right.ControlNet.Coordinates[right.CommonEdge[i]]);
                // The shared edge lies in the plane X = 0, checked to four decimal places.
                Assert.Equal(0, point.X, 4);
            }
            // Distinct edge points, so that "same order" is not met by a collapsed edge.
            Assert.NotEqual(left.ControlNet.Coordinates[left.CommonEdge[0]], left.ControlNet.Coordinates[left.CommonEdge[3]]);

            // The edge opposite the shared one has 4 points on a cubic tensor patch and 3 on a
            // cubic triangle patch. Left patches keep it at negative X, right patches at positive
            // X.
            Assert.Equal(Left == type.TENSOR ? 4 : 3, left.ParallelEdge.Count);
            Assert.Equal(Right == type.TENSOR ? 4 : 3, right.ParallelEdge.Count);
            Assert.All(left.ParallelEdge, i => Assert.True(left.ControlNet.Coordinates[i].X < 0));
            Assert.All(right.ParallelEdge, i => Assert.True(right.ControlNet.Coordinates[i].X > 0));
        }

        [Fact]
        public void TensorPatchSamplesTheTensorProductSurface()
        {
            const int n = 3;
            Patch patch = NewPatch(type.TENSOR, n, placement.LEFT);
            // With row-major indexing i·(n+1)+j, index 6 is row 1, column 2, an interior point, so
            // the lifted surface is no longer flat.
            Vector3 lifted = patch.ControlNet.Coordinates[6];
            patch.ControlNet.Coordinates[6] = new Vector3(lifted.X, lifted.Y, 1);

            patch.RecomputePatch();

            Assert.Equal((Samples + 1) * (Samples + 1), patch.Sampling.Coordinates.Count);
            // Every sample, corners included, in the constructor's layout that Sampling.Indices
            // walks: sample (row, column) is weighted like net point (row, column), along a row
            // of the net by column/Samples and across rows by row/Samples.
            for (int row = 0; row <= Samples; row++)
                for (int column = 0; column <= Samples; column++)
                {
                    Vector3 expected = Vector3.Zero;
                    for (int i = 0; i <= n; i++)
                        for (int j = 0; j <= n; j++)
                            expected += (float)(Bernstein(n, i, (double)row / Samples) * Bernstein(n, j, (double)column / Samples)) * patch.ControlNet.Coordinates[i * (n + 1) + j];
                    AssertNear(expected, patch.Sampling.Coordinates[row * (Samples + 1) + column]);
                }

            // The 4·4 = 16 grid cells take 4 indices each, 64 in all.
            Assert.Equal(4 * Samples * Samples, patch.Sampling.Indices.Count);
            Assert.All(patch.Sampling.Indices, i => Assert.InRange(i, 0, patch.Sampling.Coordinates.Count - 1));
        }

        [Theory]
        [InlineData(1, 1)]
        [InlineData(3, 5)]
        public void TrianglePatchSamplesTheTriangularSurface(int n, int liftedIndex)
        {
            // For n=3 the net runs k by k: k=0 holds points 0–3 and k=1 holds points 4–6, so point
            // 5 is (k=1, j=1). For n=1, point 1 is (k=0, j=1).
            Patch patch = NewPatch(type.TRIANGLE, n, placement.RIGHT);
            Vector3 lifted = patch.ControlNet.Coordinates[liftedIndex];
            patch.ControlNet.Coordinates[liftedIndex] = new Vector3(lifted.X, lifted.Y, 1);

            patch.RecomputePatch();

            // Rows shrink from 5 samples down to 1, which totals 15.
            Assert.Equal((Samples + 1) * (Samples + 2) / 2, patch.Sampling.Coordinates.Count);
            // Every sample, corners included. Sample (row, column) has weights (1-u-v, u, v) with
            // u = column/Samples and v = row/Samples; net point (k, j) is weighted by u^j v^k.
            int sample = 0;
            for (int row = 0; row <= Samples; row++)
                for (int column = 0; column <= Samples - row; column++, sample++)
                {
                    double u = (double)column / Samples, v = (double)row / Samples, w = 1 - u - v;
                    Vector3 expected = Vector3.Zero;
                    int point = 0;
                    for (int k = 0; k <= n; k++)
                        for (int j = 0; j <= n - k; j++, point++)
                            expected += (float)(Factorial(n) / (Factorial(j) * Factorial(k) * Factorial(n - j - k)) * Math.Pow(u, j) * Math.Pow(v, k) * Math.Pow(w, n - j - k)) * patch.ControlNet.Coordinates[point];
                    AssertNear(expected, patch.Sampling.Coordinates[sample]);
                }

            // The 16 small triangles take 3 indices each, 48 in all.
            Assert.Equal(3 * Samples * Samples, patch.Sampling.Indices.Count);
            Assert.All(patch.Sampling.Indices, i => Assert.InRange(i, 0, patch.Sampling.Coordinates.Count - 1));
        }
    }
}
