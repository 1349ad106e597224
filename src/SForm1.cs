/*
 * Collects the port, patient and operator fields in a form, copies them into public static fields
 * and opens the record screen as a modal dialog. The static fields are the state shared by both
 * windows. RecordButton_Click resets the shared recording state on SRecordForm before the screen
 * opens and reads FVC, FEV1 and the other results after it closes. Main runs this window on an STA
 * thread.
 */
using System;
using System.Windows.Forms;
namespace PS1
{
	/// <summary>
	/// Main window: holds the state shared with the record screen and starts the program.
	/// </summary>
	public class SForm1 : System.Windows.Forms.Form
	{
		public static string CMPRT = "COM3";
		public static string S70 = "Quit";
		public static string S600 = "Flow";
		public static string S610 = "Volume";
		public static string S620 = "Flow Volume";
		public static int RecordMode = 1;
		public static bool StopAllowed;
		/// <summary>
		/// Fixed capacity of 72000 entries, so an index past 71999 throws rather than growing the
		/// array.
		/// </summary>
		public static int [] AFlow = new int [72000];
		// Flow correction in 1/1800ths, indexed by |AFlow| / 65: 1800 is no correction. The
		// 12-bit sensors give |AFlow| up to 65520 * 30 / 20, so 1513 entries.
		public static int [] CorrectionArray = new int [1513];
		public static string WorkDir = System.IO.Directory.GetCurrentDirectory();
		public static string SpiFileName;
		public static string PatientName, PatientFirstName, PatientBirthDate, PatientDossier, PatientSex, User;
		public static int Leeftijd, Lengte;
		public static int FondColor = System.Drawing.Color.White.ToArgb();
		public static int SignalColor = System.Drawing.Color.Blue.ToArgb();
		public static int SignalThickness = 2;
		public static int xloc, Punt1, Punt2, Punt3, AantalPogingen;
		public static double PEF, PIF, FVC, FEV1, FEF25, FEF50, FEF75;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox PortTextBox;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox NameTextBox;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox FirstNameTextBox;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox BirthDateTextBox;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.TextBox DossierTextBox;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.TextBox SexTextBox;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.NumericUpDown AgeUpDown;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.NumericUpDown HeightUpDown;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.TextBox UserTextBox;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.TextBox FileTextBox;
		private System.Windows.Forms.Button RecordButton;
		private System.Windows.Forms.Label ResultLabel;

		/// <summary>
		/// The static constructor runs before any static member is used, so every entry reads 1800
		/// until something overwrites it.
		/// </summary>
		static SForm1()
		{
			for(int i=0;i<CorrectionArray.Length;i++)CorrectionArray[i]=1800;
		}

		public SForm1()
		{
			InitializeComponent();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.PortTextBox = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.NameTextBox = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.FirstNameTextBox = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.BirthDateTextBox = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.DossierTextBox = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.SexTextBox = new System.Windows.Forms.TextBox();
			this.label7 = new System.Windows.Forms.Label();
			this.AgeUpDown = new System.Windows.Forms.NumericUpDown();
			this.label8 = new System.Windows.Forms.Label();
			this.HeightUpDown = new System.Windows.Forms.NumericUpDown();
			this.label9 = new System.Windows.Forms.Label();
			this.UserTextBox = new System.Windows.Forms.TextBox();
			this.label10 = new System.Windows.Forms.Label();
			this.FileTextBox = new System.Windows.Forms.TextBox();
			this.RecordButton = new System.Windows.Forms.Button();
			this.ResultLabel = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.AgeUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.HeightUpDown)).BeginInit();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 15);
			this.label1.Name = "label1";
			this.label1.TabIndex = 0;
			this.label1.Text = "Port";
			// 
			// PortTextBox
			// 
			this.PortTextBox.Location = new System.Drawing.Point(110, 12);
			this.PortTextBox.Name = "PortTextBox";
			this.PortTextBox.Size = new System.Drawing.Size(200, 22);
			this.PortTextBox.TabIndex = 1;
			this.PortTextBox.Text = "COM3";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(12, 43);
			this.label2.Name = "label2";
			this.label2.TabIndex = 2;
			this.label2.Text = "Name";
			// 
			// NameTextBox
			// 
			this.NameTextBox.Location = new System.Drawing.Point(110, 40);
			this.NameTextBox.Name = "NameTextBox";
			this.NameTextBox.Size = new System.Drawing.Size(200, 22);
			this.NameTextBox.TabIndex = 3;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(12, 71);
			this.label3.Name = "label3";
			this.label3.TabIndex = 4;
			this.label3.Text = "First name";
			// 
			// FirstNameTextBox
			// 
			this.FirstNameTextBox.Location = new System.Drawing.Point(110, 68);
			this.FirstNameTextBox.Name = "FirstNameTextBox";
			this.FirstNameTextBox.Size = new System.Drawing.Size(200, 22);
			this.FirstNameTextBox.TabIndex = 5;
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(12, 99);
			this.label4.Name = "label4";
			this.label4.TabIndex = 6;
			this.label4.Text = "Birth date";
			// 
			// BirthDateTextBox
			// 
			this.BirthDateTextBox.Location = new System.Drawing.Point(110, 96);
			this.BirthDateTextBox.Name = "BirthDateTextBox";
			this.BirthDateTextBox.Size = new System.Drawing.Size(200, 22);
			this.BirthDateTextBox.TabIndex = 7;
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(12, 127);
			this.label5.Name = "label5";
			this.label5.TabIndex = 8;
			this.label5.Text = "Dossier";
			// 
			// DossierTextBox
			// 
			this.DossierTextBox.Location = new System.Drawing.Point(110, 124);
			this.DossierTextBox.Name = "DossierTextBox";
			this.DossierTextBox.Size = new System.Drawing.Size(200, 22);
			this.DossierTextBox.TabIndex = 9;
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(12, 155);
			this.label6.Name = "label6";
			this.label6.TabIndex = 10;
			this.label6.Text = "Sex";
			// 
			// SexTextBox
			// 
			this.SexTextBox.Location = new System.Drawing.Point(110, 152);
			this.SexTextBox.Name = "SexTextBox";
			this.SexTextBox.Size = new System.Drawing.Size(200, 22);
			this.SexTextBox.TabIndex = 11;
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(12, 183);
			this.label7.Name = "label7";
			this.label7.TabIndex = 12;
			this.label7.Text = "Age";
			// 
			// AgeUpDown
			// 
			this.AgeUpDown.Location = new System.Drawing.Point(110, 180);
			this.AgeUpDown.Maximum = new decimal(new int[] {120, 0, 0, 0});
			this.AgeUpDown.Name = "AgeUpDown";
			this.AgeUpDown.Size = new System.Drawing.Size(200, 22);
			this.AgeUpDown.TabIndex = 13;
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Location = new System.Drawing.Point(12, 211);
			this.label8.Name = "label8";
			this.label8.TabIndex = 14;
			this.label8.Text = "Height (cm)";
			// 
			// HeightUpDown
			// 
			this.HeightUpDown.Location = new System.Drawing.Point(110, 208);
			this.HeightUpDown.Maximum = new decimal(new int[] {250, 0, 0, 0});
			this.HeightUpDown.Name = "HeightUpDown";
			this.HeightUpDown.Size = new System.Drawing.Size(200, 22);
			this.HeightUpDown.TabIndex = 15;
			// 
			// label9
			// 
			this.label9.AutoSize = true;
			this.label9.Location = new System.Drawing.Point(12, 239);
			this.label9.Name = "label9";
			this.label9.TabIndex = 16;
			this.label9.Text = "Operator";
			// 
			// UserTextBox
			// 
			this.UserTextBox.Location = new System.Drawing.Point(110, 236);
			this.UserTextBox.Name = "UserTextBox";
			this.UserTextBox.Size = new System.Drawing.Size(200, 22);
			this.UserTextBox.TabIndex = 17;
			// 
			// label10
			// 
			this.label10.AutoSize = true;
			this.label10.Location = new System.Drawing.Point(12, 267);
			this.label10.Name = "label10";
			this.label10.TabIndex = 18;
			this.label10.Text = "File";
			// 
			// FileTextBox
			// 
			this.FileTextBox.Location = new System.Drawing.Point(110, 264);
			this.FileTextBox.Name = "FileTextBox";
			this.FileTextBox.Size = new System.Drawing.Size(200, 22);
			this.FileTextBox.TabIndex = 19;
			this.FileTextBox.Text = "record.spi";
			// 
			// RecordButton
			// 
			this.RecordButton.Location = new System.Drawing.Point(110, 292);
			this.RecordButton.Name = "RecordButton";
			this.RecordButton.Size = new System.Drawing.Size(100, 30);
			this.RecordButton.TabIndex = 20;
			this.RecordButton.Text = "Record";
			this.RecordButton.UseVisualStyleBackColor = true;
			this.RecordButton.Click += new System.EventHandler(this.RecordButton_Click);
			// 
			// ResultLabel
			// 
			this.ResultLabel.Location = new System.Drawing.Point(12, 332);
			this.ResultLabel.Name = "ResultLabel";
			this.ResultLabel.Size = new System.Drawing.Size(300, 120);
			this.ResultLabel.TabIndex = 21;
			// 
			// SForm1
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(330, 460);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.PortTextBox);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.NameTextBox);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.FirstNameTextBox);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.BirthDateTextBox);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.DossierTextBox);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.SexTextBox);
			this.Controls.Add(this.label7);
			this.Controls.Add(this.AgeUpDown);
			this.Controls.Add(this.label8);
			this.Controls.Add(this.HeightUpDown);
			this.Controls.Add(this.label9);
			this.Controls.Add(this.UserTextBox);
			this.Controls.Add(this.label10);
			this.Controls.Add(this.FileTextBox);
			this.Controls.Add(this.RecordButton);
			this.Controls.Add(this.ResultLabel);
			this.Name = "SForm1";
			this.Text = "PS1";
			((System.ComponentModel.ISupportInitialize)(this.AgeUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.HeightUpDown)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Windows Forms needs a single-threaded apartment on the thread that creates its windows.
		/// </summary>
		[STAThread]
		static void Main()
		{
			// Blocks until this window closes, then the program ends.
			Application.Run(new SForm1());
		}

		/// <summary>
		/// The order matters: shared fields are filled and reset before ShowDialog, and the results
		/// are read only after it returns.
		/// </summary>
		private void RecordButton_Click(object sender, System.EventArgs e)
		{
			CMPRT = PortTextBox.Text;
			PatientName = NameTextBox.Text;
			PatientFirstName = FirstNameTextBox.Text;
			PatientBirthDate = BirthDateTextBox.Text;
			PatientDossier = DossierTextBox.Text;
			PatientSex = SexTextBox.Text;
			User = UserTextBox.Text;
			SpiFileName = FileTextBox.Text;
			// The decimal value is truncated to int; Maximum limits age to 0..120 and height to
			// 0..250.
			Leeftijd = (int)AgeUpDown.Value;
			Lengte = (int)HeightUpDown.Value;
			// Reset on each press so trial counting and pausing start fresh for every recording.
			StopAllowed = false;
			AantalPogingen = 0;
			SRecordForm.Pause = false;
			SRecordForm.GeneralX = 0;
			// Zeroing both arrays keeps a new recording from inheriting the previous recording's
			// values.
			Array.Clear(SRecordForm.VV, 0, SRecordForm.VV.Length);
			Array.Clear(SRecordForm.VF, 0, SRecordForm.VF.Length);
			SRecordForm RecordForm = new SRecordForm();
			RecordForm.WindowState = FormWindowState.Maximized;
			// Hooked before ShowDialog so the handler sees the screen become visible.
			RecordForm.VisibleChanged += new System.EventHandler(this.RecordForm_VisibleChanged);
			// ShowDialog blocks until the record screen closes, and a modal form is not disposed
			// on close, hence the Dispose call.
			RecordForm.ShowDialog();
			RecordForm.Dispose();
			// Values use the current culture's decimal separator, with two decimals, e.g. 4.6
			// shows as "4.60".
			ResultLabel.Text = "FVC " + FVC.ToString("0.00") + "\nFEV1 " + FEV1.ToString("0.00") + "\nPEF " + PEF.ToString("0.00") + "\nPIF " + PIF.ToString("0.00")
				+ "\nFEF25 " + FEF25.ToString("0.00") + "\nFEF50 " + FEF50.ToString("0.00") + "\nFEF75 " + FEF75.ToString("0.00");
		}

		// The record screen's Shown handler starts by drawing on Form.ActiveForm. Under X11 the window
		// manager makes it active a moment after it appears, so this waits for that, at most 2 s.
		private void RecordForm_VisibleChanged(object sender, System.EventArgs e)
		{
			// VisibleChanged also fires when the screen hides, and then Visible is false, so the
			// loop ends at once. The wait runs on the UI thread and blocks it for up to 200 × 10
			// ms.
			for(int i=0;i<200 && ((Form)sender).Visible && Form.ActiveForm!=sender;i++)System.Threading.Thread.Sleep(10);
		}
	}
}
