using System;
using System.Text;
using System.Data.SqlTypes;

namespace SpmEngine
{
    /// <summary>
    /// Поддержка сравнения для байтового массива, а также методов для поддержки использования значений как CollectionBase value.
    /// </summary>
    public class ByteSaver : IComparable
    {
        byte[] _Bytes;


        /// <summary>
        /// Pass the byte array to the class for comparison.
        /// </summary>
        /// <param name="bytes">Source array.</param>
        public ByteSaver(byte[] bytes)
        {
            _Bytes = bytes;
        }

        /// <summary>
        /// Comparison uses SqlBinary ordering. Any argument that is neither a ByteSaver nor a byte
        /// array compares as equal, and returns 0.
        /// </summary>
        public int CompareTo(object obj)
        {
            byte[] other;
            if (obj is ByteSaver)
            {
                other = ((ByteSaver)obj)._Bytes;
            }
            else
            {
                if (obj is byte[])
                {
                    other = (byte[])obj;
                }
                else
                {
                    return 0;
                }
            }

            SqlBinary left = new SqlBinary(this._Bytes);
            SqlBinary right = new SqlBinary(other);
            return left.CompareTo(right);
        }

        /// <summary>
        /// Writes the bytes as uppercase hex with a 0x prefix. Example: {1, 171} gives "0x01AB".
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = GenOptions.Inst.GetStringBuilder();
            string res;
            try
            {
                sb.Append("0x");
                foreach (byte current in _Bytes)
                {
                    sb.Append(current.ToString("X2"));
                }

                res = sb.ToString();
            }
            finally
            {
                // The pooled builder is returned to the pool even if formatting throws.
                GenOptions.Inst.ReleaseStringBuilder(sb);
            }

            return res;
        }
    }
}
