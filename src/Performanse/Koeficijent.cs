/*
 * Stores a coefficient under a short index and clamps every assigned value into -1000000..1000000.
 * ToString prints it as K plus the index, or a dash when the index is not positive.
 */
using System;
using System.Collections.Generic;

namespace SolviTec.Performanse
{
    [Serializable]
    public class Koeficijent
    {
        public short index { get; set; }
        decimal _value;
        public decimal value
        {
            get { return _value; }
            set { _value = CheckAndCorrect(index, value); }
        }

        public override string ToString()
        {
            return (index > 0) ? "K" + index.ToString() : "-";
        }

        private decimal CheckAndCorrect(short index, decimal val)
        {
            // Example: 2500000 is stored as 1000000.
            if (val < -1000000)
                val = -1000000;
            else
                    if (val > 1000000)
                        val = 1000000;

            return val;
        }

        private static HashSet<short> pIndices = new HashSet<short>() { 1, 2, 3, 4, 11, 12, 13, 14 };

    }
}
