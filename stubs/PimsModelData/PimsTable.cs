// Stand-in for the product's model data library (PimsModelData): tables on a System.Data.DataTable
// (column 0 ROWNAMES, column 1 TEXT, then the value columns), their rows and columns, the table
// collection and the table kinds.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using Belnelia.SupplyChain.PIMS.PimsModelData.PimsTableSubclasses;
using PimsReporting;

namespace Belnelia.SupplyChain.PIMS.PimsModelData
{
    public partial class PimsTable
    {
        public const double NoValue = 1e30;

        private PimsTableRowList m_Rows;
        private PimsTableColumnList m_Columns;

        public PimsTable(string tableName, DataTable data)
        {
            TableName = tableName;
            DataView = new DataView(data);
        }

        public string TableName { get; }
        public DataView DataView { get; }
        internal PimsModel Model { get; set; }

        public bool IsToValidationReport { get; set; }
        public string ValidationReportGroupOrder { get; set; } = "";

        // Built on first use, so a subclass may fill its DataTable in its own constructor.
        public PimsTableRowList Rows => m_Rows ?? (m_Rows = new PimsTableRowList(this));
        public PimsTableColumnList Columns => m_Columns ?? (m_Columns = new PimsTableColumnList(DataView.Table));

        // Layout used by the report data source; report tables may override it.
        public virtual int ColumnPerPage => 8;
        public virtual string TableRowNameHeader => "ROWNAMES";
        public virtual bool HasTextColumn => DataView.Table.Columns.Contains("TEXT");
        public int TextColPosition => 1;
        public virtual bool IsVertical => false;
        public virtual int? VerticalColPosition => null;
        public virtual bool HasFixedColumnHeaderLength => false;
        public virtual Dictionary<int, int> FixedColumnHeaderLength { get; } = new Dictionary<int, int>();
        public virtual CellAlignment? DataCellAlignment => null;
        public virtual Dictionary<int, CellAlignment> DataCellPosAlignment => null;

        public virtual TableDataList AdjustHtmlDataList(TableDataList list) => list;
        public virtual TableDataList AdjustTextDataList(TableDataList list) => list;
        public virtual TableDataList MakeVerticalTextText(TableDataList list) => list;

        public virtual void SetupPimsSession()
        {
        }

        public PimsTable ReplicateTable(string newName)
        {
            DataTable copy = DataView.Table.Copy();
            copy.TableName = newName;
            return new PimsTable(newName, copy) { Model = Model };
        }

        public void PrintValidation(TextWriter writer)
        {
            writer.WriteLine("TABLE " + TableName);
            writer.WriteLine(string.Join("\t", new[] { "ROWNAMES", "TEXT" }.Concat(Columns.Select(c => c.Name))));
            foreach (PimsTableRow row in Rows)
            {
                IEnumerable<string> cells = Columns.Select(c => c.ColumnDataType == typeof(string)
                    ? row.XTableRow[c.Name] as string
                    : row[c] == NoValue ? "" : row[c].ToString(CultureInfo.InvariantCulture));
                writer.WriteLine(string.Join("\t", new[] { row.Name, row.Text }.Concat(cells)));
            }
            writer.WriteLine();
        }
    }

    public class PimsTableColumn
    {
        internal PimsTableColumn(DataColumn column)
        {
            Name = column.ColumnName;
            ColumnDataType = column.DataType;
        }

        public string Name { get; }
        public Type ColumnDataType { get; }
    }

    public class PimsTableColumnList : IEnumerable<PimsTableColumn>
    {
        internal PimsTableColumnList(DataTable data)
        {
            // The value columns follow ROWNAMES and TEXT.
            ColumnList = data.Columns.Cast<DataColumn>().Skip(2).Select(c => new PimsTableColumn(c)).ToList();
        }

        public List<PimsTableColumn> ColumnList { get; }
        public PimsTableColumn this[string columnName] => ColumnList.Find(c => c.Name == columnName);

        public IEnumerator<PimsTableColumn> GetEnumerator() => ColumnList.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    // Type of PimsTableRow.SystemKey, .Material and .Utility.
    public class PimsRowKeyField
    {
        internal PimsRowKeyField(string value)
        {
            Value = value;
        }

        public string Value { get; }

        public static explicit operator string(PimsRowKeyField field) => field.Value;
    }

    public class PimsTableRow
    {
        private readonly PimsTable m_Table;

        internal PimsTableRow(PimsTable table, DataRow row)
        {
            m_Table = table;
            XTableRow = row;
        }

        public DataRow XTableRow { get; }
        public string Name => XTableRow[0] as string ?? "";
        public string Text => XTableRow[1] as string ?? "";

        // A cell without a value, or a text cell, reads 1e30.
        public double this[PimsTableColumn column] => XTableRow[column.Name] is double d ? d : PimsTable.NoValue;

        public List<PimsTableColumn> SparseColumnEntries => m_Table.Columns.ColumnList.FindAll(c => this[c] != PimsTable.NoValue);

        // The first four characters of the name are its key, the rest names its tag.
        public PimsRowKeyField SystemKey => new PimsRowKeyField(Name.Length > 4 ? Name.Substring(0, 4) : Name);
        public PimsRowKeyField Material => new PimsRowKeyField(TagName(n => m_Table.Model.Tags.Materials(n) != null));
        public PimsRowKeyField Utility => new PimsRowKeyField(TagName(n => m_Table.Model.Tags.Utilities(n) != null));

        // Field[0] is the base name and Field[1] the period of a period row; other rows have the
        // whole name and null.
        public string[] Field
        {
            get
            {
                string name = Name;
                string period = null;
                if (m_Table.Model != null && m_Table.Model.IsPeriodic)
                {
                    foreach (PimsPeriod p in m_Table.Model.Tags.PeriodTagList)
                    {
                        if (name.Length > p.PeriodName.Length && name.EndsWith(p.PeriodName, StringComparison.Ordinal)
                            && (period == null || p.PeriodName.Length > period.Length))
                            period = p.PeriodName;
                    }
                }
                return period == null ? new[] { name, null } : new[] { name.Substring(0, name.Length - period.Length), period };
            }
        }

        private string TagName(Func<string, bool> isTag)
        {
            string tag = Name.Length > 4 ? Name.Substring(4) : "";
            return m_Table.Model != null && isTag(tag) ? tag : null;
        }
    }

    public class PimsTableRowList : IEnumerable<PimsTableRow>
    {
        internal PimsTableRowList(PimsTable table)
        {
            RowList = table.DataView.Table.Rows.Cast<DataRow>().Select(r => new PimsTableRow(table, r)).ToList();
        }

        public List<PimsTableRow> RowList { get; }
        public PimsTableRow this[string rowName] => RowList.Find(r => r.Name == rowName);
        public List<PimsTableRow> ToList() => new List<PimsTableRow>(RowList);

        public IEnumerator<PimsTableRow> GetEnumerator() => RowList.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class PimsTableCollection : IEnumerable<PimsTable>
    {
        private List<PimsTable> m_Tables = new List<PimsTable>();

        public PimsTable this[string tableName] => m_Tables.Find(t => t.TableName == tableName);
        public PimsTable this[int index] => m_Tables[index];
        public int Count => m_Tables.Count;

        public void Add(PimsTable table) => m_Tables.Add(table);
        public void Remove(PimsTable table) => m_Tables.Remove(table);
        public bool Contains(string tableName) => this[tableName] != null;
        public void Clear() => m_Tables.Clear();
        public List<PimsTable> ToList() => new List<PimsTable>(m_Tables);

        // Stable sorts (OrderBy), ordinal on the key.
        public void Sort() => SortByTableName();
        public void SortByTableName() => m_Tables = m_Tables.OrderBy(t => t.TableName, StringComparer.Ordinal).ToList();

        // Tables without a report group order go after those with one.
        public void SortByReportGroupOrder()
        {
            m_Tables = m_Tables.OrderBy(t => string.IsNullOrEmpty(t.ValidationReportGroupOrder) ? 1 : 0)
                .ThenBy(t => t.ValidationReportGroupOrder ?? "", StringComparer.Ordinal).ToList();
        }

        public void Validate()
        {
            foreach (PimsTable table in m_Tables)
                table.Validate();
        }

        public IEnumerator<PimsTable> GetEnumerator() => m_Tables.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Belnelia.SupplyChain.PIMS.PimsModelData.PimsTableSubclasses
{
    // A submodel table: see PimsModel.IsSubmodelName for the naming rule.
    public class PimsTableSubmodel : PimsTable
    {
        public PimsTableSubmodel(string tableName, DataTable data) : base(tableName, data)
        {
        }

        // The host disables a submodel it leaves out of the run.
        public bool IsDisabled { get; set; }

        // A crude unit submodel: CRDDISTL names it, with or without its leading 'S'.
        public bool IsCrudeSubmodel
        {
            get
            {
                PimsTableRowList crudeUnits = Model.CRDDISTL.Rows;
                return crudeUnits[TableName] != null || crudeUnits[TableName.Substring(1)] != null;
            }
        }
    }

    // Table MSGSUP: each row names a message ID, its first value column how many messages of that
    // ID are shown before the rest are suppressed (no value: all are suppressed).
    public class PimsTableThirdNorm : PimsTable
    {
        public PimsTableThirdNorm(string tableName, DataTable data) : base(tableName, data)
        {
        }

        public override void SetupPimsSession()
        {
            PimsTableColumn first = Columns.ColumnList.FirstOrDefault();
            foreach (PimsTableRow row in Rows)
            {
                double shown = first == null ? NoValue : row[first];
                PimsSession.Singleton.SuppressMessages(row.Name, shown == NoValue ? 0 : (int)shown);
            }
        }
    }

    // Table REPORT: the report settings it holds feed the matrix engine, which is not rebuilt, so
    // its session setup is the base one.
    public class PimsTableREPORT : PimsTable
    {
        public PimsTableREPORT(string tableName, DataTable data) : base(tableName, data)
        {
        }
    }
}
