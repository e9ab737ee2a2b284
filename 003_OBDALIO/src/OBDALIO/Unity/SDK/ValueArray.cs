namespace OBDALIO.Unity.SDK
{
    /// <summary>
    /// An array of values that may be replaced as a whole.
    /// </summary>
    public class ValueArray<T>
    {
        public ValueArray(T[] value)
        {
            Value = value ?? new T[0];
        }

        public T[] Value { get; }

        public int Length => Value.Length;
    }
}
