using System;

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

                int visibleLastColumnIndex = dataGrid.Columns.GetColumnCount(DataGridViewElementStates.Visible);
                if (visibleLastColumnIndex >= 0)
                {
                    // Resize the last column to fit the end of the grid
                    dataGrid.Columns[visibleLastColumnIndex].Width = dataGrid.Columns.GetColumnsWidth(DataGridViewElementStates.None) - dataGrid.Columns[visibleLastColumnIndex].Width;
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
