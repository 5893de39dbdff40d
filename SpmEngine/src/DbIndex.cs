using System;
using System.Collections;
using System.Data;

namespace SpmEngine
{
    /// <summary>
    /// Класс описывает индекс таблицы для всего поддерживаемого диапазона версий сервера.
    /// </summary>
    public class DbIndex : DbObject
    {
        /// <summary>
        /// Тип XML-индекса.
        /// </summary>
        enum XmlSecondaryType { None, Path, Value, Property };
        /// <summary>
        /// Объект, в котором будет хранится индекс.
        /// </summary>
        public readonly DataSpace Space;
        /// <summary>
        /// Является ли индекс кластерным.
        /// </summary>
        public bool Clustered;
        /// <summary>
        /// Является ли индекс уникальным.
        /// </summary>
        public bool Unique;
        /// <summary>
        /// Игнорировать дубликат-ключи.
        /// </summary>
        public bool IgnoreDuplicate;
        /// <summary>
        /// Применять ли плотность заполнения к промежуточным страницам индекса.
        /// </summary>
        public bool PadIndex;
        /// <summary>
        /// Плотность заполнения страниц. 
        /// <para>0 - не указывать</para>
        /// от 1 до 100.
        /// </summary>
        public int FillFactor;
        /// <summary>
        /// Разрешить ли блокировку страниц(в которых хранятся значения для индекса).
        /// </summary>
        public bool AllowPageLocks = true;
        /// <summary>
        /// Разрешить ли блокировку на строках.
        /// </summary>
        public bool AllowRowLocks = true;
        /// <summary>
        /// Тип индекса.
        /// </summary>
        public IndexType Type;
        /// <summary>
        /// Если индекс секционирован, то сдесь будет указано, по какой колонке секционирован индекс.
        /// </summary>
        public string PartitioningColumn;
        /// <summary>
        /// Лист объектов класса IndexColumn.
        /// </summary>
        /// <seealso cref="IndexColumn"/>
        public readonly ArrayList Columns;
        /// <summary>
        /// Является ли индекс Xml-индесом.
        /// </summary>
        public bool IsXmlIndex;
        private XmlSecondaryType xmlSecondaryType;
        internal string XmlPrimaryIndex;

        internal DbIndex(string name, DataSpace space, IndexType type, bool clustered)
            : this(name, space)
        {
            Type = type;
            Clustered = clustered;
        }
        internal DbIndex(string name, DataSpace space): base(name)
        {
            if (space == null)
                throw new NullReferenceException("data_space for " + name);
            Space = space;
            Columns = new ArrayList();
        }
        #region Clone
        /// <summary>
        /// Конструктор по образцу.
        /// </summary>
        /// <param name="index">образец</param>
        /// <param name="space">куда будет храниться индекс.</param>
        public DbIndex(DbIndex index, DataSpace space) : this(index)
        {
            // Space is readonly, so the copy constructor sets it to the pattern's space first and
            // it is replaced here.
            Space = space;
        }
        private DbIndex(DbIndex pattern):this(pattern.Name, pattern.Space)
        {
            IsXmlIndex = pattern.IsXmlIndex;
            xmlSecondaryType = pattern.xmlSecondaryType;
            XmlPrimaryIndex = pattern.XmlPrimaryIndex;
            Clustered = pattern.Clustered;
            Unique = pattern.Unique;
            IgnoreDuplicate = pattern.IgnoreDuplicate;
            PadIndex = pattern.PadIndex;
            FillFactor = pattern.FillFactor;
            AllowPageLocks = pattern.AllowPageLocks;
            AllowRowLocks = pattern.AllowRowLocks;
            Type = pattern.Type;
            foreach(IndexColumn ic in pattern.Columns)
            {
                // Columns are copied as new IndexColumn objects, so the clone does not share
                // column entries with the pattern.
                AddColumn(ic.Name, ic.Desc, ic.Included, false);
            }
            // Set after the columns, because AddColumn is called with partitioningColumn false and
            // would not set it.
            PartitioningColumn = pattern.PartitioningColumn;
        }
        /// <summary>
        /// Get a copy of this object.
        /// </summary>
        /// <returns>the same DbIndex</returns>
        public DbIndex Clone()
        {
            return new DbIndex(this);
        }
        #endregion Clone
        /// <summary>
        /// Выравнивание индекса по схеме секционирования.
        /// </summary>
        /// <param name="scheme">схема секционирования</param>
        /// <param name="parameter">столбец секционирования</param>
        /// <returns>выровненный индекс</returns>
        public DbIndex AlignedIndex(PartitionScheme scheme, DbColumn parameter)
        {
            DbIndex ndx = new DbIndex(this, scheme);
            // The partitioning column is appended as a key column unless it already is one. An
            // included-only occurrence does not count. XML indexes are left unchanged.
            if (!ndx.IsXmlIndex && !ndx.ContainsColumn(parameter.Name, true))
                ndx.AddColumn(parameter.Name, false, false, true);
            return ndx;
        }
        /// <summary>
        /// Добавить колонку в лист столбцов.
        /// </summary>
        /// <param name="name">имя колонки.</param>
        /// <param name="desc">показывает, что в индексе колонка располагается по убыванию.</param>
        /// <param name="included">колонка включена в индекс как неключевое поле (INCLUDE).</param>
        /// <param name="partitioningColumn">указывает, что через данную колонку секционируется индекс.</param>
        public void AddColumn(string name, bool desc, bool included, bool partitioningColumn)
        {
            // Only one partitioning column is kept: the last column added with this flag wins.
            if (partitioningColumn) PartitioningColumn = name;
            Columns.Add(new IndexColumn(name, desc, included));
        }

        public IndexColumn this[int index]
        {
            get
            {
                return (IndexColumn)Columns[index];
            }
        }

        internal void SetXmlPrimaryIndex(string secondaryType, string primaryIndex)
        {
            if ((secondaryType == null) || (primaryIndex == null))
            {
                xmlSecondaryType = XmlSecondaryType.None;
            }
            else
            {
                secondaryType = secondaryType.Trim().ToUpper();
                // Codes are compared after trimming and upper-casing. Any unknown code counts as a
                // primary XML index.
                if (secondaryType == "P")
                    xmlSecondaryType = XmlSecondaryType.Path;
                else if (secondaryType == "V")
                    xmlSecondaryType = XmlSecondaryType.Value;
                else if (secondaryType == "R")
                    xmlSecondaryType = XmlSecondaryType.Property;
                else xmlSecondaryType = XmlSecondaryType.None;
            }
            // Keeps XmlPrimaryIndex null exactly when the index is not a secondary XML index;
            // Definition relies on this.
            if (xmlSecondaryType == XmlSecondaryType.None) XmlPrimaryIndex = null;
            else XmlPrimaryIndex = primaryIndex;
        }
        /// <summary>
        /// Отдельный скрипт для создания индекса.
        /// </summary>
        /// <param name="table">Если это временная таблица - то она имеет особое имя.</param>
        /// <param name="space">фиксирующий объект.</param>
        /// <param name="partColumn">Если индекс создается для партиций, для указывает по какому 
        /// столбцу произведены такие изменения.</param>
        /// <param name="onTempTable">indicates a temporary table.</param>
        /// <returns>скрипт</returns>
        internal string SeparateScript(ObjKey table, DataSpace space, string partColumn, bool onTempTable)
        {
            string onSpace;
            if (space == null) onSpace = string.Empty;
            else onSpace = " ON " + space.GetDefinition(true, partColumn);
            string S;
            string clus;
            string uniq;
            switch (Type)
            {
                case IndexType.PrimaryKey:
                case IndexType.UniqueConstraint:
                    // Constraint names are left out on temporary tables, because constraint names
                    // must be unique in the schema and the source table already uses this one.
                    return string.Format("ALTER TABLE {0} ADD {1}{2}", table.FullNameQuoted, InTableScript(!onTempTable), onSpace);
                case IndexType.Index:
                    if (IsXmlIndex)
                    {
                        string secondary = (xmlSecondaryType == XmlSecondaryType.None) ? "PRIMARY " : string.Empty;
                        // The XML index statement gets no ON clause; only the non-XML branch
                        // appends onSpace. The options come last, after any USING clause.
                        S = string.Format("CREATE {0}XML INDEX {1} ON {2}{3}", secondary,
                            NameQuoted, table.FullNameQuoted, ColumnsToString(false, true));
                        if (xmlSecondaryType != XmlSecondaryType.None)
                        {
                            S += " USING XML INDEX " + GenOptions.Inst.FormatID(XmlPrimaryIndex);
                            switch(xmlSecondaryType)
                            {
                            case XmlSecondaryType.Path: S += " FOR PATH"; break;
                            case XmlSecondaryType.Value: S += " FOR VALUE"; break;
                            case XmlSecondaryType.Property: S += " FOR PROPERTY"; break;
                            }
                        }
                        return S + OptionsString;
                    }
                    else
                    {
                        clus = Clustered ? "CLUSTERED " : "NONCLUSTERED ";
                        uniq = (Unique) ? "UNIQUE " : "";
                        return string.Format("CREATE {0}{1}INDEX {2} ON {3}{4}{5}{6}{7}", uniq, clus, NameQuoted,
                            table.FullNameQuoted, ColumnsToString(false, true), 
                            ColumnsToString(true, true), 
                            OptionsString, onSpace);
                    }
                // Statistics and other types produce no script; callers receive an empty string.
                default: 
                    return string.Empty;
            }
        }

        private string OptionsString
        {
            get
            {
                string S = string.Empty;
                if (PadIndex) S += "PAD_INDEX = ON, ";
                // FillFactor 0 means the server default, and the option is left out.
                if (FillFactor > 0) S += string.Format("FILLFACTOR = {0}, ", FillFactor);
                // Page and row locks are on by server default, so only a disabled one is written.
                if (!AllowPageLocks) S += "ALLOW_PAGE_LOCKS = OFF, ";
                if (!AllowRowLocks) S += "ALLOW_ROW_LOCKS = OFF, ";
                if (IgnoreDuplicate) S += "IGNORE_DUP_KEY = ON, ";
                // Removes the final ", ". With no options the WITH clause is omitted entirely.
                if (S.Length > 0) return string.Format(" WITH ({0})", S.Remove(S.Length - 2, 2));
                return string.Empty;
            }
        }
        /// <summary>
        /// Для использования в скриптах - исходный код для атрибута таблицы.
        /// </summary>
        /// <param name="needName">true - с именем CONSTRAINT[name]. false - без имени</param>
        /// <returns>Исходный код.</returns>
        internal string InTableScript(bool needName)
        {
            string uniq, clus, constraint;
            switch (Type)
            {
                // Plain indexes and statistics are not table constraints, so they have no inline
                // form.
                case IndexType.Statistics: return string.Empty;
                case IndexType.Index: return string.Empty;
                default:
                    uniq = (Type == IndexType.PrimaryKey)? "PRIMARY KEY" : "UNIQUE";
                    clus = (Clustered) ? "CLUSTERED" : "NONCLUSTERED";
                    constraint = (needName) ? "CONSTRAINT " + NameQuoted: string.Empty;
                    return string.Format("{0} {1} {2}{3}{4}", constraint, uniq, clus,
                        ColumnsToString(false, true), 
                        OptionsString);
            }
        }
        /// <summary>
        /// Сформировать листинг перечня колонок.
        /// </summary>
        /// <param name="included">брать включенные в состав индекса колонки. в ВПК index.Include</param>
        /// <param name="format">с кавычками.</param>
        /// <returns></returns>
        public string ColumnsToString(bool included, bool format)
        {
            string res = string.Empty;
            foreach (IndexColumn col in Columns)
            {
                if (included == col.Included)
                {
                    if (format) res += GenOptions.Inst.FormatID(col.Name);
                    else res += col.Name;
                    // DESC applies only to key columns; INCLUDE columns have no sort order.
                    if (!col.Included && col.Desc) res += " DESC";
                    res += ", ";
                }
            }
            // Empty when no column matches the key/included filter, so callers can append the
            // result directly.
            if (res.Length == 0) return res;
            res = res.Remove(res.Length - 2, 2);
            if (format)
            {
                res = " (" + res + ")";
                // A list of included columns becomes " INCLUDE (a, b)"; key columns become " (a, b
                // DESC)".
                if (included) res = " INCLUDE" + res;
            }
            return res;
        }

        /// <summary>
        /// Description of the operation that can be performed with this index
        /// </summary>
        public string DescriptionCreation
        {
            get
            {
                int n = 0;
                foreach (IndexColumn ic in Columns)
                {
                    // Only key columns are counted to choose "column" or "columns".
                    if (!ic.Included) n++;
                }
                string S = (n > 1) ? "columns" : "column";
                return string.Format("Creating {0} on the {1} {2}", Definition, ColumnsToString(false, false), S);
            }
        }
        /// <summary>
        /// Definition of the index
        /// </summary>
        public string Definition
        {
            get
            {
                string S;
                switch (Type)
                {
                    case IndexType.Index:             S = "index"; break;
                    case IndexType.PrimaryKey:        S = "primary key"; break;
                    case IndexType.Statistics:        S = "statistics"; break;
                    case IndexType.UniqueConstraint:  S = "constraint"; break;
                    // Unknown types throw with their numeric value.
                    default: throw new NotSupportedException(((int)Type).ToString());
                }
                if (!IsXmlIndex)
                {
                    if ((Unique) && (Type != IndexType.PrimaryKey)) S = "unique " + S;
                    if (Clustered) S = "clustered " + S;
                    else S = "nonclustered " + S;
                }
                else
                {
                    if (XmlPrimaryIndex != null)
                    {
                        S = "xml " + S;
                        switch (xmlSecondaryType)
                        {
                        case XmlSecondaryType.Path: S += " for path"; break;
                        case XmlSecondaryType.Value: S += " for value"; break;
                        case XmlSecondaryType.Property: S += " for property"; break;
                        }
                    }
                    else S = "primary xml " + S;
                }
                return S;
            }
        }
        /// <summary>
        /// Содержит ли индекс колонку
        /// </summary>
        /// <param name="column">колонка</param>
        /// <param name="mustBeKey">колонка должна быть ключевой</param>
        /// <returns></returns>
        public bool ContainsColumn(string column, bool mustBeKey)
        {
            foreach (IndexColumn ic in Columns)
            {
                if (ic.Name == column)
                {
                    // A name match that is only an included column fails when mustBeKey is set.
                    if (mustBeKey) return !ic.Included;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Equal indexes or not?
        /// Includes unique, desc, columns.
        /// Doesn't include to test: type, name, clustered
        /// </summary>
        /// <param name="second">second index</param>
        /// <returns>indexes are equal?</returns>
        public bool IsEquals(DbIndex second)
        {
            if (second == null) return false;
            if (Columns.Count != second.Columns.Count) return false;
            for (int i = 0; i < Columns.Count; i++)
            {
                // Order-sensitive: the same columns in a different order are not equal.
                if (!this[i].IsEqual(second[i])) return false;
            }
            if (PartitioningColumn != second.PartitioningColumn) return false;
            return true;
        }

        /// <summary>
        /// Equals only columns(key or included)
        /// </summary>
        /// <param name="second">second index</param>
        /// <returns>columns are equal or not</returns>
        internal bool IsEqualsColumns(DbIndex second)
        {
            if (second == null) return false;
            if (Columns.Count != second.Columns.Count) return false;
            for (int i = 0; i < Columns.Count; i++)
            {
                if (!this[i].IsEqual(second[i])) return false;
            }
            return true;
        }

        /// <summary>
        /// Класс описывает колонку в индексе.
        /// </summary>
        public class IndexColumn
        {
            /// <summary>
            /// по убыванию.
            /// </summary>
            public bool Desc;
            /// <summary>
            /// включена ли колонка в индекс как неключевое поле.
            /// </summary>
            public bool Included;
            /// <summary>
            /// имя колонки.
            /// </summary>
            public string Name;
            /// <summary>
            /// Конструктор.
            /// </summary>
            /// <param name="name">имя.</param>
            /// <param name="desc">по убыванию</param>
            /// <param name="included">включена в состав индекса.</param>
            public IndexColumn(string name, bool desc, bool included)
            {
                Name = name;
                Desc = desc;
                Included = included;
            }
            /// <summary>
            /// Сравнить с другой колонкой.
            /// </summary>
            /// <param name="second">другая колонка</param>
            /// <returns>колонки совпадают</returns>
            public bool IsEqual(IndexColumn second)
            {
                return (Desc == second.Desc)
                    && (Included == second.Included)
                    && (Name == second.Name);
            }
        }
    }

    /// <summary>
    /// Коллекция объектов класса DbIndex.
    /// </summary>
    public class DbIndexCollection : System.Collections.CollectionBase
    {
        /// <summary>
        /// Индексатор.
        /// </summary>
        public DbIndex this[int index]
        {
            get { return ((DbIndex)List[index]); }
            set { List[index] = value; }
        }
        /// <summary>
        /// Add.
        /// </summary>
        public int Add(DbIndex value)
        {
            return (List.Add(value));
        }
        /// <summary>
        /// IndexOf
        /// </summary>
        /// <param name="value">value</param>
        /// <returns>int</returns>
        public int IndexOf(DbIndex value)
        {
            return (List.IndexOf(value));
        }
        /// <summary>
        /// Insert
        /// </summary>
        /// <param name="index">индекс</param>
        /// <param name="value">значение</param>
        public void Insert(int index, DbIndex value)
        {
            List.Insert(index, value);
        }
        /// <summary>
        /// Remove
        /// </summary>
        /// <param name="value">Values</param>
        public void Remove(DbIndex value)
        {
            List.Remove(value);
        }
    }
}
