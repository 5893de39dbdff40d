/*
 * Models a partition function: its parameter column, LEFT or RIGHT boundary side and ordered
 * bounds. From these it produces CREATE, DROP, SPLIT and MERGE scripts, per-partition range
 * conditions and a text summary. Partition indexes are 0-based, and partition p lies between
 * Bounds[p-1] and Bounds[p]. When the PseudoRight option is set, CloneWithLeftAligning can turn a
 * RIGHT function into a LEFT one. PartFunctionDictionary stores functions keyed by name.
 */
using System;
using System.Data;
using System.Data.SqlTypes;
using System.Collections;
using System.Collections.Specialized;

namespace SpmEngine {
  public class PartitionFunction: TopDbObject {
    public readonly DbColumn Parameter;
    public BoundarySide BoundarySide;
    public readonly BoundsContainer Bounds;

    public override string DbType {
      get { return "partition function";}
    }
    public PartitionFunction CloneWithLeftAligning(string newName) {
      return new PartitionFunction(newName, this);
    }


    private PartitionFunction(string name, PartitionFunction function): base(name) {
      Parameter = function.Parameter;
      // Conversion is tried only for RIGHT functions with PseudoRight on. bCan is reused, so a
      // failed ApplyPseudo also keeps the RIGHT side together with the original bounds.
      if (function.BoundarySide == BoundarySide.Right && EnvOptions.Inst.PseudoRight) {
        bool bCan = GenOptions.Inst.CanIncDec(function.Parameter);
        if (bCan) {
          Bounds = ApplyPseudo(function.Bounds, function.Parameter, out bCan);
        } else {
          Bounds = function.Bounds;
        }
        if (bCan) {
          // For an int column, RIGHT (100) and LEFT (99) divide values the same way, which is why
          // bounds moved to their previous values allow a LEFT side.
          BoundarySide = BoundarySide.Left;
        } else {
          BoundarySide = function.BoundarySide;
        }
      } else {
        BoundarySide = function.BoundarySide;
        Bounds = function.Bounds;
      }
    }
    public PartitionFunction(string name, BoundarySide boundarySide, DbColumn column, BoundsContainer bounds): base(name) {
      BoundarySide = boundarySide;
      Bounds = bounds;
      Parameter = column;
    }

    internal PartitionFunction(string name, BoundarySide boundarySide, SqlDataType type): this(name, boundarySide, new DbColumn(string.Empty, type, 0)) {
    }
    internal PartitionFunction(string name, BoundarySide boundarySide, SqlDataType type, short length): this(name, boundarySide, new DbColumn(string.Empty, type, DbColumn.CharLength(type, length))) {
    }

    public PartitionFunction(string name, BoundarySide boundarySide, DbColumn column): base(name) {
      BoundarySide = boundarySide;
      Bounds = new BoundsContainer(column.SqlType);
      Parameter = column;  
    }
    /// <summary>
    /// Преобразует границы правой функции в границы левой;
    /// если хотя бы для одной границы нельзя вычислить Previous - возвращает границы без изменений
    /// </summary>
    public BoundsContainer ApplyPseudo(BoundsContainer bounds, DbColumn parameter, out bool bCan) {
      bCan = true;
      bool bRet;
      BoundsContainer res = new BoundsContainer(parameter.SqlType);
      for (int i = 0; i < bounds.Count; i++) {
        // DecObject setting its out flag counts as failure, and the untouched input container is
        // returned at once.
        res.AddBound(GenOptions.Inst.DecObject(bounds[i], parameter, out bRet));
        if (bRet) {
          bCan = false;
          return bounds;
        }
      }
      return res;
    }
    internal void AddBounds(params object[] bounds) {
      foreach (object b in bounds) {
        Bounds.AddBound(b);
      }
    }
    public object GetBoundForPartition(int partitionID, bool lower) {
      if (lower) {
        // With bounds 10 and 20, partition 0 has no lower bound, partition 1 lies between 10 and
        // 20, and partition 2 (index equal to Count) has no upper bound.
        if (partitionID == 0) {
          return null;
        } else {
          return Bounds[partitionID - 1];
        }
      } else {
        if (partitionID >= Bounds.Count) {
          return null;
        } else {
          return Bounds[partitionID];
        }
      }
    }
    public string GetConditionForPartition(int partitionID) {
      return GetConditionForPartition(partitionID, false, "x", false);
    }
    /// <summary>
    /// The display form chains both bounds around the column, as in 10 &lt; x &lt;= 20. The script
    /// form joins two comparisons, as in 10 &lt; c AND c &lt;= 20 (LEFT, partition 1, bounds
    /// rendered as 10 and 20). LEFT makes the upper bound inclusive and RIGHT the lower one, while
    /// onlyInside makes both strict.
    /// </summary>
    public string GetConditionForPartition(int partitionID, bool onlyInside, string column, bool forScript) {

      object lowerBound = GetBoundForPartition(partitionID, true);
      object upperBound = GetBoundForPartition(partitionID, false);

      FormatType format = forScript? FormatType.Script: FormatType.Display;

      string res = string.Empty;

      if (lowerBound != null) {
        res += GenOptions.Inst.ValueToString(lowerBound, Parameter.SqlType, format);
        if (onlyInside) {
          res += " < ";
        } else if (BoundarySide == BoundarySide.Left) {
          res += " < ";
        } else {
          res += " <= ";
        }
        if (forScript) {
          res += column;
        }
      }

      // The display form always includes the column. The script form adds AND only when both
      // bounds exist, so with no bounds the script condition is empty.
      if (forScript) {
        if (lowerBound != null && upperBound != null) {
          res += " AND ";
        }
      } else {
        res += column;
      }
      if (upperBound != null) {
        if (forScript) {
          res += column;
        }
        if (onlyInside) {
          res += " < ";
        } else if (BoundarySide == BoundarySide.Left) {
          res += " <= ";
        } else {
          res += " < ";
        }
        res += GenOptions.Inst.ValueToString(upperBound, Parameter.SqlType, format);
      }
      return res;
    }

    /// <summary>
    /// A new bound must lie strictly between the partition's existing bounds: equal values are
    /// rejected, and a missing bound leaves that side open.
    /// </summary>
    public bool IsValidNewBoundForRange(int partitionID, IComparable value) {
      if (value == null) {
        return false;
      }
      IComparable lowerBound = (IComparable) GetBoundForPartition(partitionID, true);
      IComparable upperBound = (IComparable) GetBoundForPartition(partitionID, false);
      int iCompr;
      if (lowerBound != null) {
        iCompr = value.CompareTo(lowerBound);
        if (iCompr <= 0) {
          return false;
        }
      }
      if (upperBound != null) {
        iCompr = value.CompareTo(upperBound);
        if (iCompr >= 0) {
          return false;
        }
      }
      return true;
    }

    public override string DropScript {
      get { return string.Format("DROP PARTITION FUNCTION {0}", NameQuoted); }
    }

    public override string CreationScript {
      get {
        string bounds = string.Empty;
        // Bounds are joined with ", " and the trailing separator is cut; with no bounds the script
        // ends in FOR VALUES ().
        if (Bounds.Count > 0) {
          foreach (object bound in Bounds) {
            bounds += GenOptions.Inst.ValueToString(bound, Parameter.SqlType) + ", ";
          }
          bounds = bounds.Remove(bounds.Length - 2, 2);
        }

        return string.Format("CREATE PARTITION FUNCTION {0} ({1}) AS RANGE {2} FOR VALUES ({3})",
          NameQuoted, Parameter.ParameterToString(true, true),
          (BoundarySide == BoundarySide.Left)? "LEFT": "RIGHT", bounds);
      }
    }

    public string SplitScript(object bound) {

      string script = string.Format("ALTER PARTITION FUNCTION {0}() SPLIT RANGE ({1})",
          NameQuoted, GenOptions.Inst.ValueToString(bound, Parameter.SqlType));

      return script;
    }
    public string MergeScript(object bound) {

      string script = string.Format("ALTER PARTITION FUNCTION {0}() MERGE RANGE ({1})",
          NameQuoted, GenOptions.Inst.ValueToString(bound, Parameter.SqlType, FormatType.Script));

      return script;
    }
    public string GetSummary() {
      string sBoundarySide = ((this.BoundarySide == BoundarySide.Left) ? "LEFT" : "RIGHT");
      string sBounds = string.Empty;

      if (Bounds.Count > 0) {
        for (int i = 0; i < Bounds.Count; i++) {
          sBounds += "\t" + GenOptions.Inst.ValueToString(Bounds[i], Parameter.SqlType, FormatType.Display) + ",\r\n";
        }
        // Cuts the three characters of the final comma and line break from the last bound line.
        sBounds = sBounds.Remove(sBounds.Length - 3, 3);
      }

      return
        string.Format("Parameter type:\r\n\t{0}\r\nFunction type:\r\n\t{1} partition function\r\nBoundaries:\r\n{2}",
        Parameter.ParameterToString(false, false), sBoundarySide,
        sBounds);
    }

    public StringCollection GetRanges() {
      return Bounds.GetRanges(BoundarySide);
    }
  }
  public class PartFunctionDictionary: DictionaryBase {
    public PartitionFunction this[string key] {
      // A missing key returns null rather than throwing.
      get { return (PartitionFunction) Dictionary[key]; }
      set { Dictionary[key] = value; }
    }
    public ICollection Keys {
      get { return Dictionary.Keys; }
    }
    public ICollection Values {
      get { return Dictionary.Values; }
    }
    public void Add(PartitionFunction value) {
      // Functions are keyed by Name, and adding a second one with the same name throws, as
      // DictionaryBase's Hashtable does for duplicate keys.
      Dictionary.Add(value.Name, value);
    }
    public bool Contains(string key) {
      return Dictionary.Contains(key);
    }
    public void Remove(string key) {
      Dictionary.Remove(key);
    }

  }
}
