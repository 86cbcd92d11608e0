/*
 * Builds the data source for the model validation report. It works on one shared
 * PimsTableCollection, which it also passes to the helper reports it creates. The constructor adds
 * derived sections to that collection: blend composites, distributive recursion, recursed property
 * ranges, stream and utility disposition maps, non-default settings, an error summary and formula
 * blends. It then flags the print-tab, BLNXXX and submodel tables for the report, gives each a
 * group-order string, and sorts the collection by those orders. For each section name,
 * GetTableDataList pages the table's columns into report tables, using the HTML or the text layout
 * chosen by HtmlData or TextData. Dispose takes the derived sections back out and re-sorts the
 * collection by name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Belnelia.SupplyChain.PIMS.PimsModelData;
using Belnelia.SupplyChain.PIMS.PimsModelData.Util;
using Belnelia.SupplyChain.PIMS.PimsModelData.PimsTableSubclasses;
using PimsReporting;
using System.Reflection;
using System.Windows.Forms;

namespace Belnelia.SupplyChain.PIMS.PimsModelValidation
{
    /// <summary>
    /// Description: This is the internal data structure used by <see cref="ValidationTextReport"/> class.
    /// </summary>
    /// 
    public class ValidationModelTablesDataSrc : PimsTableReportDataSrc, IDisposable
    {
        /// <summary>
        /// The model whose tables will be used of the report output
        /// </summary>
        private PimsModel m_PimsModel = null;

        /// <summary>
        /// To track if the the Dispose() has been called always 
        ///   to prevent the Dispose Method is called duplicately
        /// </summary>
        private bool m_bDisposed = false;
        /// <summary>
        /// Column name of the optional free-text column; it is matched in upper case when existing
        /// columns are scanned.
        /// </summary>
        public const string m_ColNameTEXT = "TEXT";
        /// <summary>
        /// Placeholder kept in slot 0 of the per-page column list, because column 0 is always the
        /// row name.
        /// </summary>
        public const string m_ColNameNAME = "NAME";
        /// <summary>
        /// Decimal digits given to the report's number format, so "F" formatting shows four
        /// decimals, for example 2.5 becomes 2.5000.
        /// </summary>
        public const int m_NumberDecimalPrecision = 4;

        /// <summary>
        /// Output format switches read by GetTableDataList; when both are true the HTML layout is
        /// used, and when neither is true no section gets any data.
        /// </summary>
        private bool m_bHtmlData = false;
        private bool m_bTextData = false;
        /// <summary>
        /// Used to store the composite bln PimsTable object created when that is needed
        ///   that needs to be removed when the dispose was called.
        /// </summary>
        private List<PimsTable> m_BlnPimsCompositeTables = null;
        /// <summary>
        /// Formula blend tables added to the shared collection by AddFormulaBlend, kept so that
        /// RemoveFormulaBlend can take the same objects out again.
        /// </summary>
        private List<PimsTable> m_FormulaBlendTables = null;
        /// <summary>
        /// Used to store the PimsTable object of PimsRptTableDistRecursion that needs to be removed when the dispose was called.
        /// </summary>
        private PimsTable m_DistributiveRecursionTable = null;
        /// <summary>
        /// Each of these fields holds the one table object its Add method put in the shared
        /// collection, so that its Remove method removes exactly that object and then clears the
        /// field.
        /// </summary>
        private PimsTable m_RecursedPropertyRangesTable = null;
        private PimsTable m_StreamDispositionMapTable = null;
        private PimsTable m_UtilityDispositionMapTable = null;
        private PimsTable m_NonDefaultSettingsTable = null;
        private PimsTable m_ErrorSummaryTable = null;

        /// <summary>
        /// Shared table collection that receives the derived sections, supplies every table by
        /// section name, and is re-sorted on construction and on Dispose.
        /// </summary>
        private PimsTableCollection pTempTables;

        /// <summary>
        /// Constructor for ValidationModelTablesDataSrc class.
        /// </summary>
        /// <param name="model">The PimsModel object which will be used as data source.</param>
        /// <param name="solutionInfos">Solution requires collecting solution information packed in PimsSolutionInfo structure.</param>
        /// <param name="tempTables">The collection of PimsTables used for the validation report</param>
        public ValidationModelTablesDataSrc(PimsModel model, List<PimsSolutionInfo> solutionInfos, PimsTableCollection tempTables)
            : base(solutionInfos, 0, 0)
        {
            // The model must be set before the Add steps run, because most of them read tables or
            // settings from it.
            m_PimsModel = model;
            // All additions and flags below change this collection in place, so other users of the
            // same collection see the added sections until Dispose.
            pTempTables = tempTables;
            // A failure in any step is thrown to the caller, and the steps after it are not run.
            try
            {
                // Derived sections are added first, so that AddPrintTabs can find them by name if
                // PRNTABS lists them. BLNXXX and the submodels come last, so their group orders
                // replace any order the print-tab step gave the same tables.
                AddNonTableReportSection();
                AddPrintTabs();
                AddBlnXXX();
                AddSubmodelTables();
            }
            finally
            {
                // Runs even when a step throws, so the collection is always left sorted by the
                // group orders assigned so far.
                pTempTables.SortByReportGroupOrder();
            }
        }

        /// <summary>
        /// This source asks no queries; every section is built from the table collection.
        /// </summary>
        protected override string GetQueryString(string queryName)
        {
            return "";
        }

        /// <summary>
        /// No external data-source references are exposed.
        /// </summary>
        public override int DataSourceRefCount
        {
            get { return 0; }
        }

        /// <summary>
        /// Get the ReferType of the specified ReferIndex.
        /// </summary>
        /// <param name="index">The index of the ReferType</param>
        /// <returns>The Type of the ReferType</returns>
        public override System.Type GetDataSourceRefType(int index)
        {
            // With no references, there is no type to return for any index.
            return null;
        }

        /// <summary>
        /// Returns null if the section is absent, not flagged IsToValidationReport, has no rows, or
        /// if neither output flag is set. Otherwise it delegates to the HTML or text builder.
        /// </summary>
        public override TableDataList GetTableDataList(IPimsTableReport pimsReport, string sectionName)
        {
            // A table that is in the collection but not flagged for the validation report is left
            // out on purpose, even when it has rows.
            if (pTempTables.Contains(sectionName) && !pTempTables[sectionName].IsToValidationReport)
            {
                return null;
            }
            // Empty tables produce no section, so no heading or anchor is printed for them.
            if (pTempTables.Contains(sectionName) && pTempTables[sectionName].Rows.ToList().Count > 0)
            {
                if (m_bHtmlData)
                    return GetPimsModelTable_Html(pimsReport, sectionName);
                else if (m_bTextData)
                    return GetPimsModelTable_Text(pimsReport, sectionName);
            }
            return null;
        }

        /// <summary>
        /// Splits one table into pages of at most pageColumnsNum columns. Every page starts with
        /// the row name and the first column after it, followed by the next columns that have not
        /// yet been shown. Each page becomes its own TableData with the table's title, and rows are
        /// written in full on every page.
        /// </summary>
        protected TableDataList GetPimsModelTable_Html(IPimsTableReport pimsReport, string sectionName)
        {
            TableDataList tableDataList = new TableDataList();
            TableData tableData;
            TableRow row;
            TableCell cell;
            TocItem anchor = null;

            int totalColumnsNum, pageColumnsNum, rowColumnsNum, rowColumnsNumNoText, rowTextColumnsNum ;
            PimsTable pimsTable;
            PimsTableColumn pimsTableColumn;
            System.Globalization.NumberFormatInfo numberFormat = null;
            ArrayList rowColumns = new ArrayList();

            // Guard repeated here because the method is protected and can be called without going
            // through GetTableDataList.
            if (!pTempTables.Contains(sectionName)) return null;
            pimsTable = pTempTables[sectionName];

            // Only reports that implement IHasNumberFormat supply a number format; the format
            // object is then given four decimals for the cells below.
            if (typeof(IHasNumberFormat).IsInstanceOfType(pimsReport))
                numberFormat = ((IHasNumberFormat)pimsReport).NumberFormat;
            numberFormat.NumberDecimalDigits = m_NumberDecimalPrecision;
            // Tells whether TEXT is a real column in the table or a separate text value held on
            // each row.
            pimsTableColumn = pimsTable.Columns[m_ColNameTEXT];
               

            // TEXT not among the columns but the table has text: one slot for the name and one for
            // the text sit before the columns, so the total is count + 2 and column i maps to
            // ColumnList[i - 2]. Otherwise the total is count + 1 with an offset of 1.
            if (pimsTableColumn == null)
            {
                if (pimsTable.HasTextColumn)
                {
                    totalColumnsNum = pimsTable.Columns.ColumnList.Count + 2;
                    rowTextColumnsNum = 2;
                }
                else
                {
                    totalColumnsNum = pimsTable.Columns.ColumnList.Count + 1;
                    rowTextColumnsNum = 1;
                }
            }
            else
            {
                // TEXT is a real column here, so it counts in the total but is skipped in the loop
                // below.
                totalColumnsNum = pimsTable.Columns.ColumnList.Count + 1;
                rowTextColumnsNum = 1;
            }


            
            string[] header;
            string rowNameWidth ;
            string columnWidth ;

            string otherColumnWidth = (pimsTable.IsVertical) ? "10%": "10%";
            // With ExtendedTags, a page is always 8 columns wide and the first two columns are
            // wider (15% and 25%). Otherwise the table's own ColumnPerPage sets the width, with
            // 10% and 20%.
            if (m_PimsModel.Settings.ExtendedTags == true )
            {
                pageColumnsNum = 8;
                rowNameWidth = "15%";
                columnWidth = "25%";
            }
            else
            {
                pageColumnsNum = pimsTable.ColumnPerPage;
                rowNameWidth = "10%";
                columnWidth = "20%";
            }

            // Header, alignment and width arrays are sized to one page and reused for every page.
            header = new string[pageColumnsNum];
            string[] columnWidths;
            CellAlignment[] cellAlignment = new CellAlignment[pageColumnsNum];

            columnWidths = new string[pageColumnsNum];
            columnWidths[0] = rowNameWidth;
            columnWidths[1] = columnWidth;
            // The first two widths are set above; every later slot uses the shared width.
            for (int i = 2; i < pageColumnsNum; i++)
            {
                columnWidths[i] = otherColumnWidth;
            }

            // A non-empty group title becomes a table-of-contents anchor, which is attached only
            // to the first page below.
            string title = Helper.GetValidationreportTitle(pimsTable.ValidationReportGroupOrder);
            if (title != String.Empty)
            {
                anchor = new TocItem();
                anchor.AnchorName = title;
                anchor.TextName = title;
            }


            // Nine fixed-position column specs passed to CreateTableData for each page of the HTML
            // layout.
            FixPositionColumnSpec[] fixPositionColumnSpec = new FixPositionColumnSpec[9];
            fixPositionColumnSpec[0] = new FixPositionColumnSpec(1, 3);
            fixPositionColumnSpec[1] = new FixPositionColumnSpec(3, 6);
            fixPositionColumnSpec[2] = new FixPositionColumnSpec(10, 9);
            fixPositionColumnSpec[3] = new FixPositionColumnSpec(20, 2);
            fixPositionColumnSpec[4] = new FixPositionColumnSpec(23, 11);
            fixPositionColumnSpec[5] = new FixPositionColumnSpec(35, 11);
            fixPositionColumnSpec[6] = new FixPositionColumnSpec(47, 11);
            fixPositionColumnSpec[7] = new FixPositionColumnSpec(59, 11);
            fixPositionColumnSpec[8] = new FixPositionColumnSpec(71, 11);

            rowColumnsNum = 0;
            rowColumnsNumNoText = 0;

            if (rowColumns.Count > 0)
                rowColumns.Clear();

            // i walks the logical columns: slot 0 is the row name, the text slot (if any) is at
            // TextColPosition, and the rest map into ColumnList.
            for (int i = 0; i < totalColumnsNum; i++)
            {
                if (i == 0)
                {
                    // The row-name column is always header slot 0, and rowColumns gets a
                    // placeholder so that list indexes match header indexes.
                    header[0] = pimsTable.TableRowNameHeader;
                    cellAlignment[0] = CellAlignment.Left;
                    rowColumns.Add(m_ColNameNAME);
                }
                else if (i == pimsTable.TextColPosition && pimsTable.HasTextColumn)
                {
                    // The text column uses its fixed position, not rowColumnsNum; rowColumns gets
                    // a placeholder so that later indexes stay aligned.
                    header[pimsTable.TextColPosition] = m_ColNameTEXT;
                    cellAlignment[pimsTable.TextColPosition] = CellAlignment.Left;
                    rowColumns.Add(m_ColNameTEXT);
                }
                else
                {
                    // Subtracts the one or two leading slots, for example with a separate text
                    // slot, i = 3 reads ColumnList[1].
                    pimsTableColumn = (PimsTableColumn)pimsTable.Columns.ColumnList[i - rowTextColumnsNum];
                    // A real column named TEXT, in any letter case, is skipped; continue bypasses
                    // the counters and the page check, so the column takes no slot.
                    if (pimsTableColumn.Name.ToUpper().Equals(m_ColNameTEXT))
                    {
                        continue;
                    }

                    // Ordinary columns fill the next free header slot; numeric (primitive) types
                    // are right-aligned and all other types left-aligned.
                    header[rowColumnsNum] = pimsTableColumn.Name;
                    if (pimsTableColumn.ColumnDataType.IsPrimitive)
                        cellAlignment[rowColumnsNum] = CellAlignment.Right;
                    else
                        cellAlignment[rowColumnsNum] = CellAlignment.Left;

                    rowColumns.Add(pimsTableColumn);
                }

                rowColumnsNum++;
                rowColumnsNumNoText++;

                // Important -  everything must contains the primary key
                // The last page is found by the loop index: a skipped TEXT column is not counted
                // in rowColumnsNumNoText.
                if (rowColumnsNum >= pageColumnsNum || i == totalColumnsNum - 1)
                {
                    // A page is written when it is full or the last logical column is reached.
                    // Example: with a page width of 5 and six data columns without text (total 7),
                    // page 1 holds the name and columns 0 to 3, and page 2 holds the name, column
                    // 0, column 4 and column 5.
                    tableData = pimsReport.CreateTableData(fixPositionColumnSpec);
                    tableData.Title = pimsTable.TableName;
                    tableDataList.AddExistedTable(tableData);

                    // rowColumnsNumNoText is never reset, so it stays within the page width only
                    // up to the first page. Only that page gets the anchor, with the current page
                    // number when the report tracks pages.
                    if ((rowColumnsNumNoText <= pageColumnsNum))
                    {
                        if (anchor != null && typeof(IPagingReport).IsInstanceOfType(pimsReport))
                        {
                            anchor.PageNumber = ((IPagingReport)pimsReport).GetCurrentPage();
                        }
                        
                        tableData.Anchor = anchor;
                    }

                    // The header row is marked as a head row before the data rows are added.
                    row = tableData.AddRow();
                    row.AsHead = true;

                    if (pimsTable.IsVertical)
                    {
                        // Vertical tables pass their vertical column position to the header. Any
                        // fixed header lengths are then applied to the header cells by cell index.
                        row.AddHeads(header, cellAlignment, columnWidths, pimsTable.IsVertical, pimsTable.VerticalColPosition.Value);

                        if (pimsTable.HasFixedColumnHeaderLength)
                        {
                            Dictionary<int, int> colLen = pimsTable.FixedColumnHeaderLength;
                            foreach (int cellIndex in colLen.Keys)
                            {
                                int length = colLen[cellIndex];
                                TableCell rowCell = row.GetCell(cellIndex);
                                rowCell.IsFixedCellLen = true;
                                rowCell.FixedCellLen = length;
                            }
                        }
                    }
                    else
                        row.AddHeads(header, cellAlignment, columnWidths);
                    // Every table row is repeated on every page, with only the current page's
                    // columns.
                    foreach (PimsTableRow pimsTableRow in pimsTable.Rows)
                    {
                        row = tableData.AddRow();
                        for (int colIndex = 0; colIndex < rowColumnsNum; colIndex++)
                        {
                            cell = row.AddCell();
                            // Cell 0 is always the row name, whatever the column list holds.
                            if (colIndex == 0)
                            {
                                cell.Text = pimsTableRow.Name;
                                cell.Align = CellAlignment.Left;
                            }
                            else if (colIndex == pimsTable.TextColPosition && pimsTable.HasTextColumn)
                            {
                                // The text slot reads the row's Text property, not a column value.
                                cell.Text = pimsTableRow.Text;
                                cell.Align = CellAlignment.Left;
                            }
                            else
                            {
                                // rowColumns was filled in the same order as the header, so
                                // colIndex picks the column shown in this cell.
                                PimsTableColumn column = (PimsTableColumn)rowColumns[colIndex];
                                if (column.ColumnDataType.IsPrimitive)
                                {
                                    // A value equal to 1e+30 is shown as an empty cell; any other
                                    // value is formatted with the four-decimal format.
                                    if (pimsTableRow[column] == 1e+30)
                                    {
                                        cell.Text = "";
                                    }
                                    else
                                    {
                                        cell.Text = pimsTableRow[column].ToString("F", numberFormat);
                                    }
                                    cell.Align = CellAlignment.Right;
                                }
                                else if (column.ColumnDataType == typeof(string))
                                {
                                    // String columns are read by column name from the underlying
                                    // XTableRow; a non-string value gives null text.
                                    cell.Text = pimsTableRow.XTableRow[column.Name] as string;
                                    cell.Align = CellAlignment.Left;
                                    // A table-wide alignment wins; otherwise a per-position
                                    // alignment is used only when its key equals this cell's
                                    // column index; otherwise the cell stays left-aligned.
                                    if (pimsTable.DataCellAlignment.HasValue)
                                    {
                                        cell.Align = (CellAlignment)pimsTable.DataCellAlignment;
                                    }
                                    else if (pimsTable.DataCellPosAlignment != null)
                                    {
                                        foreach (KeyValuePair<int, CellAlignment> posAlignment in pimsTable.DataCellPosAlignment)
                                        {
                                            int pos = posAlignment.Key;
                                            if (pos == colIndex)
                                            {
                                                cell.Align = posAlignment.Value;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Other non-string types are compared with the same 1e+30
                                    // value and, when it does not match, shown with ToString.
                                    if (pimsTableRow[column] != 1e+30)
                                    {
                                        cell.Text = pimsTableRow[column].ToString();
                                    }
                                    else
                                    {
                                        cell.Text = "";
                                    }
                                    cell.Align = CellAlignment.Left;
                                }
                            }
                        }
                        // When the whole table is narrower than a page, one spanning cell fills
                        // the rest. Example: a width of 8 with 5 columns gives a span of 3.
                        if (totalColumnsNum < pageColumnsNum)
                        {
                            cell = row.AddCell();
                            cell.Span = pageColumnsNum - totalColumnsNum;
                        }

                    }
                    // Keeps the first two entries (the name and the first column or the text slot)
                    // for the next page and drops the rest, so each new page restarts at slot 2.
                    rowColumns.RemoveRange(2, rowColumnsNum-2);                    
                    rowColumnsNum = 2;

                    // Clears headers from slot 2 onward so that a shorter last page shows no names
                    // left over from the previous page.
                    for (int j = 2; j < header.Length; j++)
                    {
                        header[j] = "";
                    }
                }
            }

            if (tableDataList != null && tableDataList.Count > 0)
            {
                // The table gets to scan the finished pages, which it only does when at least one
                // page was built.
                pimsTable.InfeasibleReportScan(tableDataList);
            }

            // The table gets the final say on the HTML page list and returns the list that is
            // used.
            tableDataList = pimsTable.AdjustHtmlDataList(tableDataList);

            return tableDataList;
        }

        /// <summary>
        /// Returns a TableDataList which is ready to be used by the text report. 
        /// </summary>
        /// <param name="pimsReport">The report the table data is created for.</param>
        /// <param name="sectionName">The name of the PimsTable in the table collection.</param>
        /// <returns></returns>
        protected TableDataList GetPimsModelTable_Text(IPimsTableReport pimsReport, string sectionName)
        {
            TableDataList tableDataList = new TableDataList();
            TableData tableData;
            TableRow row;
            TableCell cell;
            TocItem anchor = null;

            int totalColumnsNum, pageColumnsNum, rowColumnsNum, rowColumnsNumNoText, rowTextColumnsNum ;
            PimsTable pimsTable;
            PimsTableColumn pimsTableColumn;
            System.Globalization.NumberFormatInfo numberFormat = null;
            ArrayList rowColumns = new ArrayList();

            // Same guard as the HTML builder, for direct calls.
            if (!pTempTables.Contains(sectionName)) return null;
            pimsTable = pTempTables[sectionName];

            if (typeof(IHasNumberFormat).IsInstanceOfType(pimsReport))
                numberFormat = ((IHasNumberFormat)pimsReport).NumberFormat;
            // Same four-decimal setting as the HTML builder, applied to the report's format
            // object.
            numberFormat.NumberDecimalDigits = m_NumberDecimalPrecision;
            pimsTableColumn = pimsTable.Columns[m_ColNameTEXT];

            // Same slot counting as the HTML builder: count + 2 with an offset of 2 for a separate
            // text slot, otherwise count + 1 with an offset of 1.
            if (pimsTableColumn == null)
            {
                if (pimsTable.HasTextColumn)
                {
                    totalColumnsNum = pimsTable.Columns.ColumnList.Count + 2;
                    rowTextColumnsNum = 2;
                }
                else
                {
                    totalColumnsNum = pimsTable.Columns.ColumnList.Count + 1;
                    rowTextColumnsNum = 1;
                }
            }
            else
            {
                totalColumnsNum = pimsTable.Columns.ColumnList.Count + 1;
                rowTextColumnsNum = 1;
            }



            string[] header;
            string rowNameWidth;
            string columnWidth;

            string otherColumnWidth = (pimsTable.IsVertical) ? "10%" : "10%";
            // Same page-width choice as the HTML builder: 8 columns with ExtendedTags, otherwise
            // the table's ColumnPerPage.
            if (m_PimsModel.Settings.ExtendedTags == true)
            {
                pageColumnsNum = 8;
                rowNameWidth = "15%";
                columnWidth = "25%";
            }
            else
            {
                pageColumnsNum = pimsTable.ColumnPerPage;
                rowNameWidth = "10%";
                columnWidth = "20%";
            }

            header = new string[pageColumnsNum];
            string[] columnWidths;
            CellAlignment[] cellAlignment = new CellAlignment[pageColumnsNum];

            columnWidths = new string[pageColumnsNum];
            columnWidths[0] = rowNameWidth;
            columnWidths[1] = columnWidth;
            for (int i = 2; i < pageColumnsNum; i++)
            {
                columnWidths[i] = otherColumnWidth;
            }

            // A non-empty group title gives an anchor, which only the first page receives.
            string title = Helper.GetValidationreportTitle(pimsTable.ValidationReportGroupOrder);
            if (title != String.Empty)
            {
                anchor = new TocItem();
                anchor.AnchorName = title;
                anchor.TextName = title;
            }


            // Text positions are computed for the actual page width. The name starts at 1 (width
            // 8), column 1 at 12 (width 26), and later columns every 12 characters from 40 with
            // width 11. Example: slots 2 and 3 start at 40 and 52.
            FixPositionColumnSpec[] fixPositionColumnSpec = new FixPositionColumnSpec[header.Length];
            fixPositionColumnSpec[0] = new FixPositionColumnSpec(1, 8);
            fixPositionColumnSpec[1] = new FixPositionColumnSpec(12, 26);
            int columnStartPos = 40;
            for (int i = 0; i < header.Length - 2; i++)
            {
                fixPositionColumnSpec[2 + i] = new FixPositionColumnSpec(columnStartPos + (i * 12), 11);
            }

            rowColumnsNum = 0;
            rowColumnsNumNoText = 0;

            if (rowColumns.Count > 0)
                rowColumns.Clear();

            // The column walk, the TEXT skip and the page flush below match the HTML builder step
            // for step.
            for (int i = 0; i < totalColumnsNum; i++)
            {
                if (i == 0)
                {
                    header[0] = pimsTable.TableRowNameHeader;
                    cellAlignment[0] = CellAlignment.Left;
                    rowColumns.Add(m_ColNameNAME);
                }
                else if (i == pimsTable.TextColPosition && pimsTable.HasTextColumn)
                {
                    header[pimsTable.TextColPosition] = m_ColNameTEXT;
                    cellAlignment[pimsTable.TextColPosition] = CellAlignment.Left;
                    rowColumns.Add(m_ColNameTEXT);
                }
                else
                {
                    // Maps logical slot i to ColumnList by subtracting the one or two leading
                    // slots.
                    pimsTableColumn = (PimsTableColumn)pimsTable.Columns.ColumnList[i - rowTextColumnsNum];
                    if (pimsTableColumn.Name.ToUpper().Equals(m_ColNameTEXT))
                    {
                        continue;
                    }

                    header[rowColumnsNum] = pimsTableColumn.Name;
                    if (pimsTableColumn.ColumnDataType.IsPrimitive)
                        cellAlignment[rowColumnsNum] = CellAlignment.Right;
                    else
                        cellAlignment[rowColumnsNum] = CellAlignment.Left;

                    rowColumns.Add(pimsTableColumn);
                }

                rowColumnsNum++;
                rowColumnsNumNoText++;

                // Important -  everything must contains the primary key
                // The last page is found by the loop index: a skipped TEXT column is not counted
                // in rowColumnsNumNoText.
                if (rowColumnsNum >= pageColumnsNum || i == totalColumnsNum - 1)
                {
                    // Each full page, and the final partial page, becomes a separate TableData
                    // with the table's title.
                    tableData = pimsReport.CreateTableData(fixPositionColumnSpec);
                    tableData.Title = pimsTable.TableName;
                    tableDataList.AddExistedTable(tableData);

                    // Only the first page satisfies this, because the counter is cumulative and
                    // not reset per page.
                    if ((rowColumnsNumNoText <= pageColumnsNum))
                    {
                        if (anchor != null && typeof(IPagingReport).IsInstanceOfType(pimsReport))
                        {
                            anchor.PageNumber = ((IPagingReport)pimsReport).GetCurrentPage();
                        }

                        tableData.Anchor = anchor;
                    }

                    row = tableData.AddRow();
                    row.AsHead = true;

                    if (pimsTable.IsVertical)
                    {
                        // Vertical header, with any fixed header lengths then applied to the
                        // header cells by index.
                        row.AddHeads(header, cellAlignment, columnWidths, pimsTable.IsVertical, pimsTable.VerticalColPosition.Value);

                        if (pimsTable.HasFixedColumnHeaderLength)
                        {
                            Dictionary<int, int> colLen = pimsTable.FixedColumnHeaderLength;
                            foreach (int cellIndex in colLen.Keys)
                            {
                                int length = colLen[cellIndex];
                                TableCell rowCell = row.GetCell(cellIndex);
                                rowCell.IsFixedCellLen = true;
                                rowCell.FixedCellLen = length;
                            }
                        }
                    }
                    else
                        row.AddHeads(header, cellAlignment, columnWidths);
                    // All rows are repeated on each page, limited to that page's columns.
                    foreach (PimsTableRow pimsTableRow in pimsTable.Rows)
                    {
                        row = tableData.AddRow();
                        for (int colIndex = 0; colIndex < rowColumnsNum; colIndex++)
                        {
                            cell = row.AddCell();
                            if (colIndex == 0)
                            {
                                cell.Text = pimsTableRow.Name;
                                cell.Align = CellAlignment.Left;
                            }
                            else if (colIndex == pimsTable.TextColPosition && pimsTable.HasTextColumn)
                            {
                                cell.Text = pimsTableRow.Text;
                                cell.Align = CellAlignment.Left;
                            }
                            else
                            {
                                // The index into rowColumns matches the header slot of this cell.
                                PimsTableColumn column = (PimsTableColumn)rowColumns[colIndex];
                                if (column.ColumnDataType.IsPrimitive)
                                {
                                    // A value equal to 1e+30 prints blank; any other value prints
                                    // with four decimals.
                                    if (pimsTableRow[column] == 1e+30)
                                    {
                                        cell.Text = "";
                                    }
                                    else
                                    {
                                        cell.Text = pimsTableRow[column].ToString("F", numberFormat);
                                    }
                                    cell.Align = CellAlignment.Right;
                                }
                                else if (column.ColumnDataType == typeof(string))
                                {
                                    cell.Text = pimsTableRow.XTableRow[column.Name] as string;
                                    cell.Align = CellAlignment.Left;
                                    // The table-wide alignment overrides per-position alignments,
                                    // which apply only to the matching column index.
                                    if (pimsTable.DataCellAlignment.HasValue)
                                    {
                                        cell.Align = (CellAlignment)pimsTable.DataCellAlignment;
                                    }
                                    else if (pimsTable.DataCellPosAlignment != null)
                                    {
                                        foreach (KeyValuePair<int, CellAlignment> posAlignment in pimsTable.DataCellPosAlignment)
                                        {
                                            int pos = posAlignment.Key;
                                            if (pos == colIndex)
                                            {
                                                cell.Align = posAlignment.Value;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    if (pimsTableRow[column] != 1e+30)
                                    {
                                        cell.Text = pimsTableRow[column].ToString();
                                    }
                                    else
                                    {
                                        cell.Text = "";
                                    }
                                    cell.Align = CellAlignment.Left;
                                }
                            }
                        }
                        // Pads rows of tables narrower than a page with one spanning cell.
                        if (totalColumnsNum < pageColumnsNum)
                        {
                            cell = row.AddCell();
                            cell.Span = pageColumnsNum - totalColumnsNum;
                        }

                    }
                    // Only the name and first-column entries carry over to the next page.
                    rowColumns.RemoveRange(2, rowColumnsNum - 2);                    
                    rowColumnsNum = 2;

                    for (int j = 2; j < header.Length; j++)
                    {
                        header[j] = "";
                    }
                }
            }

            if (tableDataList != null && tableDataList.Count > 0)
            {
                pimsTable.InfeasibleReportScan(tableDataList);
            }

            // Vertical tables are reshaped for text output before the general text adjustment.
            if (pimsTable.IsVertical)
            {
                tableDataList = pimsTable.MakeVerticalTextText(tableDataList);
            }

            // The table's final adjustment of the text pages decides the list that is returned.
            tableDataList = pimsTable.AdjustTextDataList(tableDataList);

            return tableDataList;
        }

        /// <summary>
        /// More non-table-section are added to ValidationModelTablesDataSrc before the reporting starts. They are: NONDEFAULT_SETTINGS, BLNMIX, and others.
        /// </summary>
        private void AddNonTableReportSection()
        {
            // The model's period context is switched while the derived sections are built and is
            // restored afterwards, even when a step throws.
            PimsPeriod saveContext = null;
            saveContext = m_PimsModel.PeriodContext;

            try
            {
                // The first period tag is used only when a context was set; a null context stays
                // null.
                if (saveContext != null)
                    m_PimsModel.PeriodContext = m_PimsModel.Tags.PeriodTagList[0];

                // Each Add step puts its table into the shared collection and records it, so that
                // RemoveNonTableReportSection can take it out again.
                AddBlnComposite();
                AddDistributiveRecursion();
                AddRecursedPropertyRanges();
                AddStreamDispositionMap();
                AddUtilityDispositionMap();
                AddNonDefaultSetting();
                AddErrorSummary();
                AddFormulaBlend();
            }
            finally
            {
                if (saveContext != null)
                    m_PimsModel.PeriodContext = saveContext;
            }
        }

        /// <summary>
        /// Undoes the constructor's additions, then sorts the collection by table name again in
        /// place of the group-order sort.
        /// </summary>
        private void RemoveNonTableReportSection()
        {
            RemoveBlnComposite();
            RemoveDistributiveRecursion();
            RemoveRecursedPropertyRanges();
            RemoveStreamDispositionMap();
            RemoveUtilityDispositionMap();
            RemoveNonDefaultSetting();
            RemoveErrorSummary();
            RemovePrintTabs();
            RemoveFormulaBlend();
            pTempTables.SortByTableName();
        }

        /// <summary>
        /// Combines tables: BLNMIX, BLNXXX and BLNSPEC into composite PimsTable objects.
        /// </summary>
        private void AddBlnComposite()
        {
            // The composite is built only when BLNMIX, BLNXXX and BLNSPEC are all found in the
            // collection.
            PimsTable blnMixTable = null;
            PimsTable bln_xxxTable = null;
            PimsTable blnSpecTable = null;
            blnMixTable = pTempTables["BLNMIX"];
            bln_xxxTable = pTempTables["BLNXXX"];
            blnSpecTable = pTempTables["BLNSPEC"];
            if (blnMixTable != null && bln_xxxTable != null && blnSpecTable != null)
            {
                List<PimsTable> tableList = new List<PimsTable>();
                tableList.AddRange(new PimsTable[] { blnMixTable, bln_xxxTable, blnSpecTable });
                PimsRptTableBlnComposite bln = new PimsRptTableBlnComposite(tableList);
                // The composite tables are kept so Dispose can remove them; a null list means
                // nothing is added.
                m_BlnPimsCompositeTables = bln.PimsBlnCompositeTables;
                if (m_BlnPimsCompositeTables != null)
                {
                    foreach (PimsTable pimsTable in m_BlnPimsCompositeTables)
                    {
                        pTempTables.Add(pimsTable);
                    }
                }
            }
        }

        private void RemoveBlnComposite()
        {
            // Clearing the list after removal makes a second call remove nothing.
            if (m_BlnPimsCompositeTables != null)
            {
                foreach (PimsTable pimsTable in m_BlnPimsCompositeTables)
                {
                    pTempTables.Remove(pimsTable);
                }
                m_BlnPimsCompositeTables.Clear();
            }
        }

        private void AddDistributiveRecursion()
        {
            // Distributive recursion is derived from POOLPROP and is skipped when that table is
            // not found.
            PimsTable poolPropTable = pTempTables["POOLPROP"];
            if (poolPropTable != null)
            {
                PimsRptTableDistRecursion recursionTable = new PimsRptTableDistRecursion(poolPropTable);
                if (recursionTable != null)
                {
                    pTempTables.Add(recursionTable);
                    m_DistributiveRecursionTable = recursionTable;
                }
            }
        }

        private void RemoveDistributiveRecursion()
        {
            if (m_DistributiveRecursionTable != null)
            {
                pTempTables.Remove(m_DistributiveRecursionTable);
                m_DistributiveRecursionTable = null;
            }
        }

        private void AddRecursedPropertyRanges()
        {
            if (m_PimsModel != null)
            {
                // Recursed property ranges are built from the whole model.
                PimsRptTableRecursedPropRange rangesTable = new PimsRptTableRecursedPropRange(m_PimsModel);
                if (rangesTable != null)
                {
                    pTempTables.Add(rangesTable);
                    m_RecursedPropertyRangesTable = rangesTable;
                }
            }
        }

        private void RemoveRecursedPropertyRanges()
        {
            if (m_RecursedPropertyRangesTable != null)
            {
                pTempTables.Remove(m_RecursedPropertyRangesTable);
                m_RecursedPropertyRangesTable = null;
            }
        }

        private void AddStreamDispositionMap()
        {
            // A throwaway text report with an empty solution info and the same collection is used
            // for the map's layout, set to 52 lines per printer page.
            ValidationTextReport subReport = new ValidationTextReport(m_PimsModel, (new PimsReporting.PimsSolutionInfo()), pTempTables);
            subReport.LinesPerPrinterPage = 52;
            PimsRptTableStreamDisp streamDispositionMapTable = new PimsRptTableStreamDisp(m_PimsModel, subReport);
            if (streamDispositionMapTable != null)
            {
                pTempTables.Add(streamDispositionMapTable);
                m_StreamDispositionMapTable = streamDispositionMapTable;
            }
        }

        private void RemoveStreamDispositionMap()
        {
            if (m_StreamDispositionMapTable != null)
            {
                pTempTables.Remove(m_StreamDispositionMapTable);
                m_StreamDispositionMapTable = null;
            }
        }

        private void AddUtilityDispositionMap()
        {
            // Same helper-report setup as the stream map, here for the utility disposition map.
            ValidationTextReport subReport = new ValidationTextReport(m_PimsModel, (new PimsReporting.PimsSolutionInfo()), pTempTables);
            subReport.LinesPerPrinterPage = 52;
            PimsRptTableUtilityDisp utilityDispositionMapTable = new PimsRptTableUtilityDisp(m_PimsModel, subReport);
            if (utilityDispositionMapTable != null)
            {
                pTempTables.Add(utilityDispositionMapTable);
                m_UtilityDispositionMapTable = utilityDispositionMapTable;
            }
        }

        private void RemoveUtilityDispositionMap()
        {
            if (m_UtilityDispositionMapTable != null)
            {
                pTempTables.Remove(m_UtilityDispositionMapTable);
                m_UtilityDispositionMapTable = null;
            }
        }

        private void AddNonDefaultSetting()
        {
            // Built from the model's non-default settings.
            PimsRptTableNonDefaultSettings nonDefaultSettingsTable = new PimsRptTableNonDefaultSettings(m_PimsModel.NonDefaultSetting);
            if (nonDefaultSettingsTable != null)
            {
                pTempTables.Add(nonDefaultSettingsTable);
                m_NonDefaultSettingsTable = nonDefaultSettingsTable;
            }
        }

        private void RemoveNonDefaultSetting()
        {
            if (m_NonDefaultSettingsTable != null)
            {
                pTempTables.Remove(m_NonDefaultSettingsTable);
                m_NonDefaultSettingsTable = null;
            }
        }

        private void AddErrorSummary()
        {
            // Takes no input; it is added as a section like the others.
            PimsRptTableErrorSummary errorSummaryTable = new PimsRptTableErrorSummary();
            if (errorSummaryTable != null)
            {
                pTempTables.Add(errorSummaryTable);
                m_ErrorSummaryTable = errorSummaryTable;
            }
        }

        private void RemoveErrorSummary()
        {
            if (m_ErrorSummaryTable != null)
            {
                pTempTables.Remove(m_ErrorSummaryTable);
                m_ErrorSummaryTable = null;
            }
        }

        private void AddPrintTabs()
        {
            // PRNTABS lists, in its first column, the tables to print; each listed table found in
            // the collection is flagged for the report and given a group order.
            PimsTable printTab = m_PimsModel.PRNTABS;
           
            DataTable  dataTable = printTab.DataView.Table;
            // The first non-empty listed table gets 99300, and every other listed table gets
            // 99301, 99302 and so on in PRNTABS order. Example: empty A, then non-empty B, then
            // non-empty C give A 99301, B 99300, C 99302.
            int currentOrder=99300;
            int rptOrder = currentOrder + 1;
            foreach (DataRow row in dataTable.Rows)
            {
                try
                {
                    string rowName = row[dataTable.Columns[0]].ToString();
                    if (pTempTables.Contains(rowName))
                    {
                        PimsTable table = pTempTables[rowName];
                        table.IsToValidationReport = true;
                        if (table.Rows.RowList.Count > 0)
                        {
                            if (currentOrder == 99300)
                            {
                                table.ValidationReportGroupOrder = currentOrder.ToString();
                                currentOrder++;
                            }
                            else
                            {
                                table.ValidationReportGroupOrder = rptOrder.ToString();
                                rptOrder++;
                            }
                        }
                        else
                        {
                            table.ValidationReportGroupOrder = rptOrder.ToString();
                            rptOrder++;
                        }
                    }
                }
                catch (NullReferenceException)
                {

                }
            }
        }

        private void RemovePrintTabs()
        {
        }

        private void AddBlnXXX()
        {
            // BLNXXX always gets group order 93000 and the report flag. Because this runs after
            // AddPrintTabs, it replaces any print-tab order.
            if (pTempTables.Contains("BLNXXX"))
            {
                PimsTable table = pTempTables["BLNXXX"];
                table.ValidationReportGroupOrder = "93000";
                table.IsToValidationReport = true;
            }
        }

        private void AddSubmodelTables()
        {
            // Each submodel table is flagged and numbered from 99200 in collection order,
            // replacing any print-tab order on the same table.
            if (m_PimsModel.Submodels != null)
            {
                int rptOrder = 99200;
                foreach (PimsModelData.PimsTable table in m_PimsModel.Submodels)
                {
                    table.IsToValidationReport = true;
                    table.ValidationReportGroupOrder = rptOrder.ToString();
                    rptOrder++;
                }
            }
        }

        private void AddFormulaBlend()
        {
            // Formula blend tables are taken from a composite built over the whole model; a null
            // list adds nothing.
            PimsRptTableFormulaBlendComposite formulaBlend = new PimsRptTableFormulaBlendComposite(m_PimsModel);
            if (formulaBlend != null)
            {
                m_FormulaBlendTables = formulaBlend.PimsFormulaBlnTables;
                if (m_FormulaBlendTables != null)
                {
                    foreach (PimsTable pimsTable in m_FormulaBlendTables)
                    {
                        pTempTables.Add(pimsTable);
                    }
                }
            }
        }

        private void RemoveFormulaBlend()
        {
            // Removes the formula blend tables added by AddFormulaBlend from the shared
            // collection.
            if (m_FormulaBlendTables != null)
            {
                foreach (PimsTable pimsTable in m_FormulaBlendTables)
                {
                    pTempTables.Remove(pimsTable);
                }
            }
        }

        #region Properties
        /// <summary>
        /// Must be set before GetTableDataList; it takes priority over TextData.
        /// </summary>
        public bool HtmlData
        {
            get
            {
                return m_bHtmlData;
            }
            set
            {
                m_bHtmlData = value;
            }
        }
        /// <summary>
        /// Used only when HtmlData is false.
        /// </summary>
        public bool TextData
        {
            get
            {
                return m_bTextData;
            }
            set
            {
                m_bTextData = value;
            }
        }
        #endregion Properties


        #region Dispose()
		/// <summary>
		/// Only the explicit path removes the derived sections from the shared collection, re-sorts
		/// it by name, marks the object disposed and suppresses finalization.
		/// </summary>
		private void Dispose(Boolean dispose)
		{
			if (dispose)
			{
                RemoveNonTableReportSection();
				m_bDisposed = true;
				GC.SuppressFinalize(this);
			}

        }

		public void Dispose()
		{
			// The m_bDisposed check makes repeated Dispose calls do nothing, so the sections are
			// removed and re-sorted only once.
			if (!m_bDisposed) Dispose(true);
		}

		~ValidationModelTablesDataSrc()
		{
			// If Dispose was never called, the derived sections stay: the finalizer thread must not
			// change the table collection that other threads use.
			Dispose(false);
		}
		#endregion Dispose()
 

    }
}
