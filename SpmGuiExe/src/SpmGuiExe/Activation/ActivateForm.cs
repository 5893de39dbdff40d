/*
 * Collects a license ID, an activation code and either one server name or a list of servers, sends
 * them to the activation service, and acts on the reply. A click on OK runs SendRequest, which
 * rebuilds ServersForRegistration, builds the server string, validates the form and stores the
 * parsed reply in oResult. ApplyResponse then reads that reply. It either writes the key file and
 * moves to Finish, or offers a license transfer and resends at SecondAttempt, or merges the
 * registered servers into the grid. The image index in each grid row's Status cell serves as that
 * row's state. Closing the form at Finish relaunches the executable.
 */
using System;
using System.Diagnostics;

using System.Net;
using System.Collections.Generic;
 
using System.ComponentModel;

using System.Windows.Forms;
using System.Data.SqlClient;
using System.IO;


using SpmEngine;
using TeldeRix;

using SpmGuiExe.Forms;
using CommonUI;

namespace SpmGuiExe.Activation
{
	internal partial class ActivateForm : Form
	{
        /// <summary>
        /// Reply from the last successful request. ApplyResponse and DisplayRegisteredServers read
        /// it, and each new request replaces it.
        /// </summary>
        private ActivationResult oResult;
        /// <summary>
        /// Always change this through Step, so that reaching Finish also locks the controls.
        /// </summary>
        private WizardStep _Step = WizardStep.FirstAttempt;

        /// <summary>
        /// Row states kept as the Status cell's image index, matching positions 0–2 in stateImages.
        /// Pending rows were added by the user, registered rows came from a reply, and marked rows
        /// are registered ones the user chose to drop; SendRequest leaves marked rows out of the
        /// next request.
        /// </summary>
        private const int I_PENDING = 0;
        private const int I_REGISTERED = 1;
        private const int I_WILL_BE_REMOVED = 2;

        /// <summary>
        /// Server names from the latest request, rebuilt by every SendRequest. ApplyResponse checks
        /// its count and uses its first entry.
        /// </summary>
        private List<string> ServersForRegistration;


        private enum WizardStep
        {
            /// <summary>
            /// not activated yet; the first request is sent to the web site.
            /// </summary>
            FirstAttempt,

            /// <summary>
            /// servers are already registered, or the license is to be transferred.
            /// </summary>
            SecondAttempt,

            /// <summary>
            /// activation succeeded; closing the form restarts the program.
            /// </summary>
            Finish,
        }

        /// <summary>
        /// Only Finish changes the UI: cancel and server editing are disabled and OK becomes
        /// Finish. The other two steps are only recorded, and SendRequest reads that value to
        /// decide the last argument of the service call.
        /// </summary>
        private WizardStep Step
        {
            get
            {
                return _Step;
            }
            set
            {
                _Step = value;
                switch (_Step)
                {
                    case WizardStep.FirstAttempt:
                    case WizardStep.SecondAttempt:
                        break;

                    case WizardStep.Finish:
                        buttonCancel.Enabled = false;
                        buttonOK.Text = "Finish";

                        buttonAddServer.Enabled = false;
                        buttonRemoveServer.Enabled = false;

                        textServerName.ReadOnly = true;

                        labelTitle.Text = ApplicationInfo.ProductName + " has been successfully activated.";
                        labelDescription.Text = "Click Finish to complete the activation.";

                        buttonOK.Focus();
                        break;

                    default:
                        break;
                }
            }
        }


		public ActivateForm()
		{
            InitializeComponent();

            this.AcceptButton = buttonOK;
            this.CancelButton = buttonCancel;

            this.labelDescription.Text = String.Format("Enter the registration information you received from {0} to activate program.", ApplicationInfo.Manufacturer);

			this.Text = "Activate " + ApplicationInfo.ProductName;
			this.labelTitle.Text = this.Text;


            // The combo change handler is not hooked until LinkHandlers runs, so
            // ShowServerControls is called directly to show the one-server layout for index 0.
            comboLicense.SelectedIndex = 0;
            ShowServerControls();
            
            InitGrid();
            
            LinkHandlers();


            string sSrv = null;

            // Prefills the single-server box from the first saved server, with "(local)" replaced
            // by the machine name. If no server is saved, or the saved entry is empty or not a
            // string, the machine name is used instead.
            ServersList oServers = new ServersList();
            oServers.Load();
            if (oServers.Count > 0)
            {
                sSrv = oServers.Servers[0] as string;
            }

            if (sSrv == null) sSrv = string.Empty;
            else sSrv = sSrv.Replace("(local)", Environment.MachineName);

            if (sSrv.Length == 0)
                textServerName.Text = Environment.MachineName;
            else
                textServerName.Text = sSrv;

            this.Step = WizardStep.FirstAttempt;
		}

        private void LinkHandlers()
        {
            FormClosed += ActivateForm_FormClosed;

            buttonOK.Click += buttonOK_Click;
            comboLicense.SelectedIndexChanged += comboLicense_SelectedIndexChanged;
            buttonAddServer.Click += buttonAddServer_Click;
            buttonRemoveServer.Click += buttonRemoveServer_Click;
            grid.CurCellChanged += grid_CurCellChanged;
            textServerName.KeyDown += textServerName_KeyDown;
        }

        /// <summary>
        /// Semicolon keys are swallowed because SendRequest uses ';' to separate server names in
        /// the request string.
        /// </summary>
        private void textServerName_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.OemSemicolon)
            {
                e.SuppressKeyPress = true;
            }
        }

        /// <summary>
        /// At Finish, closing the form starts a new process of the same executable and then exits
        /// this one.
        /// </summary>
        private void ActivateForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (this.Step == WizardStep.Finish)
            {
                Process.Start(Application.ExecutablePath);
                Application.Exit();
            }
        }

        private void grid_CurCellChanged(object sender, EventArgs e)
        {
            // Remove is enabled only before Finish and only while the current row lies within the
            // grid.
            buttonRemoveServer.Enabled = (Step != WizardStep.Finish && grid.CurrentRow >= 0 && grid.CurrentRow < grid.RowCount);
        }

        private void buttonRemoveServer_Click(object sender, EventArgs e)
        {
            if (grid.CurrentRow < 0 || grid.CurrentRow >= grid.RowCount)
                return;
            
            // What happens depends on the row state. A pending row is deleted, and a registered
            // row is only marked, so it stays visible but is skipped by SendRequest. A row that is
            // already marked is left unchanged.
            yoCell cell = grid[grid.CurrentRow, 1];
            switch (cell.ImageIndex)
            {
                case I_PENDING:
                    grid.RemoveRow(grid.CurrentRow);
                    break;

                case I_REGISTERED:
                    cell.ImageIndex = I_WILL_BE_REMOVED;
                    grid.Invalidate();
                    break;

                case I_WILL_BE_REMOVED:
                    break;
            }
        }

        private void buttonAddServer_Click(object sender, EventArgs e)
        {
            using (AddServerForm frm = new AddServerForm())
            {
                if (frm.ShowDialog() != DialogResult.OK)
                    return;

                // A server added through the dialog enters as Pending. EndInit follows the change,
                // as in the other grid updates.
                yoRow row = grid.AddRow(
                    frm.ServerName,
                    "Pending"
                );
                row[1].ImageIndex = I_PENDING;

                grid.EndInit();
            }
        }

        private void comboLicense_SelectedIndexChanged(object sender, EventArgs e)
        {
            ShowServerControls();
        }

        /// <summary>
        /// Index 0 shows the single server box. Any other license shows the grid and its buttons,
        /// which sit in the same place on the form.
        /// </summary>
        private void ShowServerControls()
        {
            bool bOne = (comboLicense.SelectedIndex == 0);

            labelServerName.Visible = bOne;
            labelServers.Visible = !bOne;

            grid.Visible = !bOne;

            buttonAddServer.Visible = !bOne;
            buttonRemoveServer.Visible = !bOne;

            textServerName.Visible = bOne;
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            // After activation, OK only closes the form, and closing triggers the relaunch in
            // ActivateForm_FormClosed.
            if (this.Step == WizardStep.Finish)
            {
                this.Close();
                return;
            }

            if (!SendRequest())
                return;

            ApplyResponse();
        }

        private bool SendRequest()
        {
            string sLicenseId = textLicenseID.Text.Trim();
            string sPassword = textPwd.Text.Trim();

            // The same list is reused across requests and cleared each time, so it holds only the
            // current attempt.
            if (ServersForRegistration == null)
            {
                ServersForRegistration = new List<string>();
            }
            else
            {
                ServersForRegistration.Clear();
            }

            string sServers = string.Empty;
            // With one server the request string is just the trimmed name. Otherwise every grid
            // row not marked for removal is added with a trailing semicolon: rows A (pending), B
            // (registered) and C (marked) give "A;B;".
            if (comboLicense.SelectedIndex == 0)
            {
                string sSrv = textServerName.Text.Trim();
                ServersForRegistration.Add(sSrv);
                sServers = sSrv;
            }
            else
            {
                for (int i = 0; i < grid.RowCount; i++)
                {
                    if (grid[i, 1].ImageIndex != I_WILL_BE_REMOVED)
                    {
                        string sSrv = grid[i, 0].Text;
                        ServersForRegistration.Add(sSrv);
                        sServers = sServers + sSrv + ";";
                    }
                }
            }

            // Validation runs after the list is built because ValidateForm compares the list's
            // count with the license size. If it fails, the service is not contacted.
            if (!ValidateForm())
                return false;

            try
            {
                // The last argument is true only at SecondAttempt, a step that ApplyResponse sets.
                // Only WebException is caught and shown here; other exceptions from the call or
                // from FromXml propagate to the caller.
                string sResult = UrlController.Inst.ActivateFor(
                    sLicenseId, sPassword, sServers,
                    (this.Step == WizardStep.SecondAttempt)
                );

                oResult = ActivationResult.FromXml(sResult);
                return true;
            }
            catch (WebException exc)
            {
                MessageBox.Show(this, exc.Message, ApplicationInfo.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        private void ApplyResponse()
        {
            // A count of zero or less is treated as a rejected ID or code, and the form is left
            // unchanged.
            if (oResult.LicenseCount <= 0)
            {
                string sMsg = string.Format("Invalid License ID or activation code.\nPlease check that you are typing the information distributed to you by {0} correctly.", ApplicationInfo.Manufacturer);
                MessageBox.Show(this, sMsg, ApplicationInfo.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            
            // A one-server license with several servers sends the combo back to one server, which
            // shows the text box through the change handler. The user must then resend.
            if (oResult.LicenseCount == 1 && this.ServersForRegistration.Count > 1)
            {
                comboLicense.SelectedIndex = 0;
                string smsg = "У вас 1 Server License, specify only one SQL Server";
                MessageBox.Show(this,smsg, ApplicationInfo.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }



            // Keeps the layout the request was sent with, because CorrectLicenseCount is about to
            // move the combo to the size the service reports. The count is known to be positive
            // here, since non-positive counts returned earlier.
            int iPrevIndex = comboLicense.SelectedIndex;
            if (oResult.LicenseCount > 0)
            {
                CorrectLicenseCount();
            }


            if (oResult.Activated)
            {
                // Writes the key as key.lic in AppInfoFolder, replacing any existing file.
                string sPath = ApplicationInfo.AppInfoFolder + "\\key.lic";
                using (BinaryWriter bw = new BinaryWriter(new FileStream(sPath, FileMode.Create, FileAccess.Write)))
                {
                    bw.Write(oResult.KeyFile);
                }

                if (oResult.LicenseCount > 1)
                {
                    DisplayRegisteredServers();
                }

                // The license ID is saved to the registry before the step becomes Finish.
                using (RegistryWork oReg = new RegistryWork())
                {
                    oReg.SetValue("LicenseID", textLicenseID.Text.Trim());
                }
                this.Step = WizardStep.Finish;

                MessageBox.Show(this, ApplicationInfo.ProductName + " has been successfully activated.", ApplicationInfo.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

            else if (oResult.LicenseCount == 1)
            {
                // The service did not activate a one-server license, and the reply names the
                // server that holds it. If the user answers Yes (No is the default), the step
                // becomes SecondAttempt, the request is sent again and its reply is handled by a
                // recursive call.
                string sRegistrdSrv;
                if (oResult.RegisteredServers.Count > 0)
                {
                    sRegistrdSrv = oResult.RegisteredServers[0].ToString();
                }
                else
                {
                    sRegistrdSrv = string.Empty;
                }

                string sMsg = string.Format(
                    "Currently the program with License ID {0} and 1-Server License may be used with the {1} server only. Do you want to transfer the license to the {2} server?",
                    textLicenseID.Text.Trim(), sRegistrdSrv, ServersForRegistration[0]
                );
                DialogResult dr = MessageBox.Show(this, sMsg, ApplicationInfo.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
                if (dr == DialogResult.Yes)
                {
                    this.Step = WizardStep.SecondAttempt;
                    if (SendRequest())
                    {
                        ApplyResponse();
                    }
                }
            }

            else
            {
                // This branch covers a multi-server license that was not activated. If the request
                // was sent in one-server mode, the typed name becomes a pending grid row so that
                // the merge below keeps it; CorrectLicenseCount has already switched the view to
                // the grid.
                if (iPrevIndex == 0)  // "1 Server License"
                {
                    grid.Clear();
                    grid.AddRow(ServersForRegistration[0], "Pending");
                    grid[0, 1].ImageIndex = I_PENDING;
                }

                DisplayRegisteredServers();

                // Stores SecondAttempt, so the next OK sends the request with the last argument
                // set to true.
                this.Step = WizardStep.SecondAttempt;
                {
                    string sMsg = string.Format("Currently the program with License ID {0} and {1} is registered to be used with {2} servers.", textLicenseID.Text.Trim(), comboLicense.Text, oResult.RegisteredServers.Count);
                    MessageBox.Show(this, sMsg, ApplicationInfo.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
        }
       
        private void CorrectLicenseCount()
        {
            // Maps the reported count to its preset item, so 5 selects index 2. Any other count,
            // such as 3, adds "3 Server License" and selects it. The item keeps the "N Server
            // License" form that ValidateForm parses. Changing the index also fires
            // ShowServerControls.
            switch (oResult.LicenseCount)
            {
                case 1:
                    comboLicense.SelectedIndex = 0; break;
                case 2:
                    comboLicense.SelectedIndex = 1; break;
                case 5:
                    comboLicense.SelectedIndex = 2; break;
                case 10:
                    comboLicense.SelectedIndex = 3; break;
                default:
                    comboLicense.Items.Add(oResult.LicenseCount.ToString() + " Server License");
                    comboLicense.SelectedIndex = comboLicense.Items.Count - 1;
                    break;
            }
        }

        /// <summary>
		/// Displays registered servers.
		/// Deletes previous registered servers, if any.
		/// </summary>
		private void DisplayRegisteredServers()
		{
			// Delete previous.
			for (int i = grid.RowCount - 1; i >= 0; i--)
			{
                // Drops every row that is not pending, that is both registered and marked rows.
                // The loop runs backwards so removals don't shift rows not yet visited, and the
                // user's pending additions survive.
                if (grid[i, 1].ImageIndex != I_PENDING)
				    grid.RemoveRow(i);
			}

			// Display.
			foreach(string sServer in oResult.RegisteredServers)
            {
                // Names match without regard to case or surrounding spaces. A pending row that
                // matches a registered server is promoted instead of duplicated: a pending "
                // SQL01" and a reply "sql01" end as one registered row. Servers not found in the
                // grid are appended as registered rows.
                bool bExist = false;
				for (int i = 0; i < grid.RowCount; i++)
				{
					string sServerName = grid[i, 0].Text;
					if (sServerName != null && // paranoya
                        sServer != null && //paranoya
						sServerName.ToLower().Trim() == sServer.ToLower().Trim())
					{
						grid[i, 1].ImageIndex = I_REGISTERED;
						grid[i, 1].Text = "Registered";
                        bExist = true;
						break;
					}
				}
                
                if (!bExist)
				{
					yoRow r = grid.AddRow(
						sServer,
						"Registered"
						);
                    r[1].ImageIndex = I_REGISTERED;
				}
			}
			// The grid is finalized and redrawn after rows and cell images change.
			grid.EndInit();
			grid.Invalidate();
		}

        private bool ValidateForm()
        {
            // The checks run in order, and the first failure shows a message, focuses the field
            // concerned and returns false.
            if (textLicenseID.Text.Trim().Length == 0)
            {
                MessageBox.Show(this, "Specify License ID", ApplicationInfo.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                textLicenseID.Focus();
                return false;
            }

            if (textPwd.Text.Trim().Length == 0)
            {
                MessageBox.Show(this, "Specify activation code", ApplicationInfo.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                textPwd.Focus();
                return false;
            }


            if (comboLicense.SelectedIndex == 0)
            {
                if (textServerName.Text.Trim().Length == 0)
                {
                    MessageBox.Show(this, "Specify server name", ApplicationInfo.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    textServerName.Focus();
                    return false;
                }
            }
            else
            {
                if (grid.RowCount == 0)
                {
                    MessageBox.Show(this, "Specify servers for registration", ApplicationInfo.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    grid.Focus();
                    return false;
                }
            }



            // The license size is read from the number before the first space in the combo text,
            // so "5 Server License" gives 5. Sending 6 servers against it fails. Text with no
            // space, or with a prefix that is not a number, skips this check.
            if (comboLicense.Text.Length > 0)
            {
                string str = comboLicense.Text.Trim();
                int space = str.IndexOf(' ');
                if (space >= 0)
                {
                    string count = str.Substring(0, space).Trim();
                    int intCount;
                    bool parsed = int.TryParse(count, out intCount);
                    if (parsed && ServersForRegistration.Count > intCount)
                    {
                        MessageBox.Show(this, "The total count of registered servers exceed licence count.", ApplicationInfo.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        grid.Focus();
                        return false;
                    }
                }
            }
            return true;
        }

        private void InitGrid()
        {
            // Columns are added only once. Setting grid.Images ties the Status image indexes to
            // stateImages, and Remove stays disabled until a row becomes current.
            if (grid.Columns.Count > 0)
            {
                return;
            }

            grid.Columns.Add(new yoColumn("Server", 150));
            grid.Columns.Add(new yoColumn("Status", 100));
            grid.Images = this.stateImages;
            grid.EndInit();

            buttonRemoveServer.Enabled = false;
        }
	}
}
