// Stand-in for the product's reporting library (PimsReporting): the report bases (HTML and paged
// text), the writer and data-source interfaces, and the spreadsheet writer interface.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Resources;
using System.Text;

namespace PimsReporting
{
    public enum Apps
    {
        NOTSET,
        UPIMS,
        Simulation
    }

    public enum ShowCases
    {
        Current
    }

    public enum ShowTables
    {
        Expanded
    }

    public enum ExcelCellAlignment
    {
        Left
    }

    public enum ExcelCellDataType
    {
        FloatType
    }

    public interface IReportWriter
    {
    }

    public interface IHtmlWriter : IReportWriter
    {
        void WriteString(string text);
    }

    public interface ITextWriter : IReportWriter
    {
        void WriteSingleLine(string line);
        void WriteString(string text);
        void WriteString(char c, int count);
        void WriteLineTerminator();
    }

    public interface IPimsTableReport
    {
        TableData CreateTableData(FixPositionColumnSpec[] columnSpecs);
    }

    public interface IHasNumberFormat
    {
        NumberFormatInfo NumberFormat { get; }
    }

    public interface IPagingReport
    {
        int GetCurrentPage();
    }

    public interface IPimsTableReportDataSrc
    {
        TableDataList GetTableDataList(IPimsTableReport report, string sectionName);
    }

    public interface IExcelWriter : IDisposable
    {
        void OpenReportFile(string fileName);
        void WriteSingleCell(int row, int col, string text, ExcelCellAlignment align);
        void WriteSingleCell(int row, int col, double value, int dataType);
        void CloseReportFile();
    }

    /// <summary>Base of the data sources that give a report its section tables.</summary>
    public abstract class PimsTableReportDataSrc : IPimsTableReportDataSrc
    {
        // A validation reads no solution, so the solution list and ids are not kept.
        protected PimsTableReportDataSrc(List<PimsSolutionInfo> solutionInfos, int modelID, int caseID)
        {
        }

        protected abstract string GetQueryString(string queryName);
        public abstract int DataSourceRefCount { get; }
        public abstract Type GetDataSourceRefType(int index);
        public abstract TableDataList GetTableDataList(IPimsTableReport pimsReport, string sectionName);
    }

    /// <summary>Values both report kinds print.</summary>
    internal static class ReportStrings
    {
        public const string PimsTitle = "PIMS";
        public const string Copyright = "Copyright (c) 2026";
        public static readonly ResourceManager Manager = new ResourceManager("PimsReporting.Resources", typeof(ReportStrings).Assembly);

        public static NumberFormatInfo NewNumberFormat()
        {
            return (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
        }

        public static string CellText(TableCell cell, NumberFormatInfo format)
        {
            format.NumberDecimalDigits = cell.DecimalPoint;
            return (cell.IsNumeric ? cell.Value.ToString("F", format) : cell.Text) + cell.FlagText;
        }
    }

    /// <summary>An HTML report: banner page, contents page, then one page per section. Pages are
    /// numbered from tocPageStart (the banner) and marked with page_N anchors.</summary>
    public abstract class HtmlReport : IPimsTableReport, IHasNumberFormat
    {
        protected internal int tocPageStart = 1;
        protected internal int tocCount;
        protected ResourceManager resManager = ReportStrings.Manager;
        protected int solutionID;

        // Set by ReportGenerator: the page being written, the last page, the anchors written so
        // far, the file.
        internal int m_page;
        internal int m_lastPage;
        internal readonly List<TocItem> m_anchors = new List<TocItem>();
        internal string m_fileName = "";

        protected HtmlReport(Apps user, ShowCases showCases, ShowTables showTables, List<PimsSolutionInfo> solutionInfos)
        {
            User = user;
            SolutionInfoList = solutionInfos;
        }

        protected int TOCCount { get; set; }
        public Apps User { get; set; }
        public bool UseRelativePath { get; set; } = true;
        public NumberFormatInfo NumberFormat { get; } = ReportStrings.NewNumberFormat();
        protected string PimsTitle => ReportStrings.PimsTitle;
        protected string ExtraPageHeader => "";
        protected string Copyright => ReportStrings.Copyright;
        protected List<PimsSolutionInfo> SolutionInfoList { get; }

        public abstract string GetTitleText();
        public abstract string SettingReportName { get; }
        public abstract Type GetDataSourceType(string reportSection);
        public abstract string GetSectionName(int index);
        public abstract void WriteBannerPage(IHtmlWriter htmlWriter);

        public TableData CreateTableData(FixPositionColumnSpec[] columnSpecs)
        {
            // HTML lays cells out itself, so the positions are not needed.
            return new TableData();
        }

        /// <summary>A link to a place in this report, relative or through the file's full URI.</summary>
        internal string Link(string anchorName)
        {
            return (UseRelativePath ? "" : new Uri(m_fileName).AbsoluteUri) + "#" + anchorName;
        }

        protected string GetPageNavigatorString()
        {
            StringBuilder text = new StringBuilder();
            if (m_page > tocPageStart)
                text.Append("<a href=\"" + Link("page_" + (m_page - 1)) + "\">Previous</a> ");
            text.Append("<a href=\"" + Link("Contents") + "\">Contents</a>");
            if (m_page < m_lastPage)
                text.Append(" <a href=\"" + Link("page_" + (m_page + 1)) + "\">Next</a>");
            return text.ToString();
        }

        protected internal virtual void WritePageStart(IHtmlWriter htmlWriter)
        {
            m_page++;
            htmlWriter.WriteString("<hr><a name=page_" + m_page + "></a>");
        }

        protected internal void WritePageEnd(IHtmlWriter htmlWriter)
        {
            htmlWriter.WriteString("<br>");
        }

        public virtual void WriteSectionTables(string sectionName, IPimsTableReportDataSrc dataSource, IReportWriter reportWriter)
        {
            IHtmlWriter htmlWriter = (IHtmlWriter)reportWriter;
            TableDataList tables = dataSource.GetTableDataList(this, sectionName);
            if (tables == null)
                return;
            foreach (TableData table in tables)
            {
                if (table.Anchor != null)
                {
                    table.Anchor.PageNumber = m_page;
                    m_anchors.Add(table.Anchor);
                    htmlWriter.WriteString("<a name=\"" + WebUtility.HtmlEncode(table.Anchor.AnchorName) + "\"></a>");
                }
                if (table.Title != null)
                    htmlWriter.WriteString("<h3>" + WebUtility.HtmlEncode(table.Title) + "</h3>");
                htmlWriter.WriteString("<table border=1 cellpadding=3 cellspacing=0>");
                foreach (TableRow row in table)
                {
                    string tag = row.AsHead ? "th" : "td";
                    StringBuilder line = new StringBuilder("<tr>");
                    foreach (TableCell cell in row)
                    {
                        line.Append("<" + tag + " align=" + cell.Align.ToString().ToLowerInvariant());
                        if (cell.Span > 1)
                            line.Append(" colspan=" + cell.Span);
                        if (cell.Width != null)
                            line.Append(" width=\"" + cell.Width + "\"");
                        string text = WebUtility.HtmlEncode(ReportStrings.CellText(cell, NumberFormat));
                        if (cell.SecondRowText != null)
                            text += "<br>" + WebUtility.HtmlEncode(cell.SecondRowText);
                        line.Append(">" + (text == "" ? "&nbsp;" : text) + "</" + tag + ">");
                    }
                    htmlWriter.WriteString(line.Append("</tr>").ToString());
                }
                htmlWriter.WriteString("</table>");
            }
        }
    }

    /// <summary>Counts the lines and pages of a text report. A page ends after
    /// LinesPerPrinterPage lines or when a page end is written; the next page then begins with a
    /// form feed.</summary>
    public abstract class PagingTableReport : IPagingReport
    {
        private int m_page = 1;
        private int m_line;
        private bool m_feedPending;

        public int LinesPerPrinterPage { get; set; } = 60;

        public int GetCurrentPage()
        {
            return m_page;
        }

        internal void StartPaging(int page)
        {
            m_page = page;
            m_line = 0;
            m_feedPending = false;
        }

        // A page that has lines is closed; an empty one is reused.
        internal void BreakPage()
        {
            if (m_line == 0)
                return;
            m_page++;
            m_line = 0;
            m_feedPending = true;
        }

        internal void CountLine()
        {
            m_line++;
            if (m_line >= LinesPerPrinterPage)
                BreakPage();
        }

        // True once, before the first text of a page that follows a page break.
        internal bool TakeFeed()
        {
            bool feed = m_feedPending;
            m_feedPending = false;
            return feed;
        }
    }

    /// <summary>A fixed-width text report written in printer pages.</summary>
    public abstract class TextTableReport : PagingTableReport, IPimsTableReport, IHasNumberFormat
    {
        protected internal int tocPageStart = 1;
        protected int tocCount;
        protected ResourceManager resManager = ReportStrings.Manager;
        protected NumberFormatInfo numberFormat = ReportStrings.NewNumberFormat();
        protected int solutionID;
        protected int modelID;
        protected int caseID;

        // The anchors written so far, for the contents page.
        internal readonly List<TocItem> m_anchors = new List<TocItem>();

        protected TextTableReport(int solutionID, int modelID, int caseID, List<PimsSolutionInfo> solutionInfos)
        {
            this.solutionID = solutionID;
            this.modelID = modelID;
            this.caseID = caseID;
            SolutionInfoList = solutionInfos;
        }

        protected int TOCCount { get; set; }
        public NumberFormatInfo NumberFormat => numberFormat;
        protected string FileExtension => "txt";
        protected bool AlignLFlagOnLeft => false;
        protected string ExtraPageHeader => "";
        protected string Copyright => ReportStrings.Copyright;
        protected List<PimsSolutionInfo> SolutionInfoList { get; }

        public abstract string GetTitleText();
        public abstract string SettingReportName { get; }
        public abstract string FormReportSectionFile(string sectionName);
        public abstract Type GetDataSourceType(string reportSection);
        public abstract void WriteSectionTables(string sectionName, IPimsTableReportDataSrc dataSource, IReportWriter reportWriter);
        public abstract void WriteBannerPage(ITextWriter textWriter);

        public TableData CreateTableData(FixPositionColumnSpec[] columnSpecs)
        {
            return new FixPositionTableData(columnSpecs);
        }

        protected string GetPageNavigatorString()
        {
            return "Page " + GetCurrentPage();
        }

        protected internal virtual void WritePageStart(ITextWriter textWriter)
        {
            BreakPage();
        }

        protected internal void WritePageEnd(ITextWriter textWriter)
        {
            BreakPage();
        }

        protected void WriteAnchor(TocItem anchor, ITextWriter textWriter)
        {
            anchor.PageNumber = GetCurrentPage();
            m_anchors.Add(anchor);
            textWriter.WriteSingleLine(anchor.AnchorName);
        }

        /// <summary>Gives tables without column positions (made for HTML) positions that fit their
        /// widest cell per column, one space apart; other tables are kept as they are.</summary>
        protected TableDataList FormatTableList(TableDataList list)
        {
            TableDataList formatted = new TableDataList();
            foreach (TableData table in list)
            {
                if (table is FixPositionTableData)
                {
                    formatted.AddExistedTable(table);
                    continue;
                }
                List<int> widths = new List<int>();
                foreach (TableRow row in table)
                {
                    int col = 0;
                    foreach (TableCell cell in row)
                    {
                        if (col >= widths.Count)
                            widths.Add(1);
                        // A spanned cell's text is left to the columns it covers.
                        if (cell.Span <= 1)
                            widths[col] = Math.Max(widths[col], Math.Max(ReportStrings.CellText(cell, numberFormat).Length, (cell.SecondRowText ?? "").Length));
                        col += Math.Max(cell.Span, 1);
                    }
                }
                FixPositionColumnSpec[] specs = new FixPositionColumnSpec[widths.Count];
                for (int i = 0, start = 1; i < specs.Length; start += widths[i] + 1, i++)
                    specs[i] = new FixPositionColumnSpec(start, widths[i]);
                FixPositionTableData fixedTable = new FixPositionTableData(specs);
                fixedTable.Title = table.Title;
                fixedTable.Anchor = table.Anchor;
                fixedTable.StartNewPage = table.StartNewPage;
                foreach (TableRow row in table)
                    fixedTable.AddExistingRow(row);
                formatted.AddExistedTable(fixedTable);
            }
            return formatted;
        }

        /// <summary>Shortens column spans that run past the table's last column, so every row
        /// fits the table's positions.</summary>
        protected FixPositionTableData FixRowSpanProblem(FixPositionTableData tableData)
        {
            foreach (TableRow row in tableData)
            {
                int col = 0;
                foreach (TableCell cell in row)
                {
                    if (col + cell.Span > tableData.NumberOfColumn)
                        cell.Span = Math.Max(tableData.NumberOfColumn - col, 1);
                    col += cell.Span;
                }
            }
            return tableData;
        }
    }
}
