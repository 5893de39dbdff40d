using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace SpmEngine.Operators
{
    /// <summary>
    /// Класс для переноса партиции из одной файловой группы в другую.
    /// </summary>
    public class FilegroupChanger: BaseOperator
    {
        /// <summary>
        /// Секционированные таблицы
        /// </summary>
        public readonly List<DbTable> Tables;
        /// <summary>
        /// Схема
        /// </summary>
        public readonly PartitionScheme Scheme;
        /// <summary>
        /// Taken from Scheme in both constructors, so it always matches the scheme the tables are
        /// partitioned on.
        /// </summary>
        private readonly PartitionFunction Function;
        private int PartitionID;
        private FileGroup NewFileGroup;
        private bool[] bDataExist;
        /// <summary>
        /// Parallel to Tables: entry i is the free temporary name for Tables[i]. Both lists must
        /// keep the same order.
        /// </summary>
        private readonly List<ObjKey> TempPartitionTables;
        /// <summary>
        /// Описание выполняемого действия.
        /// </summary>
        public override string Description
        {
            get {
                string sDes = "Changing filegroup";
                // The partition and target are only named once ChangeFileGroup has set them.
                // Partition 0 is therefore never shown.
                if (PartitionID > 0 && NewFileGroup != null) sDes += " for partition " + PartitionID + " to " + NewFileGroup.Name + ".";
                return sDes;
            }
        }

        /// <summary>
        /// Inits fields, No validation. Can cause exceptions
        /// </summary>
        /// <param name="db">база данных</param>
        /// <param name="scheme">схема</param>
        public FilegroupChanger(Database db, PartitionScheme scheme): base(db)
        {
            Scheme = scheme;
            Function = Scheme.Function;
            Tables = new List<DbTable>();
            TempPartitionTables = new List<ObjKey>();
            ObjKey tableName;
            foreach (DbTable table in db.Tables.Values)
			{
                PartitionScheme ps = table.Space as PartitionScheme;
				if ((ps != null)&&(ps.Name == Scheme.Name)) 
                {
                    Tables.Add(table);
                }
			}
            // Tables is sorted before TempPartitionTables is filled, so entry i of each list refers
            // to the same table.
            Tables.Sort();
            foreach (DbTable table in Tables)
            {
                // Each temp name gets the "_fg" suffix and is reserved against the database's
                // existing tables.
                tableName = db.GetFreeTableName(table.ObjKey, "_fg");
                TempPartitionTables.Add(tableName);
            }
            // One flag per table, filled by ChangeFileGroupBody to record which tables had rows in
            // the moved partition.
            bDataExist = new bool[Tables.Count];
        }

        /// <summary>
        /// Inits fields, No validation. Can cause exceptions
        /// </summary>
        /// <param name="db">база данных</param>
        /// <param name="table">таблица</param>
        public FilegroupChanger(Database db, DbTable table) : base(db)
        {
            // Table must be on a partition scheme; a table on a plain filegroup cannot use this
            // operator.
            if (table == null) throw new NullReferenceException("table");
            Scheme = table.Space as PartitionScheme;
            if (Scheme == null)
                throw new NullReferenceException("Scheme");
            
            Function = Scheme.Function;
            Tables = new List<DbTable>();
            TempPartitionTables = new List<ObjKey>();
            Tables.Add(table);
            ObjKey tableName = db.GetFreeTableName(table.ObjKey, "_fg");
            TempPartitionTables.Add(tableName);
            bDataExist = new bool[Tables.Count];
        }

        #region Перемещение по партиции.
        /// <summary>
        /// Перенести секцию в другую файловую группу.
        /// </summary>
        /// <param name="PartitionID">Номер партиции</param>
        /// <param name="newFileGroup">Новая файловая группа</param>
        public void ChangeFileGroup(int PartitionID, FileGroup newFileGroup)
        {
            this.PartitionID = PartitionID;
            this.NewFileGroup = newFileGroup;
            // Runs before either algorithm so the shared preparation happens once per move.
            PrepareToOperation();
            //если перемещаем крайнюю секцию, то срезать гранулы не надо.
            bool bSpecial = PartitionID == ((Function.BoundarySide == BoundarySide.Left) ? Function.Bounds.Count : 0);
            if (bSpecial) ChangeFileGroupByRebuild();
            else ChangeFileGroupBody();
        }
        #region Алгоритмы перемещения одной партиции
        /// <summary>
        /// Full-rebuild path for an end partition. Tables move onto a temporary scheme, the
        /// original scheme is recreated with the new filegroup, then everything is switched back.
        /// Returns false on the first failing script and leaves earlier steps applied.
        /// </summary>
        private bool ChangeFileGroupByRebuild()
        {
            string S;
            // The temporary scheme needs a free name because the original scheme still exists
            // until all tables have left it.
            PartitionScheme psNew = new PartitionScheme(Db.GetFreeName(Scheme.Name, typeof(PartitionScheme)), Function);
            // One filegroup per partition: Bounds.Count + 1 entries, in the same order as the
            // original scheme except at PartitionID.
            for (int i = 0; i < Function.Bounds.Count + 1; i++)
            {
                if (i == PartitionID) psNew.Filegroups.Add(NewFileGroup.Name);
                else psNew.Filegroups.Add(Scheme.Filegroups[i]);
            }
            S = psNew.CreationScript;
            if (!ExecuteScriptNonQuery(S)) return false;
            // What else each table holds goes with DROP TABLE, so it is read first and created again at the end.
            StringCollection[] checkNames = new StringCollection[Tables.Count], checkDefinitions = new StringCollection[Tables.Count], triggers = new StringCollection[Tables.Count];
            //создать новые таблицы
            for (int i = 0; i < Tables.Count; i++)
            {
                DbTable table = Tables[i];
                ObjKey pt = TempPartitionTables[i];
                string sCondition = Scheme.GetCondition(PartitionID, table.PartitioningColumn.Name);
                // NULL partitioning values sit in the first partition, so they are copied with it
                // and kept out of any other.
                sCondition += string.Format(PartitionID == 0 ? " OR {0} IS NULL" : " AND {0} IS NOT NULL", table.PartitioningColumn.NameQuoted);
                S = table.TableCreationScript(pt, psNew, table.PartitioningColumn.Name, table.ClusteredIndex);
                if (!ExecuteScriptNonQuery(S)) return false;

                //перенос данных
                for (int j = 0; j < Function.Bounds.Count + 1; j++)
                {
                    if (j != PartitionID)
                    {
                        if (!SwitchAtomic(table.ObjKey, j + 1, pt, j + 1)) return false;
                    }
                    else
                    {
                        // Falls back to 0 rows expected when partition statistics are missing or
                        // shorter than PartitionID.
                        if (!BulkCopyData(table.Columns, table.ObjKey, pt, sCondition, (table.Partitions != null && PartitionID < table.Partitions.Count)? table.Partitions[PartitionID].RowsCount: 0)) return false;
                    }
                }
                //удалить старые таблицы
                if (!RetrieveChecks(table.ObjKey, out checkNames[i], out checkDefinitions[i]) || !RetrieveTriggers(table, out triggers[i])) return false;
                S = Scripter.DropTable(table.ObjKey);
                if (!ExecuteScriptNonQuery(S)) return false;
            }
            //SCHEME
            S = Scheme.DropScript;
            if (!ExecuteScriptNonQuery(S)) return false;
            // Recreated under the original name with the same filegroup layout as psNew, so every
            // partition can switch back one to one.
            PartitionScheme psNew2 = new PartitionScheme(Scheme.Name, Function);
            for (int i = 0; i < Function.Bounds.Count + 1; i++)
            {
                if (i == PartitionID) psNew2.Filegroups.Add(NewFileGroup.Name);
                else psNew2.Filegroups.Add(Scheme.Filegroups[i]);
            }
            S = psNew2.CreationScript;
            if (!ExecuteScriptNonQuery(S)) return false;
            //Tables and data
            for (int i = 0; i < Tables.Count; i++)
            {
                DbTable table = Tables[i];
                ObjKey pt = TempPartitionTables[i];
                // The clustered index is added on its own, so that a primary key keeps its name.
                S = table.TableCreationScript(table.ObjKey, psNew2, table.PartitioningColumn.Name, null);
                if (table.ClusteredIndex != null) S += table.ClusteredIndex.SeparateScript(table.ObjKey, psNew2, table.PartitioningColumn.Name, false);
                if (!ExecuteScriptNonQuery(S)) return false;
                // Every partition now sits on the same filegroup in both tables, so the whole
                // table returns by metadata switches alone.
                for (int j = 0; j < Function.Bounds.Count + 1; j++)
                {
                    if (!SwitchAtomic(pt, j + 1, table.ObjKey, j + 1)) return false;
                }
                // The other indexes follow the switches, which are refused into a table that has an
                // index its source lacks.
                if (!AddIndexes(table.ObjKey, table.Indexes, false, false)) return false;
                if (!RestoreChecks(table.Schema, table.Name, checkNames[i], checkDefinitions[i]) || !RestoreTriggers(triggers[i])) return false;
                foreach (DbForeignKey foreign in Db.ForeignKeys)
                    if (foreign.Table == table && !foreign.Disabled && !ExecuteScriptNonQuery(foreign.CreationScript)) return false;
                S = Scripter.DropTable(TempPartitionTables[i]);
                if (!ExecuteScriptNonQuery(S)) return false;
            }
            // The temporary scheme is dropped last, once no temp table uses it.
            S = psNew.DropScript;
            if (!ExecuteScriptNonQuery(S)) return false;
            return true;
        }
        //перенести частично
        private bool ChangeFileGroupBody()
        {
            string S;
            for (int i = 0; i < Tables.Count; i++)
            {
                DbTable table = Tables[i];
                ObjKey tp = TempPartitionTables[i];
                string sCondition = Scheme.GetCondition(PartitionID, table.PartitioningColumn.Name);
                // NULL partitioning values sit in the first partition: there they are picked as well,
                // and the staging table's check is the range alone, which NULL passes.
                string sRange = sCondition;
                sCondition += string.Format(PartitionID == 0 ? " OR {0} IS NULL" : " AND {0} IS NOT NULL", table.PartitioningColumn.NameQuoted);
                //проверить наличие данных.
                S = string.Format("SELECT TOP 1 {0} FROM {1} WHERE {2}", table.PartitioningColumn.NameQuoted, table.FullNameQuoted, sCondition);
                object R = ExecuteScriptReader(S, table.Name + "PartitionTopData");
                // ExecuteScriptReader returns a reader, an error, or nothing on cancel. It has
                // already called OnFailed for an error.
                if (!(R is System.Data.IDataReader))
                {
                    return false;
                }

                using (System.Data.IDataReader dr = (System.Data.IDataReader)R)
                {
                    // A single row is enough to decide whether the partition holds data; tables
                    // without data skip staging and switching.
                    bDataExist[i] = dr.Read();
                }

                if (bDataExist[i])
                {
                    // Staging table is unpartitioned on the new filegroup. The CHECK added next
                    // bounds it to the partition range, so it can later be switched into that
                    // partition.
                    S = table.TableCreationScript(tp, NewFileGroup, null, table.ClusteredIndex);
                    if (!ExecuteScriptNonQuery(S)) return false;
                    S = Scripter.AddCheck(tp, PartitionID == 0 ? sRange : sCondition);
                    if (!ExecuteScriptNonQuery(S)) return false;
                    long nRows;
                    if ((table.Partitions == null) || (PartitionID >= table.Partitions.Count))
                    {
                        S = "SELECT COUNT(*) FROM " + table.FullNameQuoted + " WHERE " + sCondition;
                        nRows = GetRowsCount(S);
                    }
                    else nRows = table.Partitions[PartitionID].RowsCount;
                    if (!BulkCopyData(table.Columns, table.ObjKey, tp, sCondition, nRows)) return false;
                    //ВПК - после перемещения данных
                    if (!AddIndexes(tp, table.Indexes, false, true)) return false;

                    // Emptying the partition before the merge keeps the later merge from moving
                    // its rows.
                    if (!DropPartition(table)) return false;
                }
            }
            object oBound;
            // The boundary to merge and re-split is the one that belongs to this partition. For
            // LEFT it is its upper bound Bounds[PartitionID]; for RIGHT it is its lower bound
            // Bounds[PartitionID-1]. Example: RIGHT with PartitionID 2 uses Bounds[1].
            if (Function.BoundarySide == BoundarySide.Left) oBound = Function.Bounds[PartitionID];
            else oBound = Function.Bounds[PartitionID - 1];
            S = Function.MergeScript(oBound);
            if (!ExecuteScriptNonQuery(S)) return false;
            // NEXT USED must be set between merge and split, so the split places the re-created
            // partition on NewFileGroup.
            S = Scheme.NextUsedFgScript(NewFileGroup.Name);
            if (!ExecuteScriptNonQuery(S)) return false;
            S = Function.SplitScript(oBound);
            if (!ExecuteScriptNonQuery(S)) return false;
            //переключить секции и удалить временные таблицы
            for (int i = 0; i < Tables.Count; i++)
            {
                if (bDataExist[i])
                {
                    DbTable table = Tables[i];
                    // Source partition 0 means the unpartitioned staging table; the target
                    // partition is 1-based.
                    if (!SwitchAtomic(TempPartitionTables[i], 0, table.ObjKey, PartitionID + 1)) return false;
                    S = Scripter.DropTable(TempPartitionTables[i]);
                    if (!ExecuteScriptNonQuery(S)) return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Empties one partition by switching it out to a throwaway table and dropping that table.
        /// The throwaway table is created on the partition's current filegroup, as the switch
        /// requires.
        /// </summary>
        private bool DropPartition(DbTable table)
        {
            ObjKey tName = Db.GetFreeTableName(table.ObjKey, "_off");
            string S;
            S = table.TableCreationScript(tName, Db.Filegroups[Scheme.Filegroups[PartitionID]], null, table.ClusteredIndex);
            if (!ExecuteScriptNonQuery(S)) return false;
            if (!SwitchAtomic(table.ObjKey, PartitionID + 1, tName, 0)) return false;
            S = Scripter.DropTable(tName);
            if (!ExecuteScriptNonQuery(S)) return false;
            return true;
        }
        #endregion Алгоритмы перемещения одной партиции
        #endregion Перемещение по партиции.
    }
}
