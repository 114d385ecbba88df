/*
 * Extends DataGridView so clicks on row headers select whole rows and clicks on cells select
 * single cells, and paints a 1-based row number in each row header.
 */
using System.Drawing;
using System.Windows.Forms;

namespace eWS3600 {
	class DataGridViewEx : DataGridView {
		bool deselectRows = true;

		/// <summary>
		/// Base mouse-move handling runs only where the hit test finds no column, such as over row
		/// headers.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e) {
			if (HitTest(e.X, e.Y).ColumnIndex == -1) {
				base.OnMouseMove(e);
			}
		}

		protected override void OnMouseDown(MouseEventArgs e) {
			if (HitTest(e.X, e.Y).Type == DataGridViewHitTestType.RowHeader) {
				SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			}
			base.OnMouseDown(e);
		}
		
		protected override void OnCellMouseDown(DataGridViewCellMouseEventArgs e) {
			if (e.ColumnIndex == -1) {
				SelectionMode = DataGridViewSelectionMode.FullRowSelect;
				if (ModifierKeys == Keys.Control || ModifierKeys == Keys.Shift || SelectedRows.Count == 0) {
					deselectRows = false;
					base.OnCellMouseDown(e);
				}
				else if (SelectedRows.Count > 0) {
					// After a Control or Shift header click, the next plain header click is
					// swallowed to keep the selection, and only the one after it reaches the base
					// grid.
					if (deselectRows) {
						base.OnCellMouseDown(e);
					}
					else {
						deselectRows = true;
					}
				}
			}
			else {
				SelectionMode = DataGridViewSelectionMode.CellSelect;
				base.OnCellMouseDown(e);
			}
		}

		protected override void OnRowPostPaint(DataGridViewRowPostPaintEventArgs e) {
			SolidBrush drawBrush = new SolidBrush(Color.Black);
			int rowNumber = e.RowIndex + 1;
			e.Graphics.DrawString(rowNumber.ToString(), RowHeadersDefaultCellStyle.Font, drawBrush, new PointF(e.RowBounds.Location.X + 15, e.RowBounds.Location.Y + 4));
			base.OnRowPostPaint(e);
		}
	}
}
