using System;
using System.Collections.Generic;

namespace OBDALIO.Unity.SDK
{
    /// <summary>
    /// Finds order statistics by quickselect, in linear time on average, without sorting.
    /// </summary>
    public class QuickSelectFinder<T>
    {
        private readonly Comparison<T> _comparison;

        public QuickSelectFinder(Comparison<T> comparison)
        {
            _comparison = comparison ?? throw new ArgumentNullException(nameof(comparison));
        }

        /// <summary>
        /// The middle item by the comparison; of an even count the lower of the two middle ones.
        /// The list is left as it is.
        /// </summary>
        public T FindMedian(List<T> items)
        {
            if (items == null || items.Count == 0)
            {
                throw new InvalidOperationException("There is no median of no items.");
            }
            var values = items.ToArray();
            var k = (values.Length - 1) / 2;
            int left = 0, right = values.Length - 1;
            while (left < right)
            {
                var pivot = values[(left + right) / 2];
                int i = left, j = right;
                while (i <= j)
                {
                    while (_comparison(values[i], pivot) < 0) i++;
                    while (_comparison(values[j], pivot) > 0) j--;
                    if (i <= j)
                    {
                        (values[i], values[j]) = (values[j], values[i]);
                        i++;
                        j--;
                    }
                }
                if (k <= j)
                {
                    right = j;
                }
                else if (k >= i)
                {
                    left = i;
                }
                else
                {
                    break;
                }
            }
            return values[k];
        }
    }
}
