/*
 * Runs a multiple-choice exam from a local SQL Server Compact database stored beside the
 * executable. On load it works out the database path, opens the shared setup dialog if the file is
 * missing, and fills the exam list from the Exams table. GO reads the selected exam's pass mark
 * and question count, then for each eStructure row picks a question from QPool, shows it in frmQ,
 * reports the correct answer and updates the running score. setPath must run before any connection
 * is opened, because connStr is only built there.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Data.SqlServerCe;
using System.IO;
using System.Reflection;
using System.Data;

namespace LanveNia
{
	public class FormExam : System.Windows.Forms.Form
	{
		private System.Windows.Forms.StatusBar statusBar1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button btnGO;
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.CheckBox chkTrain;
		private System.Windows.Forms.Button btnSetup;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ListBox lstExams;
		/// <summary>
		/// strPath, srcDBPath and connStr are filled by setPath and reused by the load and GO
		/// handlers.
		/// </summary>
		public string strPath;
		public string srcDBPath;
		public string connStr;
		public string myAnswer;
		/// <summary>
		/// One setup form is created with this form and shown again on each Setup press, not
		/// rebuilt.
		/// </summary>
		private formSetup frmSetup = new formSetup();

		public FormExam()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.statusBar1 = new System.Windows.Forms.StatusBar();
			this.label1 = new System.Windows.Forms.Label();
			this.btnGO = new System.Windows.Forms.Button();
			this.lstExams = new System.Windows.Forms.ListBox();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.chkTrain = new System.Windows.Forms.CheckBox();
			this.btnSetup = new System.Windows.Forms.Button();
			this.label3 = new System.Windows.Forms.Label();
			// 
			// statusBar1
			// 
			this.statusBar1.Location = new System.Drawing.Point(0, 248);
			this.statusBar1.Size = new System.Drawing.Size(240, 22);
			this.statusBar1.Text = "Score: ";
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular);
			this.label1.ForeColor = System.Drawing.SystemColors.ControlText;
			this.label1.Location = new System.Drawing.Point(8, 24);
			this.label1.Size = new System.Drawing.Size(192, 16);
			this.label1.Text = "Please select an exam and press GO";
			// 
			// btnGO
			// 
			this.btnGO.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.btnGO.Location = new System.Drawing.Point(192, 40);
			this.btnGO.Size = new System.Drawing.Size(40, 20);
			this.btnGO.Text = "GO";
			this.btnGO.Click += new System.EventHandler(this.btnGO_Click);
			// 
			// lstExams
			// 
			this.lstExams.Location = new System.Drawing.Point(8, 40);
			this.lstExams.Size = new System.Drawing.Size(168, 44);
			// 
			// textBox1
			// 
			this.textBox1.BackColor = System.Drawing.Color.Teal;
			this.textBox1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular);
			this.textBox1.ForeColor = System.Drawing.Color.White;
			this.textBox1.Location = new System.Drawing.Point(8, 144);
			this.textBox1.Multiline = true;
			this.textBox1.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.textBox1.Size = new System.Drawing.Size(224, 104);
			this.textBox1.Text = "Version 1.0.5 01/02/2004";
			// 
			// label2
			// 
			this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular);
			this.label2.ForeColor = System.Drawing.Color.Gray;
			this.label2.Location = new System.Drawing.Point(8, 128);
			this.label2.Size = new System.Drawing.Size(208, 16);
			this.label2.Text = "Copyright 2004, FENVANIA, All Rights Reserved";
			// 
			// chkTrain
			// 
			this.chkTrain.Location = new System.Drawing.Point(190, 64);
			this.chkTrain.Size = new System.Drawing.Size(48, 16);
			this.chkTrain.Text = "Train";
			// 
			// btnSetup
			// 
			this.btnSetup.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
			this.btnSetup.Location = new System.Drawing.Point(192, 112);
			this.btnSetup.Size = new System.Drawing.Size(40, 20);
			this.btnSetup.Text = "setup";
			this.btnSetup.Click += new System.EventHandler(this.btnSetup_Click);
			// 
			// label3
			// 
			this.label3.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.label3.ForeColor = System.Drawing.Color.Gray;
			this.label3.Location = new System.Drawing.Point(8, 8);
			this.label3.Size = new System.Drawing.Size(176, 16);
			this.label3.Text = "HAM Zam! 1.0.5 1/2/2004";
			// 
			// FormExam
			// 
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(224)), ((System.Byte)(224)), ((System.Byte)(224)));
			this.Controls.Add(this.label3);
			this.Controls.Add(this.btnSetup);
			this.Controls.Add(this.chkTrain);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.statusBar1);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.btnGO);
			this.Controls.Add(this.lstExams);
			this.MinimizeBox = false;
			this.Text = "Ham Zam!";
			this.Load += new System.EventHandler(this.FormExam_Load);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run(new FormExam());
		}


		/// <summary>
		/// Takes the folder of the running assembly's first module, so the database and exam images
		/// are always looked up next to the program.
		/// </summary>
		private void setPath()
		{
			// set the main path
			strPath=System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
			// get a path for the database file
			srcDBPath = strPath +"\\"+"FENVANIA.sdf";
			connStr = "Data Source = " + srcDBPath + "; Password =";
		}

		private void FormExam_Load(object sender, System.EventArgs e)
		{
			setPath();
			
			// With no database there are no exams to list, so setup is offered first.
			if (!File.Exists(srcDBPath))
			{
				frmSetup.ShowDialog();
				// Setup closed without a rebuild leaves no database to list exams from.
				if (!File.Exists(srcDBPath))
				{
					return;
				}
			}

			using ( SqlCeConnection conn = new SqlCeConnection(connStr))	
			{ 
				conn.Open();
				string retrieveCmdStr = "SELECT * from Exams";
				SqlCeCommand cmdRetrieve = new SqlCeCommand(retrieveCmdStr, conn);

				// get the rows back again
				SqlCeDataReader rdr = cmdRetrieve.ExecuteReader();
				// Cleared first because this handler also runs after setup, and rows would
				// otherwise be added twice.
				lstExams.Items.Clear(); 
				while (rdr.Read())
				{
					lstExams.Items.Add(rdr["ExamName"]);
				}
				// Selecting the first exam lets GO run without a click; an empty table leaves
				// nothing selected and GO returns early.
				if (lstExams.Items.Count > 0)
				{
					lstExams.SelectedIndex=0;
				}
				rdr.Close();
				rdr.Dispose();
				conn.Close();
				conn.Dispose();
			}
		}

		private void btnGO_Click(object sender, System.EventArgs e)
		{
			int counter, myscore;
			string theQ;
			string crlf = "\r\n";
			//local Variables
			counter = 0;
			myscore = 0;

			//determine the exam and process
			if (lstExams.SelectedItem == null)
			{
				return;
			}
			setPath();
			frmQ frmQ = new frmQ();
			using ( SqlCeConnection conn = new SqlCeConnection(connStr))
			{ 
				conn.Open();
				// Set up SQL call
				string examSQL="SELECT * from Exams WHERE ExamName=@ExamName";
				SqlCeCommand examCommand	= new SqlCeCommand(examSQL,	conn);
				examCommand.CommandType = CommandType.Text;
				examCommand.Parameters.AddWithValue("@ExamName", lstExams.SelectedItem.ToString());
				SqlCeDataReader examReader = examCommand.ExecuteReader();
				// Read is not checked, so the selected name is assumed to have exactly one Exams
				// row.
				examReader.Read();
				// get variables whilst we are here
				string iPass=examReader["iPass"].ToString();
				string	iQuestions=examReader["iQuestions"].ToString();
				examReader.Close();

				// next we need to iterate through the eStructure where the ExamName = whatever we need
				string structSQL="SELECT * FROM eStructure WHERE ExamName=@ExamName";
				SqlCeCommand structCommand	= new SqlCeCommand(structSQL,	conn);
				structCommand.CommandType = CommandType.Text;
				structCommand.Parameters.AddWithValue("@ExamName", lstExams.SelectedItem.ToString());
				SqlCeDataReader structReader = structCommand.ExecuteReader();
				//execute the pick and show routines for each row read
				while (structReader.Read())
				{
					// counter counts questions shown so far and is the denominator in showScore;
					// it rises before any score is shown, so it is never zero there.
					counter++;
					// this line is needed to randomize the first number 
					theQ=getRandom(Convert.ToInt16(structReader["HighQ"].ToString()));
					string questionSQL="SELECT * FROM QPool WHERE Element=@Element AND QNumber=@QNumber";
					SqlCeCommand questionCommand	= new SqlCeCommand(questionSQL,	conn);
					questionCommand.CommandType = CommandType.Text;
					questionCommand.Parameters.AddWithValue("@Element", structReader["Element"].ToString());
					questionCommand.Parameters.AddWithValue("@QNumber", theQ);
					SqlCeDataReader questionReader = questionCommand.ExecuteReader();
					// get back the question row
					questionReader.Read();
					frmQ.Text=questionReader["Element"]+" "+questionReader["Qnumber"];
					frmQ.txtQuestion.Text=(questionReader["stem"] + crlf + crlf + "A. " + questionReader["distrA"] + crlf + crlf + "B. " + questionReader["distrB"] + crlf + crlf + "C. " + questionReader["distrC"] + crlf + crlf + "D. " + questionReader["distrD"]);
					// A value longer than two characters is treated as an image name, and the
					// bitmap is expected in the program folder.
					if (questionReader["Image"].ToString().Length>2)
					{
						frmQ.imageFile=strPath+"\\"+questionReader["Image"].ToString()+".bmp";
						frmQ.btnImage.Visible=true;
						frmQ.btnImage.Enabled=true;
					}
					else
					{
						frmQ.imageFile="";
						frmQ.btnImage.Visible=false;
						frmQ.btnImage.Enabled=false;
					}

					// Without Train the question is shown once; with Train it repeats until
					// answered correctly, since only a right answer breaks out.
					do 
					{ 
						// SHOW THE QUESTION
						frmQ.ShowDialog(); 
						// SHOW THE CORRECT ANSWER
						string correct = questionReader["correct"].ToString();
						textBox1.Text = "The correct Q&A is"+crlf+questionReader["stem"].ToString()+crlf;
						if (correct == "A")
						{
							textBox1.Text = textBox1.Text+correct+": " +questionReader["distrA"];
						}
						if (correct == "B")
						{
							textBox1.Text = textBox1.Text+correct+": " +questionReader["distrB"];
						}
						if (correct == "C")
						{
							textBox1.Text = textBox1.Text+correct+": " +questionReader["distrC"];
						}
						if (correct == "D")
						{
							textBox1.Text = textBox1.Text+correct+": " +questionReader["distrD"];
						}
						// An answer of X ends the whole exam and closes the main window without a
						// final score.
						if (frmQ.myAnswer == "X")
						{
							this.Close();
							return;
						}
						if (correct == frmQ.myAnswer)
						{
							myscore++;
							showScore(myscore,counter,iQuestions);
							textBox1.BackColor=System.Drawing.Color.Green;
							MessageBox.Show("Thats right!\nThe correct answer\nwas "+correct);
							break;
						}
						else
						{
							showScore(myscore,counter,iQuestions);
							textBox1.BackColor=System.Drawing.Color.Maroon;
							MessageBox.Show("Sorry!!\nThe correct answer\nwas "+correct);
						}
					}
					while (chkTrain.Checked);
					questionReader.Close();
					questionCommand.Dispose();
				}
				string finalMessage;
				// iPass comes from a text column. A pass mark stored as "26" converts to 26,
				// and the pass rule is score at or above it.
				if(myscore>=Convert.ToInt16(iPass))
				{
					finalMessage="Congratulations!!!\nYou Passed.";
				}
				else
				{
					finalMessage="Sorry, you must get\n"+iPass+" out of "+iQuestions+"\ncorrect to pass.\nKeep trying.";
				}
				MessageBox.Show(finalMessage);
				structReader.Close();
				structReader.Dispose();
				conn.Close();
				conn.Dispose();
			}
		}
		
		/// <summary>
		/// Uses the current clock second (0 to 59) modulo max, plus one, so the result lies from 1
		/// to max; a max of 0 throws DivideByZeroException. Example: max 15 at second 37 gives 37 %
		/// 15 = 7, then 8, returned as "08".
		/// </summary>
		public string getRandom(int max)
		{
			int rand =System.DateTime.Now.Second % max;
			rand++;
			// Numbers below ten get a leading zero so they take the two-digit form passed as
			// @QNumber.
			if (rand <10)
			{
				return "0"+rand.ToString();
			}
			else
			{
				return rand.ToString();
			}
		}
		/// <summary>
		/// Example: correct 3, counter 4, qst "35" gives "3/4 out of 35 = 75%"; F0 rounds the
		/// percentage to a whole number.
		/// </summary>
		public void showScore(int correct, int counter, string qst)
		{
			double percent = 100.00 * ((double)correct/counter);
			statusBar1.Text = correct.ToString()+"/"+counter.ToString()+" out of "+qst+" = "+percent.ToString("F0")+"%";		
		}

		/// <summary>
		/// Reloading after setup picks up any rebuilt database or newly added exam.
		/// </summary>
		private void btnSetup_Click(object sender, System.EventArgs e)
		{

			frmSetup.ShowDialog();
			FormExam_Load(sender, e);
		}
	}
}
