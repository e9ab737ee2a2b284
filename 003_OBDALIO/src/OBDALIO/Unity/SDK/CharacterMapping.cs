using System;

namespace OBDALIO.Unity.SDK
{
    /// <summary>
    /// The character shown for an identified entity, by its id or its display name.
    /// </summary>
    [Serializable]
    public class CharacterMapping
    {
        public string Name;
        public AR51Character CharacterPrefab;
    }

    public static class CharacterMappingHelper
    {
        /// <summary>
        /// Sets character to the prefab of the last mapping named key and returns true; leaves it
        /// as it is and returns false when no mapping has that name. A blank key matches nothing.
        /// </summary>
        public static bool TryFind(CharacterMapping[] mappings, string key, ref AR51Character character)
        {
            if (mappings == null || string.IsNullOrEmpty(key))
            {
                return false;
            }
            for (int i = mappings.Length - 1; i >= 0; i--)
            {
                if (mappings[i] != null && mappings[i].Name == key)
                {
                    character = mappings[i].CharacterPrefab;
                    return true;
                }
            }
            return false;
        }
    }
}
