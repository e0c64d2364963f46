using System;
using System.Drawing;
using System.Windows.Forms;
using System.Data.SqlServerCe;
using System.Xml;
using System.IO;
using System.Reflection;
using System.Data;

namespace LanveNia
{
	public class formSetup : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btnGO;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.StatusBar statusBar1;
		private System.Windows.Forms.Button btnDeleteDB;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.ListBox lstExams;
		public string strPath;
		public string srcDBPath;
		public string connStr;

		public formSetup()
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
			this.btnGO = new System.Windows.Forms.Button();
			this.lstExams = new System.Windows.Forms.ListBox();
			this.label1 = new System.Windows.Forms.Label();
			this.statusBar1 = new System.Windows.Forms.StatusBar();
			this.btnDeleteDB = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			// 
			// btnGO
			// 
			this.btnGO.Location = new System.Drawing.Point(160, 152);
			this.btnGO.Text = "Add Exam";
			this.btnGO.Click += new System.EventHandler(this.btnGO_Click_1);
			// 
			// lstExams
			// 
			this.lstExams.Location = new System.Drawing.Point(8, 152);
			this.lstExams.Size = new System.Drawing.Size(144, 44);
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.label1.Location = new System.Drawing.Point(8, 88);
			this.label1.Size = new System.Drawing.Size(100, 16);
			this.label1.Text = "Install Exam";
			// 
			// statusBar1
			// 
			this.statusBar1.Location = new System.Drawing.Point(0, 248);
			this.statusBar1.Size = new System.Drawing.Size(240, 22);
			// 
			// btnDeleteDB
			// 
			this.btnDeleteDB.Location = new System.Drawing.Point(152, 32);
			this.btnDeleteDB.Size = new System.Drawing.Size(80, 20);
			this.btnDeleteDB.Text = "Rebuild DB";
			this.btnDeleteDB.Click += new System.EventHandler(this.btnDeleteDB_Click);
			// 
			// label2
			// 
			this.label2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular);
			this.label2.Location = new System.Drawing.Point(8, 32);
			this.label2.Size = new System.Drawing.Size(144, 56);
			this.label2.Text = "Rebuild the database if you wish to remove an exam.  This button empties the exam" +
				" database.";
			// 
			// label3
			// 
			this.label3.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular);
			this.label3.Location = new System.Drawing.Point(8, 104);
			this.label3.Size = new System.Drawing.Size(144, 40);
			this.label3.Text = "Select an exam from the list below and click Add Exam to copy to database";
			// 
			// label4
			// 
			this.label4.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.label4.Location = new System.Drawing.Point(8, 16);
			this.label4.Size = new System.Drawing.Size(128, 16);
			this.label4.Text = "Rebuild Database";
			// 
			// formSetup
			// 
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.btnDeleteDB);
			this.Controls.Add(this.statusBar1);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.btnGO);
			this.Controls.Add(this.lstExams);
			this.Text = "Setup Ham Zam!";
			this.Load += new System.EventHandler(this.FormSetup_Load);
		}
		#endregion

		private void setPath()
		{
			// set the main path
			strPath=System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
			// get a path for the database file
			srcDBPath = strPath +"\\"+"FENVANIA.sdf";
			connStr = "Data Source = " + srcDBPath + "; Password =";
		}
		// loads all the xml files in the app directory
		private void FormSetup_Load(object sender, System.EventArgs e)
		{
			//Name the DIR for the source files
			setPath();
			string searchExt = "xml";
			string fileName;
			
			string[] files = System.IO.Directory.GetFiles(strPath,"*."+searchExt);
			// Cleared first because setup is opened again from the main window.
			lstExams.Items.Clear();

			foreach (string file in files)
			{
				// Strips the folder and its separator, leaving only the file name. With strPath
				// "C:\app", "C:\app\tech.xml" becomes "tech.xml".
				fileName = file.Substring(strPath.Length + 1, file.Length-strPath.Length-1);
				lstExams.Items.Add(fileName);
			}

			// pick the first one
			if (lstExams.Items.Count > 0)
			{
				lstExams.SelectedIndex=0;
			}
		}

		// Deletes the existing database and rebuilds it
		public void btnDeleteDB_Click(object sender, System.EventArgs e)
		{
			// create the path and conn String
			setPath();
			// Message the user
			statusBar1.Text = "Creating database";
			// delete any existing file
			if (File.Exists(srcDBPath))
			{
				// Deleting first is required because CreateDatabase throws when the file already
				// exists.
				File.Delete(srcDBPath); /* remove existing database if any*/
			}
			using (SqlCeEngine engine = new SqlCeEngine(connStr))
			{
				engine.CreateDatabase(); // creates empty db ver 2.0
			}
			using ( SqlCeConnection conn = new SqlCeConnection(connStr))	
			{ 
				conn.Open();
				// for the exams database name, length, PassScore, and path
				string ddlCmdStr = "CREATE TABLE Exams( ExamName nvarchar(25) not null, iQuestions nchar(3) not null, iPass nchar(3) not null )";
				RunDDLCommand(conn, ddlCmdStr) ;
				// for the required structure (Elements and groups)
				ddlCmdStr = "CREATE TABLE eStructure( ExamName nvarchar(25) not null, Element nchar(3) not null, HighQ nchar(2) not null )";
				RunDDLCommand(conn, ddlCmdStr) ;
				// for the pool of questions, elements, numbers and q&a
				ddlCmdStr = "CREATE TABLE QPool( Element nchar(3) not null, Qnumber nchar(2) not null, Correct nchar(1) not null, Stem ntext, DistrA ntext, DistrB ntext, DistrC ntext, DistrD ntext, Image ntext)";
				RunDDLCommand(conn, ddlCmdStr) ;
				statusBar1.Text="Database rebuilt";
			} 
		}
		/* runs the database command */
		public static void RunDDLCommand(SqlCeConnection conn, string ddlCmdStr)
		{
			SqlCeCommand cmd = null;
			try
			{
				cmd = new SqlCeCommand(ddlCmdStr, conn);
				cmd.CommandType=CommandType.Text;
				cmd.ExecuteNonQuery();
			}
			catch (SqlCeException E)
			{
				// Every error is shown, and control then returns to the caller, so one failed
				// table does not stop the later ones.
				for (int i = 0; i < E.Errors.Count; i++) 
				{
					MessageBox.Show("Error:" + E.Errors[i].ToString() + "\nCommand:" + ddlCmdStr);
				}
			}
			finally
			{
				if (cmd != null) cmd.Dispose();
			}
		}

		/* runs an insert command, passing the values as @p0, @p1, ... */
		private static void RunInsertCommand(SqlCeConnection conn, string insertCmdStr, params string[] values)
		{
			SqlCeCommand cmd = null;
			try
			{
				cmd = new SqlCeCommand(insertCmdStr, conn);
				cmd.CommandType=CommandType.Text;
				for (int i = 0; i < values.Length; i++)
				{
					cmd.Parameters.AddWithValue("@p" + i.ToString(), values[i]);
				}
				cmd.ExecuteNonQuery();
			}
			catch (SqlCeException E)
			{
				for (int i = 0; i < E.Errors.Count; i++) 
				{
					MessageBox.Show("Error:" + E.Errors[i].ToString() + "\nCommand:" + insertCmdStr);
				}
			}
			finally
			{
				if (cmd != null) cmd.Dispose();
			}
		}

		// this populates the database
		private void btnGO_Click_1(object sender, System.EventArgs e)
		{
			if (lstExams.SelectedItem == null)
			{
				return;
			}
			//set path
			setPath();
			//get the exam file's path
			string examPath=strPath+"\\"+lstExams.SelectedItem.ToString();
			statusBar1.Text="Adding Exam";
			DataSet dSet = new DataSet();
			Cursor.Current = Cursors.WaitCursor;
			FileStream fsr = new FileStream(examPath, FileMode.Open, FileAccess.Read);
			XmlTextReader reader = new XmlTextReader(fsr);
			// Without a resolver, no external DTDs or entities are fetched while the exam file is
			// read.
			reader.XmlResolver = null;
			try
			{
				dSet.ReadXml (reader);
			}
			finally
			{
				reader.Close(); 
			}
			
			// The exam file must hold a detail element with name, questions and pass. Only its
			// first row is used.
			DataRow[] theDetail = dSet.Tables["detail"].Select();
		
			DataRow row = theDetail[0];
			// Read all questions and extract important details

			statusBar1.Text="Adding Exam Details";
			/* Here we are adding the Exam itself - what H/U/O exam */
			using ( SqlCeConnection conn = new SqlCeConnection(connStr))	
			{ 
				conn.Open(); 
				// here we add from the xml file into the database
				string InsertCmdStr = "INSERT INTO Exams(ExamName,iQuestions,iPass)VALUES (@p0,@p1,@p2)";
				RunInsertCommand(conn,InsertCmdStr,row["name"].ToString(),row["questions"].ToString(),row["pass"].ToString());
				/* Here we are creating the exam structure by percentage */
				statusBar1.Text="Adding Structure";
				DataRow[] theQuestions = dSet.Tables["question"].Select();
				foreach (DataRow row1 in theQuestions)
				{
					InsertCmdStr = "INSERT INTO eStructure(ExamName,Element,HighQ)VALUES (@p0,@p1,@p2)";
					// Each structure row takes the exam name from the detail row. FormExam later
					// uses that name to find the elements to ask.
					RunInsertCommand(conn,InsertCmdStr,row["name"].ToString(),row1["element"].ToString(),row1["HighQ"].ToString());
				}
				/* we are refreshing the question pool (builds a new pool - not adding to it) */
				statusBar1.Text="Adding Question Pool";
				DataRow[] theSource = dSet.Tables["source"].Select();
				foreach (DataRow row1 in theSource)
				{
					InsertCmdStr = "INSERT INTO QPool(Element,Qnumber,Correct,Stem,DistrA,DistrB,DistrC,DistrD,Image)VALUES (@p0,@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8)";
					// Element and number must match the element and HighQ values in the structure
					// rows, or FormExam will find no question for that element.
					RunInsertCommand(conn,InsertCmdStr,row1["element"].ToString(),row1["number"].ToString(),row1["correct"].ToString(),row1["stem"].ToString(),row1["DistrA"].ToString(),row1["DistrB"].ToString(),row1["DistrC"].ToString(),row1["DistrD"].ToString(),row1["image"].ToString());
				}
				conn.Close(); 
			}
			Cursor.Current = Cursors.Default;
			statusBar1.Text="Exam Done";
		}
	}
}
