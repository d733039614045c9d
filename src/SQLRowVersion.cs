/*
 * Wraps an eight-byte row version together with its numeric value, so that versions can be
 * compared with the usual operators and sorted through IComparable. The byte array is kept as
 * given, and the number is derived each time bytes are assigned. Implicit conversions let byte[]
 * properties and instances stand in for each other, with null mapping to null.
 */
using System;
using System.Linq;

namespace SolviTec
{
    public class SQLRowVersion : IComparable
    {
        private byte[] _timestamp;
        private UInt64? _value;

        public byte[] bytevalue
        {
            get
            {
                return _timestamp;
            }
            // Null or empty input gives a null value, and any length other than eight throws. The
            // bytes are reversed before BitConverter, so on little-endian hardware the first byte
            // is the most significant: {0,0,0,0,0,0,1,0} becomes 256.
            set
            {
                if (value != null && value.Length > 0)
                {
                    if (value.Length != 8)
                        throw new ArgumentException("Timestamp mora biti dug 8 bajta.");

                    _value = BitConverter.ToUInt64(value.Reverse().ToArray(), 0);
                }
                else
                    _value = null;

                _timestamp = value;
            }
        }

        public UInt64? value
        {
            get { return _value; }
        }

        public SQLRowVersion(byte[] timestamp)
        {
            bytevalue = timestamp;
        }

        #region implicit operators

        public static implicit operator SQLRowVersion(byte[] timestamp)
        {
            if (timestamp != null)
                return new SQLRowVersion(timestamp);
            else
                return null;
        }

        public static implicit operator byte[](SQLRowVersion timestamp)
        {
            if (timestamp != null)
                return timestamp.bytevalue;
            else
                return null;
        }

        #endregion

        #region comparison-related operators and interface support

        #region numerical comparison operators

        /// <summary>
        /// A null reference sorts before every instance. When either instance holds a null value,
        /// the lifted comparison yields false.
        /// </summary>
        public static Boolean operator <(SQLRowVersion x, SQLRowVersion y)
        {
            if (x == null && y == null)
                return false;

            if (x == null)
                return true;

            if (y == null)
                return false;

            return x.value < y.value;
        }

        public static Boolean operator >(SQLRowVersion x, SQLRowVersion y)
        {
            if (x == null && y == null)
                return false;

            if (x == null)
                return false;

            if (y == null)
                return true;

            return x.value > y.value;
        }

        /// <summary>
        /// These combine the strict operators with ==, so two null references count as equal.
        /// </summary>
        public static Boolean operator >=(SQLRowVersion x, SQLRowVersion y)
        {
            return x > y || x == y;
        }

        public static Boolean operator <=(SQLRowVersion x, SQLRowVersion y)
        {
            return x < y || x == y;
        }

        #endregion
        #region equality operators

        /// <summary>
        /// The Object casts compare references, which avoids calling back into this operator. Two
        /// instances are equal when their values match, including when both values are null.
        /// </summary>
        public static Boolean operator ==(SQLRowVersion x, SQLRowVersion y)
        {
            if (((Object)x) == null && ((Object)y) == null)
                return true;

            if (((Object)x) != null && ((Object)y) != null)
                return x.value == y.value;
            else
                return false;
        }

        public static Boolean operator !=(SQLRowVersion x, SQLRowVersion y)
        {
            return !(x == y);
        }

        #endregion
        #region IComparable Members

        /// <summary>
        /// A null argument sorts this instance after it (returns 1). An argument that is not a
        /// SQLRowVersion throws InvalidCastException at the cast.
        /// </summary>
        Int32 IComparable.CompareTo(Object obj)
        {
            Int32 returnValue = 0;

            if (obj != null)
            {
                SQLRowVersion compare = (SQLRowVersion)obj;
                if (this < compare)
                    returnValue = -1;
                else if (this > compare)
                    returnValue = 1;
                else
                    returnValue = 0;
            }
            else
                returnValue = 1;

            return returnValue;
        }

        #endregion

        #endregion

    }
}
