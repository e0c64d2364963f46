using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;

namespace LanveNia.Tests
{
	// Answers the program's modal dialogs as a user would. Each form dialog that opens goes to the
	// next answer in line; a message box is read into Messages, with what Seen tells at that moment,
	// and its button is pressed.
	sealed class Dialogs : IDisposable
	{
		public readonly List<string> Messages = new List<string>();
		public Func<string> Seen = () => "";
		private readonly Queue<Action<Form>> answers;
		private readonly Timer timer = new Timer { Interval = 50 };
		private Form current;
		private Exception failure;

		public Dialogs(params Action<Form>[] answers)
		{
			this.answers = new Queue<Action<Form>>(answers);
			timer.Tick += Tick;
			timer.Start();
		}

		public int Unanswered { get { return answers.Count; } }

		private void Tick(object sender, EventArgs e)
		{
			Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
			if (top == null || top == current) return;
			current = top;
			top.VisibleChanged += Hidden;
			if (top.GetType().Name == "MessageBoxForm")
			{
				Messages.Add(Field<string>(top, "msgbox_text") + Seen());
				top.Controls.OfType<Button>().First().PerformClick();
			}
			else if (answers.Count > 0)
			{
				try { answers.Dequeue()(top); }
				catch (Exception failed) { failure = failed; top.Close(); }
			}
			else
			{
				Messages.Add("unexpected dialog " + top.Text);
				top.Close();
			}
		}

		// A dialog that is shown again is a new one to answer.
		private void Hidden(object sender, EventArgs e)
		{
			current = null;
			((Form)sender).VisibleChanged -= Hidden;
		}

		// A failed check inside an answer fails the test here.
		public void Dispose()
		{
			timer.Dispose();
			if (failure != null) ExceptionDispatchInfo.Capture(failure).Throw();
		}

		public static T Field<T>(object owner, string name)
		{
			for (Type type = owner.GetType(); type != null; type = type.BaseType)
			{
				FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (field != null) return (T)field.GetValue(owner);
			}
			throw new MissingFieldException(owner.GetType().Name, name);
		}

		public static void Click(object form, string button)
		{
			Field<Button>(form, button).PerformClick();
		}

		// Presses a button of frmQ's toolbar: 0 to 3 answer A to D, 5 is the picture, 7 is exit.
		public static void Press(Form question, int button)
		{
			ToolBar bar = ((frmQ)question).toolBar1;
			typeof(ToolBar).GetMethod("OnButtonClick", BindingFlags.Instance | BindingFlags.NonPublic)
				.Invoke(bar, new object[] { new ToolBarButtonClickEventArgs(bar.Buttons[button]) });
		}
	}
}
