/*
 * Builds an xlsx workbook in memory and reads it back as text. The constructor creates the
 * workbook with one named sheet, which every other method writes to or reads from. The set methods
 * fill cells and style whole rows, columns or ranges, and callers begin with setHeader to learn
 * the first free row. getRowsAsText turns the sheet into rows of display strings, and
 * GetAsStreamBytes serializes the whole workbook, so only styles set before that call are in the
 * bytes.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using ClosedXML.Excel;
using ExcelNumberFormat;

namespace SdlUtils
{
    /// <summary>
    /// A workbook of one sheet, written cell by cell with 1-based rows and columns.
    /// </summary>
    public class ClosedXML
    {
        private readonly XLWorkbook mWorkbook;
        private readonly IXLWorksheet mSheet;

        public ClosedXML(string pSheetName)
        {
            mWorkbook = new XLWorkbook();
            mSheet = mWorkbook.Worksheets.Add(pSheetName);
        }

        /// <summary>Writes the title in bold on row 1 and returns the row two below it.</summary>
        public int setHeader(string pHeader)
        {
            // Row 2 stays empty; the returned 3 is fixed and does not depend on the header text.
            mSheet.Cell(1, 1).Value = pHeader;
            mSheet.Cell(1, 1).Style.Font.Bold = true;
            mSheet.Cell(1, 1).Style.Font.FontSize = 14;
            return 3;
        }

        public void setCellValue(int pRow, int pCol, object pValue)
        {
            mSheet.Cell(pRow, pCol).Value = pValue;
        }

        /// <summary>
        /// Row and column styles cover every cell of that row or column, including cells written
        /// later.
        /// </summary>
        public void setRowFontBold(int pRow)
        {
            mSheet.Row(pRow).Style.Font.Bold = true;
        }

        public void setRowWrapText(int pRow)
        {
            mSheet.Row(pRow).Style.Alignment.WrapText = true;
        }

        public void setColWidth(int pCol, double pWidth)
        {
            mSheet.Column(pCol).Width = pWidth;
        }

        public void setColFontSize(int pCol, double pSize)
        {
            mSheet.Column(pCol).Style.Font.FontSize = pSize;
        }

        public void setColAlignment(int pCol, HorizontalAlignment pAlignment)
        {
            // Left and Right map to their own values; any other alignment, Center included,
            // becomes Center.
            mSheet.Column(pCol).Style.Alignment.Horizontal = pAlignment == HorizontalAlignment.Left ? XLAlignmentHorizontalValues.Left
                : pAlignment == HorizontalAlignment.Right ? XLAlignmentHorizontalValues.Right : XLAlignmentHorizontalValues.Center;
        }

        public void setColFormat(int pCol, string pFormat)
        {
            mSheet.Column(pCol).Style.NumberFormat.Format = pFormat;
        }

        public string getCurrencyFormat()
        {
            // Thousands separators and two decimals without a currency sign: 1234.5 shows as
            // 1,234.50 under a culture with comma grouping.
            return "#,##0.00";
        }

        public void setCellFormatText(int pRow, int pCol)
        {
            // "@" is Excel's text format, so the cell shows its content as written, without number
            // formatting.
            mSheet.Cell(pRow, pCol).Style.NumberFormat.Format = "@";
        }

        public void setCellColor(int pRow, int pCol, Color pColor)
        {
            mSheet.Cell(pRow, pCol).Style.Fill.BackgroundColor = XLColor.FromColor(pColor);
        }

        public void mergeAndCenter(int pFromRow, int pFromCol, int pToRow, int pToCol)
        {
            IXLRange range = mSheet.Range(pFromRow, pFromCol, pToRow, pToCol);
            range.Merge();
            range.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
        }

        public void setPageOrientation(bool pPortrait)
        {
            mSheet.PageSetup.PageOrientation = pPortrait ? XLPageOrientation.Portrait : XLPageOrientation.Landscape;
        }

        /// <summary>Groups the rows so they can be collapsed; a range that ends before it starts does nothing.</summary>
        public void group(int pFromRow, int pToRow)
        {
            mSheet.Rows(pFromRow, pToRow).Group();
        }

        /// <summary>The used rows from row 1, each cell as the sheet shows it.</summary>
        public List<List<string>> getRowsAsText()
        {
            List<List<string>> rows = new List<List<string>>();
            // An empty sheet has no used row or column, so both limits fall to 0 and the result is
            // an empty list; otherwise every row gets exactly lastCol entries, one per column up
            // to the widest used one.
            int lastRow = mSheet.LastRowUsed()?.RowNumber() ?? 0;
            int lastCol = mSheet.LastColumnUsed()?.ColumnNumber() ?? 0;
            for (int row = 1; row <= lastRow; row++)
            {
                List<string> cells = new List<string>();
                for (int col = 1; col <= lastCol; col++)
                {
                    // Formatted here: the ClosedXML build served beside this ExcelNumberFormat
                    // cannot call it, so its GetFormattedString gives the raw value.
                    IXLCell cell = mSheet.Cell(row, col);
                    string format = cell.Style.NumberFormat.Format;
                    // Only the format string is checked: with none, or for a text cell, the stored
                    // text is used; otherwise the value goes through ExcelNumberFormat in the
                    // current culture, so 1234.5 in a column set to getCurrencyFormat() becomes
                    // 1,234.50 under en-US.
                    cells.Add(format == "" || cell.DataType == XLDataType.Text ? cell.GetString() : new NumberFormat(format).Format(cell.Value, CultureInfo.CurrentCulture));
                }
                rows.Add(cells);
            }
            return rows;
        }

        public byte[] GetAsStreamBytes()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                mWorkbook.SaveAs(stream);
                // ToArray copies the saved bytes out before the stream is disposed.
                return stream.ToArray();
            }
        }
    }
}
