/*
 * Calls CReader and CWriter directly on a window's table and worker, using temporary files of
 * fixed-layout binary records. One test instead drives the grid with mouse events.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace eWS3600 {
	public class MainWndTests {
		// 2023-11-14 22:52:58 UTC: its first bytes, f2 a1 a7 82, are a 4-byte UTF-8 sequence
		const double utf8Date = CRecord.DELPHI1970 + 1700002378 / 86400.0;

		/// <summary>
		/// Writes one record per date in column order: a double timestamp, then eleven four-byte
		/// fields, 56 bytes per record. Absolute pressure grows by one and wind direction by 90 per
		/// record, so the records can be told apart.
		/// </summary>
		static string file(params double[] dates) {
			string name = Path.GetTempFileName();
			using (BinaryWriter bw = new BinaryWriter(File.Create(name))) {
				for (int i = 0; i < dates.Length; i++) {
					bw.Write(dates[i]);
					bw.Write(1013.5f + i);
					bw.Write(1020.25f);
					bw.Write(2.5f);
					bw.Write((uint)(90 * i));
					bw.Write(5f);
					bw.Write(12.5f);
					bw.Write(0.25f);
					bw.Write(21.5f);
					bw.Write(-4f);
					bw.Write(40f);
					bw.Write(80f);
					bw.Write(7u);
				}
			}
			return name;
		}

		[Fact]
		public void openReplacesRowsWithTheFileRecords() {
			using (MainWnd wnd = new MainWnd()) {
				Assert.True(CReader.read(file(25569, 25570), wnd.dataTable, wnd.bw));
				string name = file(utf8Date);
				// The file is held open for reading while read runs, and its one record must
				// replace the two earlier rows.
				using (File.OpenRead(name)) {
					Assert.True(CReader.read(name, wnd.dataTable, wnd.bw));
				}
				Assert.Single(wnd.dataTable.Rows);
				object[] row = wnd.dataTable.Rows[0].ItemArray;
				Assert.Equal(new DateTime(2023, 11, 14, 22, 52, 58, DateTimeKind.Utc).ToLocalTime(), row[CRecord.timestamp]);
				// Wind speed and gust come back from the file multiplied by 3.6.
				Assert.Equal(2.5f * 3.6f, row[CRecord.wind_speed]);
				Assert.Equal(5f * 3.6f, row[CRecord.wind_gust]);

				name = file(25569);
				// A single byte past a whole record makes read fail.
				File.AppendAllText(name, "x");
				Assert.False(CReader.read(name, wnd.dataTable, wnd.bw));
			}
		}

		[Fact]
		public void saveWritesTheSameBytes() {
			using (MainWnd wnd = new MainWnd()) {
				string name = file(25569, utf8Date, 45000.5), copy = Path.GetTempFileName();
				Assert.True(CReader.read(name, wnd.dataTable, wnd.bw));
				Assert.True(CWriter.write(copy, wnd.dataTable, wnd.bw));
				// Writing back must undo the 3.6 scaling and the timestamp conversion exactly, or
				// the bytes differ.
				Assert.Equal(File.ReadAllBytes(name), File.ReadAllBytes(copy));
			}
		}

		[Fact]
		public void saveSelectedWritesOnlyTheMappedRecords() {
			using (MainWnd wnd = new MainWnd()) {
				string name = file(25569, utf8Date, 45000.5), copy = Path.GetTempFileName();
				Assert.True(CReader.read(name, wnd.dataTable, wnd.bw));
				// Only the middle record is flagged, so the copy must equal the source's bytes
				// from recordSize up to twice recordSize.
				Assert.True(CWriter.serialize(copy, wnd.dataTable, new bool[] { false, true, false }));
				Assert.Equal(File.ReadAllBytes(name).Skip(CRecord.recordSize).Take(CRecord.recordSize), File.ReadAllBytes(copy));
			}
		}

		[Fact]
		public void appendAddsTheRecordsAfterTheExistingOnes() {
			using (MainWnd wnd = new MainWnd()) {
				Assert.True(CReader.read(file(25569), wnd.dataTable, wnd.bw));
				string name = file(45000.5, utf8Date, 45001.5);
				using (File.OpenRead(name)) {
					Assert.True(CReader.deserialize(name, wnd.dataTable, wnd.bw));
				}
				// The first value comes from the earlier single record, followed by the three
				// appended records in file order.
				Assert.Equal(new float[] { 1013.5f, 1013.5f, 1014.5f, 1015.5f }, wnd.dataTable.Rows.Cast<System.Data.DataRow>().Select(r => (float)r[CRecord.absolute_pressure]));
			}
		}

		[Fact]
		public void cancelStopsOpen() {
			using (MainWnd wnd = new MainWnd()) {
				// With no job running, the cancellation request is already pending when read
				// starts, so read returns false.
				wnd.bw.CancelAsync();
				Assert.False(CReader.read(file(25569), wnd.dataTable, wnd.bw));
			}
		}

		[Fact]
		public void rowHeaderSelectsTheRowAfterACellClick() {
			using (MainWnd wnd = new MainWnd()) {
				CReader.read(file(25569, 25570), wnd.dataTable, wnd.bw);
				wnd.Show();
				DataGridViewEx grid = wnd.Controls.OfType<DataGridViewEx>().Single();
				MethodInfo mouseDown = typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance);
				// Column 2 and then column -1 give a cell click in row 1 followed by a click on
				// its row header. OnMouseDown is protected, so it is called through reflection.
				foreach (int column in new int[] { 2, -1 }) {
					System.Drawing.Rectangle cell = grid.GetCellDisplayRectangle(column, 1, false);
					mouseDown.Invoke(grid, new object[] { new MouseEventArgs(MouseButtons.Left, 1, cell.X + 5, cell.Y + 5, 0) });
				}
				// After both clicks exactly one row must be selected, and it must be row 1.
				Assert.Equal(1, grid.SelectedRows.Cast<DataGridViewRow>().Single().Index);
			}
		}
	}
}
