/*
 * Searches a cloud of colored marker points for copies of a rigid object made of colored points,
 * and reports each candidate pose with its fit error. Each Update rebuilds the same seeded markers
 * and a six-point test object, then inserts one transformed copy of the object for each entry in
 * TestTransforms and times Match. Match puts the markers into a Grid and finds marker triplets
 * whose colors and pairwise distances agree with each object triplet. It derives a rigid transform
 * from each pair of triplets, filters by triplet error, then pairs every transformed object point
 * with a nearby marker of the same color. The last grid and markers are kept for the gizmo
 * drawing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

[ExecuteInEditMode]
public class ObjectMatcher : MonoBehaviour
{
    /// <summary>
    /// A marker or object point: a color code, a position and an optional tracker id. Equality
    /// compares all three.
    /// </summary>
    public class ColorPoint
    {
        /// <summary>
        /// Marks a point that belongs to no tracked object; ToString leaves the id out in that
        /// case.
        /// </summary>
        public const int NoTrackerId = -1;

        public int ColorCode;
        public Vector3 Position;
        public int TrackerId = NoTrackerId;

        public float x => Position.x;
        public float y => Position.y;
        public float z => Position.z;

        public float magnitude => Position.magnitude;
        public float sqrMagnitude => Position.sqrMagnitude;
        public ColorPoint normalized => new()
        {
            TrackerId = TrackerId,
            ColorCode = ColorCode,
            Position = Position.normalized
        };

        public float Distance(ColorPoint other)
        {
            return Distance(this, other);
        }

        /// <summary>
        /// Points of the same color get plain Euclidean distance, while the float.MaxValue result
        /// ranks any pair of different colors last in a search for the minimum.
        /// </summary>
        public static float Distance(ColorPoint a, ColorPoint b)
        {
            // Avoid matching points with different color codes
            return a.ColorCode != b.ColorCode ? float.MaxValue : (a.Position - b.Position).magnitude;
        }

        public override bool Equals(object obj)
        {
            return Equals(this, obj as ColorPoint);
        }

        /// <summary>
        /// Null-safe: two nulls compare equal because every lifted comparison is then null == null,
        /// while a null against a point is unequal.
        /// </summary>
        public static bool Equals(ColorPoint a, ColorPoint b)
        {
            return a?.ColorCode == b?.ColorCode && a?.Position == b?.Position && a?.TrackerId == b?.TrackerId;
        }

        /// <summary>
        /// int.MaxValue doubles as the "not yet computed" marker, so the hash is fixed by the field
        /// values at the first GetHashCode call.
        /// </summary>
        private int _hashCode = int.MaxValue;

        public override int GetHashCode()
        {
            // A computed hash that happens to equal int.MaxValue is simply recomputed on each
            // call.
            if (_hashCode == int.MaxValue)
            {
                _hashCode = 123994549;
                _hashCode = _hashCode * -1521134295 + TrackerId.GetHashCode();
                _hashCode = _hashCode * -1521134295 + ColorCode.GetHashCode();
                _hashCode = _hashCode * -1521134295 + Position.GetHashCode();
            }

            return _hashCode;
        }

        public override string ToString()
        {
            // Prints the color code and position, adding "@" and the tracker id only when one is
            // set.
            return $"{ColorCode}: {Position}" + (TrackerId == NoTrackerId ? "" : $"@{TrackerId}");
        }

        /// <summary>
        /// Applies the full affine matrix with MultiplyPoint and keeps color and tracker id, so
        /// inserted copies of object points still carry TrackerId 1 for the gizmo highlighting.
        /// </summary>
        public static ColorPoint operator *(Matrix4x4 t, ColorPoint c)
        {
            return new ColorPoint
            {
                TrackerId = c.TrackerId,
                ColorCode = c.ColorCode,
                Position = t.MultiplyPoint(c.Position)
            };
        }

        /// <summary>
        /// Vector arithmetic is defined only within one color, and the results of these operators
        /// carry no tracker id.
        /// </summary>
        public static ColorPoint operator +(ColorPoint a, ColorPoint b)
        {
            if (a.ColorCode != b.ColorCode)
                throw new ArgumentException("Color code does not match");

            return new ColorPoint
            {
                ColorCode = a.ColorCode,
                Position = a.Position + b.Position
            };
        }

        public static ColorPoint operator -(ColorPoint a, ColorPoint b)
        {
            if (a.ColorCode != b.ColorCode)
                throw new ArgumentException("Color code does not match");

            return new ColorPoint
            {
                ColorCode = a.ColorCode,
                Position = a.Position - b.Position
            };
        }

        public static ColorPoint operator *(ColorPoint a, float scalar)
        {
            return new ColorPoint
            {
                ColorCode = a.ColorCode,
                Position = a.Position * scalar
            };
        }

        public static ColorPoint operator *(float scalar, ColorPoint a)
        {
            return new ColorPoint
            {
                ColorCode = a.ColorCode,
                Position = a.Position * scalar
            };
        }
    }

    /// <summary>
    /// Immutable description of a rigid object, computed once: a copy of the points, per-color
    /// lists, centroid, bounding radius and every unordered triplet of points, used as seeds for
    /// matching.
    /// </summary>
    public class TrackedObject
    {
        public readonly string Name;
        public readonly int PointCount;
        public readonly ColorPoint[] Points;
        public readonly ColorPoint[][] PointsByColor;
        public readonly int[] Colors;
        public readonly Vector3 Centroid;
        public readonly float Radius;
        public readonly ColorPoint[][] Triplets;

        public TrackedObject(string name, ColorPoint[] points, int maxColorCode)
        {
            // Copies the array so later changes to the caller's array don't reach Points; the
            // ColorPoint objects themselves are shared.
            Points = points.ToArray();
            PointCount = points.Length;
            Colors = points.Select(p => p.ColorCode).Distinct().ToArray();
            // Only color codes 0 to maxColorCode - 1 get a slot; points with larger codes are
            // missing from PointsByColor but still appear in Points and Colors.
            PointsByColor = new ColorPoint[maxColorCode][];
            for (var i = 0; i < maxColorCode; i++)
                PointsByColor[i] = Points.Where(p => p.ColorCode == i).ToArray();
            Centroid = Vector3.zero;
            for (var i = 0; i < points.Length; i++)
                Centroid += points[i].Position;
            // An empty point array makes this a division by zero and gives NaN components.
            Centroid /= points.Length;
            Radius = 0;
            // Radius is the largest distance from the centroid. For the six test points the
            // centroid is (0, 0.05, 0.033), and the farthest points, such as (0.1, 0, 0), give
            // about 0.117.
            for (var i = 0; i < points.Length; i++)
                Radius = Mathf.Max(Radius, (points[i].Position - Centroid).magnitude);
            Triplets = GetDistinctTriplets().ToArray();
        }

        /// <summary>
        /// Yields each combination i &lt; j &lt; k once, in index order, so n points give
        /// n(n-1)(n-2)/6 triplets: 20 for six points and none for fewer than three.
        /// </summary>
        private IEnumerable<ColorPoint[]> GetDistinctTriplets()
        {
            for (var i = 0; i < PointCount; i++)
            for (var j = i + 1; j < PointCount; j++)
            for (var k = j + 1; k < PointCount; k++)
                yield return new[] { Points[i], Points[j], Points[k] };
        }
    }

    /// <summary>
    /// One candidate pose: the transform from object space into marker space, the marker matched to
    /// each object point (null where none was found), and their mean residual.
    /// </summary>
    public class ObjectTransform
    {
        public TrackedObject TrackedObject;
        public ColorPoint[] Match;
        public Matrix4x4 Transform;
        public float Error;

        public ObjectTransform(TrackedObject obj, ColorPoint[] match, Matrix4x4 transform, float error)
        {
            TrackedObject = obj;
            Match = match;
            Transform = transform;
            // Error is computed from Match and Transform, so both must be assigned before this
            // call.
            Error = CalcError();
        }

        /// <summary>
        /// Mean distance between each matched marker and the transformed object point at the same
        /// index, which requires Match to be aligned with TrackedObject.Points. Unmatched entries
        /// are skipped; if none matched, count stays 0 and the result is NaN. Residuals of 0.002
        /// and 0.004 give 0.003.
        /// </summary>
        private float CalcError()
        {
            var avgError = 0f;
            var count = 0;
            for (var i = 0; i < TrackedObject.PointCount; i++)
            {
                if (Match[i] == null) continue;

                count++;
                // Subtraction throws on differing colors, but FindNearestNeighbor only returns
                // points of the query's color.
                avgError += (Match[i] - Transform * TrackedObject.Points[i]).magnitude;
            }

            avgError /= count;
            return avgError;
        }

        public static Vector3 GetCentroid(ColorPoint[] p)
        {
            var centroid = Vector3.zero;
            for (var i = 0; i < p.Length; i++)
                centroid += p[i].Position;
            centroid /= p.Length;
            return centroid;
        }

        /// <summary>
        /// Builds an orthonormal frame from a triplet. The origin is p[0] and the x axis points
        /// toward p[1]. The y axis is perpendicular to the triangle's plane, and z is re-derived as
        /// x × y so it lies in the plane at right angles to x. Collinear points give a zero cross
        /// product and no usable frame.
        /// </summary>
        private static Matrix4x4 GetTransform(ColorPoint[] p)
        {
            var xAxis = (p[1].Position - p[0].Position).normalized;
            var zAxis = (p[2].Position - p[0].Position).normalized;
            var yAxis = Vector3.Cross(zAxis, xAxis).normalized;
            zAxis = Vector3.Cross(xAxis, yAxis);
            var orientation = Matrix4x4.identity;
            orientation.SetColumn(0, xAxis);
            orientation.SetColumn(1, yAxis);
            orientation.SetColumn(2, zAxis);
            // Only the rotation is taken and the scale is one, so the frame stays rigid whatever
            // the triplet's size.
            return Matrix4x4.TRS(p[0].Position, orientation.rotation, Vector3.one);
        }

        /// <summary>
        /// Because each frame's x axis follows the first edge, the result sends src[0] onto dst[0]
        /// and the direction src[0]→src[1] onto dst[0]→dst[1]. For congruent triangles the third
        /// points coincide too; any difference in shape shows up as residual error.
        /// </summary>
        public static Matrix4x4 GetTransform(ColorPoint[] src, ColorPoint[] dst)
        {
            var src_t = GetTransform(src);
            // Compose the frame built on dst with the inverse of the frame built on src. Match
            // applies the result to object points and compares them against the marker triplet.
            return GetTransform(dst) * src_t.inverse;
        }
    }

    /// <summary>
    /// Thresholds in world units. DistanceThreshold limits the edge-length mismatch when pairing
    /// triplets, ErrorThreshold limits the mean triplet residual, and EnreachedErrorThreshold is
    /// the pairing radius for all object points.
    /// </summary>
    [Serializable]
    public class Settings
    {
        public float DistanceThreshold = 0.01f;
        public float ErrorThreshold;
        /// <summary>
        /// At its default of zero no marker passes FindNearestNeighbor's strict less-than test.
        /// </summary>
        public float EnreachedErrorThreshold;
    }

    /// <summary>
    /// Uniform bucket grid over the markers' bounding box. Each occupied cell stores per-color
    /// lists, and a second map stores, for each occupied cell, the union of its own points and
    /// those of its 26 neighbors.
    /// </summary>
    public class Grid
    {
        private readonly Vector3 _toCellIndex;
        public readonly Vector3 Min;
        public readonly Vector3 Max;
        public readonly Vector3Int CellCount;
        public readonly int MaxColorCode;
        public readonly Vector3 Size;
        public readonly Vector3 CellSize;

        /// <summary>
        /// Only cells holding at least one marker appear as keys. Each array is indexed by color
        /// code and holds null for colors absent from the cell.
        /// </summary>
        public readonly Dictionary<Vector3Int, List<ColorPoint>[]> PointsByCellIndex =
            new Dictionary<Vector3Int, List<ColorPoint>[]>();

        public readonly Dictionary<Vector3Int, List<ColorPoint>[]> NeighborPointsByCellIndex =
            new Dictionary<Vector3Int, List<ColorPoint>[]>();

        public Grid(List<ColorPoint[]> markersByColor, float cellSize, int maxColorCode)
        {
            Min = float.MaxValue * Vector3.one;
            Max = float.MinValue * Vector3.one;
            MaxColorCode = maxColorCode;
            for (var c = 0; c < markersByColor.Count; c++)
            for (var i = 0; i < markersByColor[c].Length; i++)
            {
                Min = Vector3.Min(Min, markersByColor[c][i].Position);
                Max = Vector3.Max(Max, markersByColor[c][i].Position);
            }

            Size = Max - Min;
            // Counts round down, so real cells are at least cellSize wide. With an extent of 10
            // and a cellSize of 0.245 there are 40 cells of 0.25 each, and _toCellIndex is 4. A
            // point on Max then maps to index 40, one past the last cell, and the dictionary
            // stores it like any other.
            CellCount = Vector3Int.FloorToInt(Size / cellSize);
            _toCellIndex = new Vector3(CellCount.x / Size.x, CellCount.y / Size.y, CellCount.z / Size.z);
            CellSize = new Vector3(Size.x / CellCount.x, Size.y / CellCount.y, Size.z / CellCount.z);

            for (var c = 0; c < markersByColor.Count; c++)
            for (var i = 0; i < markersByColor[c].Length; i++)
                Add(markersByColor[c][i]);

            // Neighborhoods need every cell filled, so they are built only after all Add calls.
            foreach (var index in PointsByCellIndex.Keys)
            {
                var neighbors = GetCellNeighbors(index);
                NeighborPointsByCellIndex.Add(index, neighbors);
            }
        }

        /// <summary>
        /// Scales the offset from Min into cell units and rounds down; points below Min would get
        /// negative indices.
        /// </summary>
        public Vector3Int GetIndex(ColorPoint p)
        {
            return Vector3Int.FloorToInt(Vector3.Scale(p.Position - Min, _toCellIndex));
        }

        private void Add(ColorPoint p)
        {
            var index = GetIndex(p);
            if (!PointsByCellIndex.TryGetValue(index, out var pointsByColor))
                PointsByCellIndex[index] = pointsByColor = new List<ColorPoint>[MaxColorCode];
            pointsByColor[p.ColorCode] ??= new List<ColorPoint>();
            pointsByColor[p.ColorCode].Add(p);
        }

        /// <summary>
        /// Each neighbor's lists are copied or appended into fresh lists, so a neighborhood never
        /// aliases a cell's own list.
        /// </summary>
        private List<ColorPoint>[] GetCellNeighbors(Vector3Int index)
        {
            var pointsByColor = new List<ColorPoint>[MaxColorCode];
            const int min = -1;
            const int max = 1;
            for (var i = min; i <= max; i++)
            for (var j = min; j <= max; j++)
            for (var k = min; k <= max; k++)
            {
                var offset = new Vector3Int(i, j, k);
                if (!PointsByCellIndex.TryGetValue(index + offset, out var cell))
                    continue;
                for (var c = 0; c < MaxColorCode; c++)
                {
                    if (cell[c] == null) continue;
                    if (pointsByColor[c] == null)
                        pointsByColor[c] = new List<ColorPoint>(cell[c]);
                    else
                        pointsByColor[c].AddRange(cell[c]);
                }
            }

            return pointsByColor;
        }

        /// <summary>
        /// Lazily yields marker triplets whose colors follow source's order and whose three
        /// pairwise distances each differ from source's by at most distThreshold. Neighborhoods
        /// overlap, so a triplet held by several of them is yielded once per neighborhood.
        /// </summary>
        public IEnumerable<ColorPoint[]> GetTriplets(ColorPoint[] source, float distThreshold)
        {
            var dist01 = (source[0].Position - source[1].Position).magnitude;
            var dist02 = (source[0].Position - source[2].Position).magnitude;
            var dist12 = (source[1].Position - source[2].Position).magnitude;
            var c0 = source[0].ColorCode;
            var c1 = source[1].ColorCode;
            var c2 = source[2].ColorCode;
            foreach (var cell in NeighborPointsByCellIndex.Values)
            {
                // A neighborhood missing any of the three colors cannot hold a match.
                if (cell[c0] == null || cell[c1] == null || cell[c2] == null)
                    continue;
                for (var i = 0; i < cell[c0].Count; i++)
                {
                    var p0 = cell[c0][i];
                    for (var j = 0; j < cell[c1].Count; j++)
                    {
                        var p1 = cell[c1][j];
                        // When two colors are equal, both loops walk the same list, so equal
                        // indices would be the same marker used twice.
                        if (c0 == c1 && i == j)
                            continue;
                        // Testing the first edge before the third loop prunes most candidates
                        // early.
                        if (Mathf.Abs((p1.Position - p0.Position).magnitude - dist01) > distThreshold)
                            continue;
                        for (var k = 0; k < cell[c2].Count; k++)
                        {
                            var p2 = cell[c2][k];
                            if (c0 == c2 && i == k)
                                continue;
                            if (c1 == c2 && j == k)
                                continue;
                            if (Mathf.Abs((p2.Position - p0.Position).magnitude - dist02) > distThreshold)
                                continue;
                            if (Mathf.Abs((p2.Position - p1.Position).magnitude - dist12) > distThreshold)
                                continue;
                            yield return new[] { p0, p1, p2 };
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first same-color point, in list order, that lies within threshold; this is
        /// not necessarily the closest, and null means none. Only occupied cells have
        /// neighborhoods, so a point whose own cell holds no marker gets null even if a marker sits
        /// just across a cell border.
        /// </summary>
        public ColorPoint FindNearestNeighbor(ColorPoint point, float threshold)
        {
            ColorPoint nearest = null;
            var index = GetIndex(point);
            if (NeighborPointsByCellIndex.TryGetValue(index, out var cell))
                nearest = cell[point.ColorCode]?.FirstOrDefault(p => (p - point).magnitude < threshold);

            return nearest;
        }

        /// <summary>
        /// The result is index-aligned with points, with null where nothing was found; CalcError
        /// relies on this alignment.
        /// </summary>
        public ColorPoint[] FindNearestNeighbors(ColorPoint[] points, float threshold)
        {
            var nn = new ColorPoint[points.Length];
            for (var i = 0; i < points.Length; i++)
                nn[i] = FindNearestNeighbor(points[i], threshold);
            return nn;
        }
    }

    private string _msg;
    /// <summary>
    /// Smoothed Match time in milliseconds. -1 means there is no sample yet, so the next sample is
    /// taken as is.
    /// </summary>
    private float _totalMS = -1;
    /// <summary>
    /// Grid from the last Match call, read by OnDrawGizmos.
    /// </summary>
    private Grid _grid;
    /// <summary>
    /// Marker arrays indexed by color code.
    /// </summary>
    private List<ColorPoint[]> _markers;
    private TrackedObject[] _objects;
    private Matrix4x4[] _transforms;
    /// <summary>
    /// Color codes run from 0 to ColorCount - 1, and SphereColors needs one entry per color.
    /// </summary>
    public int ColorCount = 6;
    public int MarkerCount = 100;
    public Vector3 Size = new(10, 3, 10);
    public Transform[] TestTransforms;
    public bool DrawGridGizmo = true;
    public bool DrawPointSpheres = true;
    public Color[] SphereColors = { Color.red, Color.blue, Color.green, Color.cyan, Color.yellow, Color.magenta };
    [Range(0.001f, 0.2f)] public float SphereRadius = 0.05f;
    public Settings settings;

    /// <summary>
    /// Builds a fresh grid for this object and hands it back through markerGrid so the caller can
    /// keep it.
    /// </summary>
    public ObjectTransform[] Match(Settings settings, TrackedObject obj, List<ColorPoint[]> markersByColor,
        out Grid markerGrid)
    {
        // Any two object points are at most 2 × Radius apart, so with cells 2.1 × Radius wide a
        // placed copy lies within one cell of any of its points, and that point's neighborhood
        // holds the whole triplet. The test object's radius of about 0.117 gives cells of about
        // 0.245.
        markerGrid = new Grid(markersByColor, obj.Radius * 2.1f, ColorCount);

        var results = new List<ObjectTransform>();
        var tri0 = obj.Triplets;
        foreach (var t0 in tri0)
        {
            var tri1 = markerGrid.GetTriplets(t0, settings.DistanceThreshold);
            foreach (var t1 in tri1)
            {
                var trans = ObjectTransform.GetTransform(t0, t1);
                // Mean distance between the transformed object triplet and the marker triplet;
                // residuals of 0, 0.003 and 0.006 give 0.003.
                var triError = t0.Select(p => trans * p).ToArray().Zip(t1, (a, b) => (a - b).magnitude).Average();
                if (triError > settings.ErrorThreshold) continue;
                var points = obj.Points.Select(p => trans * p).ToArray();
                // Every object point, including the three in the triplet, is paired again, with
                // null where no marker lies within EnreachedErrorThreshold.
                var match = markerGrid.FindNearestNeighbors(points, settings.EnreachedErrorThreshold);
                results.Add(new ObjectTransform(obj, match, trans, triError));
            }
        }

        return results.ToArray();
    }

    /// <summary>
    /// Returns one array per color, each holding round(markerCount / maxColorCode) markers: 100
    /// markers over 6 colors give 17 each, 102 in all.
    /// </summary>
    private List<ColorPoint[]> GenerateRandomMarkers(int maxColorCode, int markerCount, Vector3 bounds)
    {
        var colorMarkers = new List<ColorPoint[]>(maxColorCode);
        var markersByColor = Mathf.RoundToInt((float)markerCount / maxColorCode);
        // A fixed seed makes every call produce the same markers, and since GetRandomObjects draws
        // next, the object's colors repeat as well.
        Random.InitState(0);
        for (var c = 0; c < maxColorCode; c++)
        {
            var md = new ColorPoint[markersByColor];
            // x and z are centered on zero across the bounds; y runs from 0 up to bounds.y.
            for (var i = 0; i < markersByColor; i++)
                md[i] = new ColorPoint
                {
                    ColorCode = c,
                    Position = new Vector3(
                        Random.Range(-bounds.x / 2, bounds.x / 2),
                        Random.Range(0f, bounds.y),
                        Random.Range(-bounds.z / 2, bounds.z / 2)
                    )
                };

            colorMarkers.Add(md);
        }

        return colorMarkers;
    }

    /// <summary>
    /// Six fixed points whose colors are drawn from 0 to ColorCount - 1, since integer Random.Range
    /// excludes its upper bound; colors may repeat. TrackerId 1 lets the gizmo spot cells that hold
    /// inserted copies.
    /// </summary>
    private TrackedObject[] GetRandomObjects()
    {
        var obj = new TrackedObject("test", new[]
            {
                new ColorPoint
                {
                    ColorCode = Random.Range(0, ColorCount),
                    Position = new Vector3(0, 0, .1f),
                    TrackerId = 1
                },
                new ColorPoint
                {
                    ColorCode = Random.Range(0, ColorCount),
                    Position = new Vector3(.1f, 0, 0),
                    TrackerId = 1
                },
                new ColorPoint
                {
                    ColorCode = Random.Range(0, ColorCount),
                    Position = new Vector3(-.1f, 0, 0),
                    TrackerId = 1
                },
                new ColorPoint
                {
                    ColorCode = Random.Range(0, ColorCount),
                    Position = new Vector3(0, .1f, .1f),
                    TrackerId = 1
                },
                new ColorPoint
                {
                    ColorCode = Random.Range(0, ColorCount),
                    Position = new Vector3(.1f, .1f, 0),
                    TrackerId = 1
                },
                new ColorPoint
                {
                    ColorCode = Random.Range(0, ColorCount),
                    Position = new Vector3(-.1f, .1f, 0),
                    TrackerId = 1
                }
            }, ColorCount
        );
        return new[] { obj };
    }

    /// <summary>
    /// One world-space placement of the object per test transform.
    /// </summary>
    private Matrix4x4[] GetRandomTransform()
    {
        return TestTransforms.Select(t => t.localToWorldMatrix).ToArray();
    }

    /// <summary>
    /// With ExecuteInEditMode this also runs in the editor. Markers and object are rebuilt from the
    /// same seed on each call, then each pose adds a transformed copy of every object point to the
    /// marker array of its color.
    /// </summary>
    private void Update()
    {
        _markers = GenerateRandomMarkers(ColorCount, MarkerCount, Size);
        _objects = GetRandomObjects();
        _transforms = GetRandomTransform();
        foreach (var target in _transforms)
            foreach (var obj in _objects)
                foreach (var p in obj.Points)
                    _markers[p.ColorCode] = _markers[p.ColorCode].Concat(new[] { target * p }).ToArray();
        // Only matching is timed, not marker generation.
        var sw0 = Stopwatch.StartNew();
        // With several objects, _grid ends up holding the last object's grid.
        foreach (var obj in _objects)
        foreach (var match in Match(settings, obj, _markers, out _grid))
            Debug.Log(match.Error);
        sw0.Stop();
        var totalMS = (float)sw0.Elapsed.TotalMilliseconds;
        // Exponential smoothing with weight 0.01: an average of 10 ms and a new sample of 20 ms
        // give 10.1 ms.
        _totalMS = _totalMS < 0 ? totalMS : Mathf.Lerp(_totalMS, totalMS, 0.01f);
        Debug.Log(_msg = $"Match took: {_totalMS:N1} ms");
    }

    private void OnEnable()
    {
        // Resets the average so the first sample after enabling is used as is.
        _totalMS = -1;
    }

    private void OnDrawGizmos()
    {
        // Nothing is drawn until Update has run Match at least once.
        if (_grid == null)
            return;

        Gizmos.color = Color.blue;
        if (DrawGridGizmo)
            foreach (var (key, value) in _grid.PointsByCellIndex)
            {
                // Cell center is Min plus index times CellSize plus half a cell: cell (2,0,1) with
                // a CellSize of 0.25 lies at Min + (0.625, 0.125, 0.375).
                var pos = _grid.Min + Vector3.Scale(key, _grid.CellSize) + _grid.CellSize / 2;
                // Cells holding an inserted object point (TrackerId 1) are drawn red.
                Gizmos.color = value.Any(cell => cell != null && cell.Any(p => p.TrackerId == 1))
                    ? Color.red
                    : Color.blue;
                Gizmos.DrawWireCube(pos, _grid.CellSize);
            }

        // Outlines the markers' bounding box.
        Gizmos.DrawWireCube(0.5f * (_grid.Max + _grid.Min), _grid.Max - _grid.Min);
        if (!DrawPointSpheres) return;
        for (var c = 0; c < _markers.Count; c++)
        {
            // Indexed by color, so SphereColors needs at least as many entries as _markers.
            Gizmos.color = SphereColors[c];
            foreach (var p in _markers[c])
                Gizmos.DrawSphere(p.Position, SphereRadius);
        }
    }

    private void OnGUI()
    {
        GUILayout.Label(_msg);
    }
}
