/*
 * Shows two adjoining surface patches, each a tensor-product or a triangular patch, in an OpenTK
 * GLControl hosted in a WPF window, and lets the user drag their control points with the mouse.
 * InitializeParams builds both patches from the degree box, the sample count and the chosen left
 * and right types, and the button and radio handlers rebuild them. Each paint first re-applies
 * CheckCompatibility to the last picked point. That call copies shared edge points to the other
 * patch and, when C1 is checked, adjusts the rows next to the common edge. Only then are the
 * surfaces resampled and drawn. Mouse and key handlers change the camera angles, the picked point
 * and the drag mode, then invalidate the control to trigger that paint.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using System.Windows.Forms.Integration;
using System.Windows.Media.Media3D;
using System.Windows.Media;
using System.Collections.Generic;
using System.Linq;

namespace TensorVSTrianglePatches
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        //inicializacne hodnoty kamery
        GLControl glControl;

        /// <summary>
        /// After InitializeParams this holds exactly two patches, the left at index 0 and the right
        /// at index 1. CheckCompatibility finds the partner with (index + 1) % 2, so it relies on
        /// that count.
        /// </summary>
        private List<Patch> Patches = new List<Patch>();

        /// <summary>
        /// Sampling density handed to both Patch constructors. The minus button keeps it at 1 or
        /// more.
        /// </summary>
        private int nSamples = 20;


        /// <summary>
        /// Camera azimuth and elevation in radians around the origin, read by GLControl_Paint when
        /// placing the eye.
        /// </summary>
        private double Phi;
        private double Theta;
        /// <summary>
        /// Angles captured when the right button goes down. A right drag adds the mouse offset to
        /// these, not to the running angles.
        /// </summary>
        private double oPhi;
        private double oTheta;
        /// <summary>
        /// Orbit saved on entering X or Y mode and restored when that mode is switched off.
        /// </summary>
        private double prevPhi;
        private double prevTheta;
        private double prevDist;
        /// <summary>
        /// Degree of both patches, re-read from Mbox on every InitializeParams. Indices 0 to nDeg
        /// of each control net are treated as the shared edge.
        /// </summary>
        private int nDeg;


        /// <summary>
        /// Mouse position at the start of a right drag, and the last seen position during a left
        /// drag.
        /// </summary>
        private double RightX;
        private double RightY;
        private double Dist;

        private bool IsLeftDown;
        private bool IsRightDown;

        /// <summary>
        /// Indices of the point and patch picked last. They start at 0 and stay set after the
        /// button is released, so every paint re-applies CheckCompatibility to that point.
        /// </summary>
        private int ActivePoint;
        private int ActivePatch;

        /// <summary>
        /// Drag modes for the picked point: X and Y move it in the XY plane under a fixed camera,
        /// and Z moves it along z. The key handler turns one on and the others off.
        /// </summary>
        private bool IsY;
        private bool IsX;
        private bool IsZ = true;
        private bool DrawCoordinateAxes;
        /// <summary>
        /// Patch types for the two slots. The pairing radio handlers set them, and until then they
        /// hold the default value of type.
        /// </summary>
        private type left;
        private type right;

        /// <summary>
        /// InitializeParams reads Mbox, so the box must already hold an integer when
        /// InitializeComponent returns.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            IsLeftDown = false;
            IsRightDown = false;
            DrawCoordinateAxes = true;
            InitializeParams(left, right);
            if (Control != null)
                Control.Content = "Right button - rotate \nLeft button - move points \n \nZ - move in z direction \nX or Y - move in XY direction";
        }
        
        /// <summary>
        /// Rebuilds both patches from scratch, so every edit to the control points is discarded.
        /// Convert.ToInt32 throws if Mbox does not hold an integer. The left patch is blue with
        /// placement LEFT and the right one red with placement RIGHT.
        /// </summary>
        private void InitializeParams(type Left,type Right)
        {
            Patches.Clear();
            nDeg = Convert.ToInt32(Mbox.Text);
            float[] blueColor = { 0.2f, 0.6f, 0.7f };
            Patches.Add(new Patch(Left, nDeg, nSamples, blueColor,placement.LEFT));

            float[] redColor = { 0.8f, 0.3f, 0.3f };
            Patches.Add(new Patch(Right, nDeg, nSamples, redColor,placement.RIGHT));
        }

        /// <summary>
        /// Restores continuity across the common edge after point _ActivePoint of patch
        /// _ActivePatch has moved. An edge point (index 0 to nDeg) is first copied to the same
        /// index in the other patch. With C1 checked, the rows beside the edge are then adjusted by
        /// a rule chosen from the pairing radio buttons. Some branches switch the active patch and
        /// call this method again so the second patch is refit. Only control nets change; the paint
        /// handler resamples afterwards.
        /// </summary>
        public void CheckCompatibility(int _ActivePoint, int _ActivePatch)
        {
            int OtherPatch = (_ActivePatch + 1) % 2;
            Vector3 Diff = new Vector3(0, 0, 0);
            // Diff is the gap between the moved edge point and its old copy in the other patch,
            // which is the displacement the C1 rules below pass on. It stays zero for points off
            // the edge.
            if (_ActivePoint <= nDeg)
            {
                Diff = Patches[_ActivePatch].ControlNet.Coordinates[_ActivePoint] - Patches[OtherPatch].ControlNet.Coordinates[_ActivePoint];
                Patches[OtherPatch].ControlNet.Coordinates[_ActivePoint] = Patches[_ActivePatch].ControlNet.Coordinates[_ActivePoint];
            }
            // The null-conditional treats a missing C1 as unchecked, which leaves only the copy
            // above.
            if (C1?.IsChecked == true)
            {

                if (TensorTensor.IsChecked == true)
                {
                    // Moving an edge point shifts the row point in the same column of both patches
                    // by the same Diff, so every cross vector from the edge keeps its length and
                    // direction.
                    if (_ActivePoint <= nDeg)
                    {
                        Patches[0].ControlNet.Coordinates[Patches[0].ParallelEdge[_ActivePoint]] += Diff;
                        Patches[1].ControlNet.Coordinates[Patches[1].ParallelEdge[_ActivePoint]] += Diff;
                    }
                    else if (_ActivePoint <= 2 * nDeg + 1)
                    {
                        // A point in the row next to the edge: k = _ActivePoint % (nDeg + 1) is
                        // its column, so point 5 at degree 3 gives k = 1. L runs from that row
                        // point to its edge point.
                        Vector3 L = Patches[_ActivePatch].ControlNet.Coordinates[Patches[_ActivePatch].CommonEdge[_ActivePoint % (nDeg + 1)]] - Patches[_ActivePatch].ControlNet.Coordinates[Patches[_ActivePatch].ParallelEdge[_ActivePoint % (nDeg + 1)]];

                        // The partner's row point becomes edge point + L, the mirror of the moved
                        // point through the edge point, so the two cross vectors are equal and
                        // opposite.
                        Patches[OtherPatch].ControlNet.Coordinates[Patches[OtherPatch].ParallelEdge[_ActivePoint % (nDeg + 1)]] = Patches[_ActivePatch].ControlNet.Coordinates[Patches[_ActivePatch].CommonEdge[_ActivePoint % (nDeg + 1)]] + L;
                    }
                }

                else if (TriangleTriangle.IsChecked == true)
                {
                    // Triangle–triangle: every other edge point in both patches moves by +Diff
                    // when its index has the same parity as the moved one, and by -Diff otherwise.
                    // At degree 3, moving point 1 shifts point 3 by +Diff and points 0 and 2 by
                    // -Diff.
                    if (_ActivePoint <= nDeg)
                    {
                        for (int i = 0; i <= nDeg; i++)
                        {
                            if (i != _ActivePoint)
                            {
                                if (i % 2 == _ActivePoint % 2)
                                {
                                    Patches[0].ControlNet.Coordinates[i] += Diff;
                                    Patches[1].ControlNet.Coordinates[i] += Diff;
                                }
                                else
                                {
                                    Patches[0].ControlNet.Coordinates[i] -= Diff;
                                    Patches[1].ControlNet.Coordinates[i] -= Diff;
                                }
                            }
                        }
                    }
                    else if (_ActivePoint <= 2 * nDeg)
                    {
                        // This branch takes indices nDeg+1 to 2*nDeg, and k = _ActivePoint % (nDeg
                        // + 1). The partner's point with the same index is set to edge point k+1
                        // plus the vector from the moved point to edge point k. At degree 3,
                        // moving point 5 gives k = 1 and other[5] = edge[2] + (edge[1] - P5).
                        Vector3 L = Patches[_ActivePatch].ControlNet.Coordinates[Patches[_ActivePatch].CommonEdge[_ActivePoint % (nDeg + 1)]] - Patches[_ActivePatch].ControlNet.Coordinates[_ActivePoint];
                        Patches[OtherPatch].ControlNet.Coordinates[_ActivePoint] = Patches[_ActivePatch].ControlNet.Coordinates[Patches[_ActivePatch].CommonEdge[_ActivePoint % (nDeg + 1) + 1]] + L;
                    }
                }

                else
                {
                    // Any other pairing is handled as tensor–triangle. For an edge point, the work
                    // is always done from the triangle's side: the active patch is reset to
                    // whichever slot holds the triangle, and the tensor's row point in the same
                    // column is refit.
                    if (_ActivePoint <= nDeg)
                    {
                        _ActivePatch = Patches[0].TypeOfPatch == type.TRIANGLE ? 0 : 1;
                        OtherPatch = (_ActivePatch + 1) % 2;

                        // The triangle row is raised to column k by degree elevation. The two ends
                        // take ParallelEdge[0] or ParallelEdge.Last() unchanged. Inner columns mix
                        // PE[k] and PE[k-1] with weights (nDeg-k)/nDeg and k/nDeg, so at degree 2,
                        // column 1 is the midpoint of PE[0] and PE[1]. Subtracting the edge point
                        // gives the cross vector.
                        Vector3 derivative = (_ActivePoint == 0 ? Patches[_ActivePatch].ControlNet.Coordinates[Patches[_ActivePatch].ParallelEdge[0]]
                            : _ActivePoint == nDeg ? Patches[_ActivePatch].ControlNet.Coordinates[Patches[_ActivePatch].ParallelEdge.Last()]
                            : ((float)nDeg - _ActivePoint) / nDeg * Patches[_ActivePatch].ControlNet.Coordinates[Patches[_ActivePatch].ParallelEdge[_ActivePoint]] + (float)_ActivePoint / nDeg * Patches[_ActivePatch].ControlNet.Coordinates[Patches[_ActivePatch].ParallelEdge[_ActivePoint - 1]])
                            - Patches[_ActivePatch].ControlNet.Coordinates[Patches[_ActivePatch].CommonEdge[_ActivePoint]];


                        derivative *= (nDeg + 1);

                        // This makes the tensor's derivative nDeg*(edge - row) equal the
                        // triangle's. The row point becomes edge - derivative/nDeg, on the far
                        // side of the edge from the elevated triangle point and (nDeg+1)/nDeg
                        // times as far from it; at degree 2 that is 1.5 times.
                        Patches[OtherPatch].ControlNet.Coordinates[Patches[OtherPatch].ParallelEdge[_ActivePoint]] = (nDeg * Patches[OtherPatch].ControlNet.Coordinates[Patches[OtherPatch].CommonEdge[_ActivePoint]] - derivative) / nDeg;
                    }
                    else if (Patches[_ActivePatch].TypeOfPatch == type.TENSOR && _ActivePoint <= 2*nDeg+1)
                    {
                        // A tensor point in the row next to the edge, where indices nDeg+1 to
                        // 2*nDeg+1 are columns 0 to nDeg. The triangle row is solved so its
                        // derivative matches the tensor's, then the triangle becomes active so the
                        // tensor is refit from it.
                        if (_ActivePoint == nDeg+1)
                        {
                            Vector3 rowPoint = Patches[_ActivePatch].ControlNet.Coordinates[Patches[_ActivePatch].ParallelEdge[0]];
                            Vector3 derivative = (Patches[_ActivePatch].ControlNet.Coordinates[Patches[_ActivePatch].CommonEdge[0]] - rowPoint) * nDeg;

                            // The first column has no elevation blend, so PE[0] is set directly so
                            // that (nDeg+1)*(PE[0] - edge) equals nDeg*(edge - tensor row). This
                            // is the relation the edge-point branch solves in the other direction.
                            Patches[OtherPatch].ControlNet.Coordinates[Patches[OtherPatch].ParallelEdge[0]] = ((nDeg + 1) * Patches[OtherPatch].ControlNet.Coordinates[Patches[OtherPatch].CommonEdge[0]] + derivative) / (nDeg + 1);

                            _ActivePatch = (_ActivePatch + 1) % 2;
                            // _ActivePoint is still nDeg+1, so the swapped call reaches the
                            // triangle-row branch, which does not recurse.
                            CheckCompatibility(_ActivePoint, _ActivePatch);
                        }
                        else if (_ActivePoint == 2 * nDeg + 1)
                        {
                            // The last column works like the first, using ParallelEdge.Last() and
                            // CommonEdge.Last() on both sides.
                            Vector3 rowPoint = Patches[_ActivePatch].ControlNet.Coordinates[Patches[_ActivePatch].ParallelEdge.Last()];
                            Vector3 derivative = (Patches[_ActivePatch].ControlNet.Coordinates[Patches[_ActivePatch].CommonEdge.Last()] - rowPoint) * nDeg;

                            Patches[OtherPatch].ControlNet.Coordinates[Patches[OtherPatch].ParallelEdge.Last()] = ((nDeg + 1) * Patches[OtherPatch].ControlNet.Coordinates[Patches[OtherPatch].CommonEdge.Last()] + derivative) / (nDeg + 1);

                            _ActivePatch = (_ActivePatch + 1) % 2;
                            // OtherPatch still names the triangle here, so the recursive call uses
                            // the triangle as active patch with its last row index as the point.
                            // The triangle-row branch handles it when that index lies between
                            // nDeg+1 and 2*nDeg.
                            _ActivePoint = Patches[OtherPatch].ParallelEdge.Last();
                            CheckCompatibility(_ActivePoint, _ActivePatch);
                        }
                        else
                        {
                            // An inner column j has no single triangle point, because its elevated
                            // point is a blend of PE[j] and PE[j-1].
                            int j = ActivePoint % (nDeg + 1);
                            Vector3 rowPoint = Patches[_ActivePatch].ControlNet.Coordinates[Patches[_ActivePatch].ParallelEdge[j]];

                            Vector3 derivative = (Patches[_ActivePatch].ControlNet.Coordinates[Patches[_ActivePatch].CommonEdge[j]] - rowPoint) * nDeg;

                            // newPoint is the elevated triangle point the tensor's derivative
                            // requires, computed as for the end columns.
                            Vector3 newPoint = ((nDeg + 1) * Patches[OtherPatch].ControlNet.Coordinates[Patches[OtherPatch].CommonEdge[j]] + derivative) / (nDeg + 1);

                            Vector3 blend = ((float)nDeg - j) / nDeg * Patches[OtherPatch].ControlNet.Coordinates[Patches[OtherPatch].ParallelEdge[j]] + (float)j / nDeg * Patches[OtherPatch].ControlNet.Coordinates[Patches[OtherPatch].ParallelEdge[j-1]];

                            // shift is the gap between the required and the current blended
                            // point. Adding it to both P[j] and P[j-1] closes the gap exactly
                            // because their weights sum to 1.
                            Vector3 shift = newPoint - blend;

                            Patches[OtherPatch].ControlNet.Coordinates[Patches[OtherPatch].ParallelEdge[j]] += shift;
                            Patches[OtherPatch].ControlNet.Coordinates[Patches[OtherPatch].ParallelEdge[j-1]] += shift;


                            // With the triangle active, _ActivePoint and _ActivePoint - 1 both go
                            // through the triangle-row branch, which refits the tensor's row from
                            // the two triangle points just shifted.
                            _ActivePatch = (_ActivePatch + 1) % 2;
                            CheckCompatibility(_ActivePoint, _ActivePatch);
                            CheckCompatibility(_ActivePoint-1, _ActivePatch);

                        }
                    }
                    else if (Patches[_ActivePatch].TypeOfPatch == type.TRIANGLE && _ActivePoint <= 2 * nDeg)
                    {
                        // A triangle row point moved. line collects the elevated triangle points
                        // at columns k and k+1, where k = _ActivePoint % (nDeg + 1); the loop
                        // below writes the tensor row points in those columns. At degree 3, point
                        // 5 gives k = 1, line[0] = 2/3 PE[1] + 1/3 PE[0] and line[1] = 1/3 PE[2] +
                        // 2/3 PE[1].
                        List<Vector3> line = new List<Vector3>();
                        // At degree 1, nDeg + 1 equals 2 * nDeg, so this case takes the point
                        // before the 2 * nDeg case is reached.
                        if (_ActivePoint == nDeg + 1)
                        {
                            // At degree 1 the row holds one point, and the weight (nDeg - 1) / nDeg
                            // of the second one is 0.
                            line.Add(Patches[_ActivePatch].ControlNet.Coordinates[Patches[_ActivePatch].ParallelEdge[0]]);
                            line.Add((nDeg - 1.0f) / nDeg * Patches[_ActivePatch].ControlNet.Coordinates[Patches[_ActivePatch].ParallelEdge[Math.Min(1, nDeg - 1)]] + 1.0f / nDeg * Patches[_ActivePatch].ControlNet.Coordinates[Patches[_ActivePatch].ParallelEdge[0]]);
                        }
                        else if (_ActivePoint == 2 * nDeg)
                        {
                            // Here 2*nDeg % (nDeg + 1) is nDeg - 1, so the loop writes tensor
                            // columns nDeg - 1 and nDeg. line[0] blends the row's last point with
                            // the one before, and line[1] is that last point unchanged.
                            int ctr = Patches[_ActivePatch].ParallelEdge.Count-1;
                            line.Add((nDeg - (float)ctr) / nDeg * Patches[_ActivePatch].ControlNet.Coordinates[Patches[_ActivePatch].ParallelEdge[ctr]] + ctr / (float)nDeg * Patches[_ActivePatch].ControlNet.Coordinates[Patches[_ActivePatch].ParallelEdge[ctr-1]]);
                            line.Add(Patches[_ActivePatch].ControlNet.Coordinates[Patches[_ActivePatch].ParallelEdge[ctr]]);
                        }
                        else
                        {
                            int j = _ActivePoint % (nDeg + 1);
                            line.Add((nDeg - j) / (float)nDeg * Patches[_ActivePatch].ControlNet.Coordinates[Patches[_ActivePatch].ParallelEdge[j]] + j / (float)nDeg * Patches[_ActivePatch].ControlNet.Coordinates[Patches[_ActivePatch].ParallelEdge[j-1]]);
                            line.Add((nDeg - (j+1)) / (float)nDeg * Patches[_ActivePatch].ControlNet.Coordinates[Patches[_ActivePatch].ParallelEdge[j+1]] + (j+1) / (float)nDeg * Patches[_ActivePatch].ControlNet.Coordinates[Patches[_ActivePatch].ParallelEdge[j]]);
                        }
                        List<Vector3> derivatives = new List<Vector3>();
                        for (int i = 0; i < line.Count; i++)
                        {
                            // derivatives[i] is the triangle's scaled cross derivative at edge index
                            // k+i, where k = _ActivePoint % (nDeg + 1). The tensor row point is
                            // set to edge - derivatives[i]/nDeg, matching the derivative as in the
                            // edge-point branch.
                            derivatives.Add((nDeg + 1) * (line[i] - Patches[_ActivePatch].ControlNet.Coordinates[Patches[_ActivePatch].CommonEdge[_ActivePoint % (nDeg + 1) + i]]));

                            Patches[OtherPatch].ControlNet.Coordinates[Patches[OtherPatch].ParallelEdge[_ActivePoint % (nDeg + 1) + i]] = (nDeg * Patches[OtherPatch].ControlNet.Coordinates[Patches[OtherPatch].CommonEdge[_ActivePoint % (nDeg + 1) + i]] - derivatives[i]) / nDeg;

                        }
                        

                    }


                    
                }
            }
        }


        /// <summary>
        /// Draws three axes of length 2 from the origin: red x, green y and blue z. Lighting is off
        /// at this point of the paint, so GL.Color3 sets the colours.
        /// </summary>
        private void DrawAxes()
        {
            GL.Begin(PrimitiveType.Lines);

            GL.Color3(1f, 0f, 0f);
            GL.Vertex3(0f, 0f, 0f);
            GL.Color3(1f, 0f, 0f);
            GL.Vertex3(2f, 0f, 0f);

            GL.Color3(0f, 1f, 0f);
            GL.Vertex3(0f, 0f, 0f);
            GL.Color3(0f, 1f, 0f);
            GL.Vertex3(0f, 2f, 0f);

            GL.Color3(0f, 0f, 1f);
            GL.Vertex3(0f, 0f, 0f);
            GL.Color3(0f, 0f, 1f);
            GL.Vertex3(0f, 0f, 2f);

            GL.End();
        }


        /// <summary>
        /// Draws one patch's sampled surface twice: a lit fill, then a black wireframe over the
        /// same indices. Sampling.Indices is consumed in fours for a tensor patch and in threes for
        /// a triangle patch; any other type draws bare points. Every vertex gets the normal (0, 0,
        /// 1), so the shading does not follow the surface's shape.
        /// </summary>
        private void DrawPatch(Patch _patch)
        {
            GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);

            float[] materialSpecular = { 0.9f, 0.9f, 0.9f, 1.0f };
            float[] materialDiffuse = { 0.1f, 0.1f, 0.1f, 0.5f };
            GL.Material(MaterialFace.FrontAndBack, MaterialParameter.Specular, materialSpecular);
            GL.Material(MaterialFace.FrontAndBack, MaterialParameter.Diffuse, materialDiffuse);
            GL.Material(MaterialFace.FrontAndBack, MaterialParameter.Shininess, 0.1f);

            PrimitiveType Type = PrimitiveType.Points;
            if (_patch.TypeOfPatch == type.TENSOR) Type = PrimitiveType.Quads;
            if (_patch.TypeOfPatch == type.TRIANGLE) Type = PrimitiveType.Triangles;

            GL.Begin(Type);
            for (int i = 0; i < _patch.Sampling.Indices.Count; i++)
            {
                GL.Material(MaterialFace.FrontAndBack, MaterialParameter.Ambient, _patch.Color);
                GL.Normal3(0f, 0f, 1f);
                GL.Vertex3(_patch.Sampling.Coordinates[_patch.Sampling.Indices[i]]);


            }

            GL.End();
            // GL.Translate acts on the current matrix, which the paint handler leaves as
            // Projection. Everything drawn later is therefore shifted 0.01 along eye-space z
            // toward the camera, so the wireframe passes the Lequal depth test over the fill it
            // lies on. The shifts from each DrawPatch and DrawNet call add up until the next paint
            // reloads the projection.
            GL.Translate(0, 0, 0.01f);

            // The second pass reuses the same primitive type in Line mode, so quads or triangles
            // are outlined. Lighting is still on, which is why the colour comes from the black
            // diffuse and ambient material.
            GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Line);

            float[] blackColor = { 0, 0, 0, 1f };

            GL.Material(MaterialFace.FrontAndBack, MaterialParameter.Diffuse, blackColor);
            GL.Material(MaterialFace.FrontAndBack, MaterialParameter.Ambient, blackColor);

            GL.LineWidth(0.5f);

            GL.Begin(Type);
            for (int i = 0; i < _patch.Sampling.Indices.Count; i++)
            {

                GL.Vertex3(_patch.Sampling.Coordinates[_patch.Sampling.Indices[i]]);
            }

            GL.End();
        }

        /// <summary>
        /// Draws a patch's control net: its ControlNet.Indices polygons as 2-pixel light blue
        /// outlines, then every control point as a 6-pixel dark red dot. Lighting is off when this
        /// runs, so GL.Color3 sets the colours.
        /// </summary>
        private void DrawNet(Patch _patch)
        {
            GL.Translate(0f, 0f, 0.01f);

            GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Line);

            GL.LineWidth(2);


            GL.Color3(0.529f, 0.904f, 0.971f);

            PrimitiveType Type = PrimitiveType.Points;
            if (_patch.TypeOfPatch == type.TENSOR) Type = PrimitiveType.Quads;
            if (_patch.TypeOfPatch == type.TRIANGLE) Type = PrimitiveType.Triangles;

            GL.Begin(Type);
            for (int i = 0; i < _patch.ControlNet.Indices.Count; i++)
            {
                GL.Vertex3(_patch.ControlNet.Coordinates[_patch.ControlNet.Indices[i]]);
            }
            GL.End();
            //-----------------------------------------------

            GL.PointSize(6);

            GL.Color3(0.49f, 0.116f, 0.116f);

            // With depth testing off, dots behind a surface still show. The test is switched back
            // on before returning.
            GL.Disable(EnableCap.DepthTest);
            GL.Begin(PrimitiveType.Points);

            for (int i = 0; i < _patch.ControlNet.Coordinates.Count; i++)
            {
                GL.Vertex3(_patch.ControlNet.Coordinates[i]);
            }
            GL.End();
            GL.Enable(EnableCap.DepthTest);

        }
        /// <summary>
        /// Renders one frame in a fixed order: load the camera and projection, clear the buffers,
        /// apply CheckCompatibility to the last pick, resample each patch from its updated net,
        /// draw, then swap. GLControl_MouseDown reads back the matrices left here for picking.
        /// </summary>
        private void GLControl_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {

            GL.MatrixMode(MatrixMode.Modelview);
            GL.LoadIdentity();

            //camera position
            OpenTK.Matrix4 camera = Matrix4.LookAt((float)(Dist * Math.Cos(Theta) * Math.Cos(Phi)), (float)(Dist * Math.Sin(Phi) * Math.Cos(Theta)), (float)(Dist * Math.Sin(Theta)), 0, 0, 0, 0, 0, 1);
            // The eye sits on a sphere of radius Dist around the origin, with Phi as azimuth in
            // the XY plane, Theta as elevation and z as up. The start values Phi = Theta = 0.6 and
            // Dist = 3.8 put it near (2.59, 1.77, 2.15).
            GL.LoadMatrix(ref camera);

            //camera perspective
            GL.MatrixMode(MatrixMode.Projection);
            GL.LoadIdentity();
            // A field of view of 0.785 rad is about 45 degrees. Geometry nearer than 0.1 or
            // farther than 10.5 from the eye is clipped.
            OpenTK.Matrix4 perspective = Matrix4.CreatePerspectiveFieldOfView(0.785f, (float)glControl.Width / glControl.Height, 0.1f, 10.5f);
            // The matrix mode stays Projection from here on, which is why the GL.Translate calls
            // in DrawPatch and DrawNet change the projection matrix.
            GL.LoadMatrix(ref perspective);

            //-------------------------------

            // clear buffers - OpenGL
            GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
            //-------------------------------
            
            CheckCompatibility(ActivePoint, ActivePatch);


            //-------------------------------

            //draw colldinaate axes
            if (DrawCoordinateAxes == true)
                DrawAxes();

            // Resampling comes after CheckCompatibility, so the drawn surfaces follow the adjusted
            // nets.
            for (int i = 0; i < Patches.Count; i++)
            {
                Patches[i].RecomputePatch();
            }

            // Lighting applies only to the filled surfaces. It is switched off before the nets and
            // stays off for the axes of the next frame.
            GL.Enable(EnableCap.Lighting);
            GL.Enable(EnableCap.DepthTest);
            for (int i = 0; i < Patches.Count; i++)
                DrawPatch(Patches[i]);
            GL.Disable(EnableCap.Lighting);
            for (int i = 0; i < Patches.Count; i++)
                DrawNet(Patches[i]);




            //qswapbuffers
            glControl.SwapBuffers();
        }

        /// <summary>
        /// Runs once when the host initializes. It creates the GLControl with 32-bit colour, a
        /// 24-bit depth buffer and a 2.0 context, hosts it and wires the mouse events. It then sets
        /// fixed GL state: a white clear colour, a Lequal depth test, alpha blending, smoothed
        /// lines and points, and one positional light.
        /// </summary>
        private void WindowsFormsHost_Initialized(object sender, EventArgs e)
        {
            Toolkit.Init();
            //new OpenGl controll
            glControl = new GLControl(new OpenTK.Graphics.GraphicsMode(32, 24), 2, 0, OpenTK.Graphics.GraphicsContextFlags.Default);
            // Making the context current here lets the GL calls below, and those in the handlers,
            // act on this control.
            glControl.MakeCurrent();
            glControl.Paint += GLControl_Paint;
            glControl.Dock = System.Windows.Forms.DockStyle.Fill;
            (sender as WindowsFormsHost).Child = glControl;

            //input events
            glControl.MouseDown += GLControl_MouseDown;
            glControl.MouseMove += GLControl_MouseMove;
            glControl.MouseUp += GLControl_MouseUp;
            glControl.MouseWheel += GLControl_MouseWheel;

            //-------------------------------
            GL.ShadeModel(ShadingModel.Smooth);
            GL.ClearColor(1, 1, 1, 1);
            GL.ClearDepth(1f);

            GL.Enable(EnableCap.DepthTest);
            GL.DepthFunc(DepthFunction.Lequal);


            GL.Hint(HintTarget.PerspectiveCorrectionHint, HintMode.Nicest);
            //-------------------------------


            //antialiasing
            GL.Enable(EnableCap.Blend);
            GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
            GL.Enable(EnableCap.LineSmooth);
            GL.Enable(EnableCap.PointSmooth);





            float[] lightAmbient = { 0.3f, 0.3f, 0.3f, 1.0f };
            float[] lightDiffuse = { 0.4f, 0.4f, 0.4f, 0.0f };
            float[] lightSpecular = { 0.5f, 0.5f, 0.5f, 1.0f };
            float[] lightPosition = { 10, 10, 200, 1 };
            //-------------------------------





            GL.Light(LightName.Light0, LightParameter.Ambient, lightAmbient);
            GL.Light(LightName.Light0, LightParameter.Diffuse, lightDiffuse);
            GL.Light(LightName.Light0, LightParameter.Specular, lightSpecular);
            GL.Light(LightName.Light0, LightParameter.ConstantAttenuation, 1f);

            //-------------------------------

            GL.Light(LightName.Light0, LightParameter.Position, lightPosition);
            GL.Enable(EnableCap.Light0);

            Phi = 0.6f;
            Theta = 0.6f;
            Dist = 3.8f;
        }

        /// <summary>
        /// The right button starts an orbit by saving the press position and angles. The left
        /// button picks a control point: the mouse position is unprojected at two depths to get a
        /// segment on the view ray, and every control point of both patches is tested against it.
        /// If several match, the last in patch-then-index order wins. If none matches, IsLeftDown
        /// stays false and the previous pick remains.
        /// </summary>
        private void GLControl_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                IsRightDown = true;
                RightX = e.X;
                RightY = e.Y;
                oPhi = Phi;
                oTheta = Theta;
            }
            else if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {


                Vector3 rayP0, rayP1;



                int[] viewportArray = new int[4];
                Matrix4 projectionMatrix;
                // The matrices and viewport are read back from GL state, so they are those left by
                // the last paint, including the small projection shifts added while drawing.
                GL.GetFloat(GetPName.ProjectionMatrix, out projectionMatrix);
                Matrix4 modelViewMatrix;
                GL.GetFloat(GetPName.ModelviewMatrix, out modelViewMatrix);
                GL.GetInteger(GetPName.Viewport, viewportArray);
                rayP0 = UnProject(new Vector3(e.X, e.Y, 0.0f), projectionMatrix, modelViewMatrix, new System.Windows.Size(viewportArray[2], viewportArray[3]));
                rayP1 = UnProject(new Vector3(e.X, e.Y, 1.0f), projectionMatrix, modelViewMatrix, new System.Windows.Size(viewportArray[2], viewportArray[3]));

                //instesection

                //distance between two vectors
                double rayLength = Math.Sqrt(Vector3.Dot(rayP0 - rayP1, rayP0 - rayP1));

                for (int j = 0; j < Patches.Count; j++)
                {
                    for (int i = 0; i < Patches[j].ControlNet.Coordinates.Count; i++)
                    {


                        double first = Math.Sqrt(Vector3.Dot(Patches[j].ControlNet.Coordinates[i] - rayP0, Patches[j].ControlNet.Coordinates[i] - rayP0));
                        double second = Math.Sqrt(Vector3.Dot(Patches[j].ControlNet.Coordinates[i] - rayP1, Patches[j].ControlNet.Coordinates[i] - rayP1));
                        // By the triangle inequality, first + second equals rayLength only for
                        // points on the segment and grows off it, so the 0.001 band is a thin
                        // ellipsoid around the segment.
                        if ((first + second > rayLength - 0.001) && (first + second < rayLength + 0.001))
                        {
                            // RightX and RightY double as the starting position of the left drag.
                            ActivePoint = i;
                            ActivePatch = j;
                            IsLeftDown = true;
                            RightX = e.X;
                            RightY = e.Y;
                        }
                    }
                }
            }
            glControl.Invalidate();
        }

        /// <summary>
        /// Maps a window pixel and an NDC depth back to world space. x and y go to -1..1, with y
        /// flipped because window y runs downward; on an 800-pixel-wide viewport, x = 400 maps to
        /// 0. The inverse projection and inverse view are then applied and the result divided by w,
        /// unless w is within 1e-6 of zero.
        /// </summary>
        public Vector3 UnProject(Vector3 mouse, Matrix4 projection, Matrix4 view, System.Windows.Size viewport)
        {
            Vector4 vec;

            vec.X = 2.0f * mouse.X / (float)viewport.Width - 1;
            vec.Y = -(2.0f * mouse.Y / (float)viewport.Height - 1);
            vec.Z = mouse.Z;
            vec.W = 1.0f;

            // OpenTK's Vector4.Transform multiplies a row vector by the matrix, so applying
            // projInv and then viewInv undoes view followed by projection.
            Matrix4 viewInv = Matrix4.Invert(view);
            Matrix4 projInv = Matrix4.Invert(projection);

            Vector4.Transform(ref vec, ref projInv, out vec);
            Vector4.Transform(ref vec, ref viewInv, out vec);

            if (vec.W > 1e-06f || vec.W < -1e-06f)
            {
                vec.X /= vec.W;
                vec.Y /= vec.W;
                vec.Z /= vec.W;
            }
            
            return vec.Xyz;
        }

        /// <summary>
        /// A right drag sets the angles from the press position at 200 pixels per radian: dragging
        /// 100 pixels left adds 0.5 to Phi, and dragging down raises Theta. A left drag moves the
        /// picked point by 0.003 units per pixel since the previous move, along the axes the
        /// current mode allows. With no mode on, the point stays put. Every move repaints, which
        /// re-applies CheckCompatibility.
        /// </summary>
        private void GLControl_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (IsRightDown)
            {
                IsRightDown = true;
                Phi = oPhi + (RightX - e.X) / 200.0;
                Theta = oTheta + (e.Y - RightY) / 200.0;


            }
            else if (IsLeftDown)
            {
                IsLeftDown = true;
                float MoveFactor = 0.003f;

                // In X mode, moving the mouse left raises X and moving it down raises Y.
                if (IsX)
                {

                    Patches[ActivePatch].ControlNet.Coordinates[ActivePoint] = new Vector3(
                        Patches[ActivePatch].ControlNet.Coordinates[ActivePoint].X + Convert.ToSingle(RightX - e.X) * MoveFactor,
                        Patches[ActivePatch].ControlNet.Coordinates[ActivePoint].Y - Convert.ToSingle(RightY - e.Y) * MoveFactor,
                        Patches[ActivePatch].ControlNet.Coordinates[ActivePoint].Z);
                }

                // Y mode swaps the roles: moving down raises X and moving right raises Y.
                if (IsY)
                {

                    Patches[ActivePatch].ControlNet.Coordinates[ActivePoint] = new Vector3(
                        Patches[ActivePatch].ControlNet.Coordinates[ActivePoint].X - Convert.ToSingle(RightY - e.Y) * MoveFactor,
                        Patches[ActivePatch].ControlNet.Coordinates[ActivePoint].Y - Convert.ToSingle(RightX - e.X) * MoveFactor,
                        Patches[ActivePatch].ControlNet.Coordinates[ActivePoint].Z);
                }
                // In Z mode, moving the mouse up raises z.
                if (IsZ)
                {

                    Patches[ActivePatch].ControlNet.Coordinates[ActivePoint] = new Vector3(
                        Patches[ActivePatch].ControlNet.Coordinates[ActivePoint].X,
                        Patches[ActivePatch].ControlNet.Coordinates[ActivePoint].Y,
                        Patches[ActivePatch].ControlNet.Coordinates[ActivePoint].Z + Convert.ToSingle(RightY - e.Y) * MoveFactor);
                }




                // Storing the new position makes the next step relative to this move.
                RightY = e.Y;
                RightX = e.X;
            }
            glControl.Invalidate();
        }

        /// <summary>
        /// Releasing a button ends its drag. ActivePoint and ActivePatch keep the last pick.
        /// </summary>
        private void GLControl_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                IsRightDown = false;

            }
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                IsLeftDown = false;
            }
        }

        private void GLControl_MouseWheel(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // A wheel delta of 120 moves the eye 0.12 closer to the origin.
            Dist -= e.Delta * 0.001;

            glControl.Invalidate();
        }

        /// <summary>
        /// Keeps the GL viewport equal to the control's pixel size, which picking reads back
        /// through GL.GetInteger.
        /// </summary>
        private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            GL.Viewport(0, 0, glControl.Width, glControl.Height);
        }




        /// <summary>
        /// Toggles the drag modes, shows the labels and rectangles for the active one, then
        /// repaints.
        /// </summary>
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Turning X mode on saves the current orbit and snaps to a fixed view, and turning it
            // off restores the saved orbit. Switching straight between X and Y keeps the orbit
            // saved before the first of them.
            if (e.Key == System.Windows.Input.Key.X)
            {
                if (IsX)
                {
                    IsX = false;
                    Phi = prevPhi;
                    Theta = prevTheta;
                    Dist = prevDist;

                    XLabelY.Visibility = Visibility.Hidden;
                    XLabelX.Visibility = Visibility.Hidden;
                    XRectY.Visibility = Visibility.Hidden;
                    XRectX.Visibility = Visibility.Hidden;
                }
                else
                {
                    if (!IsY)
                    {
                        prevPhi = Phi;
                        prevTheta = Theta;
                        prevDist = Dist;
                    }
                    IsX = true;
                    IsY = false;
                    IsZ = false;

                    // Fixed X-mode view: Phi 1.57, Theta 1.24 and Dist 3.5 put the eye near (0,
                    // 1.14, 3.31), above the scene on the +y side.
                    Phi = 1.57;
                    Theta = 1.24;
                    Dist = 3.5;
                    LabelZ.Visibility = Visibility.Hidden;
                    RectZ.Visibility = Visibility.Hidden;
                    XLabelY.Visibility = Visibility.Visible;
                    XLabelX.Visibility = Visibility.Visible;
                    YLabelY.Visibility = Visibility.Hidden;
                    YLabelX.Visibility = Visibility.Hidden;
                    XRectY.Visibility = Visibility.Visible;
                    XRectX.Visibility = Visibility.Visible;
                    YRectY.Visibility = Visibility.Hidden;
                    YRectX.Visibility = Visibility.Hidden;
                }


            }
            if (e.Key == System.Windows.Input.Key.Y)
            {
                if (IsY)
                {
                    IsY = false;
                    Phi = prevPhi;
                    Theta = prevTheta;
                    Dist = prevDist;

                    YLabelY.Visibility = Visibility.Hidden;
                    YLabelX.Visibility = Visibility.Hidden;
                    YRectY.Visibility = Visibility.Hidden;
                    YRectX.Visibility = Visibility.Hidden;
                }
                else
                {
                    if (!IsX)
                    {
                        prevPhi = Phi;
                        prevTheta = Theta;
                        prevDist = Dist;
                    }
                    IsY = true;
                    IsX = false;
                    IsZ = false;

                    // Fixed Y-mode view: Phi 0 and Theta 1.3 put the eye near (0.94, 0, 3.37),
                    // above the scene on the +x side.
                    Phi = 0;
                    Theta = 1.3;
                    Dist = 3.5;
                    LabelZ.Visibility = Visibility.Hidden;
                    RectZ.Visibility = Visibility.Hidden;
                    XLabelY.Visibility = Visibility.Hidden;
                    XLabelX.Visibility = Visibility.Hidden;
                    YLabelY.Visibility = Visibility.Visible;
                    YLabelX.Visibility = Visibility.Visible;
                    XRectY.Visibility = Visibility.Hidden;
                    XRectX.Visibility = Visibility.Hidden;
                    YRectY.Visibility = Visibility.Visible;
                    YRectX.Visibility = Visibility.Visible;
                }

            }

            if (e.Key == System.Windows.Input.Key.Z)
            {
                // Z toggles without touching the camera. Turning it off leaves no mode on. Turning
                // it on clears X and Y but does not restore the orbit they saved.
                if (IsZ)
                {
                    IsZ = false;

                    LabelZ.Visibility = Visibility.Hidden;
                    RectZ.Visibility = Visibility.Hidden;
                }
                else
                {
                    IsZ = true;
                    IsY = false;
                    IsX = false;


                    LabelZ.Visibility = Visibility.Visible;
                    RectZ.Visibility = Visibility.Visible;
                    XLabelY.Visibility = Visibility.Hidden;
                    XLabelX.Visibility = Visibility.Hidden;
                    YLabelY.Visibility = Visibility.Hidden;
                    YLabelX.Visibility = Visibility.Hidden;
                    XRectY.Visibility = Visibility.Hidden;
                    XRectX.Visibility = Visibility.Hidden;
                    YRectY.Visibility = Visibility.Hidden;
                    YRectX.Visibility = Visibility.Hidden;
                }
            }

            glControl.Invalidate();
        }

        /// <summary>
        /// Raises the degree with no upper limit and rebuilds both patches. Mbox is written first
        /// because InitializeParams re-reads the degree from it. For a tensor–triangle pair with C1
        /// checked, every edge index 0..nDeg goes through CheckCompatibility, so the new tensor row
        /// already matches the triangle; ActivePoint is left at nDeg.
        /// </summary>
        private void Mplus_Click(object sender, RoutedEventArgs e)
        {
            nDeg++;
            Mbox.Text = Convert.ToString(nDeg);
            InitializeParams(left, right);
            if (TensorTriangle.IsChecked == true)
            {
                if (C1.IsChecked == true)
                {
                    for (int i = 0; i <= nDeg; i++)
                    {
                        ActivePoint = i;
                        CheckCompatibility(ActivePoint, ActivePatch);
                    }
                }
            }
            glControl.Invalidate();

        }

        /// <summary>
        /// Works like Mplus_Click in the other direction, and the degree never drops below 1.
        /// </summary>
        private void Mminus_Click(object sender, RoutedEventArgs e)
        {

            if(nDeg > 1)
                nDeg--;
            Mbox.Text = Convert.ToString(nDeg);
            InitializeParams(left, right);
            if (TensorTriangle.IsChecked == true)
            {
                if (C1.IsChecked == true)
                {
                    for (int i = 0; i <= nDeg; i++)
                    {
                        ActivePoint = i;
                        CheckCompatibility(ActivePoint, ActivePatch);
                    }
                }
            }
            glControl.Invalidate();

        }

        /// <summary>
        /// Lowers the sample count, never below 1, then rebuilds and refits the patches as the
        /// degree buttons do, so point edits are lost.
        /// </summary>
        private void Uminus_Click(object sender, RoutedEventArgs e)
        {
            if (nSamples > 1)
                nSamples--;
            Ubox.Text = Convert.ToString(nSamples);
            InitializeParams(left, right);
            if (TensorTriangle.IsChecked == true)
            {
                if (C1.IsChecked == true)
                {
                    for (int i = 0; i <= nDeg; i++)
                    {
                        ActivePoint = i;
                        CheckCompatibility(ActivePoint, ActivePatch);
                    }
                }
            }
            glControl.Invalidate();
        }

        /// <summary>
        /// Raises the sample count with no limit, then rebuilds and refits as the other buttons do.
        /// </summary>
        private void Uplus_Click(object sender, RoutedEventArgs e)
        {
            nSamples++;
            Ubox.Text = Convert.ToString(nSamples);
            InitializeParams(left, right);
            if (TensorTriangle.IsChecked == true)
            {
                if (C1.IsChecked == true)
                {
                    for (int i = 0; i <= nDeg; i++)
                    {
                        ActivePoint = i;
                        CheckCompatibility(ActivePoint, ActivePatch);
                    }
                }
            }
            glControl.Invalidate();
        }

        /// <summary>
        /// Rebuilds the patches. With C1 off, CheckCompatibility only copies edge points from then
        /// on.
        /// </summary>
        private void C0_Checked(object sender, RoutedEventArgs e)
        {

            InitializeParams(left, right);
            glControl.Invalidate();
        }

        /// <summary>
        /// Rebuilds the patches and, for a tensor–triangle pair, fits every edge column at once
        /// instead of waiting for the first drag.
        /// </summary>
        private void C1_Checked(object sender, RoutedEventArgs e)
        {
            InitializeParams(left, right);
            if (TensorTriangle.IsChecked == true)
            {
                for (int i = 0; i <= nDeg; i++)
                {
                    ActivePoint = i;
                    CheckCompatibility(ActivePoint, ActivePatch);
                }
            }
            glControl.Invalidate();
        }

        /// <summary>
        /// Sets both slots to tensor patches and rebuilds them. No initial fit runs.
        /// </summary>
        private void TensorTensor_Checked(object sender, RoutedEventArgs e)
        {
            left = type.TENSOR;
            right = type.TENSOR;
            InitializeParams(left, right);
            glControl.Invalidate();

        }

        /// <summary>
        /// Left tensor, right triangle. With C1 checked, every edge column is fitted straight away.
        /// </summary>
        private void TensorTriangle_Checked(object sender, RoutedEventArgs e)
        {
            left = type.TENSOR;
            right = type.TRIANGLE;
            InitializeParams(left, right);
            if (C1.IsChecked == true)
            {
                for (int i = 0; i <= nDeg; i++)
                {
                    ActivePoint = i;
                    CheckCompatibility(ActivePoint, ActivePatch);
                }
            }
            glControl.Invalidate();
        }

        /// <summary>
        /// Sets both slots to triangular patches and rebuilds them without an initial fit.
        /// </summary>
        private void TriangleTriangle_Checked(object sender, RoutedEventArgs e)
        {
            left = type.TRIANGLE;
            right = type.TRIANGLE;
            InitializeParams(left, right);
            glControl.Invalidate();
        }
    }
}
