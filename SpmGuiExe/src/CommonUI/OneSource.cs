/*
 * A user control that collects a SQL Server connection: the server, Windows or SQL authentication,
 * a login and password, and a database. SetServers fills the server box and SetInfo loads an
 * existing ConnectInfo into the controls. Picking a server clears the database list and picks the
 * authentication mode from the user stored for that server. The database list loads lazily.
 * need_refresh_databases is set whenever the server or the authentication changes, and RefreshList
 * reloads the list on the next drop-down, Down key or Refresh click. GrabSource writes the
 * controls into the ConnectInfo in source, so SetInfo or a refresh must run before it.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using SpmEngine;

namespace CommonUI 
{
	internal class OneSource : UserControl
    {
        // Control handling
        private System.Windows.Forms.GroupBox panelServer;
        private System.Windows.Forms.Label labelDb;
        private System.Windows.Forms.Button buttonRefresh;
        private System.Windows.Forms.ComboBox comboDbs;
        private System.Windows.Forms.Label labelPwd;
        private System.Windows.Forms.Label labelLogin;
        internal System.Windows.Forms.TextBox textPwd;
        internal System.Windows.Forms.TextBox textLogin;
        internal System.Windows.Forms.ComboBox comboServer;
        internal System.Windows.Forms.RadioButton radioWin;
        internal System.Windows.Forms.RadioButton radioSql;
        private System.Windows.Forms.Label labelServer;
        private System.ComponentModel.IContainer components;

        // private data
        private ServerInfo _ServerInfo;
        /// <summary>
        /// Gives the server names and the stored user name for each server.
        /// </summary>
        private ServersList _ServersList;
        /// <summary>
        /// The ConnectInfo shared with the caller: SetInfo sets it, RefreshList creates one when
        /// none exists, and GrabSource fills and returns this same object.
        /// </summary>
        private ConnectInfo source = null;
        /// <summary>
        /// True while the database list may be out of date. Only RefreshList clears it, after its
        /// input checks pass.
        /// </summary>
        private bool need_refresh_databases = false;
        /// <summary>
        /// Created on first use by SetComboWidth for text measuring and kept until Dispose.
        /// </summary>
        private Graphics gr;

        public OneSource() 
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            // Handlers are attached only after InitializeComponent has created the controls they
            // reference.
            LinkHandlers();
		}

        private void LinkHandlers()
        {
            radioSql.CheckedChanged += new System.EventHandler(radioSql_CheckedChanged);
            comboServer.SelectedIndexChanged += new System.EventHandler(comboServer_SelectedIndexChanged);
            comboDbs.DropDown += new System.EventHandler(comboDbs_DropDown);
            comboDbs.KeyDown += new KeyEventHandler(comboDbs_KeyDown);
            buttonRefresh.Click += new System.EventHandler(buttonRefresh_Click);
        }

        protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
				if(gr != null)
				{
					gr.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
        private void InitializeComponent()
        {
            this.panelServer = new System.Windows.Forms.GroupBox();
            this.radioSql = new System.Windows.Forms.RadioButton();
            this.radioWin = new System.Windows.Forms.RadioButton();
            this.textLogin = new System.Windows.Forms.TextBox();
            this.labelServer = new System.Windows.Forms.Label();
            this.labelDb = new System.Windows.Forms.Label();
            this.buttonRefresh = new System.Windows.Forms.Button();
            this.comboDbs = new System.Windows.Forms.ComboBox();
            this.comboServer = new System.Windows.Forms.ComboBox();
            this.labelPwd = new System.Windows.Forms.Label();
            this.labelLogin = new System.Windows.Forms.Label();
            this.textPwd = new System.Windows.Forms.TextBox();
            this.panelServer.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelServer
            // 
            this.panelServer.Controls.Add(this.radioSql);
            this.panelServer.Controls.Add(this.radioWin);
            this.panelServer.Controls.Add(this.textLogin);
            this.panelServer.Controls.Add(this.labelServer);
            this.panelServer.Controls.Add(this.labelDb);
            this.panelServer.Controls.Add(this.buttonRefresh);
            this.panelServer.Controls.Add(this.comboDbs);
            this.panelServer.Controls.Add(this.comboServer);
            this.panelServer.Controls.Add(this.labelPwd);
            this.panelServer.Controls.Add(this.labelLogin);
            this.panelServer.Controls.Add(this.textPwd);
            this.panelServer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelServer.Location = new System.Drawing.Point(0, 0);
            this.panelServer.Name = "panelServer";
            this.panelServer.Size = new System.Drawing.Size(320, 200);
            this.panelServer.TabIndex = 2;
            this.panelServer.TabStop = false;
            // 
            // radioSql
            // 
            this.radioSql.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.radioSql.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.radioSql.Location = new System.Drawing.Point(15, 70);
            this.radioSql.Name = "radioSql";
            this.radioSql.Size = new System.Drawing.Size(290, 20);
            this.radioSql.TabIndex = 3;
            this.radioSql.Text = "S&QL Server authentication";
            // 
            // radioWin
            // 
            this.radioWin.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.radioWin.Checked = true;
            this.radioWin.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.radioWin.Location = new System.Drawing.Point(15, 50);
            this.radioWin.Name = "radioWin";
            this.radioWin.Size = new System.Drawing.Size(290, 20);
            this.radioWin.TabIndex = 2;
            this.radioWin.TabStop = true;
            this.radioWin.Text = "&Windows authentication";
            // 
            // textLogin
            // 
            this.textLogin.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.textLogin.Enabled = false;
            this.textLogin.Location = new System.Drawing.Point(100, 100);
            this.textLogin.Name = "textLogin";
            this.textLogin.Size = new System.Drawing.Size(205, 20);
            this.textLogin.TabIndex = 5;
            this.textLogin.Text = "";
            // 
            // labelServer
            // 
            this.labelServer.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.labelServer.Location = new System.Drawing.Point(15, 19);
            this.labelServer.Name = "labelServer";
            this.labelServer.TabIndex = 0;
            this.labelServer.Text = "&Server";
            this.labelServer.AutoSize = true;
            // 
            // labelDb
            // 
            this.labelDb.Location = new System.Drawing.Point(15, 170);
            this.labelDb.Name = "labelDb";
            this.labelDb.TabIndex = 9;
            this.labelDb.Text = "&Database";
            this.labelDb.AutoSize = true;
            // 
            // buttonRefresh
            // 
            this.buttonRefresh.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonRefresh.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonRefresh.Location = new System.Drawing.Point(240, 165);
            this.buttonRefresh.Name = "buttonRefresh";
            this.buttonRefresh.Size = new System.Drawing.Size(65, 23);
            this.buttonRefresh.TabIndex = 12;
            this.buttonRefresh.Text = "Refresh";
            // 
            // comboDbs
            // 
            this.comboDbs.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.comboDbs.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboDbs.Location = new System.Drawing.Point(100, 165);
            this.comboDbs.MaxDropDownItems = 20;
            this.comboDbs.Name = "comboDbs";
            this.comboDbs.Size = new System.Drawing.Size(135, 21);
            this.comboDbs.TabIndex = 10;
            // 
            // comboServer
            // 
            this.comboServer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.comboServer.Location = new System.Drawing.Point(100, 15);
            this.comboServer.Name = "comboServer";
            this.comboServer.Size = new System.Drawing.Size(205, 21);
            this.comboServer.TabIndex = 1;
            // 
            // labelPwd
            // 
            this.labelPwd.Enabled = false;
            this.labelPwd.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.labelPwd.Location = new System.Drawing.Point(35, 128);
            this.labelPwd.Name = "labelPwd";
            this.labelPwd.AutoSize = true;
            this.labelPwd.TabIndex = 6;
            this.labelPwd.Text = "&Password";
            // 
            // labelLogin
            // 
            this.labelLogin.Enabled = false;
            this.labelLogin.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.labelLogin.Location = new System.Drawing.Point(35, 103);
            this.labelLogin.Name = "labelLogin";
            this.labelLogin.AutoSize = true;
            this.labelLogin.TabIndex = 4;
            this.labelLogin.Text = "&Login name";
            // 
            // textPwd
            // 
            this.textPwd.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.textPwd.Enabled = false;
            this.textPwd.Location = new System.Drawing.Point(100, 125);
            this.textPwd.Name = "textPwd";
            this.textPwd.PasswordChar = '*';
            this.textPwd.Size = new System.Drawing.Size(205, 20);
            this.textPwd.TabIndex = 7;
            this.textPwd.Text = "";
            // 
            // OneSource
            // 
            this.Controls.Add(this.panelServer);
            this.Name = "OneSource";
            this.Size = new System.Drawing.Size(320, 200);
            this.panelServer.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion

        #region Public methods
        /// <summary>
        /// Selecting a server index can fire comboServer_SelectedIndexChanged, which may fill
        /// textLogin. The login and password are cleared after that, so they always end empty.
        /// </summary>
        public void Initialize()
        {
            if (comboServer.Items.Count > 0)
            {
                comboServer.SelectedIndex = 0;
            }
            else
            {
                comboServer.SelectedIndex = -1;
            }
            need_refresh_databases = true;
            textLogin.Text = String.Empty;
            textPwd.Text = String.Empty;
            comboDbs.Items.Clear();
        }

        /// <summary>
        /// Initialize runs first so no earlier login, password or database list carries over into
        /// the new info.
        /// </summary>
        public void SetInfo(ConnectInfo info)
        {
            Initialize();
            source = info;
            if ((source.Server == null) || (source.Server.Trim().Length == 0))
            {
                if (comboServer.Items.Count > 0)
                {
                    // Going through -1 forces a change event even when index 0 was already
                    // selected, so the stored user of the first server is applied again.
                    comboServer.SelectedIndex = -1;
                    comboServer.SelectedIndex = 0;
                }
                return;
            }

            bool exists = false;
            // Matching trims and ignores case. For example, saved " MyHost " selects an item
            // "myhost". An unmatched name is added exactly as saved.
            string cur_server = source.Server.Trim().ToLower();
            for (int i = 0; i < comboServer.Items.Count; i++)
            {
                string this_server = ((string)comboServer.Items[i]).ToLower().Trim();
                if (this_server == cur_server)
                {
                    exists = true;
                    comboServer.SelectedIndex = i;
                    break;
                }
            }
            if (!exists)
            {
                comboServer.Items.Add(source.Server);
                comboServer.SelectedIndex = comboServer.Items.Count - 1;
            }

            // This runs after the server selection, so it overrides the mode the selection handler
            // chose from the stored user.
            if (source.WinAuth)
            {
                radioWin.Checked = true;
            }
            else
            {
                radioSql.Checked = true;
            }

            if (!radioWin.Checked)
            {
                textLogin.Text = source.Login;
                textPwd.Text = source.Password;
            }

            // Only the saved database is added, so its name shows without contacting the server.
            // The flag stays true, so the full list loads on the first drop-down.
            if ((source.Database != null) && (source.Database.Trim().Length != 0))
            {
                comboDbs.Items.Add(new DatabaseInfo(source.Database));
                comboDbs.SelectedIndex = 0;
            }
        }

        #endregion
        
        #region Form Control Handlers
        /// <summary>
        /// Checking one radio unchecks the other, so this single handler covers both. The login
        /// fields are enabled only for SQL authentication while the server box is enabled. Changed
        /// credentials make the database list stale.
        /// </summary>
        private void radioSql_CheckedChanged(object sender, EventArgs e)
        {
            bool b = (((RadioButton)sender).Checked && comboServer.Enabled);
            need_refresh_databases = true;
            labelLogin.Enabled = b;
            labelPwd.Enabled = b;
            textLogin.Enabled = b;
            textPwd.Enabled = b;
        }

        /// <summary>
        /// For example, a stored user "sa" fills the login and checks SQL authentication, and an
        /// empty stored user selects Windows authentication.
        /// </summary>
        private void comboServer_SelectedIndexChanged(object sender, EventArgs e)
        {
            comboDbs.Items.Clear();
            need_refresh_databases = true;
            if (_ServersList == null)
            {
                return;
            }
            textLogin.Text = _ServersList.GetUserForServer(comboServer.Text);
            if (textLogin.Text.Length > 0)
            {
                radioSql.Checked = true;
            }
            else
            {
                radioWin.Checked = true;
            }
        }

        private void comboDbs_DropDown(object sender, System.EventArgs e)
        {
            ComboBox combo = (ComboBox)sender;
            if (need_refresh_databases)
            {
                // The current name is kept before RefreshList clears the items, then found again
                // case-insensitively.
                string curr_database = combo.Text.ToLower();
                RefreshList();
                
                if (curr_database.Length > 0)
                {
                    for (int i = 0; i < combo.Items.Count; i++)
                    {
                        if (((DatabaseInfo)combo.Items[i]).Name.ToLower() == curr_database)
						{
							combo.SelectedIndex = i;
							break;
						}
                    }
                }

            }
            SetComboWidth(combo);
        }
        
        private void comboDbs_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Down)
            {
                return;
            }
            // In a DropDownList the Down key can change the selection without DropDown firing, so
            // the list is loaded here first, reselecting the current database as DropDown does.
            if (need_refresh_databases)
            {
                comboDbs_DropDown(sender, e);
            }
        }

        /// <summary>
        /// The longest item is chosen by character count and not by drawn width, and then only that
        /// string is measured.
        /// </summary>
        private void SetComboWidth(ComboBox combo)
        {
            string long_string = String.Empty;
            foreach (object o in combo.Items)
            {
                if (o == null)
                {
                    continue;
                }
                string s = o.ToString();
                if (s.Length > long_string.Length)
                {
                    long_string = s;
                }
            }

            if (gr == null)
            {
                gr = Graphics.FromHwnd(this.Handle);
            }

            float w = gr.MeasureString(long_string, combo.Font).Width;
            int dw;
            // When there are more items than MaxDropDownItems (20 here), 20 pixels are kept for
            // the scrollbar. For example, with a width of 135, 25 items and a longest text of 150:
            // 150 > 115, so DropDownWidth becomes 170. With 10 items and a text of 120, the width
            // stays 135.
            if (combo.Items.Count > combo.MaxDropDownItems)
            {
                dw = 20;
            }
            else
            {
                dw = 0;
            }
            if (w > combo.Width - dw)
            {
                combo.DropDownWidth = (int)w + dw;
            }
            else
            {
                combo.DropDownWidth = combo.Width;
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Stops at the first failed check and puts focus on the control concerned. An empty
        /// password is accepted.
        /// </summary>
        public bool ValidateSource() 
        {
            if (!validate_server())
            {
                return false;
            }

            if ((radioSql.Checked) && (textLogin.Text.Trim().Length == 0))
            {
                MessageBox.Show("Please enter your login.", ApplicationInfo.ProductName);
                textLogin.Focus();
                return false;
            }
            
            if (comboDbs.Text.Length == 0)
            {
                MessageBox.Show("Select database name.", ApplicationInfo.ProductName,
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                comboDbs.Focus();
                return false;
            }

            return true;
        }

        /// <summary>
        /// With Windows authentication the login and password are set to null. Database changes
        /// only when a list item is selected; otherwise the previous value in source is kept.
        /// </summary>
        public ConnectInfo GrabSource()
        {
            source.Server = comboServer.Text;
            source.WinAuth = radioWin.Checked;
            if (!source.WinAuth)
            {
                source.Login = textLogin.Text;
                source.Password = textPwd.Text;
            }
            else
            {
                source.Login = null;
                source.Password = null;
            }

            if (comboDbs.SelectedItem != null)
            {
                source.Database = ((DatabaseInfo)comboDbs.SelectedItem).Name;
            }
            
            return source;
        }

        /// <summary>
        /// Returns 0 until a database refresh has produced a ServerInfo.
        /// </summary>
        public byte SqlServerVersion
        {
            get
            {
                if (_ServerInfo == null)
                {
                    return 0;
                }
                return _ServerInfo.Version;
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Reloads whatever the state of need_refresh_databases is. With nothing selected, the name
        /// is empty and no loaded database matches it.
        /// </summary>
        private void buttonRefresh_Click(object sender, EventArgs e)
        {
            DatabaseInfo curr_db = comboDbs.SelectedItem as DatabaseInfo;
            string curr_db_name;
            if (curr_db == null)
            {
                curr_db_name = String.Empty;
            }
            else
            {
                curr_db_name = curr_db.Name;
            }
            RefreshList();
            
            // The list holds DatabaseInfo objects, so the database is found again by its name.
            for (int i = 0; i < comboDbs.Items.Count; i++)
            {
                // Unlike the drop-down path, this comparison is case-sensitive.
                if (((DatabaseInfo)comboDbs.Items[i]).Name == curr_db_name)
                {
                    comboDbs.SelectedIndex = i;
                    break;
                }
            }
        }

        /// <summary>
        /// Applies the same server and login checks as ValidateSource. The list is cleared only
        /// after they pass, so a failed check leaves the old items and the flag unchanged.
        /// </summary>
        private void RefreshList()
        {
            if (!validate_server())
            {
                return;
            }

            if ((radioSql.Checked) && (textLogin.Text.Trim().Length == 0))
            {
                MessageBox.Show("Please enter your login.", ApplicationInfo.ProductName,
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                textLogin.Focus();
                return;
            }
            
            comboDbs.Items.Clear();
            if (source == null)
            {
                source = new ConnectInfo();
            }
            source.WinAuth = radioWin.Checked;
            source.Login = textLogin.Text;
            source.Password = textPwd.Text;
            source.Server = comboServer.Text;
            // The control values are copied into source first, so the retrieval uses what is on
            // screen.
            _ServerInfo = source.RetrieveDatabases();
            if (_ServerInfo != null)
            {
                // An error message is shown, and any databases that came back are still added.
                if ((_ServerInfo.ErrorMessage != null) && (_ServerInfo.ErrorMessage.Length > 0))
                {
                    MessageBox.Show(_ServerInfo.ErrorMessage, ApplicationInfo.ProductName,
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                if (_ServerInfo.Databases != null)
                {
                    foreach (DatabaseInfo di in _ServerInfo.Databases)
                    {
                        comboDbs.Items.Add(di);
                    }
                }
            }
            // Cleared even after an error message, so later drop-downs do not retry until the
            // server or authentication changes; the Refresh button still reloads.
            need_refresh_databases = false;
        }

        private bool validate_server()
        {
            if (comboServer.Text.Trim().Length == 0)
            {
                MessageBox.Show("Select server name.", ApplicationInfo.ProductName,
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                comboServer.Focus();
                return false;
            }
            return true;
        }
        #endregion

        /// <summary>
        /// A null or empty list leaves the server box empty. Otherwise, selecting index 0 fires the
        /// selection handler, which applies the first server's stored user.
        /// </summary>
        public void SetServers(ServersList servers)
        {
            _ServersList = servers;
            comboServer.Items.Clear();
            if ((_ServersList == null) || (_ServersList.Count <= 0))
            {
                return;
            }
            foreach (string server in _ServersList.Servers)
            {
                comboServer.Items.Add(server);
            }
            comboServer.SelectedIndex = 0;
        }
	}
}
