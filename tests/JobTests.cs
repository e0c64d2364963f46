/*
 * Drives the program's jobs end to end through its real forms, with a Dialogs instance answering
 * each modal dialog in turn and recording the text of each message box. The constructor deletes
 * the database and second.xml, so each test starts as a first run. Most tests then call
 * StartWithSample, whose setup answer rebuilds the tables and adds tech.xml before the main window
 * appears. Rows reads the database file directly to check what the forms wrote. Parallel runs are
 * off because every test shares the files beside the program and the process environment.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static LanveNia.Tests.Dialogs;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LanveNia.Tests
{
	// The jobs of the program, each driven through its forms as the program joins them. The
	// program keeps its database and exam files beside LanveNia.exe, which sits beside the tests.
	public class JobTests : IDisposable
	{
		static readonly string Folder = Path.GetDirectoryName(typeof(FormExam).Assembly.Location);
		static readonly string Db = Path.Combine(Folder, "FENVANIA.sdf");
		static readonly string Second = Path.Combine(Folder, "second.xml");
		static readonly string Tech = Path.Combine(Folder, "tech.xml");
		/// <summary>
		/// Each form a test creates is collected here so that Dispose releases it after the test,
		/// whether the test passed or failed.
		/// </summary>
		readonly List<Form> shown = new List<Form>();

		public JobTests()
		{
			// File.Delete does nothing when the file is absent, so a test that left no database
			// behind does not break the next one.
			File.Delete(Db);
			File.Delete(Second);
		}

		public void Dispose()
		{
			foreach (Form form in shown) form.Dispose();
			// Some tests write second.xml; deleting it keeps it out of the next test's setup list.
			File.Delete(Second);
		}

		// Setup's own buttons: rebuild, then add each exam file named.
		static Action<Form> Setup(bool rebuild, params string[] exams)
		{
			// Dialogs runs this answer on the setup form. Closing the form at the end returns
			// control to the code that showed it.
			return setup =>
			{
				if (rebuild) Click(setup, "btnDeleteDB");
				foreach (string exam in exams)
				{
					Field<ListBox>(setup, "lstExams").SelectedItem = exam;
					Click(setup, "btnGO");
				}
				setup.Close();
			};
		}

		FormExam ShowMain()
		{
			FormExam main = new FormExam();
			shown.Add(main);
			main.Show();
			return main;
		}

		// Installs the sample exam through setup, as a first start does.
		FormExam StartWithSample()
		{
			// The answer must be queued before ShowMain, because the setup dialog opens while the
			// main window starts. Disposing the Dialogs instance rethrows any check that failed
			// inside the answer.
			using (new Dialogs(Setup(true, "tech.xml"))) return ShowMain();
		}

		// The rows that a query gives, each as the named columns' values joined with "|".
		static string[] Rows(string sql, string columns, params string[] values)
		{
			List<string> rows = new List<string>();
			using (SqlCeConnection conn = new SqlCeConnection("Data Source = " + Db))
			{
				conn.Open();
				SqlCeCommand cmd = new SqlCeCommand(sql, conn);
				// Values bind in order as @p0, @p1 and so on, so the SQL must use those names.
				for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("@p" + i, values[i]);
				SqlCeDataReader rdr = cmd.ExecuteReader();
				while (rdr.Read()) rows.Add(string.Join("|", columns.Split(' ').Select(column => rdr[column])));
				rdr.Close();
			}
			return rows.ToArray();
		}

		static string[] Items(ListBox list)
		{
			return list.Items.Cast<object>().Select(item => item.ToString()).ToArray();
		}

		[Fact]
		public void StartWithoutDatabaseOpensSetupThenListsTheExams()
		{
			// Setup closed without a rebuild: the main window opens with no exams, and GO asks nothing.
			using (Dialogs dialogs = new Dialogs(Setup(false)))
			{
				FormExam empty = ShowMain();
				// No answers left means that setup opened and took its answer.
				Assert.Equal(0, dialogs.Unanswered);
				Assert.Empty(Items(Field<ListBox>(empty, "lstExams")));
				Click(empty, "btnGO");
				// Pressing GO with an empty list must raise no message box.
				Assert.Empty(dialogs.Messages);
			}
			FormExam main = StartWithSample();
			ListBox exams = Field<ListBox>(main, "lstExams");
			Assert.Equal(new[] { "Tech Sample" }, Items(exams));
			Assert.Equal(0, exams.SelectedIndex);
		}

		[Fact]
		public void RebuildMakesEmptyTablesAndDropsWhatWasThere()
		{
			StartWithSample();
			Assert.Single(Rows("SELECT * FROM Exams", "ExamName"));
			formSetup setup = new formSetup();
			shown.Add(setup);
			// The rebuild handler is called directly, without showing setup, so it runs against
			// the sample database that already exists.
			setup.btnDeleteDB_Click(null, EventArgs.Empty);
			Assert.Empty(Rows("SELECT * FROM Exams", "ExamName"));
			Assert.Empty(Rows("SELECT * FROM eStructure", "ExamName"));
			Assert.Empty(Rows("SELECT * FROM QPool", "Element"));
		}

		[Fact]
		public void SetupListsEachExamFileOnceEachTimeItOpens()
		{
			File.WriteAllText(Second, "<exam />");
			formSetup setup = new formSetup();
			shown.Add(setup);
			List<string[]> lists = new List<string[]>();
			Action<Form> look = form => { lists.Add(Items(Field<ListBox>(form, "lstExams"))); form.Close(); };
			// There are two answers for two showings. Dialogs clears its current form when the
			// form hides, so the second showing counts as a new dialog.
			using (new Dialogs(look, look))
			{
				setup.ShowDialog();
				setup.ShowDialog();
			}
			string[] expected = { "second.xml", "tech.xml" };
			Assert.Equal(2, lists.Count);
			// Both lists are sorted before comparing, so only the set of names matters and each
			// name must appear exactly once.
			Assert.All(lists, list => Assert.Equal(expected, list.OrderBy(name => name).ToArray()));
		}

		[Fact]
		public void AddExamReadsTheSampleIntoTheTables()
		{
			StartWithSample();
			Assert.Equal(new[] { "Tech Sample|3|2" }, Rows("SELECT * FROM Exams", "ExamName iQuestions iPass"));
			Assert.Equal(new[] { "T1|3", "T2|2", "T3|3" }, Rows("SELECT * FROM eStructure WHERE ExamName = @p0", "Element HighQ", "Tech Sample"));
			Assert.Equal(8, Rows("SELECT * FROM QPool", "Element").Length);
			// Qnumber is matched as the two-digit string "02".
			Assert.Equal(new[] { "B|fig1" }, Rows("SELECT * FROM QPool WHERE Element = @p0 AND Qnumber = @p1", "Correct Image", "T2", "02"));
			// With no exam file beside the program, Add Exam adds nothing.
			formSetup setup = new formSetup();
			shown.Add(setup);
			// While tech.xml is away, setup lists no files. The file is moved back in finally so
			// that later tests still find it, and GO then has nothing selected to add.
			File.Move(Tech, Tech + ".away");
			try { setup.Show(); }
			finally { File.Move(Tech + ".away", Tech); }
			Click(setup, "btnGO");
			Assert.Single(Rows("SELECT * FROM Exams", "ExamName"));
		}

		[Fact]
		public void SetupFromTheMainWindowAddsAnExamToItsList()
		{
			FormExam main = StartWithSample();
			// The copy has the exam name changed so that it counts as a second, distinct exam.
			File.WriteAllText(Second, File.ReadAllText(Tech).Replace("Tech Sample", "Second"));
			using (Dialogs dialogs = new Dialogs(Setup(false, "second.xml")))
			{
				Click(main, "btnSetup");
				Assert.Equal(0, dialogs.Unanswered);
			}
			ListBox exams = Field<ListBox>(main, "lstExams");
			// The new exam is added after the first, and the selection stays on the first.
			Assert.Equal(new[] { "Tech Sample", "Second" }, Items(exams));
			Assert.Equal(0, exams.SelectedIndex);
		}

		// The correct answer of each question of the sample exam, by the question form's caption.
		static Dictionary<string, string> Correct()
		{
			DataSet exam = new DataSet();
			exam.ReadXml(Tech);
			// Each key is the element and number columns joined by a space, which must equal the
			// question form's caption.
			return exam.Tables["source"].Select().ToDictionary(row => row["element"] + " " + row["number"], row => row["correct"].ToString());
		}

		static string Wrong(string correct)
		{
			// Any letter other than the correct one is wrong: A, unless A is correct.
			return correct == "A" ? "B" : "A";
		}

		// Answers each question right or wrong, in turn, and notes which questions were asked.
		static Action<Form>[] Answers(List<string> asked, params bool[] right)
		{
			Dictionary<string, string> correct = Correct();
			// One answer is made for each flag, so the number of flags must equal the number of
			// question dialogs the test expects.
			return right.Select(r => (Action<Form>)(q =>
			{
				// The answer buttons must show above the question text.
				frmQ question = (frmQ)q;
				// If the toolbar is hidden or overlaps the question text, the caption is recorded
				// with a prefix, which makes the test's comparison fail.
				bool usable = question.toolBar1.Visible && question.toolBar1.Bottom <= question.txtQuestion.Top;
				asked.Add(usable ? q.Text : "no answer buttons on " + q.Text);
				string answer = r ? correct[q.Text] : Wrong(correct[q.Text]);
				// The letter's place in "ABCD" gives toolbar buttons 0 to 3.
				Press(q, "ABCD".IndexOf(answer));
			})).ToArray();
		}

		List<string> Take(FormExam main, Dialogs dialogs)
		{
			// Seen is evaluated as each message box opens, so every message carries the status
			// text and text box colour of that moment.
			dialogs.Seen = () => " | " + Field<StatusBar>(main, "statusBar1").Text + " | " + Field<TextBox>(main, "textBox1").BackColor.Name;
			Click(main, "btnGO");
			Assert.Equal(0, dialogs.Unanswered);
			return dialogs.Messages;
		}

		[Fact]
		public void AnExamAsksOneQuestionAnElementAndScoresAgainstThePassMark()
		{
			FormExam main = StartWithSample();
			List<string> asked = new List<string>();
			using (Dialogs dialogs = new Dialogs(Answers(asked, true, true, false)))
			{
				List<string> messages = Take(main, dialogs);
				Assert.Equal(new[] { "T1", "T2", "T3" }, asked.Select(q => q.Split(' ')[0]));
				Assert.StartsWith("Thats right!", messages[0]);
				Assert.EndsWith(" | 1/1 out of 3 = 100% | Green", messages[0]);
				Assert.EndsWith(" | 2/2 out of 3 = 100% | Green", messages[1]);
				Assert.StartsWith("Sorry!!", messages[2]);
				// Two right out of three asked gives 67%, and the colour turns Maroon after a
				// wrong answer.
				Assert.EndsWith(" | 2/3 out of 3 = 67% | Maroon", messages[2]);
				// Two right meets the sample's pass mark of 2. The second run below gets only one
				// right and fails.
				Assert.StartsWith("Congratulations!!!\nYou Passed.", messages[3]);
				Assert.Equal(4, messages.Count);
			}
			using (Dialogs dialogs = new Dialogs(Answers(asked, true, false, false)))
			{
				List<string> messages = Take(main, dialogs);
				// The fourth message follows the three answer boxes and gives the result.
				Assert.StartsWith("Sorry, you must get\n2 out of 3\ncorrect to pass.", messages[3]);
			}
		}

		[Fact]
		public void TrainingAsksAQuestionAgainUntilItIsAnsweredRight()
		{
			FormExam main = StartWithSample();
			Field<CheckBox>(main, "chkTrain").Checked = true;
			List<string> asked = new List<string>();
			// The first question is answered wrong twice and then right, and the two remaining
			// questions are answered right.
			using (Dialogs dialogs = new Dialogs(Answers(asked, false, false, true, true, true)))
			{
				List<string> messages = Take(main, dialogs);
				Assert.Equal(asked[0], asked[1]);
				Assert.Equal(asked[0], asked[2]);
				// Repeated tries do not add to the asked count: after two wrong tries the status
				// still reads 0/1.
				Assert.EndsWith(" | 0/1 out of 3 = 0% | Maroon", messages[1]);
				Assert.EndsWith(" | 1/1 out of 3 = 100% | Green", messages[2]);
				Assert.StartsWith("Congratulations!!!", messages[5]);
			}
		}

		[Fact]
		public void ExitEndsTheExamAndClosesTheMainWindow()
		{
			FormExam main = StartWithSample();
			// Exit is pressed on the first question. The second answer stays queued, which shows
			// that no further question opened.
			using (Dialogs dialogs = new Dialogs(q => Press(q, 7), q => Press(q, 0)))
			{
				Click(main, "btnGO");
				Assert.Equal(1, dialogs.Unanswered);
				Assert.Empty(dialogs.Messages);
			}
			Assert.True(main.IsDisposed);
		}

		[Fact]
		public void ThePictureButtonWaitsForTheBrowserAndKeepsTheQuestionOpen()
		{
			string bin = Path.Combine(Path.GetTempPath(), "lanvenia-browser");
			string seen = Path.Combine(bin, "seen");
			Directory.CreateDirectory(bin);
			File.Delete(seen);
			// The script sleeps one second before writing its first argument, so reading the seen
			// file right after the press succeeds only if the press waited for the process.
			File.WriteAllText(Path.Combine(bin, "iexplore.exe"), "#!/bin/sh\nsleep 1\nprintf '%s' \"$1\" > \"" + seen + "\"\n");
			System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(bin, "iexplore.exe")).WaitForExit();
			string path = Environment.GetEnvironmentVariable("PATH");
			// The folder is put first on PATH, with the Unix ":" separator, so that this script is
			// found; finally restores PATH.
			Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
			frmQ question = new frmQ();
			shown.Add(question);
			// The path is joined with a backslash, as the program joins its paths.
			question.imageFile = Folder + "\\fig1.bmp";
			question.btnImage.Visible = true;
			question.btnImage.Enabled = true;
			try
			{
				using (new Dialogs(q =>
				{
					Press(q, 5);
					Assert.Equal(Folder + "\\fig1.bmp", File.ReadAllText(seen));
					Assert.True(q.Visible);
					Assert.Equal("", ((frmQ)q).myAnswer);
					Press(q, 0);
				}))
				{
					question.ShowDialog();
				}
			}
			finally
			{
				Environment.SetEnvironmentVariable("PATH", path);
			}
			Assert.Equal("A", question.myAnswer);
		}

		[Fact]
		public void GetRandomPicksATwoDigitNumberFromOneToMax()
		{
			FormExam main = new FormExam();
			shown.Add(main);
			// With a maximum of 1, the only possible pick is "01".
			Assert.Equal("01", main.getRandom(1));
			foreach (int max in new[] { 9, 35, 99 })
			{
				string pick = main.getRandom(max);
				Assert.Equal(2, pick.Length);
				Assert.InRange(int.Parse(pick), 1, max);
			}
		}

		[Fact]
		public void ShowScoreGivesThePercentageOfTheQuestionsAskedSoFar()
		{
			FormExam main = new FormExam();
			shown.Add(main);
			// 3 right out of 4 asked is 75%; "10" is the exam's question count that the status
			// shows.
			main.showScore(3, 4, "10");
			Assert.Equal("3/4 out of 10 = 75%", Field<StatusBar>(main, "statusBar1").Text);
		}

		[Fact]
		public void AFailedStatementIsShownAndTheCallerGoesOn()
		{
			StartWithSample();
			using (Dialogs dialogs = new Dialogs())
			using (SqlCeConnection conn = new SqlCeConnection("Data Source = " + Db))
			{
				conn.Open();
				// Creating a table that exists fails. The error goes to a message box, which
				// Dialogs reads and clicks with no answers queued, and the existing row is kept.
				formSetup.RunDDLCommand(conn, "CREATE TABLE Exams( ExamName nvarchar(25) not null )");
				Assert.Single(Rows("SELECT * FROM Exams", "ExamName"));
				Assert.StartsWith("Error:", Assert.Single(dialogs.Messages));
				Assert.Contains("\nCommand:CREATE TABLE Exams", dialogs.Messages[0]);
			}
		}
	}
}
