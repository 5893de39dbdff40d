/*
 * Moves a partitioned table onto a target partition function and scheme in steps, through
 * temporary objects. CreateFunction and CreateScheme build a one-bound work function and a
 * two-filegroup work scheme, and use free names when the targets already exist. BeforeSplitting
 * moves the data into a temporary table on that scheme and drops the original. SplitPartitions
 * splits in the target bounds one at a time, and AfterSplitting moves the partition still on the
 * old filegroup and, if needed, switches everything into a table on the target scheme.
 * WorkFunction, WorkScheme and currentTable carry state between steps, so the steps must run in
 * this order, and each returns false at the first failing script.
 */
using System.Collections.Generic;
using System.Data.SqlClient;

namespace SpmEngine.Operators {
  class Change_Fg_Helper : PartitionHelper {

    public Change_Fg_Helper(Partitioner partitioner) : base(partitioner) {}

 
    public override bool CreateFunction() {
      string name;

      if (P.bFunctionExist) {
        name = P.Db.GetFreeName(P.Function.Name, typeof(PartitionFunction));
      } else {
        name = P.Function.Name;
      }

      BoundsContainer bounds = new BoundsContainer(P.Parameter.SqlType);
      bounds.AddBound(P.oFirstBound);

      WorkFunction = new PartitionFunction(name, P.Function.BoundarySide, P.Parameter, bounds);

      string sCmd = WorkFunction.CreationScript;

      if (!P.ExecuteScriptNonQuery(sCmd)) {
        return false;
      }
      return true;
    }

    public override bool CreateScheme() {
      string sName;
      // A temporary work function needs a temporary work scheme too, since the scheme with the
      // real name has to be on the real function.
      if (P.bSchemeExist || P.bFunctionExist) {
        sName = P.Db.GetFreeName(P.Scheme.Name, typeof(PartitionScheme));
      } else {
        sName = P.Scheme.Name;
      }

      WorkScheme = new PartitionScheme(sName, WorkFunction);
      // With LEFT, the table's current filegroup comes first and the last target filegroup second.
      // With RIGHT, the first target filegroup comes first and the current one second.
      if (P.Function.BoundarySide == BoundarySide.Left) {
        WorkScheme.Filegroups.Add(P.Table.Space.Name);
        WorkScheme.Filegroups.Add(P.Scheme.Filegroups[P.Scheme.Filegroups.Count - 1]);
      } else {
        WorkScheme.Filegroups.Add(P.Scheme.Filegroups[0]);
        WorkScheme.Filegroups.Add(P.Table.Space.Name);
      }

      string sCmd = WorkScheme.CreationScript;

      if (!P.ExecuteScriptNonQuery(sCmd)) {
        return false;
      }
      return true;
    }

    public override bool BeforeSplitting() {
      if (!P.AddCoveringCheck()) {
        return false;
      }

      // currentTable always names the table that holds the data; it goes back to the original key
      // only after the rename below.
      P.currentTable = P.Db.GetFreeTableName(P.Table.ObjKey, "_tmp");

      string sCmd = P.Table.TableCreationScript(P.currentTable, WorkScheme, P.Parameter.Name, P.oNewClusteredIndex);

      if (!P.ExecuteScriptNonQuery(sCmd)) {
        return false;
      }

      // Partition 1 under LEFT, or 2 under RIGHT, is the one CreateScheme placed on the table's
      // current filegroup.
      if (!P.SwitchAllData(P.currentTable, (P.Function.BoundarySide == BoundarySide.Left) ? 1 : 2)) {
        return false;
      }

      sCmd = P.Table.DropScript;

      if (!P.ExecuteScriptNonQuery(sCmd)) {
        return false;
      }

      // When neither the target scheme nor the target function exists yet, the temporary table
      // takes the original name now; otherwise it keeps its temporary name until AfterSplitting
      // switches it into the final scheme.
      if (!P.bSchemeExist && !P.bFunctionExist) {
        sCmd = P.RenameScript(P.Table.Schema, P.currentTable.Name, P.Table.Name);
        if (!P.ExecuteScriptNonQuery(sCmd)) {
          return false;
        }
        if (!P.RestorePkName(P.oNewClusteredIndex)) {
          return false;
        }
        P.currentTable = P.Table.ObjKey;
      }
      return true;
    }

    public override bool SplitPartitions() {
      string sCmd;
      int boundsCount;
      if (P.Function.BoundarySide == BoundarySide.Left) {
        boundsCount = P.Function.Bounds.Count - 2;
        // Bounds 0 through Count-2 are split in ascending order, each on the filegroup at the same
        // index. For example, with 4 bounds i runs 0, 1, 2 and the last bound is not split here.
        for (int i = 0; i <= boundsCount; i++) {
          sCmd = WorkScheme.NextUsedFgScript(P.Scheme.Filegroups[i]);
          if (!P.ExecuteScriptNonQuery(sCmd)) {
            return false;
          }
          sCmd = WorkFunction.SplitScript(P.Function.Bounds[i]);
          if (!P.ExecuteScriptNonQuery(sCmd)) {
            return false;
          }
          // Each split bound is also added to the in-memory work function, so it matches the
          // server-side function when AfterSplitting builds its auxiliary scheme from it.
          WorkFunction.Bounds.AddBound(P.Function.Bounds[i]);
          P.OnPartStepComplete(i);
        }
      } else {
          boundsCount = 1;
          // RIGHT walks down from the last bound to index 1, using filegroup i + 1. For example,
          // with 4 bounds i runs 3, 2, 1 on filegroups 4, 3, 2, and bound 0 is not split here.
          for (int i = P.Function.Bounds.Count - 1; i >= boundsCount; i--) {
            sCmd = WorkScheme.NextUsedFgScript(P.Scheme.Filegroups[i + 1]);
            if (!P.ExecuteScriptNonQuery(sCmd)) {
              return false;
            }
            sCmd = WorkFunction.SplitScript(P.Function.Bounds[i]);
            if (!P.ExecuteScriptNonQuery(sCmd)) {
              return false;
            }
            WorkFunction.Bounds.AddBound(P.Function.Bounds[i]);
            P.OnPartStepComplete(i);
          }
        }
      
      return true;
    }

    public override bool AfterSplitting() {
      string sCmd;
      int soleFg;
      if (P.Function.BoundarySide == BoundarySide.Left) {
        // soleFg is the target scheme position that the auxiliary scheme fills with the table's
        // current filegroup: Count-2 for LEFT and 1 for RIGHT. For example, 5 filegroups under
        // LEFT give index 3.
        soleFg = P.Scheme.Filegroups.Count - 2;
      } else {
        soleFg = 1;
      }

      // The auxiliary scheme reuses the work scheme's name and the work function, and lists the
      // target filegroups except at soleFg, so it describes the objects now on the server.
      PartitionScheme auxScheme = new PartitionScheme(WorkScheme.Name, WorkFunction);

      foreach (string fg in P.Scheme.Filegroups) {
        auxScheme.Filegroups.Add(fg);
      }
      
            auxScheme.Filegroups[soleFg] = P.Table.Space.Name;

      DbIndexCollection indexes = new DbIndexCollection();

      if (P.oNewClusteredIndex != null) {
        indexes.Add(P.oNewClusteredIndex.Clone());
      }

      DbTable auxTable = new DbTable(P.Table, P.currentTable.Name, auxScheme, P.Parameter.Name, indexes);

      FilegroupChanger changer = new FilegroupChanger(P.Db, auxTable);
      // The changer runs without its own transaction. On failure changer_Failed appends its
      // commands, and the early return skips the second append below.
      changer.NeedTransaction = false;

      SqlExEventHandler exHandler1 = new SqlExEventHandler(changer_Failed);
      changer.Failed += exHandler1;
      changer.ChangeFileGroup(soleFg, P.Db.Filegroups[P.Scheme.Filegroups[soleFg]]);
      changer.Failed -= exHandler1;

      if (changer.WasError) {
        return false;
      }
     
      P.Commands.AddRange(changer.Commands);

      // With an existing scheme or function, the final table is rebuilt on the target scheme
      // (created now if it is new), each partition is switched in one by one, and the temporary
      // table and work scheme are dropped.
      if (P.bSchemeExist || P.bFunctionExist) {
        if (!P.bSchemeExist) {
          sCmd = P.Scheme.CreationScript;
          if (!P.ExecuteScriptNonQuery(sCmd)) {
            return false;
          }
        }
        sCmd = P.Table.TableCreationScript(P.Table.ObjKey, P.Scheme, P.Parameter.Name, P.oNewClusteredIndex);
        if (!P.ExecuteScriptNonQuery(sCmd)) {
          return false;
        }
        if (!P.RestorePkName(P.oNewClusteredIndex)) {
          return false;
        }

        for (int i = 0; i < P.Scheme.Filegroups.Count; i++) {
          // Partition numbers are 1-based, so scheme position i is partition i + 1 in both tables.
          if (!P.SwitchAtomic(P.currentTable, i + 1, P.Table.ObjKey, i + 1)) {
            return false;
          }
        }
        sCmd = P.Scripter.DropTable(P.currentTable);
        if (!P.ExecuteScriptNonQuery(sCmd)) {
          return false;
        }
        sCmd = WorkScheme.DropScript;
        if (!P.ExecuteScriptNonQuery(sCmd)) {
          return false;
        }
      }
      // The work function got a free name only when the target function existed; otherwise it
      // already is the real function and stays.
      if (P.bFunctionExist) {
        sCmd = WorkFunction.DropScript;
        if (!P.ExecuteScriptNonQuery(sCmd)) {
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Runs when the filegroup change fails. It keeps the commands issued up to the failure and
    /// forwards the error information.
    /// </summary>
    private void changer_Failed(object sender, SqlExEventArgs e) {
      FilegroupChanger changer = (FilegroupChanger) sender;
      P.Commands.AddRange(changer.Commands);
      P.OnFailed(e.Info);
    }
  }
}
