/*
 * xUnit tests drive the program end to end. Each test writes a breathing profile, starts the
 * process at stubs/bin/spirometer with a port path and a profile path, then fills the main window
 * and presses Record on one shared STA thread. Inside the record screen, a 50 ms WinForms timer
 * calls the test's step until it returns true. Results are checked through SForm1's static fields,
 * the result label, the record screen's list view and the saved .spi file. Parallel runs are
 * disabled because all tests share that static state and the single UI thread.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PS1.Tests
{
	public class RecordTests : IDisposable
	{
		/// <summary>
		/// Four levels up from the test output directory; used to find the device stub and as the
		/// working directory of a second program instance.
		/// </summary>
		static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
		// Rest long enough for the zero calibration and the 1800 samples before a first trial.
		const string Rest = "4.5 0 0\n";
		/// <summary>
		/// Profile lines are "duration startFlow endFlow" with a linear ramp between. This line set
		/// breathes in (positive flow) and then rests, and it separates the trials when joined.
		/// </summary>
		const string Breath = "0.3 0 3\n1 3 0\n2 0 0\n";
		// Expirations: the first gives the best FVC and FEV1, the next two are within 0.15 L of
		// it, the last is not. Peak flows grow, so each trial's peak is the deepest in its window.
		static readonly string[] Trials = {
			"0.1 0 -6\n1.0 -6 -1\n1.6 -1 0\n",
			"0.1 0 -6.3\n0.9 -6.3 -1\n1.84 -1 0\n",
			"0.1 0 -6.6\n0.85 -6.6 -1\n1.96 -1 0\n",
			"0.1 0 -7\n0.5 -7 -1\n2 -1 0\n" };

		// One thread runs every window of the tests, as the program's one UI thread does.
		static readonly BlockingCollection<Action> Ui = StartUi();

		/// <summary>
		/// A background thread, so it cannot keep the test process alive; the loop runs queued
		/// actions one at a time in order, forever.
		/// </summary>
		static BlockingCollection<Action> StartUi()
		{
			BlockingCollection<Action> work = new BlockingCollection<Action>();
			Thread ui = new Thread(() => { foreach (Action action in work.GetConsumingEnumerable()) action(); });
			ui.IsBackground = true;
			ui.SetApartmentState(ApartmentState.STA);
			ui.Start();
			return work;
		}

		/// <summary>
		/// xUnit creates a new instance for each test, so each test gets its own directory, which
		/// Dispose deletes.
		/// </summary>
		string dir = Path.Combine(Path.GetTempPath(), "ps1-" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			if (Directory.Exists(dir)) Directory.Delete(dir, true);
		}

		static T Find<T>(Control parent, string name) where T : Control
		{
			// Searches nested controls too; a missing name throws on [0].
			return (T)parent.Controls.Find(name, true)[0];
		}

		static void Quit(SRecordForm screen)
		{
			Find<Button>(screen, "QuitButton").PerformClick();
		}

		// Litres breathed out over the first seconds of an expiration given as profile lines.
		static double Volume(string expiration, double seconds)
		{
			// Worked example for Trials[0] with 99 s: 0.1 × 3 = 0.3, then 1.0 × 3.5 = 3.5, then
			// 1.6 × 0.5 = 0.8, giving 4.6. With 1 s it stops after 0.9 s of the second line: 0.3 +
			// 0.9 × 3.75 = 3.675.
			double litres = 0;
			foreach (string line in expiration.Trim().Split('\n'))
			{
				double[] s = Array.ConvertAll(line.Split(' '), x => double.Parse(x, CultureInfo.InvariantCulture));
				double t = Math.Min(s[0], seconds);
				// Stops once the requested seconds are used up.
				if (t <= 0) break;
				// Area under the ramp from 0 to t; negative (expiratory) flow adds to the litres.
				litres -= t * (s[1] + (s[2] - s[1]) * t / s[0] / 2);
				seconds -= s[0];
			}
			return litres;
		}

		// Runs the stand-in spirometer on profile, fills the main window and presses Record.
		// Inside the record screen, step is called every 50 ms until it returns true. Returns
		// the main window's result text once the record screen has closed.
		string Record(string profile, Func<SRecordForm, bool> step)
		{
			Directory.CreateDirectory(dir);
			File.WriteAllText(Path.Combine(dir, "profile"), profile);
			Process device = Process.Start(new ProcessStartInfo(Path.Combine(Root, "stubs/bin/spirometer"), dir + "/port " + dir + "/profile") { UseShellExecute = false, RedirectStandardOutput = true });
			// Blocks until the device process prints a first line, before any window is opened.
			device.StandardOutput.ReadLine();
			string result = null;
			Exception error = null;
			ManualResetEventSlim done = new ManualResetEventSlim();
			Ui.Add(() =>
			{
				try
				{
					// Set before the window is built so the recording is saved under the test's
					// directory.
					SForm1.WorkDir = dir;
					SForm1 main = new SForm1();
					main.Show();
					Find<TextBox>(main, "PortTextBox").Text = dir + "/port";
					Find<TextBox>(main, "NameTextBox").Text = "Peeters";
					Find<TextBox>(main, "FirstNameTextBox").Text = "An";
					Find<TextBox>(main, "BirthDateTextBox").Text = "1981-03-02";
					Find<TextBox>(main, "DossierTextBox").Text = "D17";
					Find<TextBox>(main, "SexTextBox").Text = "F";
					Find<NumericUpDown>(main, "AgeUpDown").Value = 45;
					Find<NumericUpDown>(main, "HeightUpDown").Value = 168;
					Find<TextBox>(main, "UserTextBox").Text = "dr. Janssens";
					Find<TextBox>(main, "FileTextBox").Text = "an.spi";
					// A WinForms timer ticks on the UI thread through the message loop, so it
					// keeps firing inside the modal loop of ShowDialog.
					System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
					timer.Tick += (s, e) =>
					{
						SRecordForm screen = Application.OpenForms.OfType<SRecordForm>().FirstOrDefault();
						try
						{
							if (screen != null && step(screen)) timer.Stop();
						}
						catch (Exception ex)
						{
							// The step's exception is kept and the screen is quit so that
							// ShowDialog returns and the test can fail.
							error = ex;
							timer.Stop();
							Quit(screen);
						}
					};
					timer.Start();
					// Record is pressed, as by a user, once the main window is active.
					for (int i = 0; i < 200 && Form.ActiveForm != main; i++) Thread.Sleep(10);
					// Runs RecordButton_Click synchronously; it returns only after the record
					// screen has closed.
					Find<Button>(main, "RecordButton").PerformClick();
					timer.Dispose();
					result = Find<Label>(main, "ResultLabel").Text;
					main.Dispose();
				}
				catch (Exception ex)
				{
					// A step error is kept in preference to a later one.
					error = error ?? ex;
				}
				done.Set();
			});
			bool closed = done.Wait(TimeSpan.FromSeconds(90));
			// The device is killed before any assertion, whether or not the screen closed.
			device.Kill();
			Assert.True(closed, "the record screen did not close");
			if (error != null) throw new Exception("in the record screen", error);
			return result;
		}

		[Fact]
		public void RecordOpensTheRecordScreenMaximized()
		{
			FormWindowState state = FormWindowState.Normal;
			Record("1 0 0\n", screen =>
			{
				if (SRecordForm.GeneralX < 10) return false;
				state = screen.WindowState;
				Quit(screen);
				return true;
			});
			Assert.Equal(FormWindowState.Maximized, state);
		}

		[Fact]
		public void RecordCountsTrialsAndFillsTheGrid()
		{
			string[,] grid = new string[4, 5];
			int traced = 0;
			// Four trials, each separated by an inhalation, after a rest.
			Record(Rest + string.Join(Breath, Trials) + Breath, screen =>
			{
				// Screenshot taken once, on the first tick after the first trial.
				if (traced == 0 && SForm1.AantalPogingen == 1)
				{
					// The flow trace is drawn on the screen in SignalColor.
					Rectangle area = screen.RectangleToScreen(screen.ClientRectangle);
					// Clipped to the primary screen so CopyFromScreen stays in bounds.
					area.Intersect(Screen.PrimaryScreen.Bounds);
					using (Bitmap shot = new Bitmap(area.Width, area.Height))
					{
						using (Graphics g = Graphics.FromImage(shot)) g.CopyFromScreen(area.Location, Point.Empty, area.Size);
						for (int x = 0; x < shot.Width; x++)
							for (int y = 0; y < shot.Height; y++)
								if (shot.GetPixel(x, y).ToArgb() == SForm1.SignalColor) traced++;
					}
				}
				if (SForm1.AantalPogingen < 4) return false;
				ListView list = Find<ListView>(screen, "listView1");
				for (int i = 0; i < 4; i++)
					for (int j = 0; j < 5; j++) grid[i, j] = list.Items[i].SubItems[j].Text;
				Quit(screen);
				return true;
			});
			Assert.Equal(4, SForm1.AantalPogingen);
			Assert.True(traced > 100, "no trace drawn");
			for (int i = 0; i < 4; i++)
			{
				Assert.InRange(double.Parse(grid[i, 1]), Volume(Trials[i], 99) - 0.05, Volume(Trials[i], 99) + 0.05);
				Assert.InRange(double.Parse(grid[i, 2]), Volume(Trials[i], 1) - 0.05, Volume(Trials[i], 1) + 0.05);
				// The larger shortfall from the first trial. For Trials[1], FVC is 4.52 against
				// 4.6 (0.08) and FEV1 is 3.6 against 3.675 (0.075), so 0.08.
				double dif = Math.Max(Volume(Trials[0], 99) - Volume(Trials[i], 99), Volume(Trials[0], 1) - Volume(Trials[i], 1));
				// Row 0 is the best trial itself, so its cell is not parsed.
				Assert.InRange(i == 0 ? 0 : double.Parse(grid[i, 3]), dif - 0.03, dif + 0.03);
			}
			// Within 0.15 L of the best in FVC and FEV1: rows 2 and 3 only.
			Assert.Equal(new[] { "", "OK", "OK", "" }, new[] { grid[0, 4], grid[1, 4], grid[2, 4], grid[3, 4] });
		}

		[Fact]
		public void ViewsRecordAndTheChoiceIsKept()
		{
			bool kept = false;
			Record(Rest + Trials[0] + Breath, screen =>
			{
				// Clicked on every tick; the choice ends up in SForm1.RecordMode.
				Find<RadioButton>(screen, "radioButton2").PerformClick();
				if (SForm1.AantalPogingen < 1) return false;
				Quit(screen);
				return true;
			});
			Assert.Equal(1, SForm1.AantalPogingen);
			Assert.Equal(2, SForm1.RecordMode);
			Record(Rest + Trials[0] + Breath, screen =>
			{
				// The second screen must open with the choice from the first recording already
				// checked.
				kept = kept || Find<RadioButton>(screen, "radioButton2").Checked;
				Find<RadioButton>(screen, "radioButton3").PerformClick();
				if (SForm1.AantalPogingen < 1) return false;
				Quit(screen);
				return true;
			});
			Assert.True(kept);
			Assert.Equal(1, SForm1.AantalPogingen);
			Assert.Equal(3, SForm1.RecordMode);
		}

		[Fact]
		public void PauseHoldsTheSamplePosition()
		{
			int ticks = 0, paused = 0, held = 0, resumed = 0;
			Record("1 0 0\n", screen =>
			{
				// Ticks are 50 ms apart: the pause holds for 10 ticks and the recording then runs
				// for 10 more.
				if (SRecordForm.GeneralX < 100) return false;
				CheckBox pause = Find<CheckBox>(screen, "checkBox1");
				ticks++;
				if (ticks == 1)
				{
					pause.Checked = true;
					paused = SRecordForm.GeneralX;
				}
				if (ticks == 11)
				{
					held = SRecordForm.GeneralX;
					pause.Checked = false;
				}
				if (ticks < 21) return false;
				resumed = SRecordForm.GeneralX;
				Quit(screen);
				return true;
			});
			Assert.Equal(paused, held);
			Assert.True(resumed > held + 50);
		}

		[Fact]
		public void RecordingGoesOnWhileAnotherApplicationIsActive()
		{
			Process other = null;
			int ticks = 0, away = 0, back = 0;
			try
			{
				Record("1 0 0\n", screen =>
				{
					if (SRecordForm.GeneralX < 100) return false;
					// A second instance of the program takes focus away from the record screen.
					if (other == null) other = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PS1.exe") + "\"") { UseShellExecute = false, WorkingDirectory = Root });
					// The sample position is taken when none of this process's forms is active.
					if (away == 0 && Form.ActiveForm == null) away = SRecordForm.GeneralX;
					// After about 20 more ticks, sampling must have advanced by over 200 while the
					// screen was in the background.
					if (away == 0 || ++ticks < 20) return false;
					if (back == 0)
					{
						back = SRecordForm.GeneralX;
						other.Kill();
						screen.Activate();
					}
					// Quit only once the screen is active again.
					if (Form.ActiveForm != screen) return false;
					Quit(screen);
					return true;
				});
			}
			finally
			{
				if (other != null && !other.HasExited) other.Kill();
			}
			Assert.True(back > away + 200);
		}

		[Fact]
		public void QuitSavesTheRecording()
		{
			int samples = 0;
			string result = Record(Rest + Trials[0] + Breath, screen =>
			{
				if (SForm1.AantalPogingen < 1) return false;
				samples = SRecordForm.GeneralX;
				Quit(screen);
				return true;
			});
			// The file is read as 46 length-prefixed strings, then exactly 72000 Int32 samples.
			using (BinaryReader reader = new BinaryReader(File.OpenRead(Path.Combine(dir, "an.spi"))))
			{
				string[] header = new string[46];
				for (int i = 0; i < header.Length; i++) header[i] = reader.ReadString();
				Assert.Equal(new[] { "Header Version1.1", "Peeters", "An", "1981-03-02", "D17", "F", "45", "168", "72", "", "" }, header.Take(11));
				Assert.InRange(DateTime.Parse(header[11]), DateTime.Now.AddMinutes(-5), DateTime.Now);
				Assert.Equal(new[] { "", "", "", "", "", "dr. Janssens", "\n", "\n", "\n", "1000", "1500", "2000", "2500", "3000", "3500", "4000", "4500", "5000" }, header.Skip(12).Take(18));
				Assert.All(header.Skip(30), s => Assert.Equal("", s));
				double litres = 0;
				for (int i = 0; i < 72000; i++)
				{
					int flow = reader.ReadInt32();
					// Samples past the recorded position are zero.
					if (i >= samples) Assert.Equal(0, flow);
					// Negative samples divided by 352000.0 must add up to the trial's FVC.
					if (flow < 0) litres -= flow / 352000.0;
				}
				Assert.Equal(reader.BaseStream.Length, reader.BaseStream.Position);
				Assert.InRange(litres, Volume(Trials[0], 99) - 0.05, Volume(Trials[0], 99) + 0.05);
			}
			Assert.InRange(SForm1.FVC, Volume(Trials[0], 99) - 0.05, Volume(Trials[0], 99) + 0.05);
			Assert.StartsWith("FVC " + SForm1.FVC.ToString("0.00") + "\nFEV1 " + SForm1.FEV1.ToString("0.00"), result);
		}

		[Fact]
		public void QuitWhileCalibratingSavesAndCloses()
		{
			bool calibrating = false;
			// A recording before, of breathing in, leaves its samples behind.
			Record("0.3 0 3\n1 3 0\n", screen =>
			{
				if (SRecordForm.GeneralX < 600) return false;
				Quit(screen);
				return true;
			});
			Record(Rest, screen =>
			{
				// On the first tick no sample has been taken, so quitting happens during
				// calibration.
				calibrating = SRecordForm.GeneralX == 0;
				Quit(screen);
				return true;
			});
			Assert.True(calibrating);
			using (BinaryReader reader = new BinaryReader(File.OpenRead(Path.Combine(dir, "an.spi"))))
			{
				for (int i = 0; i < 46; i++) reader.ReadString();
				// All zeros shows that the earlier samples were cleared before this recording.
				for (int i = 0; i < 72000; i++) Assert.Equal(0, reader.ReadInt32());
			}
		}

		[Fact]
		public void ASilentPortClosesTheScreen()
		{
			// No flow at all and a step that never quits, so the screen must close by itself
			// within the 90 s wait and save no .spi file.
			Record("", screen => false);
			Assert.Empty(Directory.GetFiles(dir, "*.spi"));
		}
	}
}
