/*
 * Reads frames from a serial device into the shared SForm1.AFlow sample array, draws them live in
 * one of three views, and scores each detected effort into a nine-row results grid. The
 * constructor opens the port and builds the grid, and the Shown event runs Start_Click.
 * Start_Click takes a zero reference from 200 frames, then reads up to 72000 samples, each decoded
 * from a 13-byte frame and scaled to a flow value. Every tenth sample it checks for a sustained
 * positive flow; a match runs RecNewBerekenen, then RecEindberekening, then FillGrid. Quit sets
 * SForm1.StopAllowed to end that loop, drains and closes the port, and writes a header plus all
 * 72000 samples to SForm1.SpiFileName.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;
namespace PS1
{
	/// <summary>
	/// Summary description for RecordForm.
	/// </summary>
	public class SRecordForm : System.Windows.Forms.Form
	{
		private System.IO.Ports.SerialPort serialPort1;
		private System.Windows.Forms.Button QuitButton;
		private System.Windows.Forms.Button Start;
		private System.Windows.Forms.ToolTip toolTip1;
		private Label label1;
		private CheckBox checkBox1;
		private GroupBox groupBox1;
		private RadioButton radioButton3;
		private RadioButton radioButton2;
		private RadioButton radioButton1;
		private ListView listView1;
		private TextBox textBox1;
		/// <summary>
		/// Sample indices into SForm1.AFlow, set by RecNewBerekenen and read by RecEindberekening:
		/// StartPoint to MiddlePoint is the span summed for FVC and FEV1, and MiddlePoint to
		/// EndPoint is the span searched for PIF.
		/// </summary>
		public static int StartPoint;
		public static int MiddlePoint;
		public static int EndPoint;
		/// <summary>
		/// Index of the current sample. Start_Click advances it, and both Start_Click and
		/// QuitButton_Click zero AFlow from here to 72000, so the saved file holds no stale samples
		/// past the recording.
		/// </summary>
		public static int GeneralX;
		/// <summary>
		/// Set by the Pause checkbox. While true, the sample loop decrements GeneralX before its
		/// own increment, so each new frame overwrites the same slot.
		/// </summary>
		public static bool Pause = false;
		[DllImport("gdi32.dll")]
		static extern int GetDeviceCaps(IntPtr hdc, int nIndex);
		[DllImport("gdi32.dll")]
		static extern IntPtr MoveToEx(IntPtr hdc, Int32 x, Int32 y, IntPtr lpPoint);
		[DllImport("gdi32.dll")]
		static extern bool LineTo(IntPtr hdc, Int32 x, Int32 y);
		[DllImport("gdi32.dll")]
		static extern bool DeleteObject(IntPtr hObject);
		[DllImport("gdi32.dll")]
		static extern IntPtr SelectObject(IntPtr hdc, IntPtr hObject);
		[DllImport("gdi32.dll")]
		static extern bool Rectangle(IntPtr hdc, int X1, int Y1, int X2, int Y2);
		[DllImport("gdi32.dll")]
		public static extern int SetTextColor(IntPtr hDC, int crColor);
		[DllImport("gdi32.dll")]
		public static extern bool TextOut(IntPtr hdc, int nXStart, int nYStart, string lpString, int cbString);
		/// <summary>
		/// FVC and FEV1 of each trial, at index AantalPogingen-1 (0 to 7). FillGrid compares each
		/// entry with the array maximum, and unfilled slots stay 0.
		/// </summary>
		public static double [] VV=new double [8];
		public static double [] VF=new double [8];

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SRecordForm));
			this.serialPort1 = new System.IO.Ports.SerialPort(this.components);
			this.QuitButton = new System.Windows.Forms.Button();
			this.Start = new System.Windows.Forms.Button();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.label1 = new System.Windows.Forms.Label();
			this.checkBox1 = new System.Windows.Forms.CheckBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.radioButton3 = new System.Windows.Forms.RadioButton();
			this.radioButton2 = new System.Windows.Forms.RadioButton();
			this.radioButton1 = new System.Windows.Forms.RadioButton();
			this.listView1 = new System.Windows.Forms.ListView();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// serialPort1
			// 
			this.serialPort1.BaudRate = 115200;
			this.serialPort1.DtrEnable = true;
			this.serialPort1.PortName = "COM3";
			this.serialPort1.RtsEnable = true;
			// 
			// QuitButton
			// 
			this.QuitButton.Image = ((System.Drawing.Image)(resources.GetObject("QuitButton.Image")));
			this.QuitButton.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
			this.QuitButton.Location = new System.Drawing.Point(766, 0);
			this.QuitButton.Margin = new System.Windows.Forms.Padding(4);
			this.QuitButton.Name = "QuitButton";
			this.QuitButton.Size = new System.Drawing.Size(63, 50);
			this.QuitButton.TabIndex = 0;
			this.QuitButton.Text = "Quit";
			this.QuitButton.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
			this.QuitButton.UseVisualStyleBackColor = true;
			this.QuitButton.Click += new System.EventHandler(this.QuitButton_Click);
			// 
			// Start
			// 
			this.Start.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Start.Location = new System.Drawing.Point(27, 0);
			this.Start.Margin = new System.Windows.Forms.Padding(4);
			this.Start.Name = "Start";
			this.Start.Size = new System.Drawing.Size(100, 50);
			this.Start.TabIndex = 1;
			this.Start.Text = "Start";
			this.Start.UseVisualStyleBackColor = true;
			this.Start.Visible = false;
			this.Start.Click += new System.EventHandler(this.Start_Click);
			// 
			// toolTip1
			// 
			this.toolTip1.ToolTipTitle = "QUIT";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label1.ForeColor = System.Drawing.Color.LimeGreen;
			this.label1.Location = new System.Drawing.Point(854, 25);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(70, 25);
			this.label1.TabIndex = 3;
			this.label1.Text = "label1";
			this.toolTip1.SetToolTip(this.label1, "Time");
			// 
			// checkBox1
			// 
			this.checkBox1.AutoSize = true;
			this.checkBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.checkBox1.Location = new System.Drawing.Point(163, 13);
			this.checkBox1.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.checkBox1.Name = "checkBox1";
			this.checkBox1.Size = new System.Drawing.Size(90, 29);
			this.checkBox1.TabIndex = 5;
			this.checkBox1.Text = "Pause";
			this.toolTip1.SetToolTip(this.checkBox1, "Pause");
			this.checkBox1.UseVisualStyleBackColor = true;
			this.checkBox1.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.radioButton3);
			this.groupBox1.Controls.Add(this.radioButton2);
			this.groupBox1.Controls.Add(this.radioButton1);
			this.groupBox1.Location = new System.Drawing.Point(283, 0);
			this.groupBox1.Margin = new System.Windows.Forms.Padding(0, 2, 0, 2);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.groupBox1.Size = new System.Drawing.Size(456, 50);
			this.groupBox1.TabIndex = 6;
			this.groupBox1.TabStop = false;
			// 
			// radioButton3
			// 
			this.radioButton3.AutoSize = true;
			this.radioButton3.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.radioButton3.Location = new System.Drawing.Point(270, 15);
			this.radioButton3.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.radioButton3.Name = "radioButton3";
			this.radioButton3.Size = new System.Drawing.Size(126, 24);
			this.radioButton3.TabIndex = 2;
			this.radioButton3.Text = "Flow Volume";
			this.radioButton3.UseVisualStyleBackColor = true;
			this.radioButton3.CheckedChanged += new System.EventHandler(this.radioButton1_CheckedChanged);
			// 
			// radioButton2
			// 
			this.radioButton2.AutoSize = true;
			this.radioButton2.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.radioButton2.Location = new System.Drawing.Point(122, 15);
			this.radioButton2.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.radioButton2.Name = "radioButton2";
			this.radioButton2.Size = new System.Drawing.Size(86, 24);
			this.radioButton2.TabIndex = 1;
			this.radioButton2.Text = "Volume";
			this.radioButton2.UseVisualStyleBackColor = true;
			this.radioButton2.CheckedChanged += new System.EventHandler(this.radioButton1_CheckedChanged);
			// 
			// radioButton1
			// 
			this.radioButton1.AutoSize = true;
			this.radioButton1.Checked = true;
			this.radioButton1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.radioButton1.Location = new System.Drawing.Point(6, 16);
			this.radioButton1.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.radioButton1.Name = "radioButton1";
			this.radioButton1.Size = new System.Drawing.Size(65, 24);
			this.radioButton1.TabIndex = 0;
			this.radioButton1.TabStop = true;
			this.radioButton1.Text = "Flow";
			this.radioButton1.UseVisualStyleBackColor = true;
			this.radioButton1.CheckedChanged += new System.EventHandler(this.radioButton1_CheckedChanged);
			// 
			// listView1
			// 
			this.listView1.Location = new System.Drawing.Point(605, 397);
			this.listView1.Name = "listView1";
			this.listView1.Size = new System.Drawing.Size(305, 159);
			this.listView1.TabIndex = 7;
			this.listView1.UseCompatibleStateImageBehavior = false;
			// 
			// textBox1
			// 
			this.textBox1.Location = new System.Drawing.Point(542, 161);
			this.textBox1.Multiline = true;
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new System.Drawing.Size(368, 221);
			this.textBox1.TabIndex = 8;
			this.textBox1.Visible = false;
			// 
			// SRecordForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(1001, 679);
			this.ControlBox = false;
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.listView1);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.checkBox1);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.Start);
			this.Controls.Add(this.QuitButton);
			this.Margin = new System.Windows.Forms.Padding(4);
			this.Name = "SRecordForm";
			this.Text = "RecordForm";
			this.Shown += new System.EventHandler(this.Start_Click);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// SerialPort.Open throws if the port cannot be opened, in which case the form is never
		/// created.
		/// </summary>
		public SRecordForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// The port name must be set before Open, because SerialPort does not allow changing
			// PortName while the port is open.
			serialPort1.PortName = SForm1.CMPRT.ToString();
			serialPort1.DtrEnable = true;
			serialPort1.BaudRate = 115200;
			serialPort1.Open();
			radioButton1.Text = SForm1.S600;
			radioButton2.Text = SForm1.S610;
			radioButton3.Text = SForm1.S620;
			// Setting Checked raises radioButton1_CheckedChanged, which repaints the plot area. A
			// RecordMode other than 1 to 3 keeps the designer default, Flow.
			if(SForm1.RecordMode==1)radioButton1.Checked = true;
			if(SForm1.RecordMode==2)radioButton2.Checked = true;
			if(SForm1.RecordMode==3)radioButton3.Checked = true;
			int sw, sh;
			//additional stuff to make test window
			sw = Screen.PrimaryScreen.WorkingArea.Width/4;
			sh = Screen.PrimaryScreen.WorkingArea.Height/4;
			listView1.Width =sw;
			listView1.Height =sh;
			listView1.Left = Screen.PrimaryScreen.WorkingArea.Width-sw;
			listView1.Top = Screen.PrimaryScreen.WorkingArea.Height*2/3;
			listView1.View = View.Details;
			listView1.AllowColumnReorder = false;
			listView1.FullRowSelect = false;
			listView1.GridLines = true;
			listView1.Sorting = SortOrder.None;
			listView1.Columns.Add("TEST");
			listView1.Columns.Add("FVC");
			listView1.Columns.Add("FEV1");
			listView1.Columns.Add("DIF");
			listView1.Columns.Add("RES");
			// Nine rows are created, but FillGrid writes only rows 0 to 7 because
			// SForm1.AantalPogingen is capped at 8.
			ListViewItem item1 = new ListViewItem("1", 0);
			item1.Checked = true;
			item1.SubItems.Add("");
			item1.SubItems.Add("");
			item1.SubItems.Add("");
			item1.SubItems.Add("");
			listView1.Items.Add(item1);
			ListViewItem item2 = new ListViewItem("2", 0);
			item2.Checked = true;
			item2.SubItems.Add("");
			item2.SubItems.Add("");
			item2.SubItems.Add("");
			item2.SubItems.Add("");
			listView1.Items.Add(item2);
			ListViewItem item3 = new ListViewItem("3", 0);
			item3.Checked = true;
			item3.SubItems.Add("");
			item3.SubItems.Add("");
			item3.SubItems.Add("");
			item3.SubItems.Add("");
			listView1.Items.Add(item3);
			ListViewItem item4 = new ListViewItem("4", 0);
			item4.Checked = true;
			item4.SubItems.Add("");
			item4.SubItems.Add("");
			item4.SubItems.Add("");
			item4.SubItems.Add("");
			listView1.Items.Add(item4);
			ListViewItem item5 = new ListViewItem("5", 0);
			item5.Checked = true;
			item5.SubItems.Add("");
			item5.SubItems.Add("");
			item5.SubItems.Add("");
			item5.SubItems.Add("");
			listView1.Items.Add(item5);
			ListViewItem item6 = new ListViewItem("6", 0);
			item6.Checked = true;
			item6.SubItems.Add("");
			item6.SubItems.Add("");
			item6.SubItems.Add("");
			item6.SubItems.Add("");
			listView1.Items.Add(item6);
			ListViewItem item7 = new ListViewItem("7", 0);
			item7.Checked = true;
			item7.SubItems.Add("");
			item7.SubItems.Add("");
			item7.SubItems.Add("");
			item7.SubItems.Add("");
			listView1.Items.Add(item7);
			ListViewItem item8 = new ListViewItem("8", 0);
			item8.Checked = true;
			item8.SubItems.Add("");
			item8.SubItems.Add("");
			item8.SubItems.Add("");
			item8.SubItems.Add("");
			listView1.Items.Add(item8);
			ListViewItem item9= new ListViewItem("9", 0);
			item9.Checked = true;
			item9.SubItems.Add("");
			item9.SubItems.Add("");
			item9.SubItems.Add("");
			item9.SubItems.Add("");
			listView1.Items.Add(item9);

			QuitButton.Text = SForm1.S70;
			toolTip1.SetToolTip(QuitButton,SForm1.S70);
		}

		/// <summary>
		/// This handler normally runs nested inside one of Start_Click's Application.DoEvents
		/// calls. Once it returns, the suspended loop sees StopAllowed and breaks, so it reads no
		/// more from the closed port.
		/// </summary>
		private void QuitButton_Click(object sender, System.EventArgs e)
		{
			if(radioButton1.Checked)SForm1.RecordMode =1;
			if(radioButton2.Checked)SForm1.RecordMode =2;
			if(radioButton3.Checked)SForm1.RecordMode =3;
			SForm1.StopAllowed=true;
			Application.DoEvents();
			// Draining happens in two steps: one bulk Read of what is buffered, then single bytes
			// until BytesToRead reaches zero, and only then is the port closed.
			serialPort1.DtrEnable = false;
			serialPort1.RtsEnable = false;
			byte [] InBuffer= new byte[4096];
			serialPort1.Read(InBuffer ,0 ,serialPort1.BytesToRead); 
			while (true)
			{
				if(serialPort1.BytesToRead>0) serialPort1.ReadByte();
				if(serialPort1.BytesToRead==0)
				{
					serialPort1.Close();
					break;
				}
			}
			// Zeroing from GeneralX keeps samples left over from an earlier, longer recording out
			// of the file.
			for(int i=GeneralX;i<72000;i++)SForm1.AFlow[i]=0;
			Directory.SetCurrentDirectory(SForm1.WorkDir);
			// BinaryWriter writes each string length-prefixed, so readers must take the fields in
			// exactly this order: the version tag, the patient fields, age, length, "72", two
			// blanks, a timestamp, five blanks, the user, three newlines, the nine values 1000 to
			// 5000, sixteen blanks, then 72000 samples.
			using (BinaryWriter writer = new BinaryWriter(new FileStream(SForm1.SpiFileName, FileMode.Create)))
			{
				writer.Write("Header Version1.1");
				writer.Write(SForm1.PatientName);
				writer.Write(SForm1.PatientFirstName);
				writer.Write(SForm1.PatientBirthDate);
				writer.Write(SForm1.PatientDossier);
				writer.Write(SForm1.PatientSex);
				writer.Write(SForm1.Leeftijd.ToString());
				writer.Write(SForm1.Lengte.ToString());
				writer.Write("72");
				writer.Write("");
				writer.Write("");
				writer.Write(DateTime.Now.ToString());
				writer.Write("");
				writer.Write("");
				writer.Write("");
				writer.Write("");
				writer.Write("");
				writer.Write(SForm1.User);
				writer.Write("\n");
				writer.Write("\n");
				writer.Write("\n");
				writer.Write("1000");
				writer.Write("1500");
				writer.Write("2000");
				writer.Write("2500");
				writer.Write("3000");
				writer.Write("3500");
				writer.Write("4000");
				writer.Write("4500");
				writer.Write("5000");
				writer.Write("");
				writer.Write("");
				writer.Write("");
				writer.Write("");
				writer.Write("");
				writer.Write("");
				writer.Write("");
				writer.Write("");
				writer.Write("");
				writer.Write("");
				writer.Write("");
				writer.Write("");
				writer.Write("");
				writer.Write("");
				writer.Write("");
				writer.Write("");
				// AFlow is an int array, so each sample is 4 little-endian bytes, making 288000
				// bytes of samples after the header.
				for (int i=0;i<72000;i++)writer.Write(SForm1.AFlow[i]);
				
				writer.Close();
			}
			
			Form.ActiveForm.Close();
		}

		/// <summary>
		/// The whole recording runs on the UI thread. Application.DoEvents inside the waits keeps
		/// buttons, the checkbox and the radio buttons responsive, and it is where QuitButton_Click
		/// gets to run.
		/// </summary>
		private void Start_Click(object sender, System.EventArgs e)
		{
			try
			{
				serialPort1.DtrEnable = true;
			}
			catch (System.Exception ex) 
			{
				System.Windows.Forms.MessageBox.Show(ex.ToString()); 
			}
			int Punt =0; 
			int P1aantal=0;
			int Punt1aantal=0;
			int Punttel1=0, Punttel2=0;
			int Base3x=0, Base3y=0;
			int Last1x=0, Last1y=Form.ActiveForm.Height * 3 / 4;
			int punt1x=0, punt1y=Form.ActiveForm.Height * 3 / 4;
			int Last2x=0, Last2y=0;
			int punt2x=0, punt2y=0;
			int Last3x=Base3x, Last3y=Base3y;
			int punt3x=Base3x, punt3y=Base3y;
			int Ypos;
			int temp, t, t1, tt, presp;
			int ct;
			int presA1, presA2, presA3, presA4;
			int presB1, presB2, presB3, presB4;
			int atemp=0, btemp=0;
			int arg;
			Pen myPen2;

			// Drawing goes through CreateGraphics, so it is not persisted, and any repaint of the
			// form erases the curve.
			Graphics formGraphics = this.CreateGraphics();
			// The area from y=80 down is cleared, which leaves the top button row untouched.
			SolidBrush myBrush = new SolidBrush(Color.FromArgb(SForm1.FondColor));
			Rectangle myRect = new Rectangle(0, 80, Form.ActiveForm.Width, Form.ActiveForm.Height - 80);
			formGraphics.FillRectangle(myBrush, myRect);
			Pen myPen = new Pen(Color.Black ,4);
			if(SForm1.RecordMode==2)
			{
				formGraphics.DrawLine(myPen, Form.ActiveForm.Width /10,Form.ActiveForm.Height/10,Form.ActiveForm.Width /10,Form.ActiveForm.Height*9/10);
				formGraphics.DrawLine(myPen, Form.ActiveForm.Width /10,Form.ActiveForm.Height/2, Form.ActiveForm.Width*9/10,Form.ActiveForm.Height/2);
				myPen = new Pen(Color.Black ,1);
				// The Volume view gets six thin vertical gridlines 150 px apart, starting at the
				// axis at one tenth of the width.
				for (int i=0;i<6;i++)formGraphics.DrawLine(myPen, Form.ActiveForm.Width /10+i*150,Form.ActiveForm.Height/10,Form.ActiveForm.Width /10+i*150,Form.ActiveForm.Height*9/10);
			}
			if(SForm1.RecordMode==3)
			{
				formGraphics.DrawLine(myPen, Form.ActiveForm.Width /10,Form.ActiveForm.Height/10,Form.ActiveForm.Width /10,Form.ActiveForm.Height*9/10);
				formGraphics.DrawLine(myPen, Form.ActiveForm.Width /10,Form.ActiveForm.Height/2, Form.ActiveForm.Width*9/10,Form.ActiveForm.Height/2);

			}
			// The form closes, and the recording stops, only if the port stays silent for the whole
			// busy-wait.
			int silent=0;
			while(silent<200000 && serialPort1.BytesToRead<1)silent++;
			// The 200000 counts loop iterations, not time, so how long the wait lasts depends on
			// CPU speed.
			if(silent==200000)
			{
				this.Close();
				return;
			}

			//zero calibration of both sensors
			for(int j=0;j<200;j++)
			{
				// Waiting for 26 bytes, two frames' worth, leaves enough data for a full frame
				// even after skipping to the next marker.
				do Application.DoEvents();
				while(!SForm1.StopAllowed && serialPort1.BytesToRead<26);
				if(SForm1.StopAllowed)break;

				// A byte of 253 marks the start of a frame. Everything before it is discarded to
				// resynchronise.
				do
				{
					temp= serialPort1.ReadByte();
				}
				while(temp!=253);

				// Each 3 bytes carry two 12-bit readings: A is byte1*16 plus the high nibble of
				// byte2, and B is the low nibble of byte2 times 256 plus byte3. For example,
				// 0x12,0x34,0x56 gives A=291 and B=1110.
				temp= serialPort1.ReadByte();
				t= serialPort1.ReadByte();
				t1= serialPort1.ReadByte();
				presp= t>>4;
				presA1= temp*16+presp;
				tt=t&15;
				presp=t1;
				presB1= tt*256+presp;

				temp= serialPort1.ReadByte();
				t= serialPort1.ReadByte();
				t1= serialPort1.ReadByte();
				presp= t>>4;
				presA2= temp*16+presp;
				tt=t&15;
				presp=t1;
				presB2= tt*256+presp;

				temp= serialPort1.ReadByte();
				t= serialPort1.ReadByte();
				t1= serialPort1.ReadByte();
				presp= t>>4;
				presA3= temp*16+presp;
				tt=t&15;
				presp=t1;
				presB3= tt*256+presp;

				temp= serialPort1.ReadByte();
				t= serialPort1.ReadByte();
				t1= serialPort1.ReadByte();
				presp= t>>4;
				presA4= temp*16+presp;
				tt=t&15;
				presp=t1;
				presB4= tt*256+presp;

				atemp+=presA1+presA2+presA3+presA4;
				btemp+=presB1+presB2+presB3+presB4;
			}

			// 200 frames of four readings give 800 readings per channel, so dividing by 50 yields
			// four times a frame's four-reading sum. That matches the later frame sums multiplied
			// by 4. For example, with every reading 2048, atemp is 32768, and a frame sum of
			// 8192×4 is also 32768, giving zero flow.
			atemp/= 50;
			btemp/= 50;
			long abegin = DateTime.Now.Ticks;
			for (GeneralX=0; GeneralX<72000 && !SForm1.StopAllowed;GeneralX++)
			{
				do Application.DoEvents();
				while(!SForm1.StopAllowed && serialPort1.BytesToRead<26);
				if(SForm1.StopAllowed)break;
				Punt++;
				Punt1aantal++;
				if(Punt==300)
				{
					label1.Text= ((DateTime.Now.Ticks-abegin)/TimeSpan.TicksPerSecond).ToString()+" sec";
					Punt=0;
				}
				// At index 0 the decrement is skipped, so a paused recording still advances past
				// its first slot.
				if(Pause==true && GeneralX>0)GeneralX--;
				do
				{
					temp= serialPort1.ReadByte();
				}
				while(temp!=253);

				temp= serialPort1.ReadByte();
				t= serialPort1.ReadByte();
				t1= serialPort1.ReadByte();
				presp= t>>4;
				presA1= temp*16+presp;
				tt=t&15;
				presp=t1;
				presB1= tt*256+presp;

				temp= serialPort1.ReadByte();
				t= serialPort1.ReadByte();
				t1= serialPort1.ReadByte();
				presp= t>>4;
				presA2= temp*16+presp;
				tt=t&15;
				presp=t1;
				presB2= tt*256+presp;

				temp= serialPort1.ReadByte();
				t= serialPort1.ReadByte();
				t1= serialPort1.ReadByte();
				presp= t>>4;
				presA3= temp*16+presp;
				tt=t&15;
				presp=t1;
				presB3= tt*256+presp;

				temp= serialPort1.ReadByte();
				t= serialPort1.ReadByte();
				t1= serialPort1.ReadByte();
				presp= t>>4;
				presA4= temp*16+presp;
				tt=t&15;
				presp=t1;
				presB4= tt*256+presp;

				// The channel with the larger sum decides the sign and the magnitude. When both
				// deviations are under 1600, half their difference is used instead. Example: atemp
				// 32768 with A sum 8000 gives 768, and B at its zero gives 0, so ct is 384.
				if(presA1+presA2+presA3+presA4<presB1+presB2+presB3+presB4)
					ct=-(btemp-(presB1+presB2+presB3+presB4)*4);
				else
					ct=atemp-(presA1+presA2+presA3+presA4)*4;
				if(Math.Abs(atemp-(presA1+presA2+presA3+presA4)*4)<1600&Math.Abs(btemp-(presB1+presB2+presB3+presB4)*4)<1600)
					ct=((atemp-(presA1+presA2+presA3+presA4)*4)-(btemp-(presB1+presB2+presB3+presB4)*4))/2;

				SForm1.AFlow[GeneralX]=ct;
 
				// Both lines multiply by 30 (zero stays zero), so the net effect is ×30/20. The
				// magnitude then picks a CorrectionArray entry per 65 units before the final
				// /1800. Example: 384 → 11520 → 576, index 8.
				if(SForm1.AFlow[GeneralX]>=0) SForm1.AFlow[GeneralX]=SForm1.AFlow[GeneralX]*30;
				if(SForm1.AFlow[GeneralX]<=0) SForm1.AFlow[GeneralX]=SForm1.AFlow[GeneralX]*30;

				SForm1.AFlow[GeneralX]=SForm1.AFlow[GeneralX]/20;
				arg =Math.Abs(SForm1.AFlow[GeneralX]);
				SForm1.AFlow[GeneralX]=SForm1.AFlow[GeneralX]*SForm1.CorrectionArray[arg/65];

				SForm1.AFlow[GeneralX]=SForm1.AFlow[GeneralX]/1800;

				if(radioButton1.Checked)
				{
					Last1x=punt1x;
					Last1y=punt1y;

					// The Flow view wraps into three strips of 24000 samples, each spanning the
					// full width, with baselines at a quarter, half and three quarters of the
					// height. Positive flow plots downward because y grows down the screen.
					punt1x = GeneralX*this.Width/24000;
					if(GeneralX>24000)punt1x= (GeneralX-24000)*this.Width/24000;
					if(GeneralX>48000)punt1x= (GeneralX-48000)*this.Width/24000;

					Ypos = this.Height *3/12;

					if(GeneralX>24000)Ypos = this.Height *3/12+this.Height/4;
					if(GeneralX>48000)Ypos = this.Height *3/12+this.Height*2/4;

					punt1y=SForm1.AFlow[GeneralX]/150+Ypos;

					myPen2 = new Pen(Color.FromArgb(SForm1.SignalColor), SForm1.SignalThickness);
					// At a strip change punt1x jumps from the right edge back to about 0, which
					// makes Last1x-punt1x large, so the wrap segment is skipped.
					if(Last1x - punt1x<10)
					{
						formGraphics.DrawLine(myPen2,Last1x-1,Last1y,punt1x, punt1y);
					}
					myPen2.Dispose();
				}

				if(radioButton2.Checked)
				{
					if(GeneralX<10)punt3x = this.Width /10;
					if(GeneralX<10)punt3y = this.Height /2;

					Last2x=punt2x;
					Last2y=punt2y;

					// Two consecutive samples summing within ±60 count as near-zero flow, and that
					// restarts the curve's count and running sum.
					if(GeneralX>2)
						if(Math.Abs(SForm1.AFlow[GeneralX]+SForm1.AFlow[GeneralX-1])<60)
						{
							P1aantal=0;
							Punttel1=0;
						}
					P1aantal++;
					if(GeneralX>10)
					{
						// x is half the number of samples since the last reset. y is a running sum
						// of six-sample windows, each divided by 9, then scaled by 1/6400 and
						// offset from mid-height.
						Punttel1+=(SForm1.AFlow[GeneralX]+SForm1.AFlow[GeneralX-1]+SForm1.AFlow[GeneralX-2]+SForm1.AFlow[GeneralX-3]+SForm1.AFlow[GeneralX-4]+SForm1.AFlow[GeneralX-5])/9;
						punt2x = Math.Abs(P1aantal/2);
						punt2y = Punttel1/6400;
					}
		
					if(GeneralX>12)
					{
						if(Math.Abs(Last2x-punt2x)<20)
						{
							if(punt2x<1100)formGraphics.DrawLine(Pens.Red,this.Width /10+Last2x,this.Height/2+Last2y,this.Width /10+punt2x,this.Height/2+punt2y);
						}
					}
				}

				if(radioButton3.Checked)
				{
					if(GeneralX<10)punt3x = this.Width /10;
					if(GeneralX<10)punt3y = this.Height /2;

					Last3x=punt3x;
					Last3y=punt3y;

					if(GeneralX>2)
						if(Math.Abs(SForm1.AFlow[GeneralX]+SForm1.AFlow[GeneralX-1])<60)
						{
							Punttel2=0;
						}
					if(GeneralX>10)
					{
						// x is the accumulated windowed volume (magnitude only) divided by 2400,
						// and y is the current six-sample sum divided by 240, both offset from
						// Base3x and Base3y, which stay 0.
						Punttel2+=(SForm1.AFlow[GeneralX]+SForm1.AFlow[GeneralX-1]+SForm1.AFlow[GeneralX-2]+SForm1.AFlow[GeneralX-3]+SForm1.AFlow[GeneralX-4]+SForm1.AFlow[GeneralX-5])/6;
						punt3x = Base3x+Math.Abs(Punttel2/2400);
						punt3y = Base3y+(SForm1.AFlow[GeneralX]+SForm1.AFlow[GeneralX-1]+SForm1.AFlow[GeneralX-2]+SForm1.AFlow[GeneralX-3]+SForm1.AFlow[GeneralX-4]+SForm1.AFlow[GeneralX-5])/240;
					}
		
					if(GeneralX>12)
					{
						// Segments are drawn only for horizontal jumps under 20 px and while x
						// stays under 600, so resets and large volumes do not draw long stray
						// lines.
						if(Math.Abs(Last3x-punt3x)<20)
						{
							if(punt3x<600)formGraphics.DrawLine(Pens.Red,this.Width /10+Last3x-1,this.Height/2+Last3y,this.Width /10+punt3x,this.Height/2+punt3y);
						}
					}
				}
				if(GeneralX%10==0)
				{
					// An effort is detected when three consecutive sample pairs each sum above
					// 500, more than 1800 samples in, with at least 1500 samples since the last
					// detection, so one blow is not counted twice.
					if (GeneralX>1800 && SForm1.AFlow[GeneralX]+SForm1.AFlow[GeneralX-1]>500&&SForm1.AFlow[GeneralX-2]+SForm1.AFlow[GeneralX-3]>500&&SForm1.AFlow[GeneralX-4]+SForm1.AFlow[GeneralX-5]>500&& Punt1aantal>1500)
					{
						textBox1.AppendText("ok "+SForm1.AFlow[GeneralX].ToString()+" "+SForm1.AFlow[GeneralX-1].ToString()+" "+SForm1.AFlow[GeneralX-2].ToString()+" "+SForm1.AFlow[GeneralX-3].ToString()+"\n");
						RecNewBerekenen(GeneralX);
						SForm1.AantalPogingen++;
						// The trial count is capped at 8, so the ninth and later detections
						// overwrite row 8 and slot 7 of VV and VF.
						if(SForm1.AantalPogingen==9)SForm1.AantalPogingen=8;
						FillGrid(sender, e);
						Punt1aantal=0;
					}
				}
			}
			formGraphics.Dispose();
			for(int i=GeneralX;i<72000;i++)SForm1.AFlow[i]=0;
		}

		private void checkBox1_CheckedChanged(object sender, EventArgs e)
		{
			if(checkBox1.Checked)
			{
				Pause = true;
			}
			if(checkBox1.Checked==false)
			{
				Pause = false;
			}
		}

		/// <summary>
		/// Shared by all three radio buttons. Switching raises it once for the button being cleared
		/// and once for the one being set, and the running loop picks the new view at its next
		/// sample.
		/// </summary>
		private void radioButton1_CheckedChanged(object sender, EventArgs e)
		{
			if(radioButton1.Checked)SForm1.RecordMode =1;
			if(radioButton2.Checked)SForm1.RecordMode =2;
			if(radioButton3.Checked)SForm1.RecordMode =3;

			Graphics formGraphics = this.CreateGraphics();
			SolidBrush myBrush = new SolidBrush(Color.FromArgb(SForm1.FondColor));
			Rectangle myRect = new Rectangle(0, 80, Form.ActiveForm.Width, Form.ActiveForm.Height - 80);
			formGraphics.FillRectangle(myBrush, myRect);
			Pen myPen = new Pen(Color.Black ,4);
			if(SForm1.RecordMode==2)
			{
				formGraphics.DrawLine(myPen, Form.ActiveForm.Width /10,Form.ActiveForm.Height/10,Form.ActiveForm.Width /10,Form.ActiveForm.Height*9/10);
				formGraphics.DrawLine(myPen, Form.ActiveForm.Width /10,Form.ActiveForm.Height/2, Form.ActiveForm.Width*9/10,Form.ActiveForm.Height/2);
				myPen = new Pen(Color.Black ,1);
				for (int i=0;i<6;i++)formGraphics.DrawLine(myPen, Form.ActiveForm.Width /10+i*150,Form.ActiveForm.Height/10,Form.ActiveForm.Width /10+i*150,Form.ActiveForm.Height*9/10);

			}
			if(SForm1.RecordMode==3)
			{
				formGraphics.DrawLine(myPen, Form.ActiveForm.Width /10,Form.ActiveForm.Height/10,Form.ActiveForm.Width /10,Form.ActiveForm.Height*9/10);
				formGraphics.DrawLine(myPen, Form.ActiveForm.Width /10,Form.ActiveForm.Height/2, Form.ActiveForm.Width*9/10,Form.ActiveForm.Height/2);
			}
			formGraphics.Dispose();
		}

		/// <summary>
		/// The maximum starts at 0, so an array with no positive entries returns 0. The search
		/// covers all 8 slots, including those still unfilled.
		/// </summary>
		public static double MaxValue(ref double [] Reeks)
		{
			double MaxVl=0;
			for(int i=0;i<Reeks.Length;i++)if(MaxVl<Reeks[i])MaxVl=Reeks[i];
			return MaxVl;
		}

		/// <summary>
		/// The "#.##" format rounds to two decimals and drops a leading zero, so 3.456 shows "3.46"
		/// and 0.2 shows ".2".
		/// </summary>
		private void FillGrid(object sender, System.EventArgs e)
		{
			string Tekst,Tekst1;
			float afstand;
			afstand=0.15f;
			Tekst=SForm1.FVC.ToString("#.##");
			Tekst1=SForm1.FEV1.ToString("#.##");
			if(SForm1.AantalPogingen>0&&SForm1.AantalPogingen<9)
			{
				listView1.Items[SForm1.AantalPogingen-1].SubItems[1].Text=Tekst;
				listView1.Items[SForm1.AantalPogingen-1].SubItems[2].Text=Tekst1;
				VV[SForm1.AantalPogingen-1]=double.Parse(SForm1.FVC.ToString());
				VF[SForm1.AantalPogingen-1]=double.Parse(SForm1.FEV1.ToString());
			}
			Tekst="";
			if(SForm1.AantalPogingen>1&&SForm1.AantalPogingen<9)
			{
				// DIF shows the larger of this trial's FVC and FEV1 gaps to the best values so
				// far. Example: a best FVC of 4.0 against 3.8 gives 0.2, and a best FEV1 of 3.2
				// against 3.1 gives 0.1, so ".2" is shown. It stays blank when the chosen gap is
				// zero.
				if (Math.Abs(MaxValue(ref VV)-VV[SForm1.AantalPogingen-1])>Math.Abs(MaxValue(ref VF)-VF[SForm1.AantalPogingen-1])&&(Math.Abs(MaxValue(ref VV)-VV[SForm1.AantalPogingen-1])!=0))
				{
					Tekst=(Math.Abs(MaxValue(ref VV)-VV[SForm1.AantalPogingen-1])).ToString("#.##");
				}
				else
				{
					if((Math.Abs(MaxValue(ref VF)-VF[SForm1.AantalPogingen-1])!=0))Tekst=(Math.Abs(MaxValue(ref VF)-VF[SForm1.AantalPogingen-1])).ToString("#.##");
				}
				listView1.Items[SForm1.AantalPogingen-1].SubItems[3].Text=Tekst;
				for (int i=0;i<SForm1.AantalPogingen;i++)
				{
					// A trial other than the best is marked OK when its FVC and FEV1 are both
					// within afstand, the 0.15 L repeatability limit, of the best trial's.
					if(Math.Abs(MaxValue(ref VV)-VV[i])<afstand&& Math.Abs(MaxValue(ref VF)-VF[i])<afstand&&(MaxValue(ref VV)-VV[i])!=0&&(MaxValue(ref VF)-VF[i])!=0)listView1.Items[i].SubItems[4].Text="OK";
				}

			}
		}

		/// <summary>
		/// Walks backward from einde-14 to bbegin+15, clamping the bounds so j-21 and j+21 stay
		/// indexable. Readings beyond ±32000 are replaced in place in the caller's array. A
		/// position is kept only when it is both a new running minimum and a sharp dip, with its
		/// pair sum differing by more than 128 from the pairs 20 samples before and after. If none
		/// qualifies, it returns einde-900.
		/// </summary>
		private int RecLocalMinX(int [] AA,int bbegin, int einde)
		{
			int localmin=2000000, locminx=0;
			if(bbegin<14)bbegin=14;
			if(einde<52)einde=52;
			locminx=einde-900;
			for (int j=einde-14;j>bbegin+14;j--)
			{
				if(AA[j]>32000)AA[j]=AA[j+1];
				if(AA[j]<-32000)AA[j]=AA[j+1];

				if(AA[j]<localmin)
				{
					localmin=AA[j];
					if((Math.Abs(AA[j]+AA[j+1]-AA[j+20]-AA[j+21])>128)
						&(Math.Abs(AA[j]+AA[j+1]-AA[j-20]-AA[j-21])>128))
						locminx = j;
				}
			}
			return(locminx);
		}


		//nieuw berekenen
		private int RecNewBerekenen(int locatie)
		{
			// Finds the most negative sharp dip near the trigger, then searches outward for the
			// phase boundaries. The return value is 1 only when the boundaries are published to
			// SForm1.
			int i;
			int retvalue=0;
			// Remapping a trigger above 70000 keeps the forward searches, which reach up to 3600
			// samples past xloc, inside the 72000-sample array.
			if(locatie>70000) locatie = 4000;
			if (SForm1.xloc<1000)SForm1.xloc =1000;
			if(locatie>3200)
				SForm1.xloc=RecLocalMinX(SForm1.AFlow,locatie-3000,locatie+200);
			else
				SForm1.xloc=RecLocalMinX(SForm1.AFlow, 628,locatie+200);

			// Searching back from the dip, StartPoint becomes the first index whose six-sample sum
			// rises above -800, moved 8 samples earlier. The default applies if no such index lies
			// within 446 samples.
			if(locatie>1600) StartPoint=locatie-1000;
			else StartPoint =600;
			for(i=SForm1.xloc-4;i>SForm1.xloc-450;i--)
			{
				if (i<22) break;
				if (SForm1.AFlow[i]+SForm1.AFlow[i-1]+SForm1.AFlow[i-2]+SForm1.AFlow[i-3]+SForm1.AFlow[i-4]+SForm1.AFlow[i-5]>-800)
					StartPoint=i;
				if ((SForm1.AFlow[i]+SForm1.AFlow[i-1]+SForm1.AFlow[i-2]+SForm1.AFlow[i-3]+SForm1.AFlow[i-4]+SForm1.AFlow[i-5]
					>-800))
					break;
			}
			StartPoint-=8;

			// MiddlePoint is the first index from xloc+600 whose six-sample sum exceeds 800, moved
			// 48 samples earlier, with locatie+300 as the default. EndPoint is the first index
			// from MiddlePoint+300 whose sum drops to 800 or less, plus 36, with MiddlePoint+600
			// as the default.
			MiddlePoint=locatie+300;
			for(i=SForm1.xloc+600;i<SForm1.xloc+3600;i++)
			{
				if (i>71000) break;
				if (SForm1.AFlow[i]+SForm1.AFlow[i-1]+SForm1.AFlow[i-2]+SForm1.AFlow[i-3]+SForm1.AFlow[i-4]+SForm1.AFlow[i-5]>800)
					MiddlePoint=i;
				if ((SForm1.AFlow[i]+SForm1.AFlow[i-1]+SForm1.AFlow[i-2]+SForm1.AFlow[i-3]+SForm1.AFlow[i-4]+SForm1.AFlow[i-5]
					>800))
					break;
			}
			MiddlePoint-=48;

			EndPoint=MiddlePoint+600;
			for(i=MiddlePoint+300;i<MiddlePoint+900;i++)
			{
				if (i>71000) break;
				if (SForm1.AFlow[i]+SForm1.AFlow[i-1]+SForm1.AFlow[i-2]+SForm1.AFlow[i-3]+SForm1.AFlow[i-4]+SForm1.AFlow[i-5]<=800)
					EndPoint=i;
				if ((SForm1.AFlow[i]+SForm1.AFlow[i-1]+SForm1.AFlow[i-2]+SForm1.AFlow[i-3]+SForm1.AFlow[i-4]+SForm1.AFlow[i-5]
					<=800))
					break;
			}
			EndPoint+=36; 


			SForm1.Punt1=0;
			SForm1.Punt2=0;
			SForm1.Punt3=0;
			// RecEindberekening runs even when this test fails, since it reads the static points
			// rather than Punt1 to Punt3.
			if(MiddlePoint<locatie)
			{
				SForm1.Punt1=StartPoint;
				SForm1.Punt2=MiddlePoint;
				SForm1.Punt3=EndPoint;
				retvalue=1;
			}
			
			RecEindberekening();

			return(retvalue);
		}

		/// <summary>
		/// Between StartPoint and MiddlePoint, FVC sums the magnitudes of negative samples, FEV1
		/// does the same over the first 300 samples, and PEF is the largest negated three-sample
		/// mean. PIF is the largest two-sample mean before EndPoint.
		/// </summary>
		void RecEindberekening()
		{
			int i;
			int ExhaledVolume;

			SForm1.PEF=0;
			SForm1.PIF=0;
			SForm1.FVC=0;
			SForm1.FEV1=0;
			for(i=StartPoint;i<MiddlePoint;i++)
			{
				if(SForm1.PEF<-((SForm1.AFlow[i]+SForm1.AFlow[i-1]+SForm1.AFlow[i-2])/3))
				{
					SForm1.PEF=-((SForm1.AFlow[i]+SForm1.AFlow[i-1]+SForm1.AFlow[i-2])/3);
				}

				if(SForm1.AFlow[i]<0)SForm1.FVC-=SForm1.AFlow[i];
				if(i<StartPoint+300)
				{
					if(SForm1.AFlow[i]<0)SForm1.FEV1-=SForm1.AFlow[i];
				}
			}

			SForm1.PIF=0;
			for(i=MiddlePoint;i<EndPoint;i++)
			{
				if(SForm1.PIF<((SForm1.AFlow[i]+SForm1.AFlow[i-1])/2))SForm1.PIF=((SForm1.AFlow[i]+SForm1.AFlow[i-1])/2);
			}

			SForm1.FEF25=0;
			SForm1.FEF50=0;
			SForm1.FEF75=0;
			ExhaledVolume=0;
			// Each FEF value holds the negated six-sample mean at the last sample where the
			// accumulated volume was still below a quarter, a half or three quarters of FVC.
			for(i=StartPoint;i<MiddlePoint;i++)
			{
				if(SForm1.AFlow[i]<0)ExhaledVolume-=SForm1.AFlow[i];
				if(ExhaledVolume<(SForm1.FVC)/4)
				{
					SForm1.FEF25=-((SForm1.AFlow[i]+SForm1.AFlow[i-1]+SForm1.AFlow[i-2]+SForm1.AFlow[i-3]+SForm1.AFlow[i-4]+SForm1.AFlow[i-5])/6);
				}
				if(ExhaledVolume<(SForm1.FVC)/2)SForm1.FEF50=-((SForm1.AFlow[i]+SForm1.AFlow[i-1]+SForm1.AFlow[i-2]+SForm1.AFlow[i-3]+SForm1.AFlow[i-4]+SForm1.AFlow[i-5])/6);
				if(ExhaledVolume<(SForm1.FVC)*3/4)
				{
					SForm1.FEF75=-((SForm1.AFlow[i]+SForm1.AFlow[i-1]+SForm1.AFlow[i-2]+SForm1.AFlow[i-3]+SForm1.AFlow[i-4]+SForm1.AFlow[i-5])/6);
				}
			}

			// One divisor scales all values. For example, an FVC sum of 1056000 becomes 3, and a
			// PEF of 10000 becomes 10000×18000/352000, about 511. A span with no negative samples
			// reports FVC as 1.
			int divisor = 352000;
			//Normalize the values
			SForm1.PEF=SForm1.PEF*18000/divisor;
			SForm1.FEF25=SForm1.FEF25*300/divisor;
			SForm1.FEF50=SForm1.FEF50*300/divisor;
			SForm1.FEF75=SForm1.FEF75*300/divisor;
			SForm1.FVC=SForm1.FVC/divisor;
			SForm1.FEV1=SForm1.FEV1/divisor;

			SForm1.PIF=SForm1.PIF*18000/divisor;
			if(SForm1.FVC==0)SForm1.FVC=1;
		}
	}
}
