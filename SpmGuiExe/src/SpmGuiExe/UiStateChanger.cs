namespace SpmGuiExe
{
	/// <summary>
	/// Holds the connection state of the main window. Setting State enables what needs a
	/// database only while connected; going to DisConnected also clears what the last database
	/// put on screen.
	/// </summary>
	internal class UiStateChanger
	{
		private readonly MainForm P;
		private readonly SpmEnvironment Env;
		private UiState _State = UiState.Unknown;

		public UiStateChanger(MainForm form, SpmEnvironment env)
		{
			P = form;
			Env = env;
		}

		public UiState State
		{
			get { return _State; }
			set
			{
				_State = value;
				bool connected = _State == UiState.Connected;

				P.menuFileDisconnect.Enabled = connected;
				P.menuActionsPartitionTable.Enabled = connected;
				P.menuActionsAddFunction.Enabled = connected;
				P.menuActionsAddScheme.Enabled = connected;
				P.menuActionsRefresh.Enabled = connected;

				P.buttonRefresh.Enabled = connected;
				P.buttonPartitionTable.Enabled = connected;
				P.buttonAddFunction.Enabled = connected;
				P.buttonAddScheme.Enabled = connected;

				P.boxObjects.Enabled = connected;
				P.panelTabs.Enabled = connected;
				P.panelGridBody.Enabled = connected;
				P.listTableColumns.Enabled = connected;
				P.listTableIndexes.Enabled = connected;
				P.diagramPanel.Enabled = connected;

				if (connected)
					return;

				// Nothing of the previous database stays on screen or in the view history.
				Env.RaiseAfterSelect = false;
				P.boxObjects.SelectedObject = null;
				P.boxObjects.Reset();
				Env.RaiseAfterSelect = true;
				Env.ViewStack.Reset();
				P.textSummary.SetObject(null, null);
				P.Diagrammatizer.SetObject(null, null);
				P.ShowTabPanel(null);

				P.sbServer.Text = "Server";
				P.sbServer.ToolTipText = string.Empty;
				P.sbUser.Text = "User";
				P.sbUser.ToolTipText = string.Empty;
				P.sbDatabase.Text = "Database";
				P.sbDatabase.ToolTipText = string.Empty;
			}
		}
	}
}
