/*
 * Writes DataTable rows back to the binary format read by CReader, one 56-byte record per row in
 * CRecord.record field order, replacing any existing file. write saves every row with progress and
 * cancellation through a BackgroundWorker; serialize saves only rows flagged in a parallel bool
 * array, without progress. Each field undoes the conversion addRow applied when loading.
 */
using System;
using System.Data;
using System.Linq;
using System.IO;
using System.ComponentModel;

namespace eWS3600 {
	class CWriter {
		public static bool write(string fileName, DataTable dataTable, BackgroundWorker bw) {
			BinaryWriter bWriter = new BinaryWriter(File.Open(fileName, FileMode.Create));
			try {
				for (int i = 0; i < dataTable.Rows.Count; i++) {
					// Inverse of addRow: local time goes to UTC, and seconds since 1970 divided by
					// 86400 plus DELPHI1970 turn 1970-01-02 12:00 UTC into 25570.5.
					TimeSpan delphi = ((DateTime) dataTable.Rows[i][CRecord.timestamp]).ToUniversalTime() - new DateTime(1970, 1, 1);
					bWriter.Write((delphi.TotalSeconds / 86400) + CRecord.DELPHI1970);
					// Each cast unboxes the cell, so a column must hold exactly a float or uint;
					// an InvalidCastException is not caught by the IOException handler and reaches
					// the caller after the finally block closes the file.
					bWriter.Write((float) dataTable.Rows[i][CRecord.absolute_pressure]);
					bWriter.Write((float) dataTable.Rows[i][CRecord.relative_pressure]);
					bWriter.Write((float) dataTable.Rows[i][CRecord.wind_speed] / 3.6f);
					bWriter.Write((uint)dataTable.Rows[i][CRecord.wind_direction]);
					bWriter.Write((float)dataTable.Rows[i][CRecord.wind_gust] / 3.6f);
					bWriter.Write((float) dataTable.Rows[i][CRecord.absolute_rainfall]);
					bWriter.Write((float) dataTable.Rows[i][CRecord.relative_rainfall]);
					bWriter.Write((float) dataTable.Rows[i][CRecord.indoor_temperature]);
					bWriter.Write((float) dataTable.Rows[i][CRecord.outdoor_temperature]);
					bWriter.Write((float)dataTable.Rows[i][CRecord.indoor_humidity]);
					bWriter.Write((float)dataTable.Rows[i][CRecord.outdoor_humidity]);
					bWriter.Write((uint)dataTable.Rows[i][CRecord.unknown]);
					if (i % 500 == 0) {
						// With 1000 rows, i = 500 reports 50.
						int percent = (int) ((float) (100 * i) / (float) dataTable.Rows.Count);
						bw.ReportProgress(percent);
						if (bw.CancellationPending) {
							bWriter.Close();
							return false;
						}
					}
				}
			}
			catch (IOException) {
				return false;
			}
			finally {
				bWriter.Close();
			}
			return true;
		}
		public static bool serialize(string fileName, DataTable dataTable, bool[] map) {
			BinaryWriter bWriter = new BinaryWriter(File.Open(fileName, FileMode.Create));
			try {
				for (int i = 0; i < dataTable.Rows.Count; i++) {
					// map is indexed by row position and needs at least Rows.Count entries; with
					// no flags set, the file is created empty.
					if (map[i]) {
						TimeSpan delphi = ((DateTime) dataTable.Rows[i][CRecord.timestamp]).ToUniversalTime() - new DateTime(1970, 1, 1);
						bWriter.Write((delphi.TotalSeconds / 86400) + CRecord.DELPHI1970);
						bWriter.Write((float)dataTable.Rows[i][CRecord.absolute_pressure]);
						bWriter.Write((float)dataTable.Rows[i][CRecord.relative_pressure]);
						bWriter.Write((float)dataTable.Rows[i][CRecord.wind_speed] / 3.6f);
						bWriter.Write((uint)dataTable.Rows[i][CRecord.wind_direction]);
						bWriter.Write((float)dataTable.Rows[i][CRecord.wind_gust] / 3.6f);
						bWriter.Write((float)dataTable.Rows[i][CRecord.absolute_rainfall]);
						bWriter.Write((float)dataTable.Rows[i][CRecord.relative_rainfall]);
						bWriter.Write((float)dataTable.Rows[i][CRecord.indoor_temperature]);
						bWriter.Write((float)dataTable.Rows[i][CRecord.outdoor_temperature]);
						bWriter.Write((float)dataTable.Rows[i][CRecord.indoor_humidity]);
						bWriter.Write((float)dataTable.Rows[i][CRecord.outdoor_humidity]);
						bWriter.Write((uint)dataTable.Rows[i][CRecord.unknown]);
					}
				}
			}
			catch (IOException) {
				return false;
			}
			finally {
				bWriter.Close();
			}
			return true;
		}
	}
}
