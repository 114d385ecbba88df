/*
 * Shows weather-station records in a grid bound to one DataTable, and runs each open, append or
 * save as a job on one BackgroundWorker. Each menu handler asks for a file name, then run()
 * unbinds the grid and passes a Func<bool> to the worker. DoWork calls that Func and stores its
 * result. On completion the grid is bound again, and a false result or an exception is reported
 * using the stored job name.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;

namespace eWS3600 {
	class MainWnd : Form {
		public DataTable dataTable = new DataTable();
		public BackgroundWorker bw = new BackgroundWorker();
		DataGridViewEx grid = new DataGridViewEx();
		ToolStripProgressBar progress = new ToolStripProgressBar();
		string fileName = "";
		string job;

		public MainWnd() {
			Text = "eWS3600";
			// Each name's position must match the CRecord index constants. Those indexes pick
			// DateTime for the timestamp, uint for wind direction and the last column, and float
			// for every other column.
			string[] names = { "Timestamp", "Absolute pressure (hPa)", "Relative pressure (hPa)", "Wind speed (km/h)", "Wind direction", "Wind gust (km/h)", "Absolute rainfall (mm)", "Relative rainfall (mm)", "Indoor temperature (°C)", "Outdoor temperature (°C)", "Indoor humidity (%)", "Outdoor humidity (%)", "Unknown" };
			for (int i = 0; i < names.Length; i++) {
				Type type = i == CRecord.timestamp ? typeof(DateTime) : i == CRecord.wind_direction || i == CRecord.unknown ? typeof(uint) : typeof(float);
				dataTable.Columns.Add(names[i], type);
			}
			grid.Dock = DockStyle.Fill;
			grid.AllowUserToAddRows = false;
			grid.RowHeadersWidth = 65;
			grid.DataSource = dataTable;

			MenuStrip menu = new MenuStrip();
			ToolStripMenuItem file = new ToolStripMenuItem("&File");
			file.DropDownItems.Add("&Open...", null, open);
			file.DropDownItems.Add("&Append...", null, append);
			file.DropDownItems.Add("&Save...", null, save);
			file.DropDownItems.Add("Save se&lected rows...", null, saveSelected);
			file.DropDownItems.Add("&Cancel", null, delegate { bw.CancelAsync(); });
			menu.Items.Add(file);
			StatusStrip status = new StatusStrip();
			status.Items.Add(progress);
			Controls.Add(grid);
			Controls.Add(status);
			Controls.Add(menu);
			MainMenuStrip = menu;

			bw.WorkerReportsProgress = true;
			bw.WorkerSupportsCancellation = true;
			// e.Argument is the delegate passed by run(), and its bool becomes e.Result for the
			// completion handler.
			bw.DoWork += delegate(object sender, DoWorkEventArgs e) { e.Result = ((Func<bool>)e.Argument)(); };
			bw.ProgressChanged += delegate(object sender, ProgressChangedEventArgs e) { progress.Value = e.ProgressPercentage; };
			bw.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs e) {
				grid.DataSource = dataTable;
				progress.Value = 0;
				// When Error is set, the || stops before e.Result is read.
				if (e.Error != null || !(bool)e.Result) {
					MessageBox.Show(this, job + " failed or was cancelled.", Text);
				}
			};
		}

		string ask(FileDialog dialog) {
			// Returning null while a job runs keeps a second job off the busy worker, and the
			// dialog is not shown then.
			if (bw.IsBusy || dialog.ShowDialog(this) != DialogResult.OK) {
				return null;
			}
			return dialog.FileName;
		}

		void run(string name, Func<bool> work) {
			job = name;
			// Pending cell edits are committed before the grid is unbound. The worker then changes
			// the table while no grid is attached, and RunWorkerCompleted binds it again.
			grid.EndEdit();
			grid.DataSource = null;
			bw.RunWorkerAsync(work);
		}

		void open(object sender, EventArgs e) {
			string file = ask(new OpenFileDialog());
			if (file != null) {
				// Remembered as the default name that save offers.
				fileName = file;
				run("Opening " + file, delegate { return CReader.read(file, dataTable, bw); });
			}
		}

		void append(object sender, EventArgs e) {
			string file = ask(new OpenFileDialog());
			if (file != null) {
				run("Appending " + file, delegate { return CReader.deserialize(file, dataTable, bw); });
			}
		}

		void save(object sender, EventArgs e) {
			SaveFileDialog dialog = new SaveFileDialog();
			dialog.FileName = fileName;
			string file = ask(dialog);
			if (file != null) {
				run("Saving " + file, delegate { return CWriter.write(file, dataTable, bw); });
			}
		}

		void saveSelected(object sender, EventArgs e) {
			string file = ask(new SaveFileDialog());
			if (file != null) {
				// Holds one flag per table row, found through each selected grid row's DataRow. It
				// is filled before run() unbinds the grid.
				bool[] map = new bool[dataTable.Rows.Count];
				foreach (DataGridViewRow row in grid.SelectedRows) {
					map[dataTable.Rows.IndexOf(((DataRowView)row.DataBoundItem).Row)] = true;
				}
				run("Saving " + file, delegate { return CWriter.serialize(file, dataTable, map); });
			}
		}
	}
}
