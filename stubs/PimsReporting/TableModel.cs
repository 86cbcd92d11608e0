// Stand-in for the product's reporting library (PimsReporting): the table model that report data
// sources fill and the reports write (table lists, tables, rows, cells, column specs, anchors).
using System.Collections;
using System.Collections.Generic;

namespace PimsReporting
{
    public enum CellAlignment
    {
        Left,
        Right,
        Center
    }

    /// <summary>The tables (pages) that a data source gives for one report section.</summary>
    public class TableDataList : IEnumerable<TableData>
    {
        private readonly List<TableData> m_tables = new List<TableData>();

        public void AddExistedTable(TableData tableData)
        {
            m_tables.Add(tableData);
        }

        public int Count
        {
            get { return m_tables.Count; }
        }

        /// <summary>True when a table has no fixed column positions yet, so a text report must
        /// lay it out (see TextTableReport.FormatTableList).</summary>
        public bool IsFormatedNeeded
        {
            get { return m_tables.Exists(t => !(t is FixPositionTableData)); }
        }

        public IEnumerator<TableData> GetEnumerator()
        {
            return m_tables.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>One table page: title, optional contents anchor and rows.</summary>
    public class TableData : IEnumerable<TableRow>
    {
        private readonly List<TableRow> m_rows = new List<TableRow>();

        internal TableData()
        {
        }

        public string Title { get; set; }
        public TocItem Anchor { get; set; }
        public bool StartNewPage { get; set; }

        public TableRow AddRow()
        {
            TableRow row = new TableRow();
            m_rows.Add(row);
            return row;
        }

        internal void AddExistingRow(TableRow row)
        {
            m_rows.Add(row);
        }

        public IEnumerator<TableRow> GetEnumerator()
        {
            return m_rows.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>A table page laid out at fixed character positions for text output.</summary>
    public class FixPositionTableData : TableData
    {
        private readonly FixPositionColumnSpec[] m_columnSpecs;
        private readonly List<string> m_activeFlags = new List<string>();
        private readonly List<string> m_subTitles = new List<string>();

        internal FixPositionTableData(FixPositionColumnSpec[] columnSpecs)
        {
            m_columnSpecs = columnSpecs;
        }

        /// <summary>True when some cell spans more than one column.</summary>
        public bool HasRowSpan
        {
            get
            {
                foreach (TableRow row in this)
                {
                    foreach (TableCell cell in row)
                    {
                        if (cell.Span > 1)
                            return true;
                    }
                }
                return false;
            }
        }

        public TocItem SubAnchor { get; }
        public string AppendedTitle { get; }

        public int GetSubTitleCount()
        {
            return m_subTitles.Count;
        }

        public string GetSubTitle(int index)
        {
            return m_subTitles[index];
        }

        public int NumberOfColumn
        {
            get { return m_columnSpecs.Length; }
        }

        public FixPositionColumnSpec GetColumnSpec(int index)
        {
            return m_columnSpecs[index];
        }

        /// <summary>Records a flag seen in the table once, in the order first seen.</summary>
        public void AddActiveFlag(string flag)
        {
            if (!string.IsNullOrEmpty(flag) && !m_activeFlags.Contains(flag))
                m_activeFlags.Add(flag);
        }

        public List<string> GetActiveFlags()
        {
            return m_activeFlags;
        }

        /// <summary>The note key of a flag; with no note registered the flag is its own note.</summary>
        public string GetFlagNote(string flag)
        {
            return flag;
        }
    }

    public class TableRow : IEnumerable<TableCell>
    {
        private readonly List<TableCell> m_cells = new List<TableCell>();

        public bool AsHead { get; set; }

        /// <summary>Adds one head cell per header entry. A vertical layout is made by the table
        /// itself for text output, so the vertical arguments change nothing here.</summary>
        public void AddHeads(string[] heads, CellAlignment[] align, string[] widths, bool isVertical = false, int verticalColPosition = 0)
        {
            for (int i = 0; i < heads.Length; i++)
            {
                TableCell cell = AddCell();
                cell.Text = heads[i] ?? "";
                cell.Align = align[i];
                cell.Width = widths[i];
            }
        }

        public TableCell GetCell(int index)
        {
            return m_cells[index];
        }

        public TableCell AddCell()
        {
            TableCell cell = new TableCell();
            m_cells.Add(cell);
            return cell;
        }

        public IEnumerator<TableCell> GetEnumerator()
        {
            return m_cells.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class TableCell
    {
        public string Text { get; set; } = "";
        public CellAlignment Align { get; set; }
        public int Span { get; set; } = 1;
        public bool IsFixedCellLen { get; set; }
        public int FixedCellLen { get; set; }
        public bool IsNumeric { get; set; }
        public double Value { get; set; }
        public int DecimalPoint { get; set; }
        public string SecondRowText { get; set; }
        public string FlagText { get; set; } = "";

        // Head cells carry the HTML width given to AddHeads ("10%").
        internal string Width { get; set; }
    }

    /// <summary>A contents entry: the anchor's name, its shown text and the page it is on.</summary>
    public class TocItem
    {
        public string AnchorName { get; set; }
        public string TextName { get; set; }
        public int PageNumber { get; set; }
    }

    public class FixPositionColumnSpec
    {
        public FixPositionColumnSpec(int startPos, int columnWidth)
        {
            StartPos = startPos;
            ColumnWidth = columnWidth;
        }

        public int StartPos { get; }
        public int ColumnWidth { get; }
    }
}
