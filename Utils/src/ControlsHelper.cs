using System;
using System.Linq;

using System.Windows.Forms;

namespace Utils
{
    public class ControlsHelper
    {
        /// <summary>
        /// Makes the last visible column fill the rest of the grid. Returns true on success; any
        /// exception, including a null grid, gives false.
        /// </summary>
        public static bool ResizeLastColumnToEnd(DataGridView dataGrid)
        {
            try
            {

                DataGridViewColumn[] visibleColumns = dataGrid.Columns.Cast<DataGridViewColumn>().Where(column => column.Visible).ToArray();
                int visibleLastColumnIndex = visibleColumns.Last().Index;
                if (visibleLastColumnIndex >= 0)
                {
                    // Resize the last column to fit the end of the grid: the grid's width less its
                    // border on both sides (BorderStyle's value is its width: 0, 1 or 2 pixels), the
                    // row headers and the other visible columns
                    dataGrid.Columns[visibleLastColumnIndex].Width = dataGrid.ClientSize.Width - 2 * (int)dataGrid.BorderStyle - (dataGrid.RowHeadersVisible ? dataGrid.RowHeadersWidth : 0)
                        - (visibleColumns.Sum(column => column.Width) - dataGrid.Columns[visibleLastColumnIndex].Width);
                }
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }

        }
    }
}
