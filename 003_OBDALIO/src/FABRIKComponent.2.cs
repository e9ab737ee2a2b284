/*
 * Solves a chain of points between two transforms with reaching passes, both in the editor and in
 * play. Init lays the points out evenly on the straight line from Start to End and fixes the
 * segment lengths. Solve runs every frame: it pins the last point to End and walks back toward
 * Start, then pins the first point to Start and walks forward. Solve re-runs Init whenever the
 * point count no longer matches the array, and OnDrawGizmos draws the latest positions.
 */
using System;
using System.Linq;
using UnityEngine;

[ExecuteAlways]
public class FABRIKComponent : MonoBehaviour
{
    [Range(2, 64)] public int PointCount = 5;

    public Transform Start;
    public Transform End;
    public bool ResetPosition;

    [SerializeField] private int _maxIterations = 10;
    [SerializeField] private float _solveThreshold = 0.001f;

    Vector3[] _initPosition;
    Vector3[] _positions;
    float[] _segmentLengths;
    float _totalLength;

    void OnEnable()
    {
        Init();
    }

    void OnValidate()
    {
        if (PointCount < 2)
        {
            PointCount = 2;
        }

        if (Start != null && End != null)
        {
            // Inspector edits rebuild the chain from scratch, so the segment lengths follow the
            // current distance between Start and End.
            Init();
            Solve();
        }
    }

    void Update()
    {
        Solve();
    }

    void Init()
    {
        if (Start == null || End == null) return;

        _positions = new Vector3[PointCount];
        _segmentLengths = new float[PointCount - 1];
        _totalLength = 0f;

        var dir = (End.position - Start.position).normalized;
        // Example: Start at the origin, End at (4,0,0) and 5 points give a segment length of 1 and
        // points at x = 0, 1, 2, 3, 4. If Start and End coincide, dir is zero and every length is
        // 0.
        var segmentLength = Vector3.Distance(Start.position, End.position) / (PointCount - 1);


        for (var i = 0; i < PointCount; i++)
        {
            _positions[i] = Start.position + dir * segmentLength * i;
        }

        for (var i = 0; i < PointCount - 1; i++)
        {
            _segmentLengths[i] = segmentLength;
            _totalLength += segmentLength;
        }

        // This is a separate copy, so solving never moves the stored straight-line layout that
        // ResetPosition restores.
        _initPosition = _positions.ToArray();
    }

    void Solve()
    {
        if (Start == null || End == null || PointCount < 2) return;
        if (_positions == null || _positions.Length != PointCount) Init();

        if (ResetPosition)
        {
            // The layout is copied again each frame, so every solve starts from the straight line
            // rather than from the last result.
            _positions = _initPosition.ToArray();
        }

        for (var iter = 0; iter < _maxIterations; iter++)
        {
            // The lengths are fixed at Init, so if End moves farther away than their sum, the tip
            // can't reach it and every iteration runs.
            _positions[PointCount - 1] = End.position;

            // backward
            for (var i = PointCount - 2; i >= 0; i--)
            {
                // Each point keeps its direction from its neighbour but is pulled to exactly that
                // segment's length from it.
                var dir = (_positions[i] - _positions[i + 1]).normalized;
                _positions[i] = _positions[i + 1] + dir * _segmentLengths[i];
            }

            // forward
            _positions[0] = Start.position;
            // After this pass the loop stops early once the tip is within _solveThreshold of End,
            // compared as squared distances (0.001 becomes 0.000001). Otherwise it stops after
            // _maxIterations.
            for (var i = 1; i < PointCount; i++)
            {
                var dir = (_positions[i] - _positions[i - 1]).normalized;
                _positions[i] = _positions[i - 1] + dir * _segmentLengths[i - 1];
            }

            // termination
            if ((_positions[PointCount - 1] - End.position).sqrMagnitude < _solveThreshold * _solveThreshold) break;
        }
    }

    void OnDrawGizmos()
    {
        if (_positions == null || _positions.Length != PointCount) return;

        Gizmos.color = Color.green;
        for (var i = 0; i < PointCount - 1; i++)
        {
            Gizmos.DrawLine(_positions[i], _positions[i + 1]);
            Gizmos.DrawSphere(_positions[i], 0.01f);
        }

        // The loop stops one short of the end, so the last point's sphere is drawn here.
        Gizmos.DrawSphere(_positions[PointCount - 1], 0.01f);
    }
}
