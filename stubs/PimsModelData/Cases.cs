// Stand-in for the product's model data library (PimsModelData): cases, each loaded from a
// folder CASEn of tables whose cells replace the model's cells in case n.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace Belnelia.SupplyChain.PIMS.PimsModelData
{
    public class PimsCase
    {
        private readonly List<DataTable> m_Changes;

        internal PimsCase(PimsModel model, int caseNumber, List<DataTable> changes)
        {
            PimsModel = model;
            CaseNumber = caseNumber;
            m_Changes = changes;
        }

        public PimsModel PimsModel { get; }
        public int CaseNumber { get; }
        // The folder layout holds no links between cases and no expert flag.
        public int Modifies => 0;
        public bool Expert => false;
        public PimsModelCaseList ModelCases { get; } = new PimsModelCaseList();

        // Raises an error for each change naming a table, row or column the model lacks.
        public void Validate(PimsModel model)
        {
            foreach (DataTable change in m_Changes)
            {
                PimsTable table = model.Tables[change.TableName];
                if (table == null)
                {
                    Report(change.TableName, "", "", "table " + change.TableName);
                    continue;
                }
                foreach (DataColumn column in change.Columns.Cast<DataColumn>().Skip(2))
                    if (table.Columns[column.ColumnName] == null)
                        Report(change.TableName, "", column.ColumnName, "column " + column.ColumnName + " of table " + change.TableName);
                foreach (DataRow row in change.Rows)
                    if (table.Rows[(string)row[0]] == null)
                        Report(change.TableName, (string)row[0], "", "row " + row[0] + " of table " + change.TableName);
            }
        }

        // Puts this case's cells for the table into data, a copy of the model's table. Changes to
        // rows or columns the model lacks are left out (Validate reports them).
        internal void Apply(string tableName, DataTable data)
        {
            foreach (DataTable change in m_Changes.Where(c => c.TableName == tableName))
            {
                foreach (DataRow changed in change.Rows)
                {
                    DataRow target = data.Rows.Cast<DataRow>().FirstOrDefault(r => (string)r[0] == (string)changed[0]);
                    for (int c = 1; target != null && c < change.Columns.Count; c++)
                    {
                        DataColumn column = data.Columns[change.Columns[c].ColumnName];
                        object cell = changed[c];
                        if (column == null || cell is DBNull || cell as string == "")
                            continue;
                        if (column.DataType == typeof(string))
                            target[column] = Convert.ToString(cell, CultureInfo.InvariantCulture);
                        else if (cell is double)
                            target[column] = cell;
                        else if (PimsModel.IsNumber((string)cell, out double value))
                            target[column] = value;
                    }
                }
            }
        }

        private void Report(string table, string row, string col, string what)
        {
            PimsSession.Singleton.PimsMessages.Add(new PimsMessage("IDS_E900", new[] { table }, row, col,
                CaseNumber.ToString(CultureInfo.InvariantCulture), what));
        }
    }

    // Type of PimsCase.ModelCases: the case numbers local models run with in a case. The folder
    // layout has no such entries, so it stays empty.
    public class PimsModelCaseList
    {
        private readonly Dictionary<PimsModel, PimsModelCase> m_Cases = new Dictionary<PimsModel, PimsModelCase>();

        public int Count => m_Cases.Count;
        public bool Contains(PimsModel model) => m_Cases.ContainsKey(model);
        public PimsModelCase this[PimsModel model] => m_Cases.TryGetValue(model, out PimsModelCase c) ? c : null;
    }

    public class PimsModelCase
    {
        public int ModelCaseNumber { get; }
    }
}
