/*
 * Holds the boundary values of one partition function, all of one SQL type fixed at construction,
 * and turns them into readable ranges. AddBound normalizes each incoming value and drops
 * duplicates. Unless the type is SqlVariant, it also keeps the list sorted, so the enumerator, the
 * indexer and GetRanges see the bounds in ascending order. GetPreviewRanges numbers the lines that
 * GetRanges produces.
 */
using System;
using System.Collections;
using System.Data.SqlTypes;
using System.Collections.Specialized;

namespace SpmEngine
{
    public class BoundsContainer : IEnumerable
    {
        /// <summary>
        /// Тип бигдинга. Известен сразу. Не меняется в процессе разбиения
        /// </summary>
        public readonly SqlDataType SqlType;
        /// <summary>
        /// Bounds are kept in ascending order, except for SqlVariant, where insertion order is
        /// kept. A null entry stands for a NULL bound.
        /// </summary>
        private readonly ArrayList list;

        #region constructor
        public BoundsContainer(SqlDataType type)
        {
            SqlType = type;
            list = new ArrayList();
        }
        #endregion

        #region IEnumerable Members

        public IEnumerator GetEnumerator()
        {
            return list.GetEnumerator();
        }

        #endregion

        public object this[int index]
        {
            get 
            {
                return list[index];
            }
        }


        public int Count
        {
            get
            {
                return list.Count;
            }
        }

        public void Clear()
        {
            list.Clear();
        }

        public void RemoveAt(int index)
        {
            list.RemoveAt(index);
        }

        /// <summary>
        /// DBNull becomes null and Guid becomes SqlGuid before the duplicate check, so both forms
        /// of the same value match an entry already in the list.
        /// </summary>
        public void AddBound(object bound)
        {
            if (bound is DBNull)
            {
                bound = null;
            }
            else if (bound is Guid)
            {
                bound = new SqlGuid((Guid)bound);
            }

            switch (SqlType)
            {
                case SqlDataType.VarBinary:
                case SqlDataType.Binary:
                    // Byte arrays are wrapped in ByteSaver so they can be compared by value; the
                    // loop compares contents, not references, and a NULL bound only with NULL.
                    if (bound is byte[])
                    {
                        bound = new ByteSaver((byte[])bound);
                    }
                    foreach (object o in list)
                    {
                        if (Comparer.Default.Compare(o, bound) == 0)
                        {
                            return;
                        }
                    }
                    break;
                default:
                    // Other types are compared with Equals through Contains, which also catches a
                    // second null.
                    if (list.Contains(bound))
                    {
                        return;
                    }
                    break;
            }
            list.Add(bound);
            if (SqlType != SqlDataType.SqlVariant)
            {
                // Sort uses the default comparer, which puts a null bound first. GetRanges relies
                // on this ascending order.
                list.Sort();
            }
        }

        public string GetPreviewRanges(BoundarySide side)
        {
            // The builder comes from a shared pool and must go back through ReleaseStringBuilder.
            // The finally block does this even if formatting throws.
            System.Text.StringBuilder sb = GenOptions.Inst.GetStringBuilder();
            StringCollection ranges = GetRanges(side);
            try
            {
                for (int i = 0; i < ranges.Count; i++)
                {
                    sb.Append(i + 1);
                    sb.Append(". ");
                    sb.Append(ranges[i]);
                    sb.Append(Environment.NewLine);
                }
                return sb.ToString();
            }
            finally
            {
                GenOptions.Inst.ReleaseStringBuilder(sb);
            }
        }

        /// <summary>
        /// Builds one range for each gap around the bounds: n bounds give n + 1 lines. The first
        /// line is open below the lowest bound and the last is open above the highest. With Right,
        /// a bound belongs to the range above it; with Left, to the range below it. For Right with
        /// bounds 10 and 20, the three lines use &lt;, then &lt;= and &lt;, then &lt;=. An empty
        /// list gives no ranges.
        /// </summary>
        public StringCollection GetRanges(BoundarySide side)
        {
            StringCollection ranges = new StringCollection();
            if (list.Count == 0)
            {
                return ranges;
            }

            string before, after;
            if (side == BoundarySide.Right)
            {
                after = "<=";
                before = "<";
            }
            else
            {
                after = "<";
                before = "<=";
            }

            string row = "x " + GenOptions.Inst.ValueWithSign(list[0], SqlType, before, false);
            ranges.Add(row);
            for (int i = 0; i < list.Count - 1; i++)
            {
                ranges.Add(string.Format("{0} x {1}",
                    GenOptions.Inst.ValueWithSign(list[i], SqlType, after, true),
                    GenOptions.Inst.ValueWithSign(list[i + 1], SqlType, before, false)));
            }
            row = GenOptions.Inst.ValueWithSign(list[list.Count - 1], SqlType,
                after, true) + " x";
            ranges.Add(row);
            return ranges;
        }

    }
}
