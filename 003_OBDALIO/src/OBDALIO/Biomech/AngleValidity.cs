using System;
using UnityEngine;

namespace OBDALIO.Biomech
{
    /// <summary>
    /// Undef sets Undefined, Ok does not, so code that reads these flags should not take Undefined
    /// as simply not Valid.
    /// </summary>
    [Serializable]
    public struct AngleValidity
    {
        public bool Valid;        // данные есть и корректны
        public bool Undefined;    // по маппингу/данным не определено
        public bool LowConfidence;// данные есть, но неполные (допущения/проекции)

        public static AngleValidity Ok => new AngleValidity { Valid = true };
        public static AngleValidity Undef => new AngleValidity { Valid = false, Undefined = true };
    }
}
