/*
 * Shows a question in a borderless form whose toolbar records the user's answer in myAnswer and
 * then closes the form. The image button instead starts iexplore.exe with imageFile as its command
 * line and waits for that process to end, so the form stays open. Callers are expected to set
 * txtQuestion, imageFile and btnImage.Enabled before showing the form, and to read myAnswer after
 * it closes.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace LanveNia
{
	/// <summary>
	/// Summary description for frmQ.
	/// </summary>
	public class frmQ : System.Windows.Forms.Form
	{
		public System.Windows.Forms.ToolBar toolBar1;
		private System.Windows.Forms.ToolBarButton answerA;
		private System.Windows.Forms.ToolBarButton answerB;
		private System.Windows.Forms.ToolBarButton answerC;
		private System.Windows.Forms.ToolBarButton answerD;
		private System.Windows.Forms.ToolBarButton spacer;
		public System.Windows.Forms.TextBox txtQuestion;
		private System.Windows.Forms.ToolBarButton btnExit;
		public System.Windows.Forms.ToolBarButton btnImage;
		private System.Windows.Forms.ToolBarButton spacer2;
		private System.Windows.Forms.ImageList imageList1;
		/// <summary>
		/// Set by the toolbar handler: "A" to "D", "X" for exit, or empty for any other button.
		/// </summary>
		public string myAnswer;

		[DllImport("CoreDll.DLL", EntryPoint = "CreateProcess", SetLastError = true) ]
		private extern static int CreateProcess(string imageName, string cmdLine, IntPtr lpProcessAttributes, IntPtr lpThreadAttributes, int boolInheritHandles, int dwCreationFlags, IntPtr lpEnvironment, IntPtr lpszCurrentDir, byte[] si, ProcessInfo pi); 

		[DllImport("CoreDll.dll", EntryPoint = "GetLastError")]
		extern static int GetLastError();

		[DllImport("CoreDll.dll", EntryPoint = "WaitForSingleObject")]
		extern static int WaitForSingleObject(IntPtr Handle, int Wait);

		[DllImport("CoreDll.dll", EntryPoint = "CloseHandle")]
		extern static int CloseHandle(IntPtr Handle);

		/// <summary>
		/// Returns false if the native CreateProcess returns zero. Otherwise it blocks the calling
		/// thread until the new process exits, then closes both returned handles.
		/// </summary>
		public static bool CreateProcess(string ExeName, string CmdLine, ProcessInfo pi) 
		{
			int Infinite = -1;
			if (pi == null) 
				pi = new ProcessInfo();
			// A zero-filled buffer passed as the startup-info argument.
			byte[] si = new byte[128]; 
			if (CreateProcess(ExeName, CmdLine, IntPtr.Zero, IntPtr.Zero, 0, 0, IntPtr.Zero, IntPtr.Zero, si, pi) == 0)
				return false;
			// -1 makes the wait unbounded, so a click on the image button freezes this form's UI
			// until the browser closes.
			WaitForSingleObject(pi.hProcess, Infinite); 
			CloseHandle(pi.hThread);
			CloseHandle(pi.hProcess);
			return true;
		}

		/// <summary>
		/// Passed as the browser's command line. The button stays disabled unless the caller
		/// enables it.
		/// </summary>
		public string imageFile ="";

		public frmQ()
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmQ));
			this.toolBar1 = new System.Windows.Forms.ToolBar();
			this.answerA = new System.Windows.Forms.ToolBarButton();
			this.answerB = new System.Windows.Forms.ToolBarButton();
			this.answerC = new System.Windows.Forms.ToolBarButton();
			this.answerD = new System.Windows.Forms.ToolBarButton();
			this.spacer = new System.Windows.Forms.ToolBarButton();
			this.btnExit = new System.Windows.Forms.ToolBarButton();
			this.imageList1 = new System.Windows.Forms.ImageList();
			this.txtQuestion = new System.Windows.Forms.TextBox();
			this.btnImage = new System.Windows.Forms.ToolBarButton();
			this.spacer2 = new System.Windows.Forms.ToolBarButton();
			// 
			// toolBar1
			// 
			this.toolBar1.Buttons.Add(this.answerA);
			this.toolBar1.Buttons.Add(this.answerB);
			this.toolBar1.Buttons.Add(this.answerC);
			this.toolBar1.Buttons.Add(this.answerD);
			this.toolBar1.Buttons.Add(this.spacer);
			this.toolBar1.Buttons.Add(this.btnImage);
			this.toolBar1.Buttons.Add(this.spacer2);
			this.toolBar1.Buttons.Add(this.btnExit);
			this.toolBar1.ImageList = this.imageList1;
			this.toolBar1.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar1_ButtonClick);
			// 
			// answerA
			// 
			this.answerA.ImageIndex = 1;
			// 
			// answerB
			// 
			this.answerB.ImageIndex = 2;
			// 
			// answerC
			// 
			this.answerC.ImageIndex = 3;
			// 
			// answerD
			// 
			this.answerD.ImageIndex = 4;
			// 
			// spacer
			// 
			this.spacer.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// btnExit
			// 
			this.btnExit.ImageIndex = 5;
			// 
			// imageList1
			// 
			this.imageList1.Images.Add(((System.Drawing.Image)(resources.GetObject("resource"))));
			this.imageList1.Images.Add(((System.Drawing.Image)(resources.GetObject("resource1"))));
			this.imageList1.Images.Add(((System.Drawing.Image)(resources.GetObject("resource2"))));
			this.imageList1.Images.Add(((System.Drawing.Image)(resources.GetObject("resource3"))));
			this.imageList1.Images.Add(((System.Drawing.Image)(resources.GetObject("resource4"))));
			this.imageList1.Images.Add(((System.Drawing.Image)(resources.GetObject("resource5"))));
			this.imageList1.Images.Add(((System.Drawing.Image)(resources.GetObject("resource6"))));
			this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
			// 
			// txtQuestion
			// 
			this.txtQuestion.Dock = System.Windows.Forms.DockStyle.Fill;
			this.txtQuestion.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular);
			this.txtQuestion.Multiline = true;
			this.txtQuestion.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtQuestion.Size = new System.Drawing.Size(216, 232);
			this.txtQuestion.Text = "txtQuestion";
			// 
			// btnImage
			// 
			this.btnImage.Enabled = false;
			this.btnImage.ImageIndex = 6;
			// 
			// spacer2
			// 
			this.spacer2.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// frmQ
			// 
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.ClientSize = new System.Drawing.Size(216, 233);
			this.Controls.Add(this.txtQuestion);
			this.Controls.Add(this.toolBar1);
			this.Location = new System.Drawing.Point(10, 30);
			this.MaximizeBox = false;
			this.Text = "Question";

		}
		#endregion

		/// <summary>
		/// Sequential layout lets the native call fill the handles and IDs in declaration order.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public class ProcessInfo
		{
			public IntPtr hProcess;
			public IntPtr hThread;
			public int ProcessId;
			public int ThreadId; 
			public ProcessInfo() {} 
		} 


		private void toolBar1_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			// Cleared first so a button that matches no answer leaves an empty result.
			myAnswer = "";
			if (e.Button.Equals(this.btnExit)) {
				myAnswer = "X";
			}
			if (e.Button.Equals(this.answerA)) {
				myAnswer = "A";
			}
			if (e.Button.Equals(this.answerB)) {
				myAnswer = "B";
			}
			if (e.Button.Equals(this.answerC)) {
				myAnswer = "C";
			}
			if (e.Button.Equals(this.answerD)) {
				myAnswer = "D";
			}
			if (e.Button.Equals(this.btnImage)) {
				string file = "iexplore.exe";
				ProcessInfo pi = new ProcessInfo();
				CreateProcess(file, imageFile, pi);
			} else {
				// Every button except the image one closes the form after setting myAnswer.
				this.Close();
			}

		}

	}
}
