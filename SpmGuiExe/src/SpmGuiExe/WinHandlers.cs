/*
 * Connects the main form's menus, object tree, grids, diagram, splitters and links to the
 * environment object, and keeps the summary, diagram, tab panels and grids showing the same
 * selection. A tree selection goes through treeObjects_AfterSelect into the view stack and every
 * view. A grid row change is pushed into the diagram, and a diagram change is pushed back into the
 * grids. Env.RaiseAfterSelect is a shared guard: handlers that set selections in code clear it
 * first and restore it afterwards, so the change events this causes return early instead of
 * echoing back. BeforeWindowStateChange must be called before a window state change so that the
 * next SizeChanged resizes the diagram.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CommonUI;
using SpmEngine;
using TeldeRix;


namespace SpmGuiExe
{
  /// <summary>
  /// Enables event handling of a main form.
  /// </summary>
  internal class WinHandlers
  {
    private MainForm P;
    /// <summary>
    /// Receives every data operation; its RaiseAfterSelect flag is read and written by several
    /// handlers below as a re-entrancy guard.
    /// </summary>
    private SpmEnvironment Env;

    /// <summary>
    /// Initializes a new instance of the <see cref="WinHandlers"/> class.
    /// </summary>
    public WinHandlers(MainForm p, SpmEnvironment environment)
    {
      P = p;
      Env = environment;
    }

    /// <summary>
    /// A right click selects the node under the cursor before the tree's context menu opens, so
    /// popupTree_Popup sees that node; clicking empty space gives a null node and clears the
    /// selection.
    /// </summary>
    internal void treeObjects_MouseDown(object sender, MouseEventArgs e)
    {
      if (e.Button == MouseButtons.Right)
      {
        TreeView tree = (TreeView)sender;
        TreeNode node = tree.GetNodeAt(e.X, e.Y);
        tree.SelectedNode = node;
      }
    }
    
    internal void menuFileDisconnect_Click(object sender, System.EventArgs e)
    {
      Env.Disconnect();
    }

    internal void menuFileConnect_Click(object sender, System.EventArgs e)
    {
      Env.Connect();
    }

    internal void menuFileExit_Click(object sender, System.EventArgs e)
    {
      P.Close();
    }

    internal void menuActionsAddFunction_Click(object sender, System.EventArgs e)
    {
      Env.AddPartitionFunction();
    }

    internal void menuActionsAddScheme_Click(object sender, System.EventArgs e)
    {
      Env.AddPartitionScheme();
    }

    internal void menuActionsPartitionTable_Click(object sender, System.EventArgs e)
    {
      Env.PartitionTable();
    }

    internal void menuActionsRefresh_Click(object sender, System.EventArgs e)
    {
      Env.Refresh();
    }

    /// <summary>
    /// Delete is offered for any selected object, but the two switch items are offered only when a
    /// table is selected.
    /// </summary>
    internal void popupTree_Popup(object sender, System.EventArgs e)
    {
      TopDbObject objCurrent = P.boxObjects.SelectedObject;

      P.menuTreeDelete.Visible = objCurrent != null;
      P.menuTreeSwitchOff.Visible = objCurrent != null && objCurrent is DbTable;
      P.menuTreeSwitchIn.Visible = objCurrent != null && objCurrent is DbTable;
    }
    
    internal void menuTreeDelete_Click(object sender, System.EventArgs e)
    {
      Env.DeleteObject();
    }

    /// <summary>
    /// Passes -1 rather than a diagram index, unlike the diagram context-menu handlers further
    /// down.
    /// </summary>
    internal void menuTreeSwitchOff_Click(object sender, System.EventArgs e)
    {
      Env.PartitionSwitchOff(-1);
    }

    internal void menuTreeSwitchIn_Click(object sender, System.EventArgs e)
    {
      Env.PartitionSwitchIn(-1);
    }

    /// <summary>
    /// Does nothing unless the diagram's selection is a partition, so the index passed on is always
    /// a partition index.
    /// </summary>
    internal void menuPartitionSwitchOff_Click(object sender, System.EventArgs e)
    {
      if (P.Diagrammatizer.SelectedObjectType != DiagSelType.Partition) return;

      Env.PartitionSwitchOff(P.Diagrammatizer.SelectedObjectIndex);
    }

    internal void menuPartitionSwitchIn_Click(object sender, System.EventArgs e)
    {
      if (P.Diagrammatizer.SelectedObjectType != DiagSelType.Partition) return;

      Env.PartitionSwitchIn(P.Diagrammatizer.SelectedObjectIndex);
    }

    private void menuPartitionSplit_Click(object sender, System.EventArgs e)
    {
      Env.SplitRange();
    }

    private void menuPartitionDropBound_Click(object sender, System.EventArgs e)
    {
      Env.DropBoundary();
    }

    private void menuPartitionChangeFg_Click(object sender, System.EventArgs e)
    {
      Env.ChangeFileGroup();
    }

    private void menuPartitionCreateTemplate_Click(object sender, System.EventArgs e)
    {
      Env.CreateStagingTable(P.Diagrammatizer.SelectedObjectIndex);
    }

    internal void menuHelpAbout_Click(object sender, System.EventArgs e)
    {
      using (AboutForm frm = new AboutForm())
      {
        frm.ShowDialog();
      }
    }

    internal void menuHelpAsk_Click(object sender, System.EventArgs e)
    {
      UrlController.Inst.AskQuestion();      
    }

    internal void menuHelpVisitSite_Click(object sender, System.EventArgs e)
    {
      UrlController.Inst.VisitWebSite();            
    }

    internal void menuHelpContent_Click(object sender, System.EventArgs e)
    {
      CommonUI.HelpInvoker.Inst.ShowHelpTopic(string.Empty);
    }
    
    /// <summary>
    /// Cancelling the dialog returns before SaveOptions, so options are saved only after OK.
    /// </summary>
    internal void menuToolsOptions_Click(object sender, System.EventArgs e)
    {
      EnvOptions options = EnvOptions.Inst;
      using (OptionsForm frm = new OptionsForm(options))
      {
        if (frm.ShowDialog() != DialogResult.OK)
        {
          return;
        }

        Env.SaveOptions();
      }
    }

    /// <summary>
    /// Shows the tab strip only when an object is selected, and makes visible only the tab control
    /// that matches its type. It then fills the grids for that type; a table's bounds come from its
    /// scheme's function, as do a scheme's.
    /// </summary>
    private void ShowNeedTabs(TopDbObject oCurrent)
  {
    P.panelTabs.Visible = (oCurrent != null);

    P.tabsTable.Visible = (oCurrent is DbTable);
    P.tabsFunction.Visible = (oCurrent is PartitionFunction);
    P.tabsScheme.Visible = (oCurrent is PartitionScheme);

    if (oCurrent is DbTable)
    {
      DbTable t = (DbTable)oCurrent;
      Env.DisplayTablePartitions(t);
      Env.DisplayBounds(t.PartitionScheme.Function);
      Env.DisplayTableColumns(t);
      Env.DisplayTableIndexes(t);
    }
    else if (oCurrent is PartitionFunction)
    {
      PartitionFunction f = (PartitionFunction)oCurrent;
      Env.DisplayBounds(f);
      Env.DisplayFuncRanges(f);
    }
    else if (oCurrent is PartitionScheme)
    {
      PartitionScheme s = (PartitionScheme)oCurrent;
      Env.DisplaySchemeRanges(s);
      Env.DisplayBounds(s.Function);
    }
  }

    /// <summary>
    /// Hides the grid body when nothing is selected, then shows the grid for the active tab of the
    /// matching tab control.
    /// </summary>
    private void ShowTabContent(TopDbObject oCurrent, bool bSameType)
    {
      P.panelGridBody.Visible = (oCurrent != null);

      if (oCurrent is DbTable)
      {
        ShowTableTabContent();
      }
      else if (oCurrent is PartitionFunction)
      {
        ShowFunctionTabContent(); 
      }
      else if (oCurrent is PartitionScheme)
      {
        ShowSchemeTabContent();
      }
    }
    
    internal void list_KeyDown(object sender, KeyEventArgs e)
    {
      // Apps is the context menu key; the menu is placed just below the current row, 5 pixels
      // inside the grid's left edge.
      if (e.KeyCode == Keys.Apps)
      {
        yoGrid g = (yoGrid)sender;
        // The column and index grids get no keyboard context menu.
        if (g == P.listTableColumns || g == P.listTableIndexes) return;

        int icurrow = g.CurrentRow;
        // No current row (-1) means there is no row to anchor the menu to.
        if (icurrow < 0) return;

        // Uses the top of row icurrow + 1; for example, with current row 2 the menu's Y is the top
        // of row 3.
        Point p = g.GetCellBounds(icurrow + 1, 0).Location;
        ShowContextMenu(g, new Point(5, p.Y));
      }
      else if (e.KeyCode == Keys.Tab && e.Modifiers == Keys.Control)
      {
        P.SwitchTab();
      }
    }

    internal void listSubObject_MouseUp(object sender, MouseEventArgs e)
    {
      yoGrid g = (yoGrid)sender;
      if (e.Button == MouseButtons.Right)
      {
        // A right click outside any row (index below zero) shows no menu.
        int ind = g.GetRowAtPoint(e.X, e.Y);
        if (ind < 0) return;

        ShowContextMenu(g, new Point(e.X, e.Y));
      }
    }

    internal void diagrammatizer_MouseUp(object sender, MouseEventArgs e)
    {
      if (e.Button == MouseButtons.Right)
      {      
        ShowContextMenu(P.Diagrammatizer, new Point(e.X, e.Y));
      }
    }

    /// <summary>
    /// Built once, on the first ShowContextMenu call, and reused after that.
    /// </summary>
    ContextMenu popupDiagramm;
    MenuItem menuPartitionSwitchOff, menuPartitionSwitchIn;
    MenuItem menuPartitionSplit;
    MenuItem menuPartitionChangeFg;
    MenuItem menuPartitionCreateTemplate, menuPartitionDropBound;

    /// <summary>
    /// Shows no menu unless both the tree and the diagram have a selection. Each call clears the
    /// menu and re-adds items in the order Env.GetCommands returns them, each one enabled or greyed
    /// from its command, so the menu shows what is currently allowed. For example, if the commands
    /// are SplitRange (disabled) and SwitchOff (enabled), two items appear and Split is greyed.
    /// Command types with no matching item are skipped.
    /// </summary>
    private void ShowContextMenu(Control control, Point p)
    {
      TopDbObject tdb = P.boxObjects.SelectedObject;
      if (P.Diagrammatizer.SelectedObjectType == DiagSelType.None || tdb == null) return;

      if (popupDiagramm == null)
      {
        popupDiagramm = new ContextMenu();
        menuPartitionSwitchOff = new MenuItem("Switch Data off...", new EventHandler(this.menuPartitionSwitchOff_Click));
        menuPartitionSwitchIn = new MenuItem("Switch Data in...", new EventHandler(this.menuPartitionSwitchIn_Click));
        menuPartitionSplit = new MenuItem("Split Range...", new EventHandler(this.menuPartitionSplit_Click));
        menuPartitionChangeFg = new MenuItem("Change Filegroup...", new EventHandler(this.menuPartitionChangeFg_Click));
        menuPartitionCreateTemplate = new MenuItem("Create Staging Table...", new EventHandler(this.menuPartitionCreateTemplate_Click));
        menuPartitionDropBound = new MenuItem("Remove Boundary...", new EventHandler(this.menuPartitionDropBound_Click));
      }

      popupDiagramm.MenuItems.Clear();
      System.Collections.ArrayList command = Env.GetCommands();
      foreach (Command comm in command)
      {
        MenuItem mit;
        switch (comm.Type)
        {
          case CommandType.ChangeFg: mit = this.menuPartitionChangeFg; break;
          case CommandType.CreateTemplate: mit = this.menuPartitionCreateTemplate; break;
          case CommandType.DropBound: mit = this.menuPartitionDropBound; break;
          case CommandType.SplitRange: mit = this.menuPartitionSplit; break;
          case CommandType.SwitchOff: mit = this.menuPartitionSwitchOff; break;
          case CommandType.SwitchIn: mit = this.menuPartitionSwitchIn; break;
          default: continue;
        }
        mit.Enabled = comm.Enabled;
        popupDiagramm.MenuItems.Add(mit);
      }

      popupDiagramm.Show(control, p);
    }


    /// <summary>
    /// After the splitter moves, the partitions grid's EndInit is called and the diagram is laid
    /// out again for its new size.
    /// </summary>
    internal void horSplitter_SplitterMoved(object sender, SplitterEventArgs e)
    {
      P.listPartitions.EndInit();
      P.Diagrammatizer.AfterResize();
    }
    
    /// <summary>
    /// Set by BeforeWindowStateChange. Only the first SizeChanged after that call resizes the
    /// diagram and clears the flag, so ordinary resizes do not trigger it.
    /// </summary>
    bool bNowWindowStateChanging = false;
    internal void MainForm_SizeChanged(object sender, EventArgs e)
    {
      if (bNowWindowStateChanging)
      {
        P.Diagrammatizer.AfterResize();
        bNowWindowStateChanging = false;
      }
    }

    internal void BeforeWindowStateChange()
    {
      bNowWindowStateChanging = true;            
    }

    internal void boxSelectedObj_LinkClicked(object sender, System.EventArgs e)
    {
      // Runs the command type that the selected-object box stored for the clicked link.
      Env.ExecuteCommand(P.boxSelectedObj.ExecutedCommandType);
    }

    /// <summary>
    /// Keeps the diagram splitter at least MinExtra above the parent's bottom edge. For example,
    /// with parent height 600, MinExtra 100 and Top 550, SplitPosition is set to 500.
    /// </summary>
    internal void AfterResize()
    {
      Splitter splitDiagram = P.splitterDiagram;
      if (splitDiagram.Top > splitDiagram.Parent.Height - splitDiagram.MinExtra)
      {
        splitDiagram.SplitPosition = splitDiagram.Parent.Height - splitDiagram.MinExtra;
      }
    }

    internal void headerDiagram_MouseDown(object sender, MouseEventArgs e)
    {
      // Focusing the panel raises its Enter event, which marks the header active.
      P.diagramPanel.Focus();
    }

    internal void diagramPanel_Leave(object sender, System.EventArgs e)
    {
      P.headerDiagram.SetActivity(false);
    }

    internal void diagramPanel_Enter(object sender, System.EventArgs e)
    {
      P.headerDiagram.SetActivity(true);
    }

    internal void boxHeader_LinkClicked(object sender, System.EventArgs e)
    {
      // Looks the clicked name up in the database collection that matches the clicked type; any
      // other type is ignored.
      string name = P.textSummary.ClickedObjectName;
      TopDbObject tdb;

      if (P.textSummary.ClickedObjectType == typeof(DbTable))
      {
        tdb = Env.Db.Tables[name];
      }
      else if (P.textSummary.ClickedObjectType == typeof(PartitionFunction))
      {
        tdb = Env.Db.Functions[name];
      }
      else if (P.textSummary.ClickedObjectType == typeof(PartitionScheme))
      {
        tdb = Env.Db.Schemes[name];
      }
      else return;

      ShowDbObject(tdb);
    }

    /// <summary>
    /// Turns the guard off so the tree's AfterSelect returns early; the object is shown without
    /// being pushed onto the view stack. The selected-object box is set last, after the diagram has
    /// taken the new object, so it uses the diagram's fresh selection.
    /// </summary>
    internal void ShowDbObject(TopDbObject dbObject)
    {
      Env.RaiseAfterSelect = false;
      P.boxObjects.SelectedObject = dbObject;
      P.textSummary.SetObject(dbObject, Env.Db);
      P.Diagrammatizer.SetObject(dbObject, Env.Db);
      ShowNeedTabs(dbObject);
      ShowTabContent(dbObject, false);
      P.boxSelectedObj.SetObject(dbObject, P.Diagrammatizer.SelectedObjectType, P.Diagrammatizer.SelectedObjectIndex);
      Env.RaiseAfterSelect = true;
    }

    /// <summary>
    /// Ignored while the guard is off, or when the object is already the current view, which avoids
    /// pushing duplicates. A null selection clears the summary, diagram and panels. Otherwise
    /// bSameType records whether the previous view had the same runtime type, and the object is
    /// pushed onto the view stack before it is displayed.
    /// </summary>
    internal void treeObjects_AfterSelect(object sender, System.EventArgs e)
    {      
      if (!Env.RaiseAfterSelect)
      {
        return;
      }

      TopDbObject objCurrent = P.boxObjects.SelectedObject;
      if (Env.ViewStack.Current == objCurrent)
      {
        return;
      }

      if (objCurrent == null)
      {
        P.textSummary.SetObject(null, Env.Db);
        P.Diagrammatizer.SetObject(null, Env.Db);
        P.ShowTabPanel(null);
        ShowTabContent(null, true);
        return;
      }

      TopDbObject lsvCurr = Env.ViewStack.Current;
      bool bSameType;
      if (lsvCurr != null && objCurrent.GetType() == lsvCurr.GetType())
      {
        bSameType = true;
      }
      else
      {
        bSameType = false;
      }

      Env.AddViewToStack(objCurrent);
      P.textSummary.SetObject(objCurrent, Env.Db);
      P.Diagrammatizer.SetObject(objCurrent, Env.Db);
      ShowNeedTabs(objCurrent);
      ShowTabContent(objCurrent, bSameType);
   }

    internal void listRanges_CurCellChanged(object sender, System.EventArgs e)
    {
      // The guard stops the diagram's Changed handler from writing this selection back into the
      // grids.
      if (!Env.RaiseAfterSelect) return;

      Env.RaiseAfterSelect = false;

      yoGrid g = (yoGrid)sender;
      // The row number is used directly as the partition index in the diagram.
      P.Diagrammatizer.SetSubObject(DiagSelType.Partition, g.CurrentRow);
      P.boxSelectedObj.SetObject(P.boxObjects.SelectedObject, P.Diagrammatizer.SelectedObjectType, P.Diagrammatizer.SelectedObjectIndex);

      Env.RaiseAfterSelect = true;
    }

    internal void listBounds_CurCellChanged(object sender, System.EventArgs e)
    {
      if (!Env.RaiseAfterSelect) return;

      Env.RaiseAfterSelect = false;

      // Same pattern as the ranges grid, but the box gets the diagram's SelectedObject instead of
      // its index.
      P.Diagrammatizer.SetSubObject(DiagSelType.Bound, P.listBounds.CurrentRow);
      P.boxSelectedObj.SetObject(P.boxObjects.SelectedObject, P.Diagrammatizer.SelectedObjectType, P.Diagrammatizer.SelectedObject);

      Env.RaiseAfterSelect = true;
    }

    internal void Diagrammatizer_Changed(object sender, System.EventArgs e)
    {
      if (!Env.RaiseAfterSelect) return;

      Env.RaiseAfterSelect = false;

      // Function views list partitions in listFuncRanges; tables and schemes use listPartitions.
      yoGrid g = (P.boxObjects.SelectedObject is PartitionFunction ? P.listFuncRanges : P.listPartitions);

      switch (P.Diagrammatizer.SelectedObjectType)
      {
        // Only one grid keeps a current row: choosing a partition clears the bounds row, and
        // choosing a bound clears the partition row.
        case DiagSelType.Partition:
          P.listBounds.CurrentRow = -1;
          g.CurrentRow = P.Diagrammatizer.SelectedObjectIndex;
          P.boxSelectedObj.SetObject(P.boxObjects.SelectedObject, P.Diagrammatizer.SelectedObjectType, P.Diagrammatizer.SelectedObjectIndex);
          break;

        case DiagSelType.Bound:
          g.CurrentRow = -1;
          P.listBounds.CurrentRow = P.Diagrammatizer.SelectedObjectIndex;
          P.boxSelectedObj.SetObject(P.boxObjects.SelectedObject, P.Diagrammatizer.SelectedObjectType, P.Diagrammatizer.SelectedObject);
          break;

        // For any other selection type the guard is restored and the grids are left as they are.
        default:
          Env.RaiseAfterSelect = true;
          return;
      }

      // Repaints both grids so the cleared and newly set rows are drawn.
      g.Invalidate();
      P.listBounds.Invalidate();
      Env.RaiseAfterSelect = true;
    }

    /// <summary>
    /// Each tab control's selection change redraws the content for the tab now chosen.
    /// </summary>
    internal void tabsTable_SelectedIndexChanged(object sender, System.EventArgs e)
    {
      ShowTableTabContent();
    }

    internal void tabsFunction_SelectedIndexChanged(object sender, System.EventArgs e)
    {
      ShowFunctionTabContent();
    }

    internal void tabsScheme_SelectedIndexChanged(object sender, System.EventArgs e)
    {
      ShowSchemeTabContent();
    }

    /// <summary>
    /// Bounds and ranges share the grid body panel, with ShowList choosing which grid shows in it.
    /// </summary>
    private void ShowSchemeTabContent()
    {
      if (P.tabsScheme.SelectedTab == P.tabSchemeBounds)
      {
        P.ShowTabPanel(P.panelGridBody);
        P.ShowList(P.listBounds);
      }
      else if (P.tabsScheme.SelectedTab == P.tabSchemeRanges)
      {
        P.ShowTabPanel(P.panelGridBody);
        P.ShowList(P.listPartitions);
      }
    }

    private void ShowFunctionTabContent()
    {
      if (P.tabsFunction.SelectedTab == P.tabFunctionBounds)
      {
        P.ShowTabPanel(P.panelGridBody);
        P.ShowList(P.listBounds);
      }
      else if (P.tabsFunction.SelectedTab == P.tabFunctionRanges)
      {
        P.ShowTabPanel(P.panelGridBody);
        P.ShowList(P.listFuncRanges);
      }
    }

    /// <summary>
    /// Columns and indexes are shown as panels of their own rather than through the grid body.
    /// </summary>
    private void ShowTableTabContent()
    {
      if (P.tabsTable.SelectedTab == P.tabTableBounds)
      {
        P.ShowTabPanel(P.panelGridBody);
        P.ShowList(P.listBounds);
      }
      else if (P.tabsTable.SelectedTab == P.tabTablePartitions)
      {
        P.ShowTabPanel(P.panelGridBody);
        P.ShowList(P.listPartitions);
      }
      else if (P.tabsTable.SelectedTab == P.tabTableColumns)
      {
        P.ShowTabPanel(P.listTableColumns);
      }
      else if (P.tabsTable.SelectedTab == P.tabTableIndexes)
      {
        P.ShowTabPanel(P.listTableIndexes);
      }
    }
  }
}
