///@file PartitionScheme.cs
using System;
using System.Collections.Generic;
using System.Collections;
using System.Collections.Specialized;

namespace SpmEngine
{
    /// <summary>
    /// Схема секционирования.
    /// </summary>
	public class PartitionScheme: DataSpace
	{
        /// <summary>
        /// Список файловых групп. Количество групп на 1 больше количества граней в функции.
        /// </summary>
        public readonly StringCollection Filegroups;
        /// <summary>
        /// Функция секционирования
        /// </summary>
        public readonly PartitionFunction Function;

        /// <summary>
        /// Тип объекта.
        /// </summary>
        public override string DbType
        {
            get { return "partition scheme"; }
        }

        #region Construction
        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="name">название схемы секционирования</param>
        /// <param name="function">функция секционирования</param>
        public PartitionScheme(string name, PartitionFunction function)
            : base(name)
        {
            if (function == null) throw new NullReferenceException(name + ": function");
            Function = function;
            Filegroups = new StringCollection();
        }

        /// <summary>
        /// Назначить одну файловую группу всем секциям.
        /// </summary>
        /// <param name="filegroup">Файловая группа, которую применить для всех секций</param>
        internal void AllToFilegroup(string filegroup)
        {
            Filegroups.Clear();
            // Writes exactly Bounds.Count + 1 entries, one per partition, replacing any earlier
            // list.
            for (int i = 0; i < Function.Bounds.Count + 1; i++)
                Filegroups.Add(filegroup);
        }
        #endregion Construction
        #region Prop.Methods.Script
        /// <summary>
        /// Скрипт действия по удалению объекта.
        /// </summary>
        public override string DropScript
        {
            get { return string.Format("DROP PARTITION SCHEME {0}", NameQuoted); }
        }
        /// <summary>
        /// скрипт для создания объекта.
        /// </summary>
        public override string CreationScript
        {
            get
            {
                string sAll = string.Empty;
                if (Filegroups.Count > 0)
                {
                    foreach (string s in this.Filegroups)
                    {
                        sAll += (GenOptions.Inst.FormatID(s)) + ", ";
                    }
                    // Removes the trailing ", " from the last item. With no filegroups the list
                    // stays empty, giving "TO ()".
                    sAll = sAll.Remove(sAll.Length - 2, 2);
                }
                string temp = string.Format("CREATE PARTITION SCHEME {0} AS PARTITION {1} TO ({2})", GenOptions.Inst.FormatID(Name), Function.NameQuoted, sAll);
                return temp;
            }
        }
        /// <summary>
        /// скрипт смещения указателя если партиция будущая.
        /// </summary>
        /// <param name="fg">файловая группа.</param>
        /// <returns>скрипт.</returns>
        public string NextUsedFgScript(string fg)
        {
            string temp=string.Format("ALTER PARTITION SCHEME {0} NEXT USED {1}", NameQuoted, GenOptions.Inst.FormatID(fg));
            return temp;
        }
        /// <summary>
        /// Get definition for usage as FILEGROUP [table] [index]
        /// </summary>
        /// <param name="quoted">Использовать ли кавычки.</param>
        /// <param name="column">столбец секционирования; если не задан, берется параметр функции.</param>
        /// <returns>name with/without quotes</returns>
        public override string GetDefinition(bool quoted, string column)
        {
            string sColumn;
            // An empty or null column falls back to the function's parameter name.
            if ((column == null) || (column.Length == 0)) sColumn = this.Function.Parameter.Name;
            else sColumn = column;
            if (quoted) 
                return string.Format("{0}({1})",NameQuoted, GenOptions.Inst.FormatID(sColumn));
            else
                return string.Format("{0}({1})", Name, sColumn);
        }
        #endregion Prop.Methods.Script
        #region Methods.PartitionFunction.Access
        /// <summary>
        /// Получить грани по секции
        /// </summary>
        /// <param name="partitionID">Номер секции, считая с 0</param>
        /// <param name="lower">Брать нижнюю грань. Нет - верхнюю.</param>
        /// <returns>грань</returns>
        public object GetBound(int partitionID, bool lower)
        {
            return Function.GetBoundForPartition(partitionID, lower);
        }
        /// <summary>
        /// Получить условие, используя нижнюю грань партиции.
        /// </summary>
        /// <param name="partitionID">Номер секции, считая с 0</param>
        /// <param name="column">имя столбца</param>
        /// <param name="quoted">true - ключи взять в скобки.</param>
        /// <returns>Пример, "435 <= id"</returns>
        public string GetLowerCondition(int partitionID, string column, bool quoted)
        {
            object obj = GetBound(partitionID, true);
            if (obj != null)
            {
                // The lower bound belongs to this partition only for RIGHT functions, so LEFT uses
                // a strict "<". Example: RIGHT bound 100 gives "100 <= [id]".
                string op = (Function.BoundarySide == BoundarySide.Left) ? " < " : " <= ";
                string sColumn;
                if (quoted) sColumn = GenOptions.Inst.FormatID(column);
                else sColumn = column;
                return GenOptions.Inst.ValueToString(obj, Function.Parameter.SqlType) + op + sColumn;
            }
            // An empty string means the partition has no lower bound, which is the first
            // partition.
            return string.Empty;
        }
        /// <summary>
        /// Получить условие, используя верхнюю грань партиции.
        /// </summary>
        /// <param name="partitionID">Номер секции, считая с 0</param>
        /// <param name="column">имя столбца</param>
        /// <param name="quoted">true - ключи взять в скобки.</param>
        /// <returns>Пример, "345 >= ид"</returns>
        public string GetUpperCondition(int partitionID, string column, bool quoted)
        {
            object obj = GetBound(partitionID, false);
            if (obj != null)
            {
                // The upper bound belongs to this partition only for LEFT functions, so LEFT uses
                // "<=" and RIGHT uses "<".
                string op = (Function.BoundarySide == BoundarySide.Left) ? " <= " : " < ";
                string sColumn;
                if (quoted) sColumn = GenOptions.Inst.FormatID(column);
                else sColumn = column;
                return sColumn + op + GenOptions.Inst.ValueToString(obj, Function.Parameter.SqlType);
            }
            return string.Empty;
        }
        /// <summary>
        /// Get condition for specified partition. If one of the bounds not set, then other will used only.
        /// </summary>
        /// <param name="partitionID">Номер секции, считая с 0</param>
        /// <param name="column">имя столбца</param>
        public string GetCondition(int partitionID, string column)
        {
            string S2 = GetUpperCondition(partitionID, column, true);
            string S1 = GetLowerCondition(partitionID, column, true);
            // The bound that exists is used alone; an end partition yields a one-sided condition.
            if (S2.Length > 0 && S1.Length > 0) return S1 + " AND " + S2;
            return S1 + S2;
        }
        /// <summary>
        /// Диапазон секции в виде строки.
        /// </summary>
        /// <param name="partitionID">Номер секции, считая с 0</param>
        public string GetRange(int partitionID)
        {
            // Readable range for display only, with "x" standing for the column, for example "100
            // <= x < 200".
            return GetLowerCondition(partitionID, "", false) + "x" + GetUpperCondition(partitionID, "", false);
        }
        #endregion
    }
    /// <summary>
    /// Handle the PartitionScheme objects.
    /// </summary>
    public class PartSchemeDictionary : System.Collections.DictionaryBase
    {
        /// <summary>
        /// Get PartitionScheme object from Dictionary. 
        /// if not exist - no catch.
        /// </summary>
        public PartitionScheme this[string key]
        {
            // A missing key returns null rather than throwing.
            get { return ((PartitionScheme)Dictionary[key]); }
            set { Dictionary[key] = value; }
        }
        /// <summary>
        /// Keys of the dictionary.
        /// </summary>
        public System.Collections.ICollection Keys
        {
            get { return Dictionary.Keys; }
        }
        /// <summary>
        /// Values of the dictionary.
        /// </summary>
        public System.Collections.ICollection Values
        {
            get { return Dictionary.Values; }
        }
        /// <summary>
        /// Add new PartitionScheme object into Dictionary.
        /// </summary>
        /// <param name="value">PartitionScheme</param>
        public void Add(PartitionScheme value)
        {
            // Keyed by Name; a duplicate name throws from the underlying dictionary.
            Dictionary.Add(value.Name, value);
        }
        /// <summary>
        /// If PartitionScheme object exist.
        /// </summary>
        /// <param name="key">имя PartitionScheme</param>
        /// <returns>true, если елемент найден</returns>
        public bool Contains(string key)
        {
            return Dictionary.Contains(key);
        }
        /// <summary>
        /// Remove object PartitionScheme from the Dictionary, if exist.
        /// </summary>
        /// <param name="key">PartitionScheme name</param>
        public void Remove(string key)
        {
            Dictionary.Remove(key);
        }
    }
}
