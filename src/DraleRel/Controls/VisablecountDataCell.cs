/*
 * Grid text cell that, on group header rows, paints "-" when the group is expanded and "+" when it
 * is collapsed in place of the bound value; every other row paints its own value.
 */
using System.Drawing;
using System.Windows.Forms;
using DraleRel.Models;

namespace DraleRel.Controls
{
    public class VisableCountDataCell : DataGridViewTextBoxCell
    {
        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates cellState, object? value, object? formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            // DataGridView is null until the cell belongs to a grid, and in that case the value is
            // painted unchanged.
            if (DataGridView != null && DataGridView.Rows[rowIndex].DataBoundItem is object obj)
            {
                // The exact type test means only OrderlineHeader itself, and not a derived type,
                // gets the marker.
                if (obj.GetType() == typeof(OrderlineHeader))
                {
                    if (((OrderlineHeader)obj).IsToggled)
                    {
                        value = "-";
                        formattedValue = "-";
                    }
                    else
                    {
                        value = "+";
                        formattedValue = "+";
                    }

                    base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);
                    return;
                }
            }

            base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);
        }
    }
}
