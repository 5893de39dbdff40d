/*
 * Tests that drive real forms, the options store, the trial key file and embedded resources, and
 * check what the user would see. The first sets each UI state through SpmEnvironment's state
 * changer and checks which menu items, buttons and panels it enables. The second writes EnvOptions
 * through OptionsLoader, spoils the values in memory, loads them back, and also reads two of them
 * straight from the registry. The third ages the key.lic file's write time and checks the trial
 * form's day count and its Continue button. The fourth checks resource types and image counts. The
 * second and third change shared state and put it back in finally blocks.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using SpmEngine;
using SpmGuiExe;
using SpmGuiExe.Activation;
using Xunit;

namespace SpmGuiExe.Tests
{
	public class StartPathTests
	{
		[Fact]
		public void StateChangeEnablesOnlyWhileConnected()
		{
			using (var form = new MainForm(-1, -1))
			{
				var env = new SpmEnvironment(form);
				foreach (var state in new[] { UiState.Connected, UiState.DisConnected })
				{
					// The status text is reset to "srv" before every state change, so the last
					// assertion shows that Connected leaves it alone and DisConnected replaces it
					// with "Server".
					form.sbServer.Text = "srv";
					env.StateChanger.State = state;
					bool on = state == UiState.Connected;
					// Connect stays enabled in both states; every other listed control follows the
					// state.
					Assert.True(form.menuFileConnect.Enabled);
					Assert.Equal(on, form.menuFileDisconnect.Enabled);
					Assert.Equal(on, form.menuActionsPartitionTable.Enabled);
					Assert.Equal(on, form.menuActionsAddFunction.Enabled);
					Assert.Equal(on, form.menuActionsAddScheme.Enabled);
					Assert.Equal(on, form.menuActionsRefresh.Enabled);
					Assert.Equal(on, form.buttonRefresh.Enabled);
					Assert.Equal(on, form.buttonPartitionTable.Enabled);
					Assert.Equal(on, form.buttonAddFunction.Enabled);
					Assert.Equal(on, form.buttonAddScheme.Enabled);
					Assert.Equal(on, form.boxObjects.Enabled);
					Assert.Equal(on, form.panelTabs.Enabled);
					Assert.Equal(on, form.diagramPanel.Enabled);
					Assert.Equal(on ? "srv" : "Server", form.sbServer.Text);
				}
			}
		}

		[Fact]
		public void OptionsAreSavedAndLoadedBack()
		{
			// EnvOptions.Inst is shared, so its current values are kept here and written back in
			// finally.
			var o = EnvOptions.Inst;
			int login = o.LoginTimeout, query = o.QueryTimeout;
			bool pseudo = o.PseudoRight;
			var loader = new OptionsLoader();
			try
			{
				o.LoginTimeout = 42; o.QueryTimeout = 123; o.PseudoRight = true;
				loader.Save();
				// Values different from the saved ones make the assertions fail unless Load really
				// reads the stored data.
				o.LoginTimeout = 1; o.QueryTimeout = 2; o.PseudoRight = false;
				loader.Load();
				Assert.Equal(42, o.LoginTimeout);
				Assert.Equal(123, o.QueryTimeout);
				Assert.True(o.PseudoRight);
				// The store is read directly, with defaults (-1, false) that make the assertions
				// fail if the value was not written under that key.
				using (var reg = new RegistryWork("ConnectionOptions"))
					Assert.Equal(123, reg.GetInt("QueryTimeout", -1));
				using (var reg = new RegistryWork("Partitioning"))
					Assert.True(reg.GetBool("PseudoRight", false));
			}
			finally
			{
				o.LoginTimeout = login; o.QueryTimeout = query; o.PseudoRight = pseudo;
				// Save runs again so the store holds the values it had before the test.
				loader.Save();
			}
		}

		[Fact]
		public void TrialFormGoesOnOnlyWhileDaysRemain()
		{
			ApplicationInfo.СheckActivation();
			string key = ApplicationInfo.AppInfoFolder + "\\key.lic";
			DateTime written = File.GetLastWriteTime(key);
			try
			{
				foreach (int age in new[] { 0, 20 })
				{
					// The trial is counted from the key file's write time: age 0 must show "14
					// days" and age 20 "0 days".
					File.SetLastWriteTime(key, DateTime.Now.AddDays(-age));
					using (var tf = new TrialForm(false))
					{
						tf.Show();
						bool days = age == 0;
						Assert.StartsWith(days ? "14 days" : "0 days", tf.labelDays.Text);
						Assert.Equal(days, tf.buttonContinue.Visible && tf.buttonContinue.Enabled);
						// The click is performed in both cases; when Continue is hidden or
						// disabled, PerformClick does nothing, so DialogResult stays other than
						// OK.
						tf.buttonContinue.PerformClick();
						Assert.Equal(days, tf.DialogResult == DialogResult.OK);
					}
				}
			}
			finally
			{
				File.SetLastWriteTime(key, written);
			}
		}

		[Fact]
		public void ResourcesHoldEveryKeyTheCodeReads()
		{
			// Count of images for an image list, 0 for an image, -1 for an icon.
			var keys = new object[] {
				typeof(MainForm), "headerDiagram.BackgroundImage", 0, "textSummary.BackgroundImage", 0,
				"buttonConnect.Image", 0, "buttonRefresh.Image", 0, "buttonPartitionTable.Image", 0,
				"buttonAddFunction.Image", 0, "buttonAddScheme.Image", 0,
				"tabImages.ImageStream", 6, "menuImages.ImageStream", 6, "$this.Icon", -1,
				typeof(AboutForm), "$this.BackgroundImage", 0,
				typeof(RangesControl), "buttonChangeRangeStyle.Image", 0,
				typeof(ExtractingLimitControl), "buttonControl.Image", 0,
				typeof(ObjectsBox), "objImages.ImageStream", 3,
				typeof(PartitionForm), "imagesColumns.ImageStream", 2,
				typeof(ListProgressControl), "stateImages.ImageStream", 3,
				typeof(ActivateForm), "stateImages.ImageStream", 5 };
			ComponentResourceManager res = null;
			// A Type entry switches the resource manager; each following name is paired with its
			// count, which ++i consumes. For example, "tabImages.ImageStream", 6 must load into an
			// ImageList of six images.
			for (int i = 0; i < keys.Length; i++)
			{
				if (keys[i] is Type) { res = new ComponentResourceManager((Type)keys[i]); continue; }
				object value = res.GetObject((string)keys[i]);
				int count = (int)keys[++i];
				if (count > 0)
				{
					var list = new ImageList();
					list.ImageStream = (ImageListStreamer)value;
					Assert.Equal(count, list.Images.Count);
				}
				else
					Assert.IsType(count == 0 ? typeof(Bitmap) : typeof(Icon), value);
			}
			// Loose images are embedded under "SpmGuiExe.Images." plus the file name.
			foreach (string name in new[] { "fg_selected.png", "fg.png", "bar_top.png", "bar_top_selected.png",
				"function_type.png", "window_title.png", "window_title_active.png", "object_header.png",
				"arrow-forward_24.gif", "AnimationConnect.gif", "AnimationConnectFirstFrame.gif" })
				using (var s = typeof(MainForm).Assembly.GetManifestResourceStream("SpmGuiExe.Images." + name))
					Assert.NotNull(Image.FromStream(s));
			Assert.Equal(48, Painting.Images.MainIcon.Width);
		}
	}
}
