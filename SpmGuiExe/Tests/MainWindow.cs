using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace SpmGuiExe.Tests
{
	/// <summary>Opens the program's main window as Main does, and answers its dialogs.</summary>
	static class MainWindow
	{
		/// <summary>The main form, past the trial form (its days are left); env is its SpmEnvironment.</summary>
		public static MainForm Open(out SpmEnvironment env)
		{
			var form = new MainForm(-1, -1);
			OnDialog<TrialForm>(f => f.Close());
			form.Show();
			env = (SpmEnvironment)typeof(MainForm).GetField("Env", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
			return form;
		}

		/// <summary>Runs act on the first visible form of type T that matches once a modal loop shows it.</summary>
		public static void OnDialog<T>(Action<T> act, Func<Form, bool> match = null) where T : Form
		{
			var t = new Timer { Interval = 50 };
			t.Tick += (s, e) =>
			{
				T f = Application.OpenForms.OfType<T>().FirstOrDefault(x => x.Visible && (match == null || match(x)));
				if (f == null) return;
				t.Stop();
				t.Dispose();
				act(f);
			};
			t.Start();
		}
	}
}
