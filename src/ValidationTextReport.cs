/*
 * Renders a PIMS model's validation tables as a fixed-width plain-text report by overriding the
 * TextTableReport base for the title, file naming, data source type, page header, banner page and
 * table writing. The constructor keeps only the tables flagged for the validation report and sets
 * the contents count from them. WriteSectionTables gets a section's table list from the data
 * source. It writes each table's title, subtitles, rows placed at column start positions, optional
 * second lines and flag notes. Tables that start a new page are wrapped in WritePageStart and
 * WritePageEnd, and the model's current case number becomes part of the report file name.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Windows.Forms;

using Belnelia.SupplyChain.PIMS.PimsModelData;
using Belnelia.SupplyChain.PIMS.PimsModelData.Util;
using PimsReporting;

namespace Belnelia.SupplyChain.PIMS.PimsModelValidation
{
    /// <summary>
    /// A text report writing the validation result.
    /// </summary>
	public class ValidationTextReport : TextTableReport
	{
        /// <summary>
        /// Model that supplies the output path, report name, model name, settings title and version
        /// to the file-name, header and banner code.
        /// </summary>
        private PimsModel m_PimsModel;
        /// <summary>
        /// Tables kept from the constructor's input, limited to those flagged for the validation
        /// report; exposed through Tables.
        /// </summary>
        private PimsTableCollection pTempTables;
        /// <summary>
        /// Case number read from the model at construction; SettingReportName turns it into a
        /// zero-padded file-name suffix.
        /// </summary>
        private int m_nCase;
        /// <summary>
        /// Create a validation text report.
        /// </summary>
        /// <param name="Model">A pims model.</param>
        /// <param name="solutionInfo">A valid validation solution info.</param>
		public ValidationTextReport(PimsModel Model, PimsSolutionInfo solutionInfo, PimsTableCollection temptables)
            : base(0, 0, 0, new List<PimsSolutionInfo>() { solutionInfo })
        {
			// The base gets a one-item list holding solutionInfo, so SolutionInfoList[0] in the
			// error message of WriteSectionTables refers to that object.
			m_PimsModel = Model;
            // Gives the loop below an empty collection to fill with the kept tables.
            if (pTempTables != null)
                pTempTables.Clear();
            else
                pTempTables = new PimsTableCollection();

            // Model and its MainModel are dereferenced directly here, so both must be non-null
            // when the report is built.
            m_nCase = Model.MainModel.m_CurrentCase;

            // Contents pages start at page 1, and TOCCount is reset so the loop below counts
            // titled tables from zero.
            this.tocPageStart = 1;
            this.TOCCount = 0;

            // Counts kept tables whose group order yields no title; added to TOCCount when the
            // total is set.
            int otherlines = 0;
            if (this.m_PimsModel != null)
            {
                // Tables without IsToValidationReport are skipped entirely: they are neither
                // counted nor kept, so they never appear in Tables.
                foreach (var tbl in temptables)
                {
                    if(tbl.IsToValidationReport)
                    {
                        // A non-empty title from the group order makes the table a titled contents
                        // entry. For example, three titled tables and two untitled ones give
                        // TOCCount 3 and otherlines 2.
                        if(Helper.GetValidationreportTitle(tbl.ValidationReportGroupOrder) != string.Empty)
                        {
                            TOCCount += 1;
                        }
                        else
                        {
                            otherlines++;
                        }
                        // Titled and untitled tables are both kept, in input order.
                        pTempTables.Add(tbl);
                    }
                }
                // The total passed on covers every kept table, titled or not, while TOCCount
                // itself still holds only the titled ones.
                SetTOCCount(this.TOCCount + otherlines);
            }
        }

        /// <summary>
        /// Returns the filtered collection built by the constructor; the same instance is returned
        /// each time, so a caller that changes it changes the report's list.
        /// </summary>
        public PimsTableCollection Tables
        {
            get
            {
                return pTempTables;
            }
        }
        /// <summary>
        /// Fixed title for every report; WriteBannerPage prints it letter-spaced.
        /// </summary>
        public override string GetTitleText()
        {
            return "PIMS Validation Summary Report";

        }
        /// <summary>
        /// Case suffix for report file names: the case number padded to three digits, e.g. case 7
        /// gives 007, case 42 gives 042, case 123 gives 123 and case 1234 gives 1234 without
        /// cutting. A case of zero or below gives an empty suffix.
        /// </summary>
        public override string SettingReportName
        {
            get
            {
                if (this.m_nCase > 0)
                {
                    string strFileTitle = "";
                    if (this.m_nCase < 10)
                        strFileTitle = "00" + this.m_nCase;
                    else if (this.m_nCase < 100)
                        strFileTitle = "0" + this.m_nCase;
                    else
                        strFileTitle = "" + this.m_nCase;
                    return strFileTitle;
                }
                return "";
            }
        }

        /// <summary>
        /// Joins FullModelPath, ValidationReportName and the case suffix with no separator
        /// inserted. With report name Val, case 7 and extension txt, an empty section gives the
        /// path ending Val007.txt and section Summary gives the path ending Val007_Summary.txt.
        /// </summary>
        public override string FormReportSectionFile(string sectionName)
        {
            string strFileTitle = this.m_PimsModel.ValidationReportName + this.SettingReportName;
            string strPath = this.m_PimsModel.FullModelPath + strFileTitle;
            string strExt = this.FileExtension;
            if (sectionName == "")
                return strPath + "." + strExt;
            return strPath + "_" + sectionName + "." + strExt;
        }
        /// <summary>
        /// Every section uses the same data source type; the section name is not consulted.
        /// </summary>
        public override Type GetDataSourceType(string reportSection)
        {
            return typeof(ValidationModelTablesDataSrc);
        }
        /// <summary>
        /// Writes all tables the data source returns for one section. Each table gets a blank line,
        /// an optional page start, anchors, a title indented 30 columns and underlined with '=',
        /// subtitles indented 24, the rows, notes for the flags used in its cells, and a page end
        /// when the table began a page.
        /// </summary>
        public override void WriteSectionTables(string sectionName, IPimsTableReportDataSrc dataSource, IReportWriter reportWriter)
        {
            // The cast is outside the try block, so a writer that is not an ITextWriter fails with
            // the plain cast exception instead of the wrapped message below.
            ITextWriter textWriter = (ITextWriter)reportWriter;
            // Reused for titles and subtitles; each row replaces it with a new builder.
            StringBuilder textLine = new StringBuilder(350);
            try
            {
                string dataStr;
                string resString;
                int colWidth = 0;
                FixPositionColumnSpec colSpec = null;
                FixPositionColumnSpec endSpec;
                TableDataList tbDatalist = dataSource.GetTableDataList(this, sectionName);
                char fillChar = ' ';

                FixPositionTableData tableData;
                // A null table list means nothing is written for the section, not even a blank
                // line.
                if (tbDatalist == null)
                    return;
                // The list returned by FormatTableList replaces the original and is the one
                // written.
                if (tbDatalist.IsFormatedNeeded)
                    tbDatalist = this.FormatTableList(tbDatalist);
                foreach (FixPositionTableData listedTableData in tbDatalist)
                {
                    tableData = listedTableData;
                    // One spacer line goes before every table, including the first.
                    textWriter.WriteSingleLine(" ");
                    // Tables with spanning rows go through FixRowSpanProblem first, and the rest
                    // of the loop uses the table it returns.
                    if (tableData.HasRowSpan)
                    {
                        tableData = this.FixRowSpanProblem(tableData);
                    }
                    if (tableData.StartNewPage)
                    {
                        this.WritePageStart(textWriter);
                    }
                    // Anchor and then SubAnchor are written through WriteAnchor before the title,
                    // each only when present.
                    if (tableData.Anchor != null)
                    {
                        WriteAnchor(tableData.Anchor, textWriter);
                    }
                    if (tableData.SubAnchor != null)
                    {
                        WriteAnchor(tableData.SubAnchor, textWriter);
                    }
                    // Title line: 30 fill spaces, the title and, when present, ' -- ' plus the
                    // appended title. The underline repeats the 30-space indent and writes as many
                    // '=' as the text after it; title Summary with appended Crude gives 16
                    // characters and 16 '='.
                    if (tableData.Title != null)
                    {
                        textWriter.WriteSingleLine("");
                        textLine.Remove(0, textLine.Length);
                        textLine.Append(fillChar, 30);
                        if (tableData.AppendedTitle == null)
                        {
                            textLine.Append(tableData.Title);
                        }
                        else
                        {
                            textLine.Append(tableData.Title);
                            textLine.Append(" -- ");
                            textLine.Append(tableData.AppendedTitle);
                        }
                        textWriter.WriteSingleLine(textLine.ToString());
                        textWriter.WriteString(fillChar, 30);
                        textWriter.WriteString('=', textLine.Length - 30);
                        textWriter.WriteLineTerminator();
                    }
                    // After one blank line, each subtitle is written on its own line at a 24-space
                    // indent.
                    if (tableData.GetSubTitleCount() > 0)
                    {
                        textWriter.WriteSingleLine("");
                        for (int subTitleIdx = 0; subTitleIdx < tableData.GetSubTitleCount(); subTitleIdx++)
                        {
                            textLine.Remove(0, textLine.Length);
                            textLine.Append(fillChar, 24);
                            textLine.Append(tableData.GetSubTitle(subTitleIdx));
                            textWriter.WriteSingleLine(textLine.ToString());
                        }
                    }
                    textWriter.WriteSingleLine(" ");
                    // Cells past this column count are dropped from the row, and the second-line
                    // array is sized to it.
                    int colNum = tableData.NumberOfColumn;
                    foreach (TableRow row in tableData)
                    {
                        // A new builder per row, so the position checks below start from length
                        // zero.
                        textLine = new StringBuilder(256);
                        bool showSecondRow = false;
                        // Second-line text is stored at the index of each cell's starting column,
                        // so the second pass lines it up under the first.
                        var cellSecondrowArray = new string[colNum];
                        int curIdx = 0;
                        foreach (TableCell cell in row)
                        {
                            if(curIdx >= colNum)
                            {
                                break;
                            }
                            colSpec = tableData.GetColumnSpec(curIdx);
                            colWidth = colSpec.ColumnWidth;
                            // A spanning cell's width runs from its own start position to the end
                            // of its last column. A cell at start 10 spanning to a column at start
                            // 20 with width 8 gets 20 + 8 - 10 = 18, and a span past the last
                            // column throws.
                            if(cell.Span > 1)
                            {
                                if(curIdx + cell.Span > colNum)
                                {
                                    throw (new Exception("Data error in the table data"));
                                }
                                endSpec = tableData.GetColumnSpec(curIdx + cell.Span - 1);
                                colWidth = endSpec.StartPos + endSpec.ColumnWidth - colSpec.StartPos;
                            }
                            // numberFormat is shared and reset for each numeric cell, so the
                            // decimal count always comes from the current cell; 3.14159 with
                            // DecimalPoint 2 becomes 3.14.
                            if (cell.IsNumeric)
                            {
                                numberFormat.NumberDecimalDigits = cell.DecimalPoint;
                                dataStr = cell.Value.ToString("F", numberFormat);
                            }
                            else
                            {
                                dataStr = cell.Text;
                            }
                            // When a cell has second-row text, its flag is not put on this line;
                            // the second pass places it next to the second-row text.
                            if(cell.SecondRowText != null)
                            {
                                cellSecondrowArray[curIdx] = cell.SecondRowText;
                                showSecondRow = true;
                            }
                            else
                            {
                                // With AlignLFlagOnLeft, '<' and '>' go before the value (e.g.
                                // <5.00) and any other flag goes after it; without it every flag
                                // goes after.
                                if (this.AlignLFlagOnLeft)
                                {
                                    if ((cell.FlagText == "<") || (cell.FlagText == ">"))
                                    {
                                        resString = dataStr;
                                        dataStr = cell.FlagText;
                                        dataStr += resString;
                                    }
                                    else
                                    {
                                        dataStr += cell.FlagText;
                                    }
                                }
                                else
                                {
                                    dataStr += cell.FlagText;
                                }
                            }
                            // Every non-empty flag, whichever line shows it, is recorded so its
                            // note is printed below the table.
                            if (cell.FlagText != "")
                            {
                                tableData.AddActiveFlag(cell.FlagText);
                            }
                            // The line is padded up to the column's start position. If earlier
                            // cells already ran past it, the columns overlap and the write stops
                            // with an exception.
                            if (textLine.Length != colSpec.StartPos)
                            {
                                if (textLine.Length < colSpec.StartPos)
                                {
                                    for (int idx = textLine.Length; idx < colSpec.StartPos; idx++)
                                    {
                                        textLine.Append(fillChar);
                                    }
                                }
                                else
                                {
                                    throw (new Exception("Data error in the table data"));
                                }
                            }
                            // Text longer than the column is cut at the column width, so it never
                            // pushes the next column.
                            if (dataStr.Length > colWidth)
                                dataStr = dataStr.Substring(0, colWidth);
                            // Left alignment pads after the text and right alignment pads before
                            // it, both to the full width. Any other alignment centres by writing
                            // the floor of half the spare space before the text and nothing after;
                            // width 9 and text abc give 3 spaces then abc, and the next cell's
                            // position check pads the rest.
                            if (cell.Align == CellAlignment.Left)
                            {
                                textLine.Append(dataStr);
                                for (int idx = dataStr.Length; idx < colWidth; idx++)
                                {
                                    textLine.Append(fillChar);
                                }
                            }
                            else if (cell.Align == CellAlignment.Right)
                            {
                                for (int idx = dataStr.Length; idx < colWidth; idx++)
                                {
                                    textLine.Append(fillChar);
                                }
                                textLine.Append(dataStr);
                            }
                            else
                            {
                                int spaceNum = (colWidth - dataStr.Length) / 2;
                                if (spaceNum < 0)
                                    spaceNum = 0;
                                if (spaceNum > 0)
                                    textLine.Append(fillChar, spaceNum);
                                textLine.Append(dataStr);
                            }
                            // Advancing by Span skips the columns a spanning cell covered.
                            curIdx += cell.Span;
                        }
                        textWriter.WriteSingleLine(textLine.ToString());
                        // A second line is written only when some cell had second-row text, and it
                        // follows the first pass's width, span and position rules.
                        if (showSecondRow)
                        {
                            textLine.Remove(0, textLine.Length);
                            curIdx = 0;
                            foreach (TableCell cell in row)
                            {
                                if (curIdx >= colNum)
                                {
                                    break;
                                }
                                colSpec = tableData.GetColumnSpec(curIdx);
                                colWidth = colSpec.ColumnWidth;
                                if (cell.Span > 1)
                                {
                                    if (curIdx + cell.Span > colNum)
                                    {
                                        throw (new Exception("Data error in the table data"));
                                    }
                                    endSpec = tableData.GetColumnSpec(curIdx + cell.Span - 1);
                                    colWidth = endSpec.StartPos + endSpec.ColumnWidth - colSpec.StartPos;
                                }
                                // Cells without second-row text write an empty string, which still
                                // pads to their width so later columns stay aligned.
                                if (cellSecondrowArray[curIdx] != null)
                                {
                                    if (this.AlignLFlagOnLeft)
                                    {
                                        if ((cell.FlagText == "<") || (cell.FlagText == ">"))
                                        {
                                            resString = cellSecondrowArray[curIdx];
                                            dataStr = cell.FlagText;
                                            dataStr += resString;
                                        }
                                        else
                                        {
                                            dataStr = cellSecondrowArray[curIdx];
                                            dataStr += cell.FlagText;
                                        }
                                    }
                                    else
                                    {
                                        dataStr = cellSecondrowArray[curIdx];
                                        dataStr += cell.FlagText;
                                    }
                                }
                                else
                                    dataStr = "";
                                if (textLine.Length != colSpec.StartPos)
                                {
                                    if (textLine.Length < colSpec.StartPos)
                                    {
                                        for (int idx = textLine.Length; idx < colSpec.StartPos; idx++)
                                        {
                                            textLine.Append(fillChar);
                                        }
                                    }
                                    else
                                    {
                                        throw (new Exception("Data error in the table data"));
                                    }
                                }
                                if (dataStr.Length > colWidth)
                                    dataStr = dataStr.Substring(0, colWidth);
                                if (cell.Align == CellAlignment.Left)
                                {
                                    textLine.Append(dataStr);
                                    for (int idx = dataStr.Length; idx < colWidth; idx++)
                                    {
                                        textLine.Append(fillChar);
                                    }
                                }
                                else if (cell.Align == CellAlignment.Right)
                                {
                                    for (int idx = dataStr.Length; idx < colWidth; idx++)
                                    {
                                        textLine.Append(fillChar);
                                    }
                                    textLine.Append(dataStr);
                                }
                                else
                                {
                                    int spaceNum = (colWidth - dataStr.Length) / 2;
                                    if (spaceNum < 0)
                                        spaceNum = 0;
                                    if (spaceNum > 0)
                                        textLine.Append(fillChar, spaceNum);
                                    textLine.Append(dataStr);
                                }
                                curIdx += cell.Span;
                            }
                            textWriter.WriteSingleLine(textLine.ToString());
                        }
                        // A blank line after a heading row separates it from the data rows.
                        if (row.AsHead)
                        {
                            textWriter.WriteSingleLine("");
                        }
                    }
                    // For each recorded flag, the note key is looked up in resManager, and the key
                    // itself is printed when no resource exists. Notes are split into 85-character
                    // pieces, each printed after two spaces and the flag; a 200-character note
                    // gives pieces of 85, 85 and 30.
                    var flagList = tableData.GetActiveFlags();
                    if (flagList.Count > 0)
                    {
                        textWriter.WriteSingleLine("");
                        foreach (string Flag in flagList)
                        {
                            resString = tableData.GetFlagNote(Flag);
                            dataStr = resManager.GetString(resString);
                            if (dataStr == null)
                                dataStr = resString;
                            // A note of exactly 85 characters stays on one line, and a
                            // 170-character note gives two lines of 85.
                            while (dataStr.Length > 85)
                            {
                                textWriter.WriteSingleLine("  " + Flag + " " + dataStr.Substring(0, 85));
                                dataStr = dataStr.Substring(85);
                            }
                            textWriter.WriteSingleLine("  " + Flag + " " + dataStr);
                        }
                    }
                    // Closes the page opened for this table.
                    if (tableData.StartNewPage)
                    {
                        WritePageEnd(textWriter);
                    }
                }

            }
            catch (Exception exc)
            {
                // Any failure is rethrown as a new Exception whose message names the section, the
                // report file and the model and carries the original message and stack trace as
                // text; the original exception is not attached as the inner exception.
                throw (new Exception("Exception was thrown when section " + sectionName +
                    " of report " + SolutionInfoList[0].GetReportFileNameNoExt(solutionID, modelID, caseID, "Validation") +
                    "." + this.FileExtension + " of model '" + this.SolutionInfoList[0].GetModelName(solutionID, modelID) +
                    "' was written. Reason: " + exc.Message + "\nStack Trace:\n" + exc.StackTrace));
            }
        }
        #region Header and TailPage
        /// <summary>
        /// Writes a three-line header after the base's page start. The lines hold the current time,
        /// report title and page navigator; ExtraPageHeader right-aligned; and the model name
        /// label, model name and version from column 39.
        /// </summary>
        protected override void WritePageStart(ITextWriter textWriter)
        {
            base.WritePageStart(textWriter);
            // Fixed space counts follow the timestamp, so the title and navigator shift with the
            // length of the culture-formatted time.
            string content = System.DateTime.Now.ToString();
            textWriter.WriteString(content);
            content = "PIMS MODEL DATA VALIDATION AND SUMMARY REPORT";
            textWriter.WriteString(' ', 20);
            textWriter.WriteString(content);
            textWriter.WriteString(' ', 28);
            textWriter.WriteString(GetPageNavigatorString());
            textWriter.WriteLineTerminator();
            textWriter.WriteString(' ', 1);
            content = this.ExtraPageHeader;
            // One space plus 46 minus its length right-aligns the text to end at column 47; a
            // 10-character header gets 1 + 36 spaces.
            textWriter.WriteString(' ', 46 - content.Length);
            textWriter.WriteString(content);
            textWriter.WriteLineTerminator();
            textWriter.WriteString(' ', 39);
            textWriter.WriteString(resManager.GetString("IDS_MODEL_NAME_COLON") + " ");
            content = m_PimsModel.ModelName;
            textWriter.WriteString(content + " ");
            content = GetPimsVersion();
            textWriter.WriteString(content);
            textWriter.WriteLineTerminator();
        }
        /// <summary>
        /// Writes the page header only for tables that start a new page.
        /// </summary>
        private void WriteStartPage(TableData tableData, ITextWriter textWriter)
        {
            if (tableData.StartNewPage)
            {
                WritePageStart(textWriter);
            }
        }
        public override void WriteBannerPage(ITextWriter textWriter)
        {
            string content = "";
            content = System.DateTime.Now.ToString();
            textWriter.WriteString(content);
            textWriter.WriteLineTerminator();
            textWriter.WriteSingleLine("");
            textWriter.WriteSingleLine("");
            textWriter.WriteSingleLine("");
            textWriter.WriteSingleLine("");
            textWriter.WriteSingleLine("");
            textWriter.WriteSingleLine("");
            // Top border: 72 dashes, matching the two '|' plus 70 inner characters of every box
            // row.
            textWriter.WriteString(' ', 30);
            textWriter.WriteString('-', 72);
            textWriter.WriteLineTerminator();
            for (int idx = 0; idx < 3; idx++)
            {
                textWriter.WriteString(' ', 30);
                textWriter.WriteString('|', 1);
                textWriter.WriteString(' ', 70);
                textWriter.WriteString('|', 1);
                textWriter.WriteLineTerminator();
            }
            // Each '#' row's space and '#' counts add up to 70 so the right border stays aligned;
            // this row is 10+10+5+3+6+2+8+2+8+6+10 = 70. Lengthening one run means shortening
            // another by the same amount.
            textWriter.WriteString(' ', 30);
            textWriter.WriteString('|', 1);
            textWriter.WriteString(' ', 10);
            textWriter.WriteString('#', 10);
            textWriter.WriteString(' ', 5);
            textWriter.WriteString('#', 3);
            textWriter.WriteString(' ', 6);
            textWriter.WriteString('#', 2);
            textWriter.WriteString(' ', 8);
            textWriter.WriteString('#', 2);
            textWriter.WriteString(' ', 8);
            textWriter.WriteString('#', 6);
            textWriter.WriteString(' ', 10);
            textWriter.WriteString('|', 1);
            textWriter.WriteLineTerminator();
            textWriter.WriteString(' ', 30);
            textWriter.WriteString('|', 1);
            textWriter.WriteString(' ', 10);
            textWriter.WriteString('#', 1);
            textWriter.WriteString(' ', 9);
            textWriter.WriteString('#', 1);
            textWriter.WriteString(' ', 5);
            textWriter.WriteString('#', 1);
            textWriter.WriteString(' ', 7);
            textWriter.WriteString('#', 1);
            textWriter.WriteString(' ', 1);
            textWriter.WriteString('#', 1);
            textWriter.WriteString(' ', 6);
            textWriter.WriteString('#', 1);
            textWriter.WriteString(' ', 1);
            textWriter.WriteString('#', 1);
            textWriter.WriteString(' ', 6);
            textWriter.WriteString('#', 2);
            textWriter.WriteString(' ', 6);
            textWriter.WriteString('#', 2);
            textWriter.WriteString(' ', 8);
            textWriter.WriteString('|', 1);
            textWriter.WriteLineTerminator();
            textWriter.WriteString(' ', 30);
            textWriter.WriteString('|', 1);
            textWriter.WriteString(' ', 10);
            textWriter.WriteString('#', 1);
            textWriter.WriteString(' ', 10);
            textWriter.WriteString('#', 1);
            textWriter.WriteString(' ', 4);
            textWriter.WriteString('#', 1);
            textWriter.WriteString(' ', 7);
            textWriter.WriteString('#', 1);
            textWriter.WriteString(' ', 2);
            textWriter.WriteString('#', 1);
            textWriter.WriteString(' ', 4);
            textWriter.WriteString('#', 1);
            textWriter.WriteString(' ', 2);
            textWriter.WriteString('#', 1);
            textWriter.WriteString(' ', 5);
            textWriter.WriteString('#', 1);
            textWriter.WriteString(' ', 10);
            textWriter.WriteString('#', 1);
            textWriter.WriteString(' ', 7);
            textWriter.WriteString('|', 1);
            textWriter.WriteLineTerminator();
            textWriter.WriteString(' ', 30);
            textWriter.WriteString('|', 1);
            textWriter.WriteString(' ', 10);
            textWriter.WriteString('#', 1);
            textWriter.WriteString(' ', 10);
            textWriter.WriteString('#', 1);
            textWriter.WriteString(' ', 4);
            textWriter.WriteString('#', 1);
            textWriter.WriteString(' ', 7);
            textWriter.WriteString('#', 1);
            textWriter.WriteString(' ', 3);
            textWriter.WriteString('#', 1);
            textWriter.WriteString(' ', 2);
            textWriter.WriteString('#', 1);
            textWriter.WriteString(' ', 3);
            textWriter.WriteString('#', 1);
            textWriter.WriteString(' ', 5);
            textWriter.WriteString('#', 1);
            textWriter.WriteString(' ', 10);
            textWriter.WriteString('#', 1);
            textWriter.WriteString(' ', 7);
            textWriter.WriteString('|', 1);
            textWriter.WriteLineTerminator();
            textWriter.WriteString(' ', 30);
            textWriter.WriteString('|', 1);
            textWriter.WriteString(' ', 10);
            textWriter.WriteString('#', 1);
            textWriter.WriteString(' ', 9);
            textWriter.WriteString('#', 1);
            textWriter.WriteString(' ', 5);
            textWriter.WriteString('#', 1);
            textWriter.WriteString(' ', 7);
            textWriter.WriteString('#', 1);
            textWriter.WriteString(' ', 4);
            textWriter.WriteString('#', 2);
            textWriter.WriteString(' ', 4);
            textWriter.WriteString('#', 1);
            textWriter.WriteString(' ', 6);
            textWriter.WriteString('#', 2);
            textWriter.WriteString(' ', 16);
            textWriter.WriteString('|', 1);
            textWriter.WriteLineTerminator();
            textWriter.WriteString(' ', 30);
            textWriter.WriteString('|', 1);
            textWriter.WriteString(' ', 10);
            textWriter.WriteString('#', 10);
            textWriter.WriteString(' ', 6);
            textWriter.WriteString('#', 1);
            textWriter.WriteString(' ', 7);
            textWriter.WriteString('#', 1);
            textWriter.WriteString(' ', 10);
            textWriter.WriteString('#', 1);
            textWriter.WriteString(' ', 8);
            textWriter.WriteString('#', 6);
            textWriter.WriteString(' ', 10);
            textWriter.WriteString('|', 1);
            textWriter.WriteLineTerminator();
            textWriter.WriteString(' ', 30);
            textWriter.WriteString('|', 1);
            textWriter.WriteString(' ', 10);
            textWriter.WriteString('#', 1);
            textWriter.WriteString(' ', 15);
            textWriter.WriteString('#', 1);
            textWriter.WriteString(' ', 7);
            textWriter.WriteString('#', 1);
            textWriter.WriteString(' ', 10);
            textWriter.WriteString('#', 1);
            textWriter.WriteString(' ', 14);
            textWriter.WriteString('#', 2);
            textWriter.WriteString(' ', 8);
            textWriter.WriteString('|', 1);
            textWriter.WriteLineTerminator();
            textWriter.WriteString(' ', 30);
            textWriter.WriteString('|', 1);
            textWriter.WriteString(' ', 10);
            textWriter.WriteString('#', 1);
            textWriter.WriteString(' ', 15);
            textWriter.WriteString('#', 1);
            textWriter.WriteString(' ', 7);
            textWriter.WriteString('#', 1);
            textWriter.WriteString(' ', 10);
            textWriter.WriteString('#', 1);
            textWriter.WriteString(' ', 16);
            textWriter.WriteString('#', 1);
            textWriter.WriteString(' ', 7);
            textWriter.WriteString('|', 1);
            textWriter.WriteLineTerminator();
            textWriter.WriteString(' ', 30);
            textWriter.WriteString('|', 1);
            textWriter.WriteString(' ', 10);
            textWriter.WriteString('#', 1);
            textWriter.WriteString(' ', 15);
            textWriter.WriteString('#', 1);
            textWriter.WriteString(' ', 7);
            textWriter.WriteString('#', 1);
            textWriter.WriteString(' ', 10);
            textWriter.WriteString('#', 1);
            textWriter.WriteString(' ', 5);
            textWriter.WriteString('#', 1);
            textWriter.WriteString(' ', 10);
            textWriter.WriteString('#', 1);
            textWriter.WriteString(' ', 7);
            textWriter.WriteString('|', 1);
            textWriter.WriteLineTerminator();
            textWriter.WriteString(' ', 30);
            textWriter.WriteString('|', 1);
            textWriter.WriteString(' ', 10);
            textWriter.WriteString('#', 1);
            textWriter.WriteString(' ', 15);
            textWriter.WriteString('#', 1);
            textWriter.WriteString(' ', 7);
            textWriter.WriteString('#', 1);
            textWriter.WriteString(' ', 10);
            textWriter.WriteString('#', 1);
            textWriter.WriteString(' ', 5);
            textWriter.WriteString('#', 1);
            textWriter.WriteString(' ', 10);
            textWriter.WriteString('#', 1);
            textWriter.WriteString(' ', 7);
            textWriter.WriteString('|', 1);
            textWriter.WriteLineTerminator();
            textWriter.WriteString(' ', 30);
            textWriter.WriteString('|', 1);
            textWriter.WriteString(' ', 10);
            textWriter.WriteString('#', 1);
            textWriter.WriteString(' ', 15);
            textWriter.WriteString('#', 1);
            textWriter.WriteString(' ', 7);
            textWriter.WriteString('#', 1);
            textWriter.WriteString(' ', 10);
            textWriter.WriteString('#', 1);
            textWriter.WriteString(' ', 6);
            textWriter.WriteString('#', 2);
            textWriter.WriteString(' ', 6);
            textWriter.WriteString('#', 2);
            textWriter.WriteString(' ', 8);
            textWriter.WriteString('|', 1);
            textWriter.WriteLineTerminator();
            textWriter.WriteString(' ', 30);
            textWriter.WriteString('|', 1);
            textWriter.WriteString(' ', 10);
            textWriter.WriteString('#', 1);
            textWriter.WriteString(' ', 14);
            textWriter.WriteString('#', 3);
            textWriter.WriteString(' ', 5);
            textWriter.WriteString('#', 3);
            textWriter.WriteString(' ', 8);
            textWriter.WriteString('#', 3);
            textWriter.WriteString(' ', 7);
            textWriter.WriteString('#', 6);
            textWriter.WriteString(' ', 10);
            textWriter.WriteString('|', 1);
            textWriter.WriteLineTerminator();
            for (int idx = 0; idx < 3; idx++)
            {
                textWriter.WriteString(' ', 30);
                textWriter.WriteString('|', 1);
                textWriter.WriteString(' ', 70);
                textWriter.WriteString('|', 1);
                textWriter.WriteLineTerminator();
            }
            // Spaced-out name line; its letters and gaps also total 70 inner characters.
            textWriter.WriteString(' ', 30);
            textWriter.WriteString('|', 1);
            textWriter.WriteString(' ', 4);
            textWriter.WriteString('P', 1);
            textWriter.WriteString(' ', 1);
            textWriter.WriteString('R', 1);
            textWriter.WriteString(' ', 1);
            textWriter.WriteString('O', 1);
            textWriter.WriteString(' ', 1);
            textWriter.WriteString('C', 1);
            textWriter.WriteString(' ', 1);
            textWriter.WriteString('E', 1);
            textWriter.WriteString(' ', 1);
            textWriter.WriteString('S', 1);
            textWriter.WriteString(' ', 1);
            textWriter.WriteString('S', 1);
            textWriter.WriteString(' ', 3);
            textWriter.WriteString('I', 1);
            textWriter.WriteString(' ', 1);
            textWriter.WriteString('N', 1);
            textWriter.WriteString(' ', 1);
            textWriter.WriteString('D', 1);
            textWriter.WriteString(' ', 1);
            textWriter.WriteString('U', 1);
            textWriter.WriteString(' ', 1);
            textWriter.WriteString('S', 1);
            textWriter.WriteString(' ', 1);
            textWriter.WriteString('T', 1);
            textWriter.WriteString(' ', 1);
            textWriter.WriteString('R', 1);
            textWriter.WriteString(' ', 1);
            textWriter.WriteString('Y', 1);
            textWriter.WriteString(' ', 3);
            textWriter.WriteString('M', 1);
            textWriter.WriteString(' ', 1);
            textWriter.WriteString('O', 1);
            textWriter.WriteString(' ', 1);
            textWriter.WriteString('D', 1);
            textWriter.WriteString(' ', 1);
            textWriter.WriteString('E', 1);
            textWriter.WriteString(' ', 1);
            textWriter.WriteString('L', 1);
            textWriter.WriteString(' ', 1);
            textWriter.WriteString('I', 1);
            textWriter.WriteString(' ', 1);
            textWriter.WriteString('N', 1);
            textWriter.WriteString(' ', 1);
            textWriter.WriteString('G', 1);
            textWriter.WriteString(' ', 3);
            textWriter.WriteString('S', 1);
            textWriter.WriteString(' ', 1);
            textWriter.WriteString('Y', 1);
            textWriter.WriteString(' ', 1);
            textWriter.WriteString('S', 1);
            textWriter.WriteString(' ', 1);
            textWriter.WriteString('T', 1);
            textWriter.WriteString(' ', 1);
            textWriter.WriteString('E', 1);
            textWriter.WriteString(' ', 1);
            textWriter.WriteString('M', 1);
            textWriter.WriteString(' ', 3);
            textWriter.WriteString('|', 1);
            textWriter.WriteLineTerminator();
            textWriter.WriteString(' ', 30);
            textWriter.WriteString('|', 1);
            textWriter.WriteString(' ', 70);
            textWriter.WriteString('|', 1);
            textWriter.WriteLineTerminator();
            textWriter.WriteString(' ', 30);
            textWriter.WriteString('|', 1);
            textWriter.WriteString(' ', 29);
            // 29 spaces, 'Version ' (8 characters), the version and 33 minus its length in spaces
            // total 70 inner characters for a version of up to 33 characters.
            string bannerText = GetPimsVersion();
            textWriter.WriteString("Version " + bannerText);
            textWriter.WriteString(' ', 33 - bannerText.Length);
            textWriter.WriteString('|', 1);
            textWriter.WriteLineTerminator();
            for (int idx = 0; idx < 2; idx++)
            {
                textWriter.WriteString(' ', 30);
                textWriter.WriteString('|', 1);
                textWriter.WriteString(' ', 70);
                textWriter.WriteString('|', 1);
                textWriter.WriteLineTerminator();
            }
            textWriter.WriteString(' ', 30);
            textWriter.WriteString('|', 1);
            textWriter.WriteString(' ', 15);
            // 15 spaces, the text and 55 minus its length in spaces total 70, so texts of up to 55
            // characters keep the border aligned; the next line follows the same rule.
            bannerText = Copyright;
            textWriter.WriteString(bannerText);
            textWriter.WriteString(' ', 55 - bannerText.Length);
            textWriter.WriteString('|', 1);
            textWriter.WriteLineTerminator();
            textWriter.WriteString(' ', 30);
            textWriter.WriteString('|', 1);
            textWriter.WriteString(' ', 15);
            bannerText = "All rights reserved and for internal use only";
            textWriter.WriteString(bannerText);
            textWriter.WriteString(' ', 55 - bannerText.Length);
            textWriter.WriteString('|', 1);
            textWriter.WriteLineTerminator();
            textWriter.WriteString(' ', 30);
            textWriter.WriteString('|', 1);
            textWriter.WriteString(' ', 70);
            textWriter.WriteString('|', 1);
            textWriter.WriteLineTerminator();
            for (int idx = 0; idx < 2; idx++)
            {
                textWriter.WriteString(' ', 30);
                textWriter.WriteString('|', 1);
                textWriter.WriteString(' ', 70);
                textWriter.WriteString('|', 1);
                textWriter.WriteLineTerminator();
            }
            // Bottom border, the same 72 dashes as the top.
            textWriter.WriteString(' ', 30);
            textWriter.WriteString('-', 72);
            textWriter.WriteLineTerminator();
            textWriter.WriteSingleLine("");
            textWriter.WriteSingleLine("");
            // The title starts at column 39 with a space after each letter, doubling its width;
            // the 30-character title from GetTitleText takes 60 columns.
            textWriter.WriteString(' ', 39);
            bannerText = GetTitleText();
            char[] chars = bannerText.ToCharArray();
            {
                for (int idx = 0; idx < chars.Length; idx++)
                {
                    textWriter.WriteString(chars[idx], 1);
                    textWriter.WriteString(' ', 1);
                }
            }
            textWriter.WriteLineTerminator();
            textWriter.WriteSingleLine("");
            textWriter.WriteString(' ', 50);
            // The label comes from resManager under the key Model: and is followed by the model
            // name; the settings title goes on the next line at column 57.
            textWriter.WriteString(resManager.GetString("Model:") + " " + m_PimsModel.ModelName);
            textWriter.WriteLineTerminator();
            textWriter.WriteString(' ', 57);
            textWriter.WriteString(m_PimsModel.Settings.Title1);
            textWriter.WriteLineTerminator();
            textWriter.WriteSingleLine("");
            textWriter.WriteString(' ', 50);
            textWriter.WriteLineTerminator();
            textWriter.WriteSingleLine("");
        }
        /// <summary>
        /// Reads the version through the shared helper for this report's model; used in the page
        /// header and banner.
        /// </summary>
        private string GetPimsVersion()
        {
            return PimsModelData.Util.Helper.GetPimsVersionFromPimx(this.m_PimsModel);
        }
        #endregion

        /// <summary>
        /// Stores the contents count in the base's tocCount field; the constructor passes the total
        /// number of kept tables.
        /// </summary>
        private void SetTOCCount(int cnt)
        {
            tocCount = cnt;
        }
    }
}
