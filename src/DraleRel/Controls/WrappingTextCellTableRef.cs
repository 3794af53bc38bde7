/*
 * A DataGridView text cell that, for rows bound to an ArticleOverviewModel with ShowTableRef set
 * and at least one TableNos entry, draws the article name on the first line and each table number
 * on its own indented line below. Every other row gets plain text-cell behaviour. Paint lets the
 * base draw the background, border and selection, then works out the content rectangle from
 * borders, padding and a small top offset before drawing. GetPreferredSize adds up the measured
 * heights of the name and of each entry so that row auto-sizing can fit the list. Both methods use
 * the same fallback test, so change them together.
 */
using DraleRel.Models;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DraleRel.Controls
{
    public class WrappingTextCellTableRef : DataGridViewTextBoxCell
    {
        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates cellState, object? value, object? formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle? advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            // The cast yields null for rows bound to any other type, which sends them to the base
            // path.
            var article = DataGridView!.Rows[rowIndex].DataBoundItem as ArticleOverviewModel;

            // Fallback to base behavior if the table doesn't match the expected layout
            if (article is null || !article.ShowTableRef || article.TableNos.Count == 0)
            {
                base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);
                return;
            }

            // Prevent base content painting, but allow background/border if requested
            var modifiedPaintParts = paintParts & ~DataGridViewPaintParts.ContentForeground;
            // The mask drops ContentForeground so the base still paints background, border and
            // selection but not the formatted value, which is drawn by hand below.
            base.Paint(graphics,
                       clipBounds,
                       cellBounds,
                       rowIndex,
                       cellState,
                       value,
                       formattedValue,
                       errorText,
                       cellStyle,
                       advancedBorderStyle,
                       modifiedPaintParts);

            // Calculate content rect (marching down from top-left)
            var borderWidths = BorderWidths(advancedBorderStyle!);
            // BorderWidths puts the left and top widths in X and Y, and the right and bottom
            // widths in Width and Height. So Right is left plus right: with 1-pixel borders a
            // 100x40 cell at (0,0) becomes (1,1) 98x38.
            var valBounds = cellBounds;
            valBounds.Offset(borderWidths.X, borderWidths.Y);
            valBounds.Width -= borderWidths.Right;
            valBounds.Height -= borderWidths.Bottom;

            if (cellStyle.Padding != Padding.Empty)
            {
                // In right-to-left layout, content starts from the right edge, so the right
                // padding moves the origin. Padding.Horizontal then removes both sides.
                if (DataGridView.RightToLeft == RightToLeft.Yes)
                {
                    valBounds.Offset(cellStyle.Padding.Right, cellStyle.Padding.Top);
                }
                else
                {
                    valBounds.Offset(cellStyle.Padding.Left, cellStyle.Padding.Top);
                }

                valBounds.Width -= cellStyle.Padding.Horizontal;
                valBounds.Height -= cellStyle.Padding.Vertical;
            }
            // Wrapping cells start one pixel lower and non-wrapping cells two. The height also
            // loses one more pixel, so a non-wrapping cell loses three in all.
            var topOffset = cellStyle.WrapMode == DataGridViewTriState.True ? 1 : 2;

            valBounds.Offset(0, topOffset);
            valBounds.Height -= topOffset + 1;

            // Actually render our TableNos content now
            if (valBounds.Width > 0 && valBounds.Height > 0)
            {
                // First line, the product name
                TextRenderer.DrawText(graphics,
                                      article.Name,
                                      cellStyle.Font,
                                      valBounds,
                                      Selected ? cellStyle.SelectionForeColor : cellStyle.ForeColor,
                                      TextFormatFlags.WordEllipsis);

                // Move our writing rect to the location below, and move it slightly to the right,
                // so that the TableNos appears to be slightly indented
                valBounds.Offset(10, (int)cellStyle.Font.GetHeight(graphics));
                // Shrinking the width and height by the same amounts as the offset keeps the right
                // and bottom edges fixed on the content edges.
                valBounds.Width -= 10;
                valBounds.Height -= (int)cellStyle.Font.GetHeight(graphics);

                // Second, and onwards we render the TableNo's
                foreach (var tableNo in article.TableNos)
                {
                    // Only newline and carriage-return characters are trimmed, and only from the
                    // ends of each entry. Spaces stay.
                    char[] chars = { '\n', '\r' };
                    TextRenderer.DrawText(graphics,
                                          tableNo.Trim(chars),
                                          cellStyle.Font,
                                          valBounds,
                                          Selected ? cellStyle.SelectionForeColor : cellStyle.ForeColor,
                                          TextFormatFlags.WordEllipsis);

                    // Each entry advances by one font height and the rectangle shrinks with it, so
                    // entries past the cell bottom are not drawn.
                    valBounds.Offset(0, (int)cellStyle.Font.GetHeight(graphics));
                    valBounds.Height -= (int)cellStyle.Font.GetHeight(graphics);
                }
            }
        }

        /// <summary>
        /// Mirrors the Paint layout so that auto-sized rows are tall enough for the name plus every
        /// table entry.
        /// </summary>
        protected override Size GetPreferredSize(Graphics graphics, DataGridViewCellStyle cellStyle, int rowIndex, Size constraintSize)
        {
            var article = DataGridView!.Rows[rowIndex].DataBoundItem as ArticleOverviewModel;

            if (article is null || !article.ShowTableRef || article.TableNos.Count == 0)
            {
                return base.GetPreferredSize(graphics, cellStyle, rowIndex, constraintSize);
            }

            // Only the query for a height at a fixed width is handled here. Every other
            // combination of constraints uses the base size.
            if ((constraintSize.Width > 0) && (constraintSize.Height == 0))
            {
                // The actual grid position isn't used: a default style is adjusted as if the cell
                // were neither the first displayed column nor the first displayed row, which gives
                // the border widths to reserve.
                DataGridViewAdvancedBorderStyle dummyStyle = new DataGridViewAdvancedBorderStyle();
                var newStyle = AdjustCellBorderStyle(DataGridView.AdvancedCellBorderStyle,
                                                     dummyStyle,
                                                     singleVerticalBorderAdded: false,
                                                     singleHorizontalBorderAdded: false,
                                                     isFirstDisplayedColumn: false,
                                                     isFirstDisplayedRow: false);
                Rectangle borderWidthRect = BorderWidths(newStyle);

                // Left plus Width is the left plus right border width. For example, 1-pixel
                // borders with padding 2 on each side give 1+1+4 = 6.
                int horizBorder = borderWidthRect.Left + borderWidthRect.Width + cellStyle.Padding.Horizontal;
                int vertBorder = borderWidthRect.Top + borderWidthRect.Height + cellStyle.Padding.Vertical;

                TextFormatFlags flags = TextFormatFlags.WordEllipsis;

                // Math.Max keeps the measuring width at one pixel or more when borders and padding
                // are wider than the column.
                int preferedHeight = MeasureTextHeight(graphics, article.Name, cellStyle.Font, Math.Max(1, constraintSize.Width - horizBorder), flags); // Product Name

                foreach (var tableNo in article.TableNos)
                {
                    char[] chars = { '\n', '\r' };
                    // Heights are added one entry at a time, in the same order as Paint draws one
                    // entry per line.
                    preferedHeight += MeasureTextHeight(graphics, tableNo.Trim(chars), cellStyle.Font, Math.Max(1, constraintSize.Width - horizBorder), flags);
                }

                // With wrapping the offset is 1. Otherwise it is 1 plus the vertical borders and
                // padding plus 2, so a vertBorder of 6 gives 9.
                int topOffset = cellStyle.WrapMode == DataGridViewTriState.True ? 1 : 1 + vertBorder + 2;

                preferedHeight += topOffset;

                // Adds spare pixels: 12 above fifteen entries, otherwise 8. With wrapping, a
                // 15-pixel name and three 15-pixel entries give 15+45+1+8 = 69.
                preferedHeight += article.TableNos.Count > 15 ? 12 : 8;

                // The result never goes below the owning row's MinimumHeight.
                if (preferedHeight < OwningRow.MinimumHeight)
                {
                    preferedHeight = OwningRow.MinimumHeight;
                }

                // The width comes back as zero; only the height is computed.
                return new Size(0, preferedHeight);
            }

            return base.GetPreferredSize(graphics, cellStyle, rowIndex, constraintSize);
        }
    }
}
