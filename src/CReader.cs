/*
 * Loads binary weather records into a DataTable, reporting progress and checking for cancellation
 * through a BackgroundWorker every 500 rows. read empties the table first and requires the file
 * length to be a whole number of records; deserialize appends without either step. Both map each
 * block onto CRecord.record and pass it to addRow, which fills the columns indexed by the CRecord
 * constants.
 */
using System;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.ComponentModel;

namespace eWS3600 {
	class CReader {
		public static bool read(string fileName, DataTable dataTable, BackgroundWorker bw) {
			// Kept before removal so the percent stays relative to the original size: with 1000
			// rows, i = 500 gives 100*(1-501/1000) = 49, and an empty table skips the loop.
			int rowsCount = dataTable.Rows.Count;
			for (int i = dataTable.Rows.Count-1; i >= 0; i--) {
				dataTable.Rows.RemoveAt(i);
				if (i % 500 == 0) {
					int percent = (int) (100.0f * (1.0f - (float)(i+1) / (float)rowsCount));
					bw.ReportProgress(percent);
					if (bw.CancellationPending) {
						return false;
					}
				}
			}
			BinaryReader bReader = new BinaryReader(File.OpenRead(fileName));
			try {
				// Any trailing partial record makes read return false, leaving the table empty.
				if (bReader.BaseStream.Length % CRecord.recordSize != 0) {
					throw new Exception();
				}
				long rowCount = bReader.BaseStream.Length / CRecord.recordSize;
				bReader.BaseStream.Seek(0, SeekOrigin.Begin);
				Byte[] data;
				int size = Marshal.SizeOf(typeof(CRecord.record));
				for (long i = 0; i < rowCount; i++) {
					data = bReader.ReadBytes(size);
					// Pinning keeps the array's address fixed while PtrToStructure copies the
					// bytes into a record; the handle is freed once the row is added.
					GCHandle pData = GCHandle.Alloc(data, GCHandleType.Pinned);
					CRecord.record cRecord = (CRecord.record)Marshal.PtrToStructure(pData.AddrOfPinnedObject(), typeof(CRecord.record));
					addRow(cRecord, dataTable);
					pData.Free();
					if (i % 500 == 0) {
						int percent = (int) (100.0f * (float)i / (float)rowCount);
						bw.ReportProgress(percent);
						if (bw.CancellationPending) {
							bReader.Close();
							return false;
						}
					}
				}
			}
			catch (Exception) {
				return false;
			}
			finally {
				bReader.Close();
			}
			return true;
		}
		public static void addRow(CRecord.record record, DataTable dataTable) {
			DataRow row = dataTable.NewRow();
			// The stored timestamp counts days, with DELPHI1970 as the value for 1970-01-01:
			// 25570.5 becomes 1.5 days = 129600 s, 1970-01-02 12:00 UTC, then converted to local
			// time.
			DateTime timestamp = new DateTime(1970, 1, 1, 0, 0, 0);
			timestamp = timestamp.AddSeconds((record.timestamp - CRecord.DELPHI1970) * 86400);
			row[CRecord.timestamp] = timestamp.ToLocalTime();
			row[CRecord.absolute_pressure] = record.absolute_pressure;
			row[CRecord.relative_pressure] = record.relative_pressure;
			// Scaled by 3.6 here and divided by 3.6 in CWriter, so a load-save round trip keeps
			// the stored value up to float rounding.
			row[CRecord.wind_speed] = record.wind_speed * 3.6f;
			row[CRecord.wind_direction] = record.wind_direction;
			row[CRecord.wind_gust] = record.wind_gust * 3.6f;
			row[CRecord.absolute_rainfall] = (float)Math.Round(record.absolute_rainfall, 3);
			row[CRecord.relative_rainfall] = (float)Math.Round(record.relative_rainfall, 3);
			row[CRecord.indoor_temperature] = record.indoor_temperature;
			row[CRecord.outdoor_temperature] = record.outdoor_temperature;
			row[CRecord.indoor_humidity] = record.indoor_humidity;
			row[CRecord.outdoor_humidity] = record.outdoor_humidity;
			row[CRecord.unknown] = record.unknown;
			dataTable.Rows.Add(row);
		}
		public static bool deserialize(string fileName, DataTable dataTable, BackgroundWorker bw) {
			BinaryReader bReader = new BinaryReader(File.OpenRead(fileName));
			try {
				Byte[] data;
				int size = Marshal.SizeOf(typeof(CRecord.record));
				long toRead = bReader.BaseStream.Length;
				int i = 0;
				// Progress follows the byte position: in a 5600-byte file, 56 bytes read after the
				// first record reports 1%.
				while (bReader.BaseStream.Position < toRead) {
					data = bReader.ReadBytes(size);
					GCHandle pData = GCHandle.Alloc(data, GCHandleType.Pinned);
					CRecord.record cRecord = (CRecord.record)Marshal.PtrToStructure(pData.AddrOfPinnedObject(), typeof(CRecord.record));
					addRow(cRecord, dataTable);
					pData.Free();
					if (i % 500 == 0) {
						int percent = (int) ((float) (100 * bReader.BaseStream.Position) / (float) toRead);
						bw.ReportProgress(percent);
						if (bw.CancellationPending) {
							bReader.Close();
							return false;
						}
					}
					i++;
				}
			}
			catch (Exception) {
				return false;
			}
			finally {
				bReader.Close();
			}
			return true;
		}
	}
}
