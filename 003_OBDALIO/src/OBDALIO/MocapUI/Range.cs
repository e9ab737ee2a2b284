using System.Runtime.CompilerServices;
using UnityEngine;

namespace OBDALIO.MocapUI
{
    /// <summary>
    /// A serializable float interval. Min is not forced to be below Max, so Length can be negative.
    /// </summary>
    [System.Serializable]
    public struct Range
    {
        /// <summary>
        /// Minimum value.
        /// </summary>
        public float Min;

        /// <summary>
        /// Maximum value.
        /// </summary>
        public float Max;

        /// <summary>
        /// Length of the range (`Max - Min`).
        /// </summary>
        public float Length => Max - Min;

        /// <summary>
        /// Returns the middle value of the range.
        /// </summary>
        public float Mid => (Max + Min) / 2f;

        /// <summary>
        /// Constructs a new Range with a given minimum and maximum value.
        /// </summary>
        /// <param name="min">Minimum value</param>
        /// <param name="max">Maximum value</param>
        public Range(float min, float max)
        {
            Min = min;
            Max = max;
        }

        /// <summary>
        /// Returns a nicely formatted string for the current range value.
        /// </summary>
        /// <returns>String representation of the range.</returns>
        public override string ToString()
        {
            return string.Format("[{0}, {1}]", Min, Max);
        }

        /// <summary>
        /// Returns a nicely formatted string for the current range value.
        /// </summary>
        /// <param name="format">Numeric format using in Min and Max values.</param>
        /// <returns>String representation of the Range.</returns>
        public string ToString(string format)
        {
            return "[" + Min.ToString(format) + ", " + Max.ToString(format) + "]";
        }

        /// <summary>
        /// Attempts to parse a string value into a `Range` value of format `[min, max]`.
        /// </summary>
        /// <param name="s">String to parse.</param>
        /// <param name="value">Range value. If successful, this will contain the parsed value.</param>
        /// <returns>`True` if the string was successfully parsed, `false` otherwise.</returns>
        /// <example>
        /// <code>
        /// Range x;
        /// if (Range.TryParse("[0.15, 0.85]", out x))
        /// {
        /// // Successfully parsed our range. In this example,
        /// // `x` will contain the parsed range.
        /// }
        /// else
        /// {
        /// // Unable to parse our range.
        /// }
        /// </code>
        /// </example>
        public static bool TryParse(string s, out Range value)
        {
            value = default(Range);

            // The shortest valid text has five characters, "[a,b]". Null and shorter strings fail.
            if (string.IsNullOrEmpty(s) || s.Length < 5)
            {
                return false;
            }

            if (s[0] != '[' || s[s.Length - 1] != ']')
            {
                return false;
            }

            // The text is split on commas inside the brackets. Exactly two parts are required, so
            // a number written with a decimal comma makes parsing fail.
            string[] nums = s.Substring(1, s.Length - 2).Split(',');

            if (nums.Length != 2)
            {
                return false;
            }

            // The numbers are parsed with the current culture's number format. On any failure,
            // value stays at the default, which is 0 to 0.
            if (float.TryParse(nums[0].Trim(), out var min) && float.TryParse(nums[1].Trim(), out var max))
            {
                value = new Range(min, max);
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Both ends are included in the test.
        /// </summary>
        public bool Contains(float value) => value >= Min && value <= Max;

        public Range Clamp01() => new Range(Mathf.Clamp01(Min), Mathf.Clamp01(Max));

        public Range Clamp(float min, float max) => new Range(Mathf.Clamp(Min, min, max), Mathf.Clamp(Max, min, max));

        public Range Union(Range other) => Union(this, other);

        /// <summary>
        /// Returns the smallest range that covers both a and b, even if they do not overlap. For
        /// example, [0, 1] and [3, 4] give [0, 4].
        /// </summary>
        public Range Union(Range a, Range b) => new Range(Mathf.Min(a.Min, b.Min), Mathf.Max(a.Max, b.Max));

        public  Range Round(int digits = 0) => Round(this, digits);

        /// <summary>
        /// System.Math.Round rounds midpoints to the nearest even value by default. For example,
        /// 2.5 rounds to 2.
        /// </summary>
        public static Range Round(Range value, int digits = 0) => new Range((float) System.Math.Round(value.Min, digits), (float) System.Math.Round(value.Max, digits));

        public float Lerp(float t) => Mathf.Lerp(Min, Max, t);

        public float Lerp(double t) => Lerp((float)t);

        /// <summary>
        /// Overload for Equality operator. Compares two ranges for exact equality.
        /// </summary>
        /// <param name="a">First range to compare.</param>
        /// <param name="b">Second range to compare.</param>
        /// <returns> `True` if the ranges are equal, `false` otherwise.</returns>
        public static bool operator ==(Range a, Range b) => Equals(a, b);

        /// <summary>
        /// Overload for Inequality operator. Compares two ranges for exact equality.
        /// Equivalent to `!(a == b)`.
        /// </summary>
        /// <param name="a">First range to compare.</param>
        /// <param name="b">Second range to compare.</param>
        /// <returns> `True` if the ranges are different, `false` otherwise.</returns>
        public static bool operator !=(Range a, Range b) => !Equals(a, b);

        public override bool Equals(object obj) => obj is Range other && Equals(other, this);

        /// <summary>
        /// XOR of the two hashes, so [a, b] and [b, a] get the same hash code.
        /// </summary>
        public override int GetHashCode() => Min.GetHashCode() ^ Max.GetHashCode();

        /// <summary>
        /// Exact float comparison, with no tolerance.
        /// </summary>
        static bool Equals(Range a, Range b) => a.Min == b.Min && a.Max == b.Max;

        public static Range operator *(Range a, float scalar) => new Range(a.Min * scalar, a.Max * scalar);

        public static Range operator /(Range a, float scalar) => new Range(a.Min / scalar, a.Max / scalar);
    }
}
