using System.Collections;
using System.Collections.Generic;

namespace OBDALIO.Unity.SDK
{
    /// <summary>
    /// Pairs in which each first and each second value occurs once; enumerates the pairs in the
    /// order they were added.
    /// </summary>
    public class BiDictionary<TFirst, TSecond> : IEnumerable<KeyValuePair<TFirst, TSecond>>
    {
        private readonly Dictionary<TFirst, TSecond> _secondByFirst = new Dictionary<TFirst, TSecond>();
        private readonly Dictionary<TSecond, TFirst> _firstBySecond = new Dictionary<TSecond, TFirst>();
        private readonly List<KeyValuePair<TFirst, TSecond>> _pairs = new List<KeyValuePair<TFirst, TSecond>>();

        /// <summary>
        /// Throws ArgumentException when either value is already paired.
        /// </summary>
        public void Add(TFirst first, TSecond second)
        {
            if (_secondByFirst.ContainsKey(first) || _firstBySecond.ContainsKey(second))
            {
                throw new System.ArgumentException($"{first} or {second} is already paired.");
            }
            _secondByFirst.Add(first, second);
            _firstBySecond.Add(second, first);
            _pairs.Add(new KeyValuePair<TFirst, TSecond>(first, second));
        }

        public IEnumerator<KeyValuePair<TFirst, TSecond>> GetEnumerator()
        {
            return _pairs.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
