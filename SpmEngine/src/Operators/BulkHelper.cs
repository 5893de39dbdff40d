using System;

namespace SpmEngine.Operators
{
	/// <summary>
	/// Partitions a table by bulk copy: each range goes into a staging table, gets a CHECK
	/// constraint, and is switched back into the working table.
	/// </summary>
	internal class BulkHelper: PartitionHelper {
		public BulkHelper(Partitioner partitioner):base(partitioner) {}

		public override bool CreateFunction() {
			string NewName;
			// When the function name is already taken, a free name derived from it is used
			// instead.
			if (P.bFunctionExist) NewName = P.Db.GetFreeName(P.Function.Name, typeof(PartitionFunction));
			else NewName = P.Function.Name;
			// The working function starts with no boundaries; SplitPartitions adds them one at a
			// time.
			BoundsContainer bounds = new BoundsContainer(P.Parameter.SqlType);
			WorkFunction = new PartitionFunction(NewName, P.Function.BoundarySide, P.Parameter, bounds);
			string sql = WorkFunction.CreationScript;
			if (!P.ExecuteScriptNonQuery(sql)) return false;
			return true;
		}

		public override bool CreateScheme() {
			string NewName;
			if (P.bSchemeExist) NewName = P.Db.GetFreeName(P.Scheme.Name, typeof(PartitionScheme));
			else NewName = P.Scheme.Name;
			WorkScheme = new PartitionScheme(NewName, WorkFunction);
			// The working scheme starts with only the table's own filegroup.
			WorkScheme.Filegroups.Add(P.Table.Space.Name);
			string sql = WorkScheme.CreationScript;
			if (!P.ExecuteScriptNonQuery(sql)) return false;
			return true;
		}

		public override bool BeforeSplitting() {

			#region Create one file table, switch off data from old table, drop old table, rename one file table to old table name.

			P.currentTable = P.Db.GetFreeTableName(P.Table.ObjKey, "_tmp");
			
			// Создание разбитой одно-файловой таблицы.
			string sql = P.Table.TableCreationScript(P.currentTable, WorkScheme
				, P.Parameter.Name, P.oNewClusteredIndex);
			if (!P.ExecuteScriptNonQuery(sql)) return false;

			// Moves all rows into partition 1 of the new single-filegroup table, so the original
			// table can be dropped without losing data.
			if (!P.SwitchAllData(P.currentTable, 1)) return false;

			// Удаляем таблицу.

			sql = P.Table.DropScript;
			if (!P.ExecuteScriptNonQuery(sql)) return false;

			// The table is renamed back even when the scheme existed, because the later steps
			// work on the table under its own name.
			// Переименовываем одно-файловую таблицу, приводя ее к оригинальному виду.
			sql = P.RenameScript(P.Table.Schema, P.currentTable.Name, P.Table.Name);
			if (!P.ExecuteScriptNonQuery(sql)) return false;

			// Возвращаем имя первичного ключа
			if (!P.RestorePkName(P.oNewClusteredIndex)) return false;

			#endregion

			return true;
		}

		public override bool AfterSplitting() {
			return true;
		}

		public override bool SplitPartitions() {
			// STEP 3: Последовательное копирование данных в часть разбиваемой таблицы
			ObjKey partTableKey = P.Db.GetFreeTableName(P.Table.ObjKey, "_bc");
			string sql;
			int fromi, toi;
			// Left-bounded functions walk the filegroups upward from 0; right-bounded ones walk
			// downward from the last one.
			if (P.Function.BoundarySide == BoundarySide.Left) {
				fromi = 0;
				toi = P.Function.Bounds.Count;
			} else {
				fromi = P.Function.Bounds.Count;
				toi = 0;
			}
			do {
				#region Создание части новой таблицы с одной группой файлов.
				// получение фг по нумерации
				string fgName = P.Scheme.Filegroups[fromi];
				FileGroup fg = P.Db.Filegroups[fgName];
				if (fg == null) {
					throw new NullReferenceException("The [" + fgName + "] filegroup is not found.");
				}
				sql = P.Table.TableCreationScript(partTableKey, fg, null, P.oNewClusteredIndex);
				if (!P.ExecuteScriptNonQuery(sql)) return false;
				#endregion

				#region Добавление ограничения, определяющее область реализации раздела

				// The CHECK matches the range of the partition, so the staging table can later be
				// switched in as that partition.
				string check = P.Function.GetConditionForPartition(fromi, false, P.Parameter.NameQuoted, true);
				sql = P.Scripter.AddCheck(partTableKey, check);
				if (!P.ExecuteScriptNonQuery(sql)) return false;

				#endregion

				#region Копирование данных в часть таблицы

				sql = "SELECT COUNT(*) FROM " + P.Table.FullNameQuoted
					+ " WHERE " + check;
				// The row count is read before copying and passed on to the bulk copy.
				long count = P.GetRowsCount(sql);

				if (!P.BulkCopyData(P.Table.Columns, P.Table.ObjKey, partTableKey, check, count)) return false; 

				#endregion

				#region Очистка таблицы

				// Copied rows are deleted from the source so that the next range's switch does not
				// meet them twice.
				sql = "DELETE " + P.Table.FullNameQuoted + " WHERE " + check;
				if (!P.ExecuteScriptNonQuery(sql)) return false;
				#endregion

				#region Разбиение разделяемой ф. п.

				int next_pos;
				if (fromi != toi) {
					// следующая ФГ
					sql = WorkScheme.NextUsedFgScript(P.Scheme.Filegroups[fromi]);
					if (!P.ExecuteScriptNonQuery(sql)) return false;

					// разбиение
					if (P.Function.BoundarySide == BoundarySide.Left) {
						next_pos = fromi;
					} else {
						next_pos = fromi - 1;
					}
					// Each split adds one boundary from the target function, in the order of the
					// walk, and the local list of bounds is kept the same.
					sql = WorkFunction.SplitScript(P.Function.Bounds[next_pos]);
					if (!P.ExecuteScriptNonQuery(sql)) return false;
					WorkFunction.Bounds.AddBound(P.Function.Bounds[next_pos]);
				} else {
					// первая == последняя ФГ вследствие изменения интервалов разбивки.
					if (P.Scheme.Filegroups[toi] == (P.Table.Space.Name)) {
						// значит завершаем цикл.
						break;
					}
				}

				#endregion

				#region Выполняем атомарную передачу данных.
				// номер раздела нужного enum SpSwitchPart
				// с учетом всех сдвигов
                int part;
                if (P.Function.BoundarySide == BoundarySide.Left) {
                    part = fromi + 1;
                } else {
                    // Walking downward, each new range always lands at partition 2, since every
                    // split happens just above the first partition.
                    part = 2;
                }
				if (!P.SwitchAtomic(
					partTableKey, 0, // 0-я часть потому что удалили все записи из разделяемой ф. п.
					P.Table.ObjKey, part)) return false;

				// Удаляем таблицу переноса.
				sql = P.Scripter.DropTable(partTableKey);
				if (!P.ExecuteScriptNonQuery(sql)) return false;
				#endregion

				// отчет о ходе выполнения
				P.OnPartStepComplete(fromi);

				// Only a function without bounds starts with fromi equal to toi. Otherwise the loop
				// ends before that step: the last range keeps its rows in the working table's
				// partition on the table's own filegroup.
				if (fromi == toi) {
					break;
				}
				if (P.Function.BoundarySide == BoundarySide.Left) {
					fromi++;
				} else {
					fromi--;
				}
            }
			while (fromi != toi);
			return true;
		}

	}
}
