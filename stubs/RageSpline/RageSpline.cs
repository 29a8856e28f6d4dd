// Stand-in for the RageSpline vector-shape plugin (not available here): the spline's curve, without drawing.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One control point of a spline: its position and the two tangent handles, relative to it, in
/// the shape's local space.
/// </summary>
[Serializable]
public class RageSplinePoint {
    public Vector3 point;
    public Vector3 inCtrl;
    public Vector3 outCtrl;
}

/// <summary>
/// A curve of cubic Bezier segments through its points (local space). t runs 0..1 over the
/// whole curve. With no points every position is zero (the shape's own origin).
/// </summary>
[Serializable]
public class RageCurve {
    public List<RageSplinePoint> points = new List<RageSplinePoint>();
    public bool closed;

    Vector3[] _precalc = new Vector3[0];

    int SegmentCount { get { return points.Count < 2 ? 0 : (closed ? points.Count : points.Count - 1); } }

    /// <summary>
    /// Position at t. With evenly the point is taken by length along the curve, otherwise by the
    /// curve parameter (segments share t equally).
    /// </summary>
    public Vector3 GetPoint(float t, bool evenly) {
        if (points == null || points.Count == 0) {
            return Vector3.zero;
        }
        if (points.Count == 1) {
            return points[0].point;
        }
        t = Mathf.Clamp01(t);
        if (evenly) {
            t = ParameterAtLength(t);
        }
        int segments = SegmentCount;
        float scaled = t * segments;
        int index = Mathf.Min((int)scaled, segments - 1);
        return Segment(index, scaled - index);
    }

    public Vector3 GetPoint(float t) {
        return GetPoint(t, false);
    }

    /// <summary>Samples count + 1 positions along the curve for GetPointFastInterpolated.</summary>
    public void PrecalcPositions(int count, bool evenly) {
        count = Math.Max(count, 1);
        _precalc = new Vector3[count + 1];
        for (int i = 0; i <= count; i++) {
            _precalc[i] = GetPoint((float)i / count, evenly);
        }
    }

    /// <summary>Position at t, straight between the samples of PrecalcPositions.</summary>
    public Vector3 GetPointFastInterpolated(float t) {
        if (_precalc == null || _precalc.Length < 2) {
            return GetPoint(t, false);
        }
        float scaled = Mathf.Clamp01(t) * (_precalc.Length - 1);
        int index = Mathf.Min((int)scaled, _precalc.Length - 2);
        return Vector3.Lerp(_precalc[index], _precalc[index + 1], scaled - index);
    }

    Vector3 Segment(int index, float u) {
        RageSplinePoint a = points[index];
        RageSplinePoint b = points[(index + 1) % points.Count];
        Vector3 p0 = a.point;
        Vector3 p1 = a.point + a.outCtrl;
        Vector3 p2 = b.point + b.inCtrl;
        Vector3 p3 = b.point;
        float v = 1f - u;
        return p0 * (v * v * v) + p1 * (3f * v * v * u) + p2 * (3f * v * u * u) + p3 * (u * u * u);
    }

    // Maps a fraction of the curve's length to the curve parameter, by sampling.
    float ParameterAtLength(float fraction) {
        const int samples = 64;
        float[] lengths = new float[samples + 1];
        Vector3 previous = GetPoint(0f, false);
        for (int i = 1; i <= samples; i++) {
            Vector3 current = GetPoint((float)i / samples, false);
            lengths[i] = lengths[i - 1] + Vector3.Distance(previous, current);
            previous = current;
        }
        float target = fraction * lengths[samples];
        if (lengths[samples] <= 0f) {
            return fraction;
        }
        for (int i = 1; i <= samples; i++) {
            if (lengths[i] >= target) {
                float span = lengths[i] - lengths[i - 1];
                float local = span > 0f ? (target - lengths[i - 1]) / span : 0f;
                return (i - 1 + local) / samples;
            }
        }
        return 1f;
    }
}

/// <summary>The spline shape component; its curve is in its transform's local space.</summary>
public class RageSpline : MonoBehaviour {
    public RageCurve spline = new RageCurve();
}
