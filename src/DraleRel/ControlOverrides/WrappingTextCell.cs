/*
 * Paints grid cells for rows bound to an OrderlineModel that has alternatives: the description is
 * drawn word-wrapped, with each alternative on its own indented line below it. The cell also
 * reports a preferred row height for those rows. Paint and GetPreferredSize both measure text
 * through MeasureTextHeight, so the computed height follows the same wrapping as the drawing.
 * Header rows get a larger, bold, centered font and a fixed height. Rows with no alternatives fall
 * back to the base cell.
 */
using DraleRel.Models;
using DraleRel.Models.Orders;

namespace DraleRel.ControlOverrides;

public class WrappingTextCell : DataGridViewTextBoxCell
{
    /// <summary>
    /// Created on the first header paint and reused afterwards, so its size comes from the style
    /// font seen at that first paint.
    /// </summary>
    protected Font headerFont;

    protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds,
        int rowIndex, DataGridViewElementStates cellState, object value, object formattedValue,
        string errorText, DataGridViewCellStyle cellStyle,
        DataGridViewAdvancedBorderStyle advancedBorderStyle,
        DataGridViewPaintParts paintParts)
    {
        var rowData = DataGridView.Rows[rowIndex].DataBoundItem as OrderlineModel;
        // This is an exact runtime type match, so a type derived from OrderlineHeader does not
        // take this branch; GetPreferredSize uses an is check instead.
        if (rowData?.GetType() == typeof(OrderlineHeader))
        {
            cellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            headerFont ??= new Font(cellStyle.Font.FontFamily, cellStyle.Font.Size + 2, FontStyle.Bold);
            cellStyle.Font = headerFont;
        }

        // Unbound rows and rows without alternatives are painted entirely by the base cell, text
        // included.
        if (rowData == null || rowData.Alternatives.Count == 0)
        {
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState,
                    value, formattedValue, errorText, cellStyle,
                    advancedBorderStyle, paintParts);
            return;
        }

        // by unsetting Paint_ContenctForeground
        // We are calculating the row height before, so remove the flag
        var cellPaintParts = paintParts & ~DataGridViewPaintParts.ContentForeground;

        base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState,
                value, formattedValue, errorText, cellStyle,
                advancedBorderStyle, cellPaintParts);

        // This is because the base class paints the text again
        // even when the ContentForeground flag is unset
        var contentBounds = cellBounds;
        // Shrinks the cell to its padded content area. For example, a 100x40 cell with padding 2
        // on every side becomes 96x36, starting 2 pixels right of and below the cell corner.
        contentBounds.Offset(cellStyle.Padding.Left, cellStyle.Padding.Top);
        contentBounds.Width -= cellStyle.Padding.Horizontal;
        contentBounds.Height -= cellStyle.Padding.Vertical;
        // Text is drawn only when wrapping is on and the area is non-empty; otherwise the cell
        // shows background and borders without text.
        if (contentBounds.Width > 0 &&
            contentBounds.Height > 0 &&
            cellStyle.WrapMode == DataGridViewTriState.True)
        {
            TextRenderer.DrawText(
                graphics,
                rowData.Description,
                cellStyle.Font,
                contentBounds,
                Selected ? cellStyle.SelectionForeColor : cellStyle.ForeColor,
                TextFormatFlags.WordBreak);
            var height = MeasureTextHeight(graphics, rowData.Description, cellStyle.Font, contentBounds.Width, TextFormatFlags.WordBreak);
            // Moves below the wrapped description and indents alternatives by 10 pixels, narrowing
            // the area to keep its right edge.
            contentBounds.Offset(10, height);
            contentBounds.Width -= 10;
            contentBounds.Height -= height;

            foreach (string alternative in rowData.Alternatives)
            {
                TextRenderer.DrawText(
                    graphics,
                    alternative.Trim(),
                    cellStyle.Font,
                    contentBounds,
                    Selected ? cellStyle.SelectionForeColor : cellStyle.ForeColor,
                    TextFormatFlags.PathEllipsis);
                var alternativeHeight = MeasureTextHeight(graphics, alternative.Trim(), cellStyle.Font, contentBounds.Width, TextFormatFlags.PathEllipsis);
                // Each alternative starts directly below the previous one, so lines stack in list
                // order.
                contentBounds.Offset(0, alternativeHeight);
                contentBounds.Height -= alternativeHeight;
            }
        }
    }

    protected override Size GetPreferredSize(Graphics graphics,
                                DataGridViewCellStyle cellStyle, int rowIndex,
                                Size constraintSize)
    {
        // Without a bound grid or a valid row index there is no item to measure, so the base size
        // is used.
        if (DataGridView == null || DataGridView.DataSource == null || DataGridView.Rows.Count == 0 || rowIndex < 0 || rowIndex >= DataGridView.Rows.Count)
            return base.GetPreferredSize(graphics, cellStyle, rowIndex, constraintSize);

        var rowData = DataGridView.Rows[rowIndex]?.DataBoundItem as OrderlineModel;
        if (rowData == null)
            return base.GetPreferredSize(graphics, cellStyle, rowIndex, constraintSize);

        if (rowData is OrderlineHeader)
        {
            // A fixed height independent of content: a 10-point font gives (int)36.0 = 36 pixels.
            // A width of 0 leaves column sizing unaffected.
            return new Size(0, (int)(cellStyle.Font.Size * 3.6));
        }

        if (rowData.Alternatives.Count == 0)
        {
            return base.GetPreferredSize(graphics, cellStyle, rowIndex, constraintSize);
        }

        var advancedBorderStyle = AdjustCellBorderStyle(DataGridView.AdvancedCellBorderStyle, new DataGridViewAdvancedBorderStyle(), false, false, false, false);
        Rectangle rectangle = BorderWidths(advancedBorderStyle);
        int height = rectangle.Top + rectangle.Bottom + cellStyle.Padding.Vertical;
        // The available width is the constraint minus the left and right borders and the
        // horizontal padding, matching the area Paint draws into.
        height += MeasureTextHeight(graphics, rowData.Description, cellStyle.Font, constraintSize.Width - rectangle.Left - rectangle.Right - cellStyle.Padding.Horizontal, TextFormatFlags.WordBreak);

        foreach (string alternative in rowData.Alternatives)
        {
            height += MeasureTextHeight(graphics, alternative.Trim(), cellStyle.Font, constraintSize.Width - rectangle.Left - rectangle.Right - cellStyle.Padding.Horizontal, TextFormatFlags.PathEllipsis);
        }
        // A fixed 5-pixel margin added below the last alternative.
        height += 5;

        // The row is never reported shorter than its configured minimum height.
        if (OwningRow != null && height < OwningRow.MinimumHeight)
        {
            height = OwningRow.MinimumHeight;
        }

        return new Size(0, height);
    }

    /// <summary>
    /// Returns the height of the text laid out at the given width with unbounded height. Null or
    /// empty text returns 0, so a missing description adds nothing to the row height.
    /// </summary>
    private int MeasureTextHeight(Graphics graphics, string text, Font font, int width, TextFormatFlags flags)
    {
        if (String.IsNullOrEmpty(text))
            return 0;

        return TextRenderer.MeasureText(graphics, text, font,
                       new Size(width, int.MaxValue), flags).Height;
    }
}
