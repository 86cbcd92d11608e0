// Stand-in for the product's model data library: what the derived report tables share (their group
// orders and the building of their data).
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using PimsReporting;

namespace Belnelia.SupplyChain.PIMS.PimsModelData.PimsTableSubclasses
{
    internal static class RptData
    {
        // Group orders of the derived sections. All have five digits, so the ordinal sort of
        // SortByReportGroupOrder agrees with their numeric order. BLNXXX (93000), the submodels
        // (99200 on) and the print tables (99300 on) are numbered by the data source.
        internal const int OrderErrorSummary = 91000;
        internal const int OrderNonDefaultSettings = 91500;
        internal const int OrderBlendComposite = 93100;
        internal const int OrderFormulaBlend = 93500;
        internal const int OrderDistRecursion = 94000;
        internal const int OrderRecursedPropRange = 94500;
        internal const int OrderStreamDisp = 95000;
        internal const int OrderUtilityDisp = 95500;

        // Lines of a text page taken by the page header, the blank lines and the title with its
        // underline; each head row takes two more (itself and the blank line after it).
        private const int PageOverheadLines = 10;

        internal static PimsTable Flag(PimsTable table, int order)
        {
            table.IsToValidationReport = true;
            table.ValidationReportGroupOrder = order.ToString();
            return table;
        }

        // ROWNAMES, TEXT, then value columns of one type.
        internal static DataTable NewData(Type type, params string[] columns)
        {
            DataTable data = PimsModel.NewData("");
            foreach (string column in columns)
            {
                data.Columns.Add(column, type);
            }
            return data;
        }

        // A null value leaves the cell without a value.
        internal static void AddRow(DataTable data, string name, string text, params object[] values)
        {
            DataRow row = data.NewRow();
            row[0] = name;
            row[1] = text ?? "";
            for (int i = 0; i < values.Length; i++)
            {
                row[i + 2] = values[i] ?? DBNull.Value;
            }
            data.Rows.Add(row);
        }

        // The rows of a table that have a value in the column.
        internal static void AddValueRows(DataTable data, PimsTable table, PimsTableColumn column)
        {
            foreach (PimsTableRow row in table.Rows)
            {
                if (row[column] != 1e30)
                {
                    AddRow(data, row.Name, row.Text, row[column]);
                }
            }
        }

        internal static bool IsText(PimsTableColumn column)
        {
            return column.ColumnDataType == typeof(string);
        }

        // A row per tag with the tables that produce it and those that consume it, each named once.
        internal static DataTable Disposition(IEnumerable<PimsTag> tags)
        {
            DataTable data = NewData(typeof(string), "PRODUCED BY", "CONSUMED BY");
            foreach (PimsTag tag in tags)
            {
                AddRow(data, tag.Name, "", string.Join(", ", tag.Produced.Distinct()), string.Join(", ", tag.Consumed.Distinct()));
            }
            return data;
        }

        // The text form of a disposition map: its text columns are narrow, so each table name of a
        // cell goes on a line of its own; the lines are broken into pages of the report's
        // LinesPerPrinterPage, each page repeating the head rows and the later ones starting a new page.
        internal static TableDataList PageText(TableDataList list, TextTableReport report)
        {
            TableDataList pages = new TableDataList();
            foreach (FixPositionTableData table in list)
            {
                List<TableRow> heads = new List<TableRow>();
                FixPositionTableData page = null;
                int lines = 0;
                foreach (TableRow row in table)
                {
                    if (row.AsHead)
                    {
                        heads.Add(row);
                        continue;
                    }
                    int rowLines = 1;
                    foreach (TableCell cell in row)
                    {
                        rowLines = Math.Max(rowLines, Split(cell).Length);
                    }
                    for (int line = 0; line < rowLines; line++)
                    {
                        if (page == null || lines >= Math.Max(1, report.LinesPerPrinterPage - PageOverheadLines - 2 * heads.Count))
                        {
                            page = NewPage(table, report, page == null);
                            pages.AddExistedTable(page);
                            foreach (TableRow head in heads)
                            {
                                CopyRow(page, head, 0);
                            }
                            lines = 0;
                        }
                        CopyRow(page, row, line);
                        lines++;
                    }
                }
            }
            return pages;
        }

        private static FixPositionTableData NewPage(FixPositionTableData table, TextTableReport report, bool first)
        {
            FixPositionColumnSpec[] specs = new FixPositionColumnSpec[table.NumberOfColumn];
            for (int i = 0; i < specs.Length; i++)
            {
                specs[i] = table.GetColumnSpec(i);
            }
            FixPositionTableData page = (FixPositionTableData)report.CreateTableData(specs);
            page.Title = table.Title;
            if (first)
            {
                page.Anchor = table.Anchor;
            }
            else
            {
                page.StartNewPage = true;
            }
            return page;
        }

        private static string[] Split(TableCell cell)
        {
            return (cell.Text ?? "").Split(new[] { ", " }, StringSplitOptions.None);
        }

        private static void CopyRow(FixPositionTableData page, TableRow source, int line)
        {
            TableRow row = page.AddRow();
            row.AsHead = source.AsHead;
            foreach (TableCell sourceCell in source)
            {
                string[] parts = Split(sourceCell);
                TableCell cell = row.AddCell();
                cell.Text = line < parts.Length ? parts[line] : "";
                cell.Align = sourceCell.Align;
                cell.Span = sourceCell.Span;
            }
        }
    }
}
