/*
 * A wizard dialog leads the user through choosing a nonpartitioned table, a partitioning key
 * column, index alignment, an existing or new partition scheme, ranges, filegroups and object
 * names, and then runs the partitioning on a worker thread. Navigation goes through the Step
 * property. Next calls MayIncStep to validate and commit the page, IncStep to choose the following
 * page, PrepareStep to load it, and FocusFirstElement. Back mirrors the pages IncStep skips.
 * Earlier choices live in fields such as Table, Parameter, Scheme and four index collections kept
 * parallel with the rows of listIndexes, and dirty flags decide when lists are reloaded. On the
 * Progress page DoIt builds the output indexes and runs a BulkPartitioner, whose events are passed
 * to the UI thread with Invoke to drive the phase list, the copy bar, the elapsed-time label and
 * the final Finish state.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Threading;
using System.Windows.Forms;
using System.Globalization;


namespace SpmGuiExe
{
  using SpmEngine;
  using SpmEngine.Operators;

  /// <summary>
  /// Dialog class for creating partition scheme.
  /// </summary>
  internal class PartitionForm : TemplateForm
  {
    #region Consts

    /// <summary>
    /// A marker stored in IndexDataSpaces in place of a data-space name. UpdateIndex and DoIt
    /// compare against it to put an index on the partition scheme, partitioned on the key column.
    /// </summary>
    private const string TableSchemeItemString = "<table scheme>";
    /// <summary>
    /// These fill the last cell of each index row. MayIncStep compares that cell, lowercased, with
    /// "aligned", so AlignedString must equal that word apart from case.
    /// </summary>
    private const string AlignedString = "Aligned";
    private const string NotAlignedString = "Not aligned";

    /// <summary>
    /// The table chosen on the first step. It starts null, so the first pick counts as a change and
    /// sets both reload flags.
    /// </summary>
    public DbTable Table;
    /// <summary>
    /// The key column chosen on the Columns step. A different column sets only bNeedUpdateIndexes,
    /// because the column list does not depend on it.
    /// </summary>
    private DbColumn Parameter;
    /// <summary>
    /// Indexes, SourceIndexes, IndexDataSpaces and IndexEnables stay null until LoadIndexes first
    /// runs on the Indexes step. Code that reads them is reached only after that step has been
    /// shown.
    /// </summary>
    private DbIndexCollection Indexes;
    private DbIndexCollection SourceIndexes;
    private StringCollection IndexDataSpaces;
    /// <summary>
    /// Mirrors the check boxes of listIndexes through listIndexes_ItemCheck. DoIt leaves out every
    /// index whose flag is false.
    /// </summary>
    private BoolCollection IndexEnables;
    /// <summary>
    /// Set on the Scheme step only in existing-scheme mode. In new-scheme mode it keeps any earlier
    /// pick, but DoIt and PrepareStep read it only when radioExisting is checked.
    /// </summary>
    private PartitionScheme Scheme;
    /// <summary>
    /// Created in DoIt on the worker thread. Form_Closing holds the dialog open only while it is
    /// non-null, and OnComplete reads WasError and TrialLimitation from it.
    /// </summary>
    private BulkPartitioner partitioner;
    private readonly Database Db;

    /// <summary>
    /// Set by IncStep when leaving Columns. buttonBack_Click reads it to return to the right page,
    /// and DoIt reads it to decide whether the user's index edits apply.
    /// </summary>
    private bool indexesStepVisible = false;
    /// <summary>
    /// Both flags start false, but the first table pick sets them, because Table starts null.
    /// </summary>
    private bool bNeedUpdateIndexes;
    private bool bNeedUpdateColumns;
    /// <summary>
    /// The worker that runs DoIt. PrepareStep starts it when the Progress page is entered.
    /// </summary>
    private System.Threading.Thread thread;
    /// <summary>
    /// The base time for UpdateTimeLabel. PrepareStep sets it just before the timer starts.
    /// </summary>
    private DateTime dtStartTime;
    private System.Windows.Forms.Timer timer;

    /// <summary>
    /// The numeric values double as positions in panels, sSteps and iStepTitleLens, and Step+1 and
    /// Step-1 in IncStep and buttonBack_Click rely on the page order. Unknown is used only as the
    /// initial value.
    /// </summary>
    enum WizardStep
    {
      Tables = 0,
      Columns,
      Indexes,
      Scheme,
      Ranges,
      FileGroups,
      ObjectNames,
      Progress,
      Unknown
    } ;
    /// <summary>
    /// Starts as Unknown so the constructor's first assignment of Tables is not skipped by the
    /// equality check in the Step setter.
    /// </summary>
    private WizardStep _Step = WizardStep.Unknown;
    /// <summary>
    /// Titles are indexed by the WizardStep value, from Tables through ObjectNames. Progress has no
    /// entry because DisplayStep hides the strip on that step.
    /// </summary>
    private string[] sSteps = new string[]{
      "Table"          , "Partition Key"     , "Indexes"    , "Scheme"    ,
      "Partition Ranges",  "Filegroups"      , "Ready to Start" } ;
    /// <summary>
    /// Width of each entry in sSteps, position for position. DisplayStep scales it by
    /// Painting.ScaleFactor to place the next arrow.
    /// </summary>
    private int[] iStepTitleLens = new int[]{
      25      , 60           , 38, 35,
      77      , 47           , 69 };
    #endregion


    #region Constructor, Destructor
    /// <summary>
    /// Initializes new instance of the <b>PartitionForm</b> class.
    /// </summary>
    /// <param name="db"></param>
    public PartitionForm( Database db)
      : base()
    {
      // Every later step reads tables, columns, schemes, functions and foreign keys from this
      // Database.
      Db = db;
      
      InitializeComponent();
      // Enter clicks buttonOK, so it triggers Next and Start, and Escape clicks buttonCancel.
      AcceptButton = buttonOK;
      CancelButton = buttonCancel;
      
      // Order must match WizardStep, because the Step setter calls ShowPanel((int)_Step).
      panels = new Panel[]{ panelTables, panelColumns, panelIndexes, 
        panelSchemes, panelRanges, panelFileGroups, 
        panelObjectNames, panelProgress };

      // This runs after InitializeComponent, because it attaches handlers to the controls created
      // there.
      LinkHandlers();
      Initialize();
      // ctrlLimits is given the ranges editor here. On the Ranges step PrepareStep passes it the
      // table and key, then loads or fetches the limits.
      ctrlLimits.Initialize(Db, ctrlRanges);
      ctrlLimits.ControlledControls = new Control[] {ctrlRanges, buttonOK, buttonCancel, buttonBack};
      // The four labels name the phases that OnPartitionEventRaised later marks through
      // PartitionerEvent: Preparing, Copying, IndexCreating and Finishing.
      progressOperations.Initialize(
        new string[] {
                      "Preparing the partitioning",
                      "Copying data",
                      "Creating indexes",
                      "Completing the process"} );
      LoadTables();
      labelTables.Text = 
        string.Format("Nonpartitioned tables in the {0} database", 
        Db.FullName);
      // Assigning the first step runs the setter, which sets the buttons, draws the step strip,
      // shows the panel and sets the title.
      Step = WizardStep.Tables ;
    }
    #endregion

    #region Event handlers
    /// <summary>
    /// The Tables, Columns and Scheme lists share one double-click handler, so a double-click on
    /// any of them runs the same path as the OK button.
    /// </summary>
    private void LinkHandlers()
    {
      // Form_Closing is what keeps the dialog open while a partitioner run can still be aborted.
      Closing += new CancelEventHandler(Form_Closing);
      HelpRequested += new HelpEventHandler(Form_HelpRequested);
      this.buttonBack.Click += new EventHandler(buttonBack_Click);
      this.buttonOK.Click += new EventHandler(buttonOK_Click);
      this.listTables.DoubleClick += new EventHandler(list_DoubleClick);
      this.listColumns.DoubleClick += new EventHandler(list_DoubleClick);
      this.listSchemes.DoubleClick += new EventHandler(list_DoubleClick);
      this.radioNewScheme.CheckedChanged += new EventHandler(radioNewScheme_CheckedChanged);
      this.listIndexes.SelectedIndexChanged += new EventHandler(listIndexes_SelectedIndexChanged);
      this.listIndexes.ItemCheck += new ItemCheckEventHandler(listIndexes_ItemCheck);
      this.ctrlIndexes.IndexChanged += new EventHandler(ctrlIndexes_IndexChanged);
      this.labelIndexesPage.LinkClicked += new LinkLabelLinkClickedEventHandler(labelIndexesPage_LinkClicked);
    }
    #endregion

    #region Loading, Saving, Initializing

    /// <summary>
    /// This supplies the heading text for the current page. ObjectNames reuses "Ready to Start"
    /// from the step strip, and Unknown falls through to an empty title.
    /// </summary>
    string GetStepTitle()
    {
      switch (Step)
      {
        case WizardStep.Tables:
          return "Choose table for partitioning";
        case  WizardStep.Columns:
          return  "Define the partitioning key";
        case  WizardStep.Indexes:
          return  "Specify which indexes should be aligned";
        case  WizardStep.Scheme:
          return  "Specify the partition scheme";
        case  WizardStep.Ranges:
          return  "Specify partition ranges";
        case  WizardStep.FileGroups:
          return  "Map partition ranges to filegroups";
        case  WizardStep.ObjectNames:
          return  "Ready to Start";
        case  WizardStep.Progress:
          return  "Wait for the partitioning to complete...";
      }
      return string.Empty;
    }

    WizardStep Step
    {
      get { return _Step; }
      set
      {
        // Setting the current step again does nothing. The strip is not redrawn and the panel is
        // not reshown.
        if (_Step == value)
          return;
        // The field is stored before the UI updates below, because DisplayStep, ShowPanel and
        // GetStepTitle all read the new step.
        _Step = value;

        // Back is disabled on the first step and while data is being copied.
        buttonBack.Enabled = 
          (_Step != WizardStep.Tables) && 
          (_Step != WizardStep.Progress) ;
        // OK stays disabled during Progress until OnComplete re-enables it as Finish.
        buttonOK.Enabled = _Step != WizardStep.Progress ;
        buttonCancel.Enabled = true ;
        // The designer gives buttonOK DialogResult.OK. The first assignment of Tables resets it to
        // None here, which is what lets buttonOK_Click run the wizard instead of returning early
        // and closing the dialog.
        switch (_Step)
        {
          case WizardStep.ObjectNames:
            this.buttonOK.DialogResult = DialogResult.None;
            buttonOK.Text = "&Start";
            break;
          default:
            this.buttonOK.DialogResult = DialogResult.None;
            buttonOK.Text = "&Next";
            break;
        }
        // The step strip is redrawn before the panel changes, so both show the new step together.
        DisplayStep();
        ShowPanel((int)_Step);
        Title = GetStepTitle();
      }
    }
    /// <summary>
    /// Back only changes Step. It does not call PrepareStep, so the earlier page reappears with the
    /// selections the user left on it.
    /// </summary>
    private void buttonBack_Click(object sender, EventArgs e)
    {
      // Back mirrors the skips made by IncStep. Indexes is shown only when indexesStepVisible is
      // set, and Ranges and FileGroups are skipped when an existing scheme is used.
      switch (Step)
      {
        case WizardStep.Scheme:
          if (indexesStepVisible)
          {
            Step = WizardStep.Indexes;
          }
          else 
          {
            Step = WizardStep.Columns;
          }
          break;
        case WizardStep.ObjectNames:
          // With an existing scheme the Ranges and FileGroups pages were never visited, so Back
          // returns straight to Scheme.
          if (this.radioExisting.Checked)
            Step = WizardStep.Scheme;
          else 
            Step = WizardStep.FileGroups;
          break;
        default:
          // Every other step steps back by one enum position, so the enum order is the page order.
          Step = Step-1 ;
          break;
      }
      // Focus moves to the first control of the page that is now shown.
      FocusFirstElement();
    }

    /// <summary>
    /// This validates the current page and commits its choices into the fields. On any problem it
    /// shows a message and returns false, so the step does not change. FileGroups and Progress have
    /// no checks.
    /// </summary>
    bool MayIncStep()
    {
      switch (Step)
      {
        case WizardStep.Tables:
          if (listTables.SelectedItems.Count==0)
          {
            MessageBox.Show("Select table for partitioning.",
              ApplicationInfo.ProductName, MessageBoxButtons.OK,
              MessageBoxIcon.Information);
            return false;
          }
          // listTables has MultiSelect off, so the first selected item is the only one.
          string sTable = listTables.SelectedItems[0].Text;
          // The row text is the table's FullName from LoadTables, used here as the key into
          // Db.Tables. A missing entry shows a message instead of advancing.
          DbTable oTable = Db.Tables[sTable]  ;
          if (oTable==null)
          {
            MessageBox.Show(
              string.Format("Cannot retreive the list of columns of the {0} table.",
              sTable), ApplicationInfo.ProductName, MessageBoxButtons.OK, 
              MessageBoxIcon.Information);
            return false;
          }
          // Picking the same table again keeps the column and index edits. A different table
          // forces both lists to be reloaded.
          if (oTable!=Table)
          {
            Table = oTable;
            bNeedUpdateIndexes = true;
            bNeedUpdateColumns = true;
          }
        break;
        case WizardStep.Columns:
          if (listColumns.SelectedItems.Count==0)
          {
            MessageBox.Show("Specify column that will be used as the partitioning key.",
              ApplicationInfo.ProductName, MessageBoxButtons.OK,
              MessageBoxIcon.Information);
            return false;
          }
          string sColumn = listColumns.SelectedItems[0].Text;
          // The first cell holds the column name, as set by LoadColumns.
          DbColumn oParam = Table.Columns[sColumn] ;
          if (oParam==null)
          {
            MessageBox.Show(
              string.Format("The {0} column does not exist in the {1} table.",
              sColumn, Table.Name), ApplicationInfo.ProductName, MessageBoxButtons.OK, 
              MessageBoxIcon.Warning);
            return false;
          }
          // Types that GenOptions does not support are refused before Parameter is replaced, so
          // the previous key stays in effect.
          if (! GenOptions.Inst.IsSupportedType(oParam.SqlType))
          {
            MessageBox.Show(
              string.Format("A column of data type {0} cannot be used as the partitioning key",
              oParam.TypeName), ApplicationInfo.ProductName, 
              MessageBoxButtons.OK, 
              MessageBoxIcon.Warning);
            return false;
          }
          // A new key changes which indexes are aligned, so only the index list is reloaded. The
          // column list stays valid.
          if (Parameter!=oParam)
          {
            Parameter = oParam;
            bNeedUpdateIndexes = true;
          }
        break;

        case WizardStep.Indexes:

          // This becomes true for any checked index that is not aligned and not clustered. Those
          // indexes only trigger the warning below.
          bool IsNotAlignedWereChoosen = false;
          // Rows of listIndexes and entries of Indexes share positions. LoadIndexes skips XML
          // indexes in both.
          for (int i=0; i<Indexes.Count; i++)
          {
            if (listIndexes.Items[i].Checked)
            {
              //check if the index is aligned
              if (!(listIndexes.Items[i].SubItems[4].Text.ToLower()=="aligned")) 
              {
                // A checked clustered index that is not aligned stops the wizard, and its row is
                // selected so the user can edit it.
                if (Indexes[i].Clustered)
                {
                    MessageBox.Show("A clustered index must be aligned.",
                    ApplicationInfo.ProductName,
                    MessageBoxButtons.OK, 
                    MessageBoxIcon.Warning);

                  this.listIndexes.Items[i].Selected=true;
                  this.listIndexes.Items[i].Focused = true;
                  this.listIndexes.Focus();
                  return false;
                }
                IsNotAlignedWereChoosen = true;
              }
            }
          }

          //check restrictions
          if (IsNotAlignedWereChoosen)
          {
            // The warning can be turned off through the "WarnNotAlignedIndexes" registry value,
            // which the check box in the message box writes.
            using (RegistryWork RegWork = new RegistryWork())
            {
              // The default of true means the warning appears until the user turns it off.
              bool warn = RegWork.GetBool("WarnNotAlignedIndexes", true);
              if (warn)
              {
                string s = "It is highly recommended to make the indexes aligned, otherwise you won't be able to switch data between tables. Do you want to continue anyway?";
                using (CommonUI.CheckMsgBox Mb = new CommonUI.CheckMsgBox(s, MessageBoxButtons.YesNo)) 
                {
                  DialogResult Dres = Mb.ShowDialog(this);
                  // The check-box choice is stored whatever the answer. Any answer other than Yes
                  // keeps the user on the Indexes page.
                  RegWork.SetValue("WarnNotAlignedIndexes", !Mb.DontShowInFuture);
                  if (DialogResult.Yes != Dres) return false;
                }
              }
            }
          }


          // Any foreign key that points at this table needs a checked index with exactly the same
          // column list. If there is none, its name is collected and the user is told it will be
          // dropped.
          string NotKeyedForeignKeys = string.Empty;
          // Only foreign keys whose RefTable is the chosen table count here, that is, keys in
          // other tables that reference it.
          foreach (DbForeignKey fk in Db.ForeignKeys)
          {
            if (fk.RefTable==Table)
            {
              // The match is an exact comparison of ColumnsToString results, so the column order
              // must agree as well as the names.
              string FkKeyColumns = fk.ColumnsToString(true, false);
              bool IndexColumnsMatchKey = false;
              for (int i=0; i<Indexes.Count; i++)
              {
                if (listIndexes.Items[i].Checked)
                {
                  DbIndex index = Indexes[i] ;
                  string IndexKeyColumns = index.ColumnsToString(false, false);
                  if (IndexKeyColumns==FkKeyColumns)
                  {
                      IndexColumnsMatchKey = true;
                      break;
                  }
                }
              }
              if (!IndexColumnsMatchKey)
              {
                // Names are joined with ", ". Remove then strips the trailing two characters, so
                // "FK_A, FK_B, " becomes "FK_A, FK_B".
                NotKeyedForeignKeys += fk.Name + ", ";
              }
            }
          }
          if (NotKeyedForeignKeys.Length>0)
          {
            string Msg = string.Format("The foreign keys {0} that reference the {1} table will be dropped, since there won't be appropriate indexes defined upon the table.",
              NotKeyedForeignKeys.Remove(NotKeyedForeignKeys.Length-2, 2), Table.FullName);
            DialogResult Res = MessageBox.Show(Msg, 
              ApplicationInfo.ProductName, MessageBoxButtons.OKCancel,
              MessageBoxIcon.Warning);
            // Cancel keeps the user on the Indexes page, where the index choices can still be
            // changed.
            if (Res!=DialogResult.OK) return false;
          }
          break;
        case WizardStep.Scheme:
          // A new scheme needs nothing here. Its layout is set on the Ranges and FileGroups steps.
          if (radioExisting.Checked)
          {
            if (listSchemes.SelectedItems.Count==0)
            {
              MessageBox.Show("Specify partition scheme.",
                ApplicationInfo.ProductName, MessageBoxButtons.OK,
                MessageBoxIcon.Information);
              return false;
            }
            string sScheme = listSchemes.SelectedItems[0].Text;
            // The row text is a scheme name, as written by FillSchemesList.
            Scheme = Db.Schemes[sScheme];
            if (Scheme==null)
            {
              MessageBox.Show(
                string.Format("The {0} partition scheme does not exist in the database.",
                sScheme),
                ApplicationInfo.ProductName, MessageBoxButtons.OK, 
                MessageBoxIcon.Warning);
              return false;
            }
          }
        break;
        case WizardStep.Ranges:
          // The ranges editor reports whether ranges have been defined. Without them the
          // FileGroups page would have no function to lay out.
          if (!ctrlRanges.RangesIsCreated)
          {
            MessageBox.Show("To continue, specify partition ranges.",
              ApplicationInfo.ProductName, MessageBoxButtons.OK,
              MessageBoxIcon.Information);
            return false;
          }
        break;
        case WizardStep.ObjectNames:
          // Names are checked only for a new scheme. For an existing scheme the boxes are
          // read-only and show the current names.
          if (radioNewScheme.Checked)
          {
            string functionName = textFunctionName.Text.Trim();
            string schemeName = textSchemeName.Text.Trim();
            if (functionName.Length==0)
            {
              MessageBox.Show("Specify partition function name.",
                ApplicationInfo.ProductName, MessageBoxButtons.OK,
                MessageBoxIcon.Information);
              textFunctionName.Focus();
              return false;
            }
            if (schemeName.Length==0)
            {
              MessageBox.Show("Specify partition scheme name.",
                ApplicationInfo.ProductName, MessageBoxButtons.OK,
                MessageBoxIcon.Information);
              textSchemeName.Focus();
              return false;
            }
            // The trimmed names must not already exist in Db.Functions or Db.Schemes. Focus goes
            // to the box that needs to change.
            if (Db.Functions[functionName]!=null)
            {
              MessageBox.Show(
                string.Format("The {0} partition function already exists in the database.",
                functionName),
                ApplicationInfo.ProductName, MessageBoxButtons.OK, 
                MessageBoxIcon.Information);
              textFunctionName.Focus();
              return false;
            }
            if (Db.Schemes[schemeName]!=null)
            {
              MessageBox.Show(
                string.Format("The {0} partition scheme already exists in the database.",
                schemeName),
                ApplicationInfo.ProductName, MessageBoxButtons.OK, 
                MessageBoxIcon.Information);
              textSchemeName.Focus();
              return false;
            }
          }

          // A nullable key column is refused only if it actually holds a NULL. The TOP 1 query
          // stops at the first such row.
          if (Table!=null && Parameter!=null && Parameter.Nullable)
          {
            // The quoted name forms are used so that names needing delimiters still form a valid
            // query.
            string script = string.Format("select TOP 1 {0} from {1} WHERE {0} IS NULL",
              Parameter.NameQuoted, Table.FullNameQuoted) ;
            // The result arrives as an object holding either an SqlErrorInfo or an IDataReader.
            // Any other result skips the NULL check.
            object oResult = Db.ExecuteScriptReader(script) ;
            // A failed query stops the wizard on this step and shows the SQL error.
            if (oResult is SqlErrorInfo)
            {
              SqlErrorForm.Show( this, (SqlErrorInfo)oResult, string.Empty);
              return false;
            }
            else if (oResult is IDataReader)
            {
              using ( IDataReader reader = (IDataReader) oResult )
              {
                if (reader!=null)
                {
                  // A row from Read means at least one NULL exists in the key column.
                  if (reader.Read())
                  {
                    MessageBox.Show("The partitioning cannot be performed because the column used as the partitioning key allows NULL-values.",
                      ApplicationInfo.ProductName, MessageBoxButtons.OK,
                      MessageBoxIcon.Warning);
                    return false;
                  }
                }
              }
            }
          }
        break;
      }


      // True lets buttonOK_Click go on to IncStep and PrepareStep.
      return true;
    }

    /// <summary>
    /// This only chooses the next page. PrepareStep then loads data for whatever Step became.
    /// </summary>
    void IncStep()
    {
      switch (Step)
      {
        case WizardStep.Columns:
          // The Indexes step appears only when some index on the table does not suit the chosen
          // key. Otherwise it is skipped and remembered in indexesStepVisible for Back.
          if (!Table.IsIndexesValidForPartCol(Parameter))
          {
            indexesStepVisible = true;
            Step = WizardStep.Indexes;
          }
          else
          {
            indexesStepVisible = false;
            Step = WizardStep.Scheme;
          }
          break;
        case WizardStep.Scheme:
        // An existing scheme already defines ranges and filegroups, so those two steps are
        // skipped.
        if (radioExisting.Checked)
          Step = WizardStep.ObjectNames;
        else
          Step = WizardStep.Ranges;
        break;
        case WizardStep.Indexes:
          // Indexes always leads to Scheme, whatever was chosen on the Indexes page.
          Step = WizardStep.Scheme;
          break;
        default:
          // The remaining forward moves are Tables to Columns, Ranges to FileGroups, FileGroups to
          // ObjectNames, and ObjectNames to Progress.
          Step = Step+1;
        break;
      }
    }

    /// <summary>
    /// This runs only on forward moves, after IncStep, and loads the page just entered. Tables
    /// needs nothing here because LoadTables ran in the constructor.
    /// </summary>
    void PrepareStep()
    {
      switch (Step)
      {
        case WizardStep.Columns:
          labelColumnsList.Text = string.Format("&Columns of the {0} table",
            Table.FullName);
          // Columns are reloaded only after a table change. That keeps the current selection when
          // the user comes back from a later step.
          if (bNeedUpdateColumns) LoadColumns();
          break;
        case WizardStep.Scheme:
          // The list is refilled on every entry, because the matching schemes depend on the
          // current key column.
          FillSchemesList();
        break;
        case WizardStep.Ranges:
          // Both controls get the current table and key before LoadState, so saved limits are
          // looked up for that pair.
          ctrlRanges.SetParameter(Parameter);
          ctrlLimits.SetObjects(Table, Parameter);
          // LoadState returns false when no saved limits exist for this table and key. The limits
          // are then fetched afresh.
          bool ok = ctrlLimits.LoadState();
          if (!ok)
            ctrlLimits.StartGettingLimits();
        break;
        case WizardStep.FileGroups:
          // The scheme control is set up again on each entry and given the function built from the
          // current ranges, along with the name of the table's current data space.
          schemeControl.Initialize(Db);
          schemeControl.ApplyFunction(ctrlRanges.GetFunction(string.Empty),
            Table.Space.Name);
        break;
        case WizardStep.ObjectNames:
          // In existing-scheme mode the boxes only display names, and MayIncStep skips the name
          // checks.
          this.textFunctionName.ReadOnly = 
            this.textSchemeName.ReadOnly = radioExisting.Checked ;

          this.labelWarnAction01.Text = 
            string.Format("{0} will create a partitioned table and load it with data from the {1} table. The {1} table will be replaced with the newly created partitioned table.",
            ApplicationInfo.ProductName, Table.FullName);
          
          if (radioExisting.Checked)
          {
            this.labelStructureDescription.Text =
              string.Format("Partitioning of the {0} table will be performed using the following objects:",
              Table.FullName);

            // With no scheme chosen the boxes are cleared, and break leaves the switch without
            // filling them.
            if (Scheme==null)
            {
              textFunctionName.Text = string.Empty;
              textSchemeName.Text = string.Empty;
              break;
            }
            textFunctionName.Text = Scheme.Function.Name ;
            textSchemeName.Text = Scheme.Name ;
          }
          else
          {
            this.labelStructureDescription.Text =
              "In the partitioning process, a new partition scheme and function will be created. Please enter names for the new database objects.";
            // In new-scheme mode the default names from Db replace any text typed on an earlier
            // visit.
            textFunctionName.Text = Db.GetDefaultName(typeof(PartitionFunction));
            textSchemeName.Text = Db.GetDefaultName(typeof(PartitionScheme));
          }
        break;
        case WizardStep.Indexes:
          labelIndexesList.Text = "&Indexes on table " + Table.FullName;
          // LoadIndexes returns at once unless the table or key changed, so edits survive a trip
          // back to Columns.
          LoadIndexes();
        break;
        case WizardStep.Progress:
          // The start time is set before the first label update and before the timer starts, so
          // the clock begins at 0:00:00.
          dtStartTime = DateTime.Now;
          // A false argument gives the plain running time, without the one-second minimum used at
          // the end.
          UpdateTimeLabel(false);
          if (timer==null)
          {
            timer = new System.Windows.Forms.Timer();
            // A Windows Forms timer ticks on the UI thread once a second. It is created once and
            // reused.
            timer.Interval = 1000;
            timer.Tick += new EventHandler(timer_Tick);
          }
          timer.Start();
          labelCurrentAction.Text = string.Empty;
          // The VoidDel wraps DoIt, and its Invoke method is the thread's start routine.
          VoidDel Act = new VoidDel(DoIt);
          thread = new System.Threading.Thread(Act.Invoke); 
          // The worker runs under the invariant culture, so anything it formats does not depend on
          // the user's regional settings.
          thread.CurrentCulture = CultureInfo.InvariantCulture;
          // Start returns at once, so the UI thread stays free to handle the Invoke calls from the
          // partitioner events.
          thread.Start();
        break;
      }
    }

    void timer_Tick(object sender, EventArgs e)
    {
      UpdateTimeLabel(false);
    }

    /// <summary>
    /// onEnd is true only from OnComplete and OnError, where a zero duration is shown as one
    /// second.
    /// </summary>
    void UpdateTimeLabel(bool onEnd)
    {
      // The span is measured from dtStartTime, set when the Progress page was entered.
      TimeSpan span = DateTime.Now - dtStartTime ;
      string sTime;
      // A run that ends in under a second is shown as 0:00:01 rather than 0:00:00.
      if ( onEnd && (span.TotalSeconds<1) )
        sTime = string.Format("{0}:{1}:{2}", 
          span.Hours, span.Minutes.ToString("D2"), (1).ToString("D2")) ;
      else
        sTime = string.Format("{0}:{1}:{2}", 
          span.Hours, span.Minutes.ToString("D2"), span.Seconds.ToString("D2")) ;

      // TimeSpan.Hours wraps at 24, so whole days are prefixed separately. For 26 h 5 min 3 s the
      // label reads "1 days 2:05:03".
      if (span.Days>0)
        sTime = span.Days + " days " + sTime;
      labelTime.Text = "Elapsed time: " + sTime ;
    }

    /// <summary>
    /// Ranges and Indexes pages have their own first control. Every other page uses the base class
    /// behaviour.
    /// </summary>
    protected override void FocusFirstElement()
    {
      switch (Step)
      {
        case WizardStep.Ranges:
          ctrlRanges.FocusFirstControl();
          break;
        case WizardStep.Indexes:
          listIndexes.Focus();
          break;
        default:
          base.FocusFirstElement();
          break;
      }
    }
    #endregion

    #region User interface event handlers
    /// <summary>
    /// The Next path is validate, advance, load, then focus. list_DoubleClick enters through here
    /// too.
    /// </summary>
    private void buttonOK_Click(object sender, EventArgs e)
    {
      // After completion the OK button carries DialogResult.OK and closes the form, so no wizard
      // step runs.
      if (buttonOK.DialogResult==DialogResult.OK) return;
      // A failed check leaves Step and every field that the check did not commit unchanged.
      if (!MayIncStep()) return;
      IncStep();
      PrepareStep();
      FocusFirstElement();
    }

    /// <summary>
    /// Only nonpartitioned tables are listed, sorted by DbTable's own ordering through
    /// ArrayList.Sort.
    /// </summary>
    void LoadTables()
    {
      this.labelTables.Text = string.Format("Nonpartitioned tables in the {0} database", Db.FullName);
      listTables.Items.Clear();

      ArrayList arTables = new ArrayList();
      foreach (DbTable table in Db.Tables.Values)
      {
        if ( !table.Partitioned )
          arTables.Add(table);
      }

      arTables.Sort();
      ListViewItem[] items = new ListViewItem[arTables.Count] ;
      for(int i=0; i<arTables.Count; i++)
      {
        // The cell shows FullName, which MayIncStep later uses as the key into Db.Tables.
        items[i] = new ListViewItem(new string[] {((DbTable)arTables[i]).FullName }) ;
      }
      listTables.Items.AddRange(items);
    }

    /// <summary>
    /// This rebuilds the four parallel collections and the rows of listIndexes from the chosen
    /// table and key.
    /// </summary>
    void LoadIndexes()
    {
      // to save applied changes when expand/collapsed from column choice step
      if (!bNeedUpdateIndexes)
        return;

      // Table and Parameter must both be set by the earlier pages. A missing one throws before any
      // list is touched.
      if (Table==null)
        throw new System.NullReferenceException("Table");
      if (Parameter==null)
        throw new System.NullReferenceException("Parameter");

      string sHelpTopic = "help topic";
      this.labelIndexesPage.Text = string.Format(
        "Some indexes on the {0} table don't have the {1} column in the list of key columns. If you proceed, these indexes will not be aligned (after the partitioning is complete). We recommend you to make the indexes aligned (view {2}).",
        Table.FullName, Parameter.Name, sHelpTopic);
      // The format string ends with "{2}).", so the topic text starts two characters plus its own
      // length before the end. With "help topic" (10 characters) in a text of 300 characters, the
      // link starts at 288.
      int iHelpLinkStart = this.labelIndexesPage.Text.Length-2-sHelpTopic.Length ;
      this.labelIndexesPage.LinkArea = 
        new LinkArea( iHelpLinkStart, sHelpTopic.Length);

      // Indexes, SourceIndexes, IndexDataSpaces and IndexEnables are kept parallel by position.
      // Indexes holds the editable clones and SourceIndexes the originals.
      if (Indexes==null)
      {
        Indexes = new DbIndexCollection() ;
        SourceIndexes = new DbIndexCollection() ;
        IndexDataSpaces = new StringCollection();
        IndexEnables = new BoolCollection();
      }
      else
      {
        Indexes.Clear();
        SourceIndexes.Clear();
        IndexDataSpaces.Clear();
        IndexEnables.Clear();
      }

      // XML indexes are skipped when filling the collections and the rows alike, so position i
      // means the same index in each.
      foreach (DbIndex oIndex in Table.Indexes)
      {
        if (!oIndex.IsXmlIndex)
        {
          SourceIndexes.Add(oIndex);
          // The clone goes into Indexes and the original into SourceIndexes.
          // listIndexes_SelectedIndexChanged passes both to the index editor.
          Indexes.Add(oIndex.Clone());
          // An index that already contains the key column goes onto the table's partition scheme.
          // Any other index keeps its current data space.
          if (oIndex.ContainsColumn(Parameter.Name, false))
            IndexDataSpaces.Add(TableSchemeItemString);
          else
            IndexDataSpaces.Add(oIndex.Space.Name);
          IndexEnables.Add(true);
        }
      }
      // Every row is created checked, which matches the true values just added to IndexEnables.
      FillIndexesList();
      bNeedUpdateIndexes = false;
    }

    /// <summary>
    /// This builds one checked row per entry in Indexes, in collection order, so row positions
    /// match the parallel collections.
    /// </summary>
    private void FillIndexesList()
    {
      listIndexes.Items.Clear();
      ListViewItem item;
      DbIndex oIndex;
      for (int i=0; i<Indexes.Count; i++)
      {
        oIndex = Indexes[i];
        item = UpdateIndex(null, oIndex, IndexDataSpaces[i]);
        // Every index starts checked.
        item.Checked = true; 
        listIndexes.Items.Add(item);
      }
      // The first row is selected and focused, so the page opens with an index chosen.
      if (listIndexes.Items.Count>0)
      {
        listIndexes.Items[0].Selected = true;
        listIndexes.Items[0].Focused = true;
      }
    }

    /// <summary>
    /// Called with null it builds a new row. Called with an existing row it clears that row and
    /// refills it in place after an edit.
    /// </summary>
    private ListViewItem UpdateIndex(ListViewItem item, DbIndex oIndex, string dataSpace)
    {
      if (item==null)
        item = new ListViewItem();
      else
        item.SubItems.Clear();

      // Aligned means the key column is a key of the index and the index goes onto the table
      // scheme.
      bool bIncludesParam = oIndex.ContainsColumn(Parameter.Name, true) && dataSpace==TableSchemeItemString;
      string columns = oIndex.ColumnsToString(false, false);
      item.SubItems.AddRange(new string[] { oIndex.Name, columns,
        dataSpace,
        bIncludesParam ? AlignedString : NotAlignedString });
      return item;
    }

    /// <summary>
    /// The list is rebuilt only after a table change. The flag is cleared at the end.
    /// </summary>
    void LoadColumns()
    {
      if (Table==null)
        throw new System.NullReferenceException("Table");
      listColumns.Items.Clear();
      ListViewItem[] items = new ListViewItem[Table.Columns.Count];
      int imgIndex;
      DbColumn oColumn;
      // A table without a primary key gives null, and then every column gets image 1.
      DbIndex oPKIndex = Table.PrimaryKeyConstraint;
      for (int i=0; i<Table.Columns.Count; i++)
      {
        oColumn = Table.Columns[i] ;
        // Image 0 marks primary-key columns and image 1 marks all other columns.
        if (oPKIndex!=null && oPKIndex.ContainsColumn(oColumn.Name, true))
          imgIndex = 0;
        else
          imgIndex = 1;
        // The cells are the name, the type text and the nullability. MayIncStep reads only the
        // name.
        items[i] = new ListViewItem(
          new string[] {oColumn.Name, oColumn.ParameterToString(false),
          oColumn.Nullable ? "null" : "not null"}, imgIndex) ;
      }
      listColumns.Items.AddRange(items);
      bNeedUpdateColumns = false;
    }

    /// <summary>
    /// This runs when the Scheme page is entered and on every switch of the radio buttons.
    /// </summary>
    void FillSchemesList()
    {
      listSchemes.BeginUpdate();
      listSchemes.Items.Clear();
      if (radioExisting.Checked)
      {
        foreach(PartitionScheme scheme in Db.Schemes.Values)
        {
          // Only schemes whose function parameter matches the key column are offered. In
          // new-scheme mode the list is left empty.
          if (scheme.Function.Parameter.IsParametersEqual
            (Parameter))
          {
            ListViewItem item = 
              new ListViewItem(scheme.Name);
            listSchemes.Items.Add(item);
          }
        }
      }
      // The first scheme is preselected so Next works without a click.
      if (listSchemes.Items.Count>0)
      {
        // The list is sorted before the first row is preselected, so the preselected scheme is the
        // first by name.
        listSchemes.Sort();
        listSchemes.Items[0].Selected = true;
        listSchemes.Items[0].Checked = true;
      }
      // BeginUpdate and EndUpdate keep the list from redrawing while it is cleared and refilled.
      listSchemes.EndUpdate();
    }

    private void list_DoubleClick(object sender, EventArgs e)
    {
      // Double-click acts as Next, but only while the list is enabled.
      if (((Control) sender).Enabled)
        buttonOK_Click(buttonOK, new EventArgs());
    }

    /// <summary>
    /// Runs on the worker thread started in PrepareStep. Partitioner callbacks reach the UI through
    /// Invoke.
    /// </summary>
    private void DoIt()
    {
      // The scheme is either the existing one picked on the Scheme page, or one that schemeControl
      // builds from the two trimmed names typed on the ObjectNames page.
      PartitionScheme oScheme ;
      if (radioExisting.Checked)
      { 
        oScheme = Scheme ;
      }
      else
      {
        oScheme = schemeControl.GetScheme(textFunctionName.Text.Trim(),
          textSchemeName.Text.Trim());
      }

      // prepare list of indexes to create, current indexes are NOT to be deleted

      DbIndexCollection OutIndexes = new DbIndexCollection();
      // Every index of the table is rebuilt. Only those the user disabled on the Indexes step are
      // left out.
      for (int i=0; i<Table.Indexes.Count; i++)
      {
        // This walks Table.Indexes, including XML indexes. Those are not in the edited list, so
        // they keep the table-scheme default even when the Indexes page was shown.
        DbIndex oNewIndex = Table.Indexes[i] ;
        string sIndexDataSpaceName = TableSchemeItemString;
        // When the Indexes step was skipped, every index goes onto the partition scheme on the key
        // column.
        if (indexesStepVisible)
        {
          //position of index for process
          bool bIndexWasDeleted = false;
          for (int j=0; j<Indexes.Count; j++)
          {
            //index is in the shown list
            if (Indexes[j].Name==oNewIndex.Name)
            {
              // The edited clone from the Indexes step replaces the table's own index definition.
              oNewIndex = Indexes[j];
              if (!IndexEnables[j]) 
              {
                bIndexWasDeleted=true;
                break; //index was removed from list of indexes created 
              }
              // The data space chosen in the editor decides where this index goes.
              sIndexDataSpaceName = IndexDataSpaces[j] ;
              break;
            }
          }
          if (bIndexWasDeleted) 
          {
                continue;
          }
        }

        DataSpace sp;
        string colName;
        // Placing an index on the table scheme partitions it on the key column. A named data space
        // keeps it unpartitioned.
        if (sIndexDataSpaceName==TableSchemeItemString)
        {
          sp = oScheme;
          colName = Parameter.Name;
        }
        else
        {
          // A named data space is looked up in Db, and a null column leaves the index
          // unpartitioned.
          sp = Db.GetDataSpace(sIndexDataSpaceName);
          colName = null;
        }

        // This builds the output index from the chosen definition, placed on the chosen data
        // space.
        oNewIndex = new DbIndex(oNewIndex, sp);
        if (sIndexDataSpaceName!=null)
          oNewIndex.PartitioningColumn = colName;
        OutIndexes.Add(oNewIndex);
      }

      // create and prepare operator
      partitioner = new BulkPartitioner(
        Db, Table, Parameter, oScheme, OutIndexes);
      PartitionerEventHandler ph = new PartitionerEventHandler(partitioner_EventPartition);
      IntEventHandler ih = new IntEventHandler(partitioner_PartStepComplete);
      SqlExEventHandler eh = new SqlExEventHandler(partitioner_Failed);
      RowsCopyEventHandler rh = new RowsCopyEventHandler(partitioner_RowsCopied);
      // All four handlers are attached before Partition starts, so no event of the run is missed.
      partitioner.EventRaised += ph  ;
      partitioner.PartStepComplete += ih;
      partitioner.Failed += eh;
      partitioner.RowsCopied += rh;

      // This call returns only after the whole operation ends, and then the handlers are detached.
      partitioner.Partition();

      // refreeing resources
      partitioner.RowsCopied -= rh;
      partitioner.Failed -= eh;
      partitioner.PartStepComplete -= ih;
      partitioner.EventRaised -= ph  ;
    }

    /// <summary>
    /// This runs on the worker thread. Invoke passes the work to OnRowsCopied on the UI thread.
    /// </summary>
    private void partitioner_RowsCopied(object sender, RowsCopyEventArgs e)
    {
      RowsCopyEventHandler h = new RowsCopyEventHandler(OnRowsCopied);
      // Invoke blocks the worker until the UI thread has drawn the progress.
      Invoke(h, new object[] {sender, e});
    }

    /// <summary>
    /// Events from the partitioner arrive on the worker thread, and each one is passed to the UI
    /// thread.
    /// </summary>
    private void partitioner_EventPartition(object sender, PartitionerEventArgs e)
    {
      PartitionerEvent evt = e.Event ;
      // Completion goes to OnComplete instead of the per-step display.
      if (PartitionerEvent.Complete == evt)
      {
        // Completion goes to OnComplete, which sets the Finish state.
        Invoke(new VoidDel(OnComplete));
        return;
      }
      PartitionerEventHandler h = new PartitionerEventHandler(OnPartitionEventRaised);
      Invoke(h, new object[] {sender, e});
    }

    /// <summary>
    /// Each completed partition number is formatted into a message that LogProgress shows in the
    /// details label on the UI thread.
    /// </summary>
    private void partitioner_PartStepComplete(object sender, IntEventArgs e)
    {
      VoidStringDel h = new VoidStringDel(LogProgress);
      Invoke(h, new object[] {string.Format("Секция {0} готова.", e.Value)});
    }
 
    /// <summary>
    /// Event handle. Displays current copy progress.
    /// </summary>
    /// <param name="sender">event sender object (bulk operator' instance).</param>
    /// <param name="e">event arguments (progress, description).</param>
    private void OnRowsCopied(object sender, RowsCopyEventArgs e)
    {
      // The bar is shown while more than one step of rows remains, or when Step is 0. With Maximum
      // 1000, Step 100 and Current 950, only 50 rows remain, so the bar hides and the log update
      // is announced.
      if ( ( e.Step==0 ) || ( e.Maximum-e.Current > e.Step ) )
      {
        progressCopy.Visible = true;
        labelCurrentAction.Text = e.Current.ToString() + " rows transferred.";
        // The bar runs from 0 to 100, so it shows a percentage rather than row counts.
        progressCopy.Maximum = 100;
        // The result is a percentage. For example 250 of 1000 rows gives 25. Values above 100 are
        // clamped.
        int value = (int) (100*e.Current/ e.Maximum);
        if (value>100) value=100;
        progressCopy.Value = value;
      }
      else
      {
        progressCopy.Visible = false;
        // This text covers the last part of the copy, when the bar is hidden.
        labelCurrentAction.Text = "Updating transaction log";
      }
    }
    #endregion

    #region Logic event handlers
    /// <summary>
    /// Event handler. Displays current step progress.
    /// </summary>
    /// <param name="sender">event sender object (partitioner).</param>
    /// <param name="e">event arguments.</param>
    private void OnPartitionEventRaised(object sender, PartitionerEventArgs e)
    {
      // The message is shown first, so even events that return early still update the details
      // label.
      LogProgress(e.Message);
      // Each event marks the phase before it as Completed, then marks itself as Started at the
      // end. Events not listed return without touching the list.
      switch (e.Event)
      {
        case PartitionerEvent.Copying:
          progressOperations.UpdateOperationStatus(
            PartitionerEvent.Preparing, OperationState.Success) ;
          break ;
        case PartitionerEvent.IndexCreating:
          progressCopy.Visible = false;
          progressOperations.UpdateOperationStatus(
            PartitionerEvent.Copying, OperationState.Success) ;
          break;
        case PartitionerEvent.Finishing:
          progressCopy.Visible = false;
          // Finishing marks both Copying and IndexCreating as succeeded, whether or not an
          // IndexCreating event came first.
          progressOperations.UpdateOperationStatus(PartitionerEvent.Copying, OperationState.Success) ;
          progressOperations.UpdateOperationStatus(
            PartitionerEvent.IndexCreating, OperationState.Success) ;
          break;
        case PartitionerEvent.Preparing:
          // Preparing closes nothing and only marks itself as started below.
          break;
        default:
          return;
      }
      // Only the events listed in the switch reach this line.
      progressOperations.UpdateOperationStatus( e.Event, OperationState.InProgress) ;
    }

    /// <summary>
    /// Dispays current operation in label.
    /// </summary>
    /// <param name="text">current operation.</param>
    private void LogProgress(string text)
    {
      // This must run on the UI thread. Callers on the worker thread reach it through Invoke.
      this.labelCurrentAction.Text = text ;
    }

    /// <summary>
    /// Called when partitioning failed.
    /// </summary>
    /// <param name="sender">event sender object (bulk operator' instance).</param>
    /// <param name="e">event arguments.</param>
    private void partitioner_Failed(object sender, SqlExEventArgs e)
    {
      VoidDelSqlError h = new VoidDelSqlError(OnError);
      // Invoke moves the error display onto the UI thread.
      Invoke(h, new object[] {e.Info});
    }

    /// <summary>
    /// Called from delegate Error. Displays error message.
    /// </summary>
    /// <param name="errorInfo">error information (exception, description).</param>
    private void OnError(SqlErrorInfo errorInfo)
    {
      // The clock stops at the moment of failure, and the phase still pending is marked as failed.
      if (timer!=null) timer.Stop();
      PartitionerEvent prevEvt = 
        progressOperations.GetPendingOperation() ;
      progressOperations.UpdateOperationStatus(prevEvt, OperationState.Fail);
      progressCopy.Visible = false;
      UpdateTimeLabel(true);
      // An error that has only a description is shown in the details label. Any other error opens
      // a dialog with the table, scheme and function creation scripts.
      if (errorInfo.Exception==null && 
        errorInfo.Description!=null && 
        errorInfo.Description.Length>0)
      {
        LogProgress(errorInfo.Description);
      }
      else
      {
        // The details read as a script. Each "--" line names an object and is followed by its
        // creation script, from the partitioner's description, table, scheme and function.
        // partitioner is set in DoIt before Partition, so it exists whenever Failed is raised.
        string sDetails = "--" + partitioner.Description + System.Environment.NewLine
          + "--" + partitioner.Table.FullName + System.Environment.NewLine 
          + partitioner.Table.CreationScript + System.Environment.NewLine
          + "--" + partitioner.Scheme.Name + System.Environment.NewLine 
          + partitioner.Scheme.CreationScript + System.Environment.NewLine
          + "--" + partitioner.Function.Name + System.Environment.NewLine 
          + partitioner.Function.CreationScript;
        SqlErrorForm.Show( this, errorInfo, 
          sDetails);
      }
      // An error still ends in the normal completion state, so Finish becomes available.
      OnComplete();
    }

    /// <summary>
    /// Invoked when partitioning completed.
    /// </summary>
    private void OnComplete()
    {
      // This is the final state for success, failure and cancellation alike. It stops the clock
      // and shows the final time.
      if (timer!=null) timer.Stop();
      progressCopy.Visible = false;
      UpdateTimeLabel(true);

      this.labelCurrentActionTitle.Visible = false;
      // From here OK closes the dialog, because buttonOK_Click returns early when DialogResult is
      // OK.
      this.buttonOK.DialogResult = DialogResult.OK;
      this.buttonOK.Text = "Finish" ;
      this.buttonOK.Enabled = true;
      // Cancel is disabled once the run is over, leaving Finish as the only exit.
      this.buttonCancel.Enabled = false;
      this.labelCurrentActionTitle.Visible = false;
      // After an error the label keeps the message that ends the run.
      this.labelCurrentAction.Visible = partitioner != null && partitioner.WasError;
      // The details rule and the copy bar are hidden, and the title rule is brought in front of
      // the other controls.
      this.lineDetails.Visible = false;
      this.progressCopy.Visible = false;
      this.lineTitle.BringToFront();

      if (partitioner!=null && partitioner.WasError)
      {
        // With TrialLimitation the title says the partitioning was not performed, and the details
        // label is left as it is.
        if (partitioner.TrialLimitation)
          this.Title = "The partitioning was not performed";
        else
        {
          this.Title = "The partitioning failed.";
          this.LogProgress("The partitioning failed.");
        }
        // The phase still pending when the run stopped is marked as failed in the operations list.
        PartitionerEvent step = 
          this.progressOperations.GetPendingOperation() ;
        this.progressOperations.UpdateOperationStatus(step, OperationState.Fail) ;
      }
      else
      {
        this.Title = "The partitioning is successfully complete.";
        // On success the last phase, Finishing, is marked as succeeded.
        this.progressOperations.UpdateOperationStatus(
          PartitionerEvent.Finishing, OperationState.Success) ;
      }
    }

    #endregion

    #region CheckedChanged event handlers

    /// <summary>
    /// The two radio buttons share a panel, so a switch changes both. One CheckedChanged handler on
    /// radioNewScheme therefore catches every switch.
    /// </summary>
    private void radioNewScheme_CheckedChanged(object sender, EventArgs e)
    {
      // The scheme list is usable only in existing-scheme mode. It is refilled on every switch, so
      // new-scheme mode leaves it empty.
      listSchemes.Enabled = radioExisting.Checked;
      FillSchemesList();
    }

    private void listIndexes_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (listIndexes.SelectedItems.Count==0)
      {
        ctrlIndexes.Visible = false;
        return;
      }
      // MultiSelect is off, so the first selected position is the only one. It indexes the
      // parallel collections directly.
      int i = listIndexes.SelectedIndices[0];
      // The editor is editable only for checked indexes.
      ctrlIndexes.Enabled = listIndexes.SelectedItems[0].Checked;
      ctrlIndexes.Visible = true;
      // The editor gets the clone, the original, the database, the key and the current data-space
      // string for that position.
      ctrlIndexes.Initialize(Indexes[i], 
        SourceIndexes[i], Db, Parameter, IndexDataSpaces[i]);
    }

    private void listIndexes_ItemCheck(object sender, ItemCheckEventArgs e)
    {
      // ItemCheck fires before the check changes, so e.NewValue is used instead of the item's
      // Checked.
      IndexEnables[e.Index] = e.NewValue==CheckState.Checked;
      if (listIndexes.Items[e.Index].Selected)
      {
        ctrlIndexes.Enabled = e.NewValue==CheckState.Checked;
      }
    }

    /// <summary>
    /// This writes the editor's current index and data space back into the selected position and
    /// refreshes the row.
    /// </summary>
    private void UpdateIndex()
    {
      if (listIndexes.SelectedItems.Count==0)
        return;

      // index
      DbIndex index = ctrlIndexes.GetIndex();
      // A null index from the editor leaves the collections and the row unchanged.
      if (index==null)
        return;
      // The edited index and its data space are written back at the selected row's position,
      // keeping the parallel collections in step.
      int pos  = listIndexes.SelectedIndices[0];
      ListViewItem item = listIndexes.SelectedItems[0];

      // datapsace
      string dataSpaceName = ctrlIndexes.GetDataSpace();

      // saving
      IndexDataSpaces[pos] = dataSpaceName;
      Indexes[pos] = index;
      // The row is refilled, so the Aligned cell is worked out again from the new index and data
      // space.
      UpdateIndex(item, index, dataSpaceName);
    }

    /// <summary>
    /// The editor raises IndexChanged on each edit, so the list always shows the current
    /// definition.
    /// </summary>
    private void ctrlIndexes_IndexChanged(object sender, EventArgs e)
    {
      UpdateIndex();
    }
    #endregion

    #region Closing and destroying
    /// <summary>
    /// Before any run starts, partitioner is null and closing proceeds normally. Cancel then simply
    /// closes the dialog.
    /// </summary>
    private void Form_Closing(object sender, CancelEventArgs e)
    {
      if (partitioner!=null)
      {
        // While copying, closing asks first. On Yes it cancels the partitioner but keeps the form
        // open until the run reports completion.
        switch (partitioner.State)
        {
          case OperatorState.CanAborted:
          DialogResult res = MessageBox.Show(
            "The partitioning is not completed yet. Are you sure you want to stop the process?", ApplicationInfo.ProductName,
            MessageBoxButtons.YesNo,  MessageBoxIcon.Question );
          if (res != DialogResult.Yes)
          {
            e.Cancel = true;
            return;
          }
          // The clock is stopped when the user confirms. Completion later turns OK into Finish,
          // which closes the form.
          if (timer!=null) timer.Stop();
          partitioner.Cancel();
          e.Cancel = true; // wait until finished.
          break;
          case OperatorState.CanNotAborted:
            // The form stays open while the partitioner exists but has not started yet.
            e.Cancel = true; // thread is inited, but operation is not started
            break;
        }
      }
    }
    /// <summary>
    /// F1 opens the help topic for the Ranges or Indexes page, or the overview topic for any other
    /// page.
    /// </summary>
    private void Form_HelpRequested(object sender, HelpEventArgs hlpevent)
    {
      string ht;
      switch (Step)
      {
        case WizardStep.Ranges:
          ht = "PartitionWizard/pwRanges.htm";
          break;
        case WizardStep.Indexes:
          ht = "PartitionWizard/pwIndexes.htm";
          break;
        default:
          ht = "PartitionWizard/pwOverview.htm";
          break;
      }
      CommonUI.HelpInvoker.Inst.ShowHelpTopic(ht);
    }
    #endregion

    #region User interface
    /// <summary>
    /// The link area set in LoadIndexes covers the "help topic" text, and clicking it opens the
    /// Indexes topic.
    /// </summary>
    private void labelIndexesPage_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      CommonUI.HelpInvoker.Inst.ShowHelpTopic("PartitionWizard/pwIndexes.htm");
    }

    /// <summary>
    /// This redraws the step strip into a new bitmap. The current step is highlighted and each
    /// title is followed by an arrow.
    /// </summary>
    private void DisplayStep()
    {
      switch (_Step)
      {
        case WizardStep.Unknown:
        case WizardStep.Progress:
          picSteps.Visible = false;
          return;
      }

      picSteps.Visible = true;

      int cx = picSteps.Width ;
      int cy = picSteps.Height ;
      // A fresh bitmap the size of the picture box is drawn for each step.
      Image img = new Bitmap(cx,cy);
      Graphics g = Graphics.FromImage(img);
      g.FillRectangle(Painting.Brushes.DiagBackBrush,0,0,cx,cy);
      // Text starts 10 pixels from the left edge. The rectangle keeps the full width and height,
      // so each title is centred vertically.
      Rectangle rc = new Rectangle(10,0,cx,cy);
      Brush textBrush;
      // Arrows are 8 pixels tall and centred vertically. For a 20-pixel strip that puts them at y
      // = 6.
      int iArrowY = (picSteps.Height-8)/2;
      for (int i=0; i<sSteps.Length; i++)
      {
        // The current step is drawn in window-text colour and named in the tooltip. All others are
        // greyed.
        if (i==(int)_Step)
        {
          toolTiper.SetToolTip(picSteps, "Current step: " + sSteps[i]);
          textBrush = SystemBrushes.WindowText;
        }
        else
          textBrush = SystemBrushes.ControlDark; 
        g.DrawString(sSteps[i],  
          Painting.Fonts.Tahoma8, textBrush, rc, Painting.Sfs.LeftCenter);
        // Moves past the scaled title width plus a 10-pixel gap, draws an arrow, then leaves
        // another 10 pixels before the next title.
        rc.Offset( (int)(iStepTitleLens[i]*Painting.ScaleFactor) + 10,0);
        DrawArrow(g, rc.X, iArrowY);
        rc.Offset(10,0);
      }
      // After the last title a double arrow is drawn, 5 pixels apart.
      rc.Offset(-5,0);
      DrawArrow(g, rc.X, iArrowY);
      rc.Offset(5,0);
      DrawArrow(g, rc.X, iArrowY);
      // A dotted line is drawn along the top edge and a solid line along the bottom edge.
      g.DrawLine(Painting.Pens.FuncVertDot,0,0,cx,0);
      g.DrawLine(SystemPens.ControlDark, 0, cy-1, cx, cy-1);
      g.Dispose();
      // The strip drawn for the previous step is released once the new one is shown.
      Image oldImg = picSteps.Image;
      picSteps.Image = img;
      if (oldImg!=null)
        oldImg.Dispose();
    }

    /// <summary>
    /// The points trace a chevron 4 pixels wide and 8 tall, from (x,y) to (x+4,y+4) to (x,y+8),
    /// then back through an inner line from (x,y+7) via (x+3,y+4) to (x,y+1), which thickens the
    /// outline.
    /// </summary>
    private void DrawArrow(Graphics g, int x, int y)
    {
      Pen pen = SystemPens.ControlDark;
      g.DrawLines(pen, new Point[] {
                                     new Point(x, y),new Point(x+4, y+4),
                                     new Point(x, y+8),new Point(x, y+7),new Point(x+3, y+4),
                                     new Point(x, y+1)
                                   });

    }
    #endregion

    #region Designer generated code
    private System.Windows.Forms.Button buttonBack;
    private System.Windows.Forms.Button buttonOK;
    private System.Windows.Forms.Button buttonCancel;
    private System.Windows.Forms.Panel panelTables;
    private System.Windows.Forms.Panel panelColumns;
    private System.Windows.Forms.Panel panelProgress;
    private System.Windows.Forms.ListView listTables;
    private System.Windows.Forms.ColumnHeader columnTable;
    private System.Windows.Forms.ColumnHeader columnColumn;
    private System.Windows.Forms.ColumnHeader columnDataType;
    private System.Windows.Forms.ListView listColumns;
    private System.Windows.Forms.Panel panelRanges;
    /// <summary>
    /// The ranges editor. It is shared with ctrlLimits and supplies the partition function used on
    /// the FileGroups page.
    /// </summary>
    private RangesControl ctrlRanges;
    private System.Windows.Forms.Panel panelFileGroups;
    private SchemeControl schemeControl;
    private System.Windows.Forms.Panel panelObjectNames;
    private System.Windows.Forms.Label labelStructureDescription;
    private System.Windows.Forms.Label labelSchemeName;
    private System.Windows.Forms.TextBox textSchemeName;
    private System.Windows.Forms.Label labelFunctionName;
    private System.Windows.Forms.TextBox textFunctionName;
    private System.Windows.Forms.Panel panelIndexes;
    private System.Windows.Forms.Panel panelSchemes;
    private System.Windows.Forms.RadioButton radioExisting;
    private System.Windows.Forms.RadioButton radioNewScheme;
    private System.Windows.Forms.ListView listSchemes;
    private System.Windows.Forms.ColumnHeader columnScheme;
    private System.Windows.Forms.ListView listIndexes;
    private System.Windows.Forms.ColumnHeader colName;
    private System.Windows.Forms.ColumnHeader colColumns;
    private System.Windows.Forms.ColumnHeader colSpace;
    private System.Windows.Forms.ColumnHeader colAligned;
    /// <summary>
    /// The index editor on the Indexes page. Its IndexChanged event writes edits back through
    /// UpdateIndex.
    /// </summary>
    private IndexControl ctrlIndexes;
    private System.Windows.Forms.ColumnHeader colCheck;
    private System.Windows.Forms.ImageList imagesColumns;
    private System.Windows.Forms.ColumnHeader colNullable;
    private System.Windows.Forms.Label labelTime;
    private System.Windows.Forms.Label labelTables;
    private System.Windows.Forms.Label labelIndexesList;
    private System.Windows.Forms.LinkLabel labelIndexesPage;
    private System.Windows.Forms.Label labelColumnsList;
    private ExtractingLimitControl ctrlLimits;
    private System.Windows.Forms.ProgressBar progressCopy;
    private System.Windows.Forms.Label labelCurrentAction;
    private System.Windows.Forms.Label labelCurrentActionTitle;
    /// <summary>
    /// The phase list on the Progress page, set up in the constructor with the four phase labels.
    /// </summary>
    private ListProgressControl progressOperations;
    /// <summary>
    /// The step strip, drawn by DisplayStep and hidden on the Progress page.
    /// </summary>
    private System.Windows.Forms.PictureBox picSteps;
    private System.Windows.Forms.Label labelLastRec02;
    private System.Windows.Forms.Label labelLastRec01;
    private System.Windows.Forms.Label labelLastRecs;
    private System.Windows.Forms.Label labelWarnAction01;
    private System.Windows.Forms.Label labelWarnActions;
    private System.Windows.Forms.ToolTip toolTiper;
    private System.Windows.Forms.Label labelRanges;
    private System.Windows.Forms.Label labelProgressTitle;
    private SpmGuiExe.UserControls.LineControl lineDetails;
    private SpmGuiExe.UserControls.LineControl lineTitle;
    /// <summary>
    /// The timer is disposed whatever the value of disposing. The designer components are disposed
    /// only when disposing is true.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      // The timer is created outside the components container, so it is disposed here by hand.
      if (timer!=null)
        timer.Dispose();
      if( disposing )
      {
        if(components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }

    private System.ComponentModel.IContainer components;

    /// <summary>
    /// This creates and lays out every control. All eight page panels share location (0,56) and
    /// size 542x350, so they fill the same area below the 20-pixel step strip at y=35.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PartitionForm));
      this.buttonBack = new System.Windows.Forms.Button();
      this.buttonOK = new System.Windows.Forms.Button();
      this.buttonCancel = new System.Windows.Forms.Button();
      this.panelTables = new System.Windows.Forms.Panel();
      this.listTables = new System.Windows.Forms.ListView();
      this.columnTable = new System.Windows.Forms.ColumnHeader();
      this.labelTables = new System.Windows.Forms.Label();
      this.panelColumns = new System.Windows.Forms.Panel();
      this.listColumns = new System.Windows.Forms.ListView();
      this.columnColumn = new System.Windows.Forms.ColumnHeader();
      this.columnDataType = new System.Windows.Forms.ColumnHeader();
      this.colNullable = new System.Windows.Forms.ColumnHeader();
      this.imagesColumns = new System.Windows.Forms.ImageList(this.components);
      this.labelColumnsList = new System.Windows.Forms.Label();
      this.panelProgress = new System.Windows.Forms.Panel();
      this.lineTitle = new SpmGuiExe.UserControls.LineControl();
      this.labelCurrentAction = new System.Windows.Forms.Label();
      this.lineDetails = new SpmGuiExe.UserControls.LineControl();
      this.progressOperations = new SpmGuiExe.ListProgressControl();
      this.labelCurrentActionTitle = new System.Windows.Forms.Label();
      this.progressCopy = new System.Windows.Forms.ProgressBar();
      this.labelTime = new System.Windows.Forms.Label();
      this.labelProgressTitle = new System.Windows.Forms.Label();
      this.panelRanges = new System.Windows.Forms.Panel();
      this.ctrlRanges = new SpmGuiExe.RangesControl();
      this.ctrlLimits = new SpmGuiExe.ExtractingLimitControl();
      this.panelFileGroups = new System.Windows.Forms.Panel();
      this.schemeControl = new SpmGuiExe.SchemeControl();
      this.labelRanges = new System.Windows.Forms.Label();
      this.panelObjectNames = new System.Windows.Forms.Panel();
      this.labelLastRec02 = new System.Windows.Forms.Label();
      this.labelLastRec01 = new System.Windows.Forms.Label();
      this.labelLastRecs = new System.Windows.Forms.Label();
      this.labelWarnAction01 = new System.Windows.Forms.Label();
      this.labelWarnActions = new System.Windows.Forms.Label();
      this.textFunctionName = new System.Windows.Forms.TextBox();
      this.labelFunctionName = new System.Windows.Forms.Label();
      this.textSchemeName = new System.Windows.Forms.TextBox();
      this.labelSchemeName = new System.Windows.Forms.Label();
      this.labelStructureDescription = new System.Windows.Forms.Label();
      this.panelIndexes = new System.Windows.Forms.Panel();
      this.listIndexes = new System.Windows.Forms.ListView();
      this.colCheck = new System.Windows.Forms.ColumnHeader();
      this.colName = new System.Windows.Forms.ColumnHeader();
      this.colColumns = new System.Windows.Forms.ColumnHeader();
      this.colSpace = new System.Windows.Forms.ColumnHeader();
      this.colAligned = new System.Windows.Forms.ColumnHeader();
      this.labelIndexesPage = new System.Windows.Forms.LinkLabel();
      this.ctrlIndexes = new SpmGuiExe.IndexControl();
      this.labelIndexesList = new System.Windows.Forms.Label();
      this.panelSchemes = new System.Windows.Forms.Panel();
      this.radioExisting = new System.Windows.Forms.RadioButton();
      this.radioNewScheme = new System.Windows.Forms.RadioButton();
      this.listSchemes = new System.Windows.Forms.ListView();
      this.columnScheme = new System.Windows.Forms.ColumnHeader();
      this.picSteps = new System.Windows.Forms.PictureBox();
      this.toolTiper = new System.Windows.Forms.ToolTip(this.components);
      this.panelTables.SuspendLayout();
      this.panelColumns.SuspendLayout();
      this.panelProgress.SuspendLayout();
      this.panelRanges.SuspendLayout();
      this.panelFileGroups.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.schemeControl)).BeginInit();
      this.panelObjectNames.SuspendLayout();
      this.panelIndexes.SuspendLayout();
      this.panelSchemes.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.picSteps)).BeginInit();
      this.SuspendLayout();
      // 
      // buttonBack
      // 
      this.buttonBack.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.buttonBack.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.buttonBack.Location = new System.Drawing.Point(292, 420);
      this.buttonBack.Name = "buttonBack";
      this.buttonBack.Size = new System.Drawing.Size(75, 27);
      this.buttonBack.TabIndex = 1;
      this.buttonBack.Text = "&Back";
      // 
      // buttonOK
      // 
      this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.buttonOK.Location = new System.Drawing.Point(367, 420);
      this.buttonOK.Name = "buttonOK";
      this.buttonOK.Size = new System.Drawing.Size(75, 27);
      this.buttonOK.TabIndex = 2;
      this.buttonOK.Text = "OK";
      // 
      // buttonCancel
      // 
      this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.buttonCancel.Location = new System.Drawing.Point(452, 420);
      this.buttonCancel.Name = "buttonCancel";
      this.buttonCancel.Size = new System.Drawing.Size(75, 27);
      this.buttonCancel.TabIndex = 3;
      this.buttonCancel.Text = "Cancel";
      // 
      // panelTables
      // 
      this.panelTables.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.panelTables.Controls.Add(this.listTables);
      this.panelTables.Controls.Add(this.labelTables);
      this.panelTables.Location = new System.Drawing.Point(0, 56);
      this.panelTables.Name = "panelTables";
      this.panelTables.Size = new System.Drawing.Size(542, 350);
      this.panelTables.TabIndex = 0;
      // 
      // listTables
      // 
      this.listTables.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.listTables.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                                                                                 this.columnTable});
      this.listTables.FullRowSelect = true;
      this.listTables.GridLines = true;
      this.listTables.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
      this.listTables.HideSelection = false;
      this.listTables.Location = new System.Drawing.Point(25, 35);
      this.listTables.MultiSelect = false;
      this.listTables.Name = "listTables";
      this.listTables.Size = new System.Drawing.Size(492, 294);
      this.listTables.TabIndex = 2;
      this.listTables.UseCompatibleStateImageBehavior = false;
      this.listTables.View = System.Windows.Forms.View.Details;
      // 
      // columnTable
      // 
      this.columnTable.Text = "Table";
      this.columnTable.Width = 357;
      // 
      // labelTables
      // 
      this.labelTables.AutoSize = true;
      this.labelTables.Location = new System.Drawing.Point(25, 20);
      this.labelTables.Name = "labelTables";
      this.labelTables.Size = new System.Drawing.Size(110, 13);
      this.labelTables.TabIndex = 3;
      this.labelTables.Text = "Nonpartitioned tables";
      // 
      // panelColumns
      // 
      this.panelColumns.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.panelColumns.Controls.Add(this.listColumns);
      this.panelColumns.Controls.Add(this.labelColumnsList);
      this.panelColumns.Location = new System.Drawing.Point(0, 56);
      this.panelColumns.Name = "panelColumns";
      this.panelColumns.Size = new System.Drawing.Size(542, 350);
      this.panelColumns.TabIndex = 0;
      // 
      // listColumns
      // 
      this.listColumns.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.listColumns.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                                                                                  this.columnColumn,
                                                                                  this.columnDataType,
                                                                                  this.colNullable});
      this.listColumns.FullRowSelect = true;
      this.listColumns.GridLines = true;
      this.listColumns.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
      this.listColumns.HideSelection = false;
      this.listColumns.Location = new System.Drawing.Point(25, 35);
      this.listColumns.MultiSelect = false;
      this.listColumns.Name = "listColumns";
      this.listColumns.Size = new System.Drawing.Size(492, 294);
      this.listColumns.SmallImageList = this.imagesColumns;
      this.listColumns.TabIndex = 1;
      this.listColumns.UseCompatibleStateImageBehavior = false;
      this.listColumns.View = System.Windows.Forms.View.Details;
      // 
      // columnColumn
      // 
      this.columnColumn.Text = "Column Name";
      this.columnColumn.Width = 168;
      // 
      // columnDataType
      // 
      this.columnDataType.Text = "Data Type";
      this.columnDataType.Width = 88;
      // 
      // colNullable
      // 
      this.colNullable.Text = "Allow Nulls";
      this.colNullable.Width = 70;
      // 
      // imagesColumns
      // 
      this.imagesColumns.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imagesColumns.ImageStream")));
      this.imagesColumns.TransparentColor = System.Drawing.Color.Transparent;
      this.imagesColumns.Images.SetKeyName(0, "");
      this.imagesColumns.Images.SetKeyName(1, "");
      // 
      // labelColumnsList
      // 
      this.labelColumnsList.AutoSize = true;
      this.labelColumnsList.Location = new System.Drawing.Point(25, 20);
      this.labelColumnsList.Name = "labelColumnsList";
      this.labelColumnsList.Size = new System.Drawing.Size(0, 13);
      this.labelColumnsList.TabIndex = 0;
      // 
      // panelProgress
      // 
      this.panelProgress.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.panelProgress.Controls.Add(this.lineTitle);
      this.panelProgress.Controls.Add(this.lineDetails);
      this.panelProgress.Controls.Add(this.progressOperations);
      this.panelProgress.Controls.Add(this.labelCurrentActionTitle);
      this.panelProgress.Controls.Add(this.progressCopy);
      this.panelProgress.Controls.Add(this.labelTime);
      this.panelProgress.Controls.Add(this.labelProgressTitle);
      this.panelProgress.Controls.Add(this.labelCurrentAction);
      this.panelProgress.Location = new System.Drawing.Point(0, 56);
      this.panelProgress.Name = "panelProgress";
      this.panelProgress.Size = new System.Drawing.Size(542, 350);
      this.panelProgress.TabIndex = 0;
      // 
      // lineTitle
      // 
      this.lineTitle.Location = new System.Drawing.Point(68, 34);
      this.lineTitle.Name = "lineTitle";
      this.lineTitle.Size = new System.Drawing.Size(387, 5);
      this.lineTitle.TabIndex = 11;
      // 
      // labelCurrentAction
      // 
      this.labelCurrentAction.AutoSize = true;
      this.labelCurrentAction.Location = new System.Drawing.Point(90, 167);
      this.labelCurrentAction.Name = "labelCurrentAction";
      this.labelCurrentAction.Size = new System.Drawing.Size(36, 13);
      this.labelCurrentAction.TabIndex = 2;
      this.labelCurrentAction.Text = "action";
      // 
      // lineDetails
      // 
      this.lineDetails.Location = new System.Drawing.Point(68, 163);
      this.lineDetails.Name = "lineDetails";
      this.lineDetails.Size = new System.Drawing.Size(387, 5);
      this.lineDetails.TabIndex = 12;
      // 
      // progressOperations
      // 
      this.progressOperations.Location = new System.Drawing.Point(93, 42);
      this.progressOperations.Name = "progressOperations";
      this.progressOperations.Size = new System.Drawing.Size(412, 98);
      this.progressOperations.TabIndex = 9;
      // 
      // labelCurrentActionTitle
      // 
      this.labelCurrentActionTitle.AutoSize = true;
      this.labelCurrentActionTitle.Location = new System.Drawing.Point(65, 147);
      this.labelCurrentActionTitle.Name = "labelCurrentActionTitle";
      this.labelCurrentActionTitle.Size = new System.Drawing.Size(43, 13);
      this.labelCurrentActionTitle.TabIndex = 8;
      this.labelCurrentActionTitle.Text = "Details:";
      // 
      // progressCopy
      // 
      this.progressCopy.Location = new System.Drawing.Point(93, 183);
      this.progressCopy.Name = "progressCopy";
      this.progressCopy.Size = new System.Drawing.Size(245, 15);
      this.progressCopy.TabIndex = 3;
      this.progressCopy.Visible = false;
      // 
      // labelTime
      // 
      this.labelTime.AutoSize = true;
      this.labelTime.Location = new System.Drawing.Point(65, 311);
      this.labelTime.Name = "labelTime";
      this.labelTime.Size = new System.Drawing.Size(86, 13);
      this.labelTime.TabIndex = 1;
      this.labelTime.Text = "Elapsed time: ---";
      // 
      // labelProgressTitle
      // 
      this.labelProgressTitle.AutoSize = true;
      this.labelProgressTitle.Font = new System.Drawing.Font("Georgia", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
      this.labelProgressTitle.Location = new System.Drawing.Point(65, 15);
      this.labelProgressTitle.Name = "labelProgressTitle";
      this.labelProgressTitle.Size = new System.Drawing.Size(166, 16);
      this.labelProgressTitle.TabIndex = 10;
      this.labelProgressTitle.Text = "Performed operations";
      // 
      // panelRanges
      // 
      this.panelRanges.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.panelRanges.Controls.Add(this.ctrlRanges);
      this.panelRanges.Controls.Add(this.ctrlLimits);
      this.panelRanges.Location = new System.Drawing.Point(0, 56);
      this.panelRanges.Name = "panelRanges";
      this.panelRanges.Size = new System.Drawing.Size(542, 350);
      this.panelRanges.TabIndex = 0;
      // 
      // ctrlRanges
      // 
      this.ctrlRanges.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.ctrlRanges.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
      this.ctrlRanges.Location = new System.Drawing.Point(20, 45);
      this.ctrlRanges.Name = "ctrlRanges";
      this.ctrlRanges.Size = new System.Drawing.Size(502, 301);
      this.ctrlRanges.TabIndex = 0;
      // 
      // ctrlLimits
      // 
      this.ctrlLimits.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right);
      this.ctrlLimits.Location = new System.Drawing.Point(20, 10);
      this.ctrlLimits.Name = "ctrlLimits";
      this.ctrlLimits.Size = new System.Drawing.Size(502, 30);
      this.ctrlLimits.TabIndex = 33;
      // 
      // panelFileGroups
      // 
      this.panelFileGroups.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.panelFileGroups.Controls.Add(this.schemeControl);
      this.panelFileGroups.Controls.Add(this.labelRanges);
      this.panelFileGroups.Location = new System.Drawing.Point(0, 56);
      this.panelFileGroups.Name = "panelFileGroups";
      this.panelFileGroups.Size = new System.Drawing.Size(542, 350);
      this.panelFileGroups.TabIndex = 0;
      // 
      // schemeControl
      // 
      this.schemeControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.schemeControl.CurrentCol = -1;
      this.schemeControl.CurrentRow = -1;
      this.schemeControl.Location = new System.Drawing.Point(25, 35);
      this.schemeControl.Name = "schemeControl";
      this.schemeControl.Size = new System.Drawing.Size(497, 269);
      this.schemeControl.TabIndex = 0;
      // 
      // labelRanges
      // 
      this.labelRanges.AutoSize = true;
      this.labelRanges.Location = new System.Drawing.Point(22, 20);
      this.labelRanges.Name = "labelRanges";
      this.labelRanges.Size = new System.Drawing.Size(154, 13);
      this.labelRanges.TabIndex = 5;
      this.labelRanges.Text = "Partition ranges and filegroups";
      // 
      // panelObjectNames
      // 
      this.panelObjectNames.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.panelObjectNames.Controls.Add(this.labelLastRec02);
      this.panelObjectNames.Controls.Add(this.labelLastRec01);
      this.panelObjectNames.Controls.Add(this.labelLastRecs);
      this.panelObjectNames.Controls.Add(this.labelWarnAction01);
      this.panelObjectNames.Controls.Add(this.labelWarnActions);
      this.panelObjectNames.Controls.Add(this.textFunctionName);
      this.panelObjectNames.Controls.Add(this.labelFunctionName);
      this.panelObjectNames.Controls.Add(this.textSchemeName);
      this.panelObjectNames.Controls.Add(this.labelSchemeName);
      this.panelObjectNames.Controls.Add(this.labelStructureDescription);
      this.panelObjectNames.Location = new System.Drawing.Point(0, 56);
      this.panelObjectNames.Name = "panelObjectNames";
      this.panelObjectNames.Size = new System.Drawing.Size(542, 350);
      this.panelObjectNames.TabIndex = 0;
      // 
      // labelLastRec02
      // 
      this.labelLastRec02.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
      this.labelLastRec02.Location = new System.Drawing.Point(31, 292);
      this.labelLastRec02.Name = "labelLastRec02";
      this.labelLastRec02.Size = new System.Drawing.Size(486, 32);
      this.labelLastRec02.TabIndex = 10;
      this.labelLastRec02.Text = "•   The transaction log is of the appropriate size to flush log records during th" +
        "e bulk import transactions.";
      // 
      // labelLastRec01
      // 
      this.labelLastRec01.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
      this.labelLastRec01.Location = new System.Drawing.Point(31, 260);
      this.labelLastRec01.Name = "labelLastRec01";
      this.labelLastRec01.Size = new System.Drawing.Size(486, 32);
      this.labelLastRec01.TabIndex = 9;
      this.labelLastRec01.Text = @"•   There is enough space on the hard drive to copy the whole table, and the database files are of the appropriate size or can grow automatically.";
      // 
      // labelLastRecs
      // 
      this.labelLastRecs.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
      this.labelLastRecs.AutoSize = true;
      this.labelLastRecs.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
      this.labelLastRecs.Location = new System.Drawing.Point(25, 247);
      this.labelLastRecs.Name = "labelLastRecs";
      this.labelLastRecs.Size = new System.Drawing.Size(96, 13);
      this.labelLastRecs.TabIndex = 8;
      this.labelLastRecs.Text = "Make sure that:";
      // 
      // labelWarnAction01
      // 
      this.labelWarnAction01.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
      this.labelWarnAction01.Location = new System.Drawing.Point(31, 204);
      this.labelWarnAction01.Name = "labelWarnAction01";
      this.labelWarnAction01.Size = new System.Drawing.Size(486, 41);
      this.labelWarnAction01.TabIndex = 7;
      this.labelWarnAction01.Text = @"SQL Partition Manager will create a partitioned table and load it with data from the ХХХ table. The XXX table will be replaced with the newly created partitioned table.";
      // 
      // labelWarnActions
      // 
      this.labelWarnActions.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
      this.labelWarnActions.AutoSize = true;
      this.labelWarnActions.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
      this.labelWarnActions.Location = new System.Drawing.Point(25, 190);
      this.labelWarnActions.Name = "labelWarnActions";
      this.labelWarnActions.Size = new System.Drawing.Size(174, 13);
      this.labelWarnActions.TabIndex = 6;
      this.labelWarnActions.Text = "In the process of partitioning:";
      // 
      // textFunctionName
      // 
      this.textFunctionName.Location = new System.Drawing.Point(120, 56);
      this.textFunctionName.Name = "textFunctionName";
      this.textFunctionName.Size = new System.Drawing.Size(211, 21);
      this.textFunctionName.TabIndex = 3;
      // 
      // labelFunctionName
      // 
      this.labelFunctionName.AutoSize = true;
      this.labelFunctionName.Location = new System.Drawing.Point(25, 59);
      this.labelFunctionName.Name = "labelFunctionName";
      this.labelFunctionName.Size = new System.Drawing.Size(93, 13);
      this.labelFunctionName.TabIndex = 2;
      this.labelFunctionName.Text = "Partition &function:";
      // 
      // textSchemeName
      // 
      this.textSchemeName.Location = new System.Drawing.Point(120, 83);
      this.textSchemeName.Name = "textSchemeName";
      this.textSchemeName.Size = new System.Drawing.Size(211, 21);
      this.textSchemeName.TabIndex = 5;
      // 
      // labelSchemeName
      // 
      this.labelSchemeName.AutoSize = true;
      this.labelSchemeName.Location = new System.Drawing.Point(25, 86);
      this.labelSchemeName.Name = "labelSchemeName";
      this.labelSchemeName.Size = new System.Drawing.Size(90, 13);
      this.labelSchemeName.TabIndex = 4;
      this.labelSchemeName.Text = "Partition &scheme:";
      // 
      // labelStructureDescription
      // 
      this.labelStructureDescription.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
      this.labelStructureDescription.Location = new System.Drawing.Point(25, 20);
      this.labelStructureDescription.Name = "labelStructureDescription";
      this.labelStructureDescription.Size = new System.Drawing.Size(492, 27);
      this.labelStructureDescription.TabIndex = 1;
      this.labelStructureDescription.Text = "In the partitioning process, a new partition scheme and function will be created" +
        ". Please enter names for the new database objects.";
      // 
      // panelIndexes
      // 
      this.panelIndexes.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.panelIndexes.Controls.Add(this.listIndexes);
      this.panelIndexes.Controls.Add(this.labelIndexesPage);
      this.panelIndexes.Controls.Add(this.ctrlIndexes);
      this.panelIndexes.Controls.Add(this.labelIndexesList);
      this.panelIndexes.Location = new System.Drawing.Point(0, 56);
      this.panelIndexes.Name = "panelIndexes";
      this.panelIndexes.Size = new System.Drawing.Size(542, 350);
      this.panelIndexes.TabIndex = 0;
      // 
      // listIndexes
      // 
      this.listIndexes.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
      this.listIndexes.CheckBoxes = true;
      this.listIndexes.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                                                                                  this.colCheck,
                                                                                  this.colName,
                                                                                  this.colColumns,
                                                                                  this.colSpace,
                                                                                  this.colAligned});
      this.listIndexes.FullRowSelect = true;
      this.listIndexes.GridLines = true;
      this.listIndexes.HideSelection = false;
      this.listIndexes.Location = new System.Drawing.Point(25, 82);
      this.listIndexes.MultiSelect = false;
      this.listIndexes.Name = "listIndexes";
      this.listIndexes.Size = new System.Drawing.Size(502, 92);
      this.listIndexes.TabIndex = 3;
      this.listIndexes.UseCompatibleStateImageBehavior = false;
      this.listIndexes.View = System.Windows.Forms.View.Details;
      // 
      // colCheck
      // 
      this.colCheck.Text = "";
      this.colCheck.Width = 27;
      // 
      // colName
      // 
      this.colName.Text = "Name";
      this.colName.Width = 118;
      // 
      // colColumns
      // 
      this.colColumns.Text = "Columns";
      this.colColumns.Width = 146;
      // 
      // colSpace
      // 
      this.colSpace.Text = "Data Space";
      this.colSpace.Width = 91;
      // 
      // colAligned
      // 
      this.colAligned.Text = "Aligned";
      this.colAligned.Width = 73;
      // 
      // labelIndexesPage
      // 
      this.labelIndexesPage.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
      this.labelIndexesPage.LinkArea = new System.Windows.Forms.LinkArea(257, 10);
      this.labelIndexesPage.Location = new System.Drawing.Point(25, 15);
      this.labelIndexesPage.Name = "labelIndexesPage";
      this.labelIndexesPage.Size = new System.Drawing.Size(502, 45);
      this.labelIndexesPage.TabIndex = 1;
      this.labelIndexesPage.TabStop = true;
      this.labelIndexesPage.Text = "---";
      this.labelIndexesPage.UseCompatibleTextRendering = true;
      // 
      // ctrlIndexes
      // 
      this.ctrlIndexes.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
      this.ctrlIndexes.Location = new System.Drawing.Point(25, 180);
      this.ctrlIndexes.Name = "ctrlIndexes";
      this.ctrlIndexes.Size = new System.Drawing.Size(502, 160);
      this.ctrlIndexes.TabIndex = 4;
      // 
      // labelIndexesList
      // 
      this.labelIndexesList.AutoSize = true;
      this.labelIndexesList.Location = new System.Drawing.Point(25, 67);
      this.labelIndexesList.Name = "labelIndexesList";
      this.labelIndexesList.Size = new System.Drawing.Size(109, 13);
      this.labelIndexesList.TabIndex = 2;
      this.labelIndexesList.Text = "Indexes on table XXX";
      // 
      // panelSchemes
      // 
      this.panelSchemes.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.panelSchemes.Controls.Add(this.radioExisting);
      this.panelSchemes.Controls.Add(this.radioNewScheme);
      this.panelSchemes.Controls.Add(this.listSchemes);
      this.panelSchemes.Location = new System.Drawing.Point(0, 56);
      this.panelSchemes.Name = "panelSchemes";
      this.panelSchemes.Size = new System.Drawing.Size(542, 350);
      this.panelSchemes.TabIndex = 0;
      // 
      // radioExisting
      // 
      this.radioExisting.Location = new System.Drawing.Point(30, 43);
      this.radioExisting.Name = "radioExisting";
      this.radioExisting.Size = new System.Drawing.Size(355, 20);
      this.radioExisting.TabIndex = 1;
      this.radioExisting.TabStop = true;
      this.radioExisting.Text = "&Use the existing partition scheme";
      // 
      // radioNewScheme
      // 
      this.radioNewScheme.Checked = true;
      this.radioNewScheme.Location = new System.Drawing.Point(30, 18);
      this.radioNewScheme.Name = "radioNewScheme";
      this.radioNewScheme.Size = new System.Drawing.Size(355, 20);
      this.radioNewScheme.TabIndex = 1;
      this.radioNewScheme.TabStop = true;
      this.radioNewScheme.Text = "&Create new partition function and partition scheme";
      // 
      // listSchemes
      // 
      this.listSchemes.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.listSchemes.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                                                                                  this.columnScheme});
      this.listSchemes.Enabled = false;
      this.listSchemes.FullRowSelect = true;
      this.listSchemes.GridLines = true;
      this.listSchemes.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
      this.listSchemes.HideSelection = false;
      this.listSchemes.Location = new System.Drawing.Point(52, 69);
      this.listSchemes.MultiSelect = false;
      this.listSchemes.Name = "listSchemes";
      this.listSchemes.Size = new System.Drawing.Size(465, 263);
      this.listSchemes.TabIndex = 2;
      this.listSchemes.UseCompatibleStateImageBehavior = false;
      this.listSchemes.View = System.Windows.Forms.View.Details;
      // 
      // columnScheme
      // 
      this.columnScheme.Text = "Scheme";
      this.columnScheme.Width = 298;
      // 
      // picSteps
      // 
      this.picSteps.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
      this.picSteps.Location = new System.Drawing.Point(0, 35);
      this.picSteps.Name = "picSteps";
      this.picSteps.Size = new System.Drawing.Size(542, 20);
      this.picSteps.TabIndex = 4;
      this.picSteps.TabStop = false;
      // 
      // PartitionForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
      this.ClientSize = new System.Drawing.Size(541, 458);
      this.Controls.Add(this.panelProgress);
      this.Controls.Add(this.panelFileGroups);
      this.Controls.Add(this.panelRanges);
      this.Controls.Add(this.panelSchemes);
      this.Controls.Add(this.picSteps);
      this.Controls.Add(this.panelObjectNames);
      this.Controls.Add(this.buttonBack);
      this.Controls.Add(this.buttonOK);
      this.Controls.Add(this.buttonCancel);
      this.Controls.Add(this.panelTables);
      this.Controls.Add(this.panelColumns);
      this.Controls.Add(this.panelIndexes);
      this.MinimizeBox = true;
      this.Name = "PartitionForm";
      this.Text = "Partition Table Wizard";
      this.panelTables.ResumeLayout(false);
      this.panelTables.PerformLayout();
      this.panelColumns.ResumeLayout(false);
      this.panelColumns.PerformLayout();
      this.panelProgress.ResumeLayout(false);
      this.panelProgress.PerformLayout();
      this.panelRanges.ResumeLayout(false);
      this.panelFileGroups.ResumeLayout(false);
      this.panelFileGroups.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.schemeControl)).EndInit();
      this.panelObjectNames.ResumeLayout(false);
      this.panelObjectNames.PerformLayout();
      this.panelIndexes.ResumeLayout(false);
      this.panelIndexes.PerformLayout();
      this.panelSchemes.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.picSteps)).EndInit();
      this.ResumeLayout(false);

    }
    #endregion
  }
}
