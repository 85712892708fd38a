using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

namespace Tools
{
    public static class BezierSpline
    {
        /// <summary>
        /// Provide a value{t} between 0, and 1, which point in space is defined by these 2 initial points and 2 control points.
        /// </summary>
        /// <remarks>Taken from https://en.wikipedia.org/wiki/B%C3%A9zier_curve#Cubic_B.C3.A9zier_curves </remarks>
        public static Vector2 SamplePointOnCurve(float t, Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3)
        {
            float u = 1 - t;
            float tt = t * t;
            float uu = u * u;
            float uuu = uu * u;
            float ttt = tt * t;

            Vector2 p = uuu * p0;
            p += 3 * uu * t * p1;
            p += 3 * u * tt * p2;
            p += ttt * p3;

            return p;
        }

        /// <summary>
        /// Computes the control points of a smooth Bezier spline passing through the given knots.
        /// </summary>
        public static void GetCurveControlPoints(IList<Vector2> knots, out Vector2[] firstControlPoints, out Vector2[] secondControlPoints)
        {
            if (knots == null)
            {
                throw new ArgumentNullException("knots");
            }
            int n = knots.Count - 1;
            if (n < 1)
            {
                throw new ArgumentException("At least two knot points required", "knots");
            }
            // With two knots, the controls sit at 1/3 and 2/3 of the way. Knots (0,0) and (3,3)
            // give (1,1) and (2,2).
            if (n == 1)
            {
                // Special case: Bezier curve should be a straight line.
                firstControlPoints = new Vector2[1];
                // 3P1 = 2P0 + P3
                firstControlPoints[0].x = (2 * knots[0].x + knots[1].x) / 3;
                firstControlPoints[0].y = (2 * knots[0].y + knots[1].y) / 3;

                secondControlPoints = new Vector2[1];
                // P2 = 2P1 - P0
                secondControlPoints[0].x = 2 * firstControlPoints[0].x - knots[0].x;
                secondControlPoints[0].y = 2 * firstControlPoints[0].y - knots[0].y;
                return;
            }

            // x and y are solved as separate systems with the same matrix. The end rows differ
            // from the middle rows.
            float[] rhs = new float[n];

            // Set right hand values
            for (int i = 1; i < n - 1; ++i)
            {
                rhs[i] = 4 * knots[i].x + 2 * knots[i + 1].x;
            }
            rhs[0] = knots[0].x + 2 * knots[1].x;
            // The last row is halved, which gives the 3.5 diagonal in GetFirstControlPoints.
            rhs[n - 1] = (8 * knots[n - 1].x + knots[n].x) / 2.0f;
            // Get first control points X-values
            float[] x = GetFirstControlPoints(rhs);

            // Set right hand values
            for (int i = 1; i < n - 1; ++i)
            {
                rhs[i] = 4 * knots[i].y + 2 * knots[i + 1].y;
            }
            rhs[0] = knots[0].y + 2 * knots[1].y;
            rhs[n - 1] = (8 * knots[n - 1].y + knots[n].y) / 2.0f;
            // Get first control points Y-values
            float[] y = GetFirstControlPoints(rhs);

            // Fill output arrays.
            firstControlPoints = new Vector2[n];
            secondControlPoints = new Vector2[n];
            for (int i = 0; i < n; ++i)
            {
                // First control point
                firstControlPoints[i] = new Vector2(x[i], y[i]);
                // Second control point
                if (i < n - 1)
                {
                    // Inner second controls mirror the next first control about the shared knot,
                    // so the tangent is continuous there.
                    secondControlPoints[i] = new Vector2(2 * knots[i + 1].x - x[i + 1], 2 * knots[i + 1].y - y[i + 1]);
                }
                else
                {
                    // The last second control is the midpoint of the final knot and the last first
                    // control.
                    secondControlPoints[i] = new Vector2((knots[n].x + x[n - 1]) / 2, (knots[n].y + y[n - 1]) / 2);
                }
            }
        }

        /// <summary>
        /// Solves a tridiagonal system for one of coordinates (x or y) of first Bezier control points.
        /// Based on Bezier Curves article on StackOverflow (http://stackoverflow.com/questions/724043/bezier-curve-fitting).
        /// </summary>
        /// <param name="rhs">Right hand side vector.</param>
        /// <returns>Solution vector.</returns>
        static float[] GetFirstControlPoints(float[] rhs)
        {
            int n = rhs.Length;
            float[] x = new float[n]; // Solution vector.
            float[] tmp = new float[n]; // Temp workspace.

            float b = 2.0f;
            x[0] = rhs[0] / b;
            for (int i = 1; i < n; i++) // Decomposition and forward substitution.
            {
                tmp[i] = 1 / b;
                b = (i < n - 1 ? 4.0f : 3.5f) - tmp[i];
                x[i] = (rhs[i] - x[i - 1]) / b;
            }
            for (int i = 1; i < n; i++)
            {
                // Back substitution runs from the last row upward, so x[n-i] is already final when
                // it is used.
                x[n - i - 1] -= tmp[n - i] * x[n - i]; // Backsubstitution.
            }

            return x;
        }
    }
}
