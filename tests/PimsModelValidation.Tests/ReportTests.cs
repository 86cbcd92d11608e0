/*
 * Tests the validation reports: the HTML and fixed-position text files that Validate writes into
 * the model folder, how the case number becomes part of the report name, how the table data source
 * numbers, filters and pages tables, and how the text writer lays out one section. Each test
 * writes a throwaway model folder with TestModel. It then either runs a full Validate and reads
 * the file back, or builds the report and data source objects directly and inspects what they
 * return. The private helpers at the end build a data source the way Validator does, render one
 * row as pipe-joined cell texts, and write a single section through a stub data source into an
 * in-memory writer.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using Belnelia.SupplyChain.PIMS.PimsModelData;
using Belnelia.SupplyChain.PIMS.PimsModelValidation;
using PimsReporting;
using Xunit;

namespace PimsModelValidation.Tests
{
    public class ReportTests
    {
        [Fact]
        public void HtmlReport_WrittenInModelFolderWithBannerContentsAndFlaggedTables()
        {
            // PRNTABS lists only BUY, so BUY is the only one of Basic's market tables that gets
            // printed. BLNXXX adds a blending section.
            using (TestModel tm = new TestModel().Basic()
                .Table("PRNTABS", "ROWNAMES,TEXT", "BUY,")
                .Table("BLNXXX", "ROWNAMES,TEXT,PRG", "FIXLPG,LPG share,0.05"))
            {
                // Validate writes Validation.html into the model folder as a side effect, and the
                // test reads that file back rather than inspecting any object.
                new Host().Validator.Validate(tm.Load());

                string html = tm.Read("Validation.html");
                Assert.Contains("<h3><p align=center>PIMS Validation Summary Report</h3>", html);
                Assert.Contains("Model: " + Path.GetFileName(tm.Folder) + "</br>", html);
                Assert.Contains("<a href=\"#Blending Data\">Blending Data</a>", html);
                Assert.Contains("<a href=\"#Submodels\">Submodels</a>", html);
                Assert.Contains("<a href=\"#Print Tables\">Print Tables</a>", html);
                // The ANS row comes from BUY and prints its cost of 60 with four decimals, as
                // 60.0000.
                Assert.Contains("<tr><td align=left>ANS</td><td align=left>Crude</td><td align=right>60.0000</td>", html);
                Assert.Contains("<tr><td align=left>FIXLPG</td><td align=left>LPG share</td><td align=right>0.0500</td>", html);
                // MSALLPG comes from submodel SCD1, which is printed although PRNTABS does not
                // list it. Its -0.1 prints as -0.1000.
                Assert.Contains("<tr><td align=left>MSALLPG</td><td align=left>LPG</td><td align=right>-0.1000</td>", html);
                // SELL and UTILBUY are model tables that PRNTABS does not list, so neither gets a
                // section heading.
                Assert.DoesNotContain("<h3>SELL</h3>", html);
                Assert.DoesNotContain("<h3>UTILBUY</h3>", html);
            }
        }

        [Fact]
        public void TextReport_NamedByCaseWithColumnsAtFixedPositions()
        {
            // The second Table("BUY") call rewrites BUY.csv after Basic has written it, so the
            // loaded BUY has both a COST column and a MAX column.
            using (TestModel tm = new TestModel().Basic()
                .Table("BUY", "ROWNAMES,TEXT,COST,MAX", "ANS,Crude,60,100")
                .Table("PRNTABS", "ROWNAMES,TEXT", "BUY,"))
            {
                PimsModel model = tm.Load();
                // Case 7 makes the text report file Validation007.txt, which is the name read
                // below.
                model.m_CurrentCase = 7;
                new Host().Validator.Validate(model);

                // Only the ANS row of BUY carries 60.0000, so Single finds exactly that line.
                string line = tm.Read("Validation007.txt").Split('\n').Single(l => l.Contains("60.0000"));
                // Each column sits at a fixed offset: the row name at 1, the text at 12 padded to
                // width 6, COST right-aligned in 11 characters from 40, and MAX in 11 characters
                // from 52.
                Assert.Equal("ANS", line.Substring(1, 3));
                Assert.Equal("Crude ", line.Substring(12, 6));
                Assert.Equal("    60.0000", line.Substring(40, 11));
                Assert.Equal("   100.0000", line.Substring(52, 11));
            }
        }

        [Fact]
        public void ReportName_PadsTheCaseToThreeDigitsForBothReports()
        {
            using (TestModel tm = new TestModel().Basic())
            {
                PimsModel model = tm.Load();
                // Each pair is a case number and its expected name part. Case 7 gives "007" and 42
                // gives "042". 1234 is longer than three digits and stays whole, and case 0 gives
                // no case part at all.
                foreach (var c in new[] { Tuple.Create(7, "007"), Tuple.Create(42, "042"), Tuple.Create(1234, "1234"), Tuple.Create(0, "") })
                {
                    model.m_CurrentCase = c.Item1;
                    // Both reports are built without running Validate, so SettingReportName is
                    // already set by each constructor from m_CurrentCase.
                    var html = new ValidationHtmlReport(model, new List<PimsSolutionInfo> { new PimsSolutionInfo() }, model.Tables);
                    var text = new ValidationTextReport(model, new PimsSolutionInfo(), model.Tables);
                    Assert.Equal(c.Item2, html.SettingReportName);
                    Assert.Equal(c.Item2, text.SettingReportName);
                }
            }
        }

        [Fact]
        public void DataSource_NumbersPrintTabsBlendAndSubmodelsAndSkipsUnflaggedOrEmptyTables()
        {
            // This model does not use Basic. A and C have a row while B and E are empty, and
            // PRNTABS flags all four in the order E, A, B, C. UTILBUY exists but is not flagged.
            using (TestModel tm = new TestModel()
                .Table("A", "ROWNAMES,TEXT,X", "R,,1")
                .Table("B", "ROWNAMES,TEXT,X")
                .Table("C", "ROWNAMES,TEXT,X", "R,,1")
                .Table("E", "ROWNAMES,TEXT,X")
                .Table("PRNTABS", "ROWNAMES,TEXT", "E,", "A,", "B,", "C,")
                .Table("BLNXXX", "ROWNAMES,TEXT,P", "FIX,,1")
                .Table("SCD1", "ROWNAMES,TEXT,X", "R,,1")
                .Table("SRFM", "ROWNAMES,TEXT,X", "R,,1")
                .Table("UTILBUY", "ROWNAMES,TEXT,COST", "KWH,,1"))
            {
                PimsModel model = tm.Load();
                var report = new ValidationHtmlReport(model, new List<PimsSolutionInfo> { new PimsSolutionInfo() }, model.Tables);
                using (var ds = NewSource(model, null))
                {
                    // HtmlData is switched on before any table is requested; the later test shows
                    // that with neither data flag set, nothing is returned.
                    ds.HtmlData = true;
                    string[] orders = new[] { "E", "A", "B", "C", "BLNXXX", "SCD1", "SRFM" }
                        .Select(n => model.Tables[n].ValidationReportGroupOrder).ToArray();
                    // Printed tables fall in the 9930x range, BLNXXX gets 93000, and submodels
                    // fall in 9920x, with SCD1 at 99200 and SRFM at 99201.
                    Assert.Equal(new[] { "99301", "99300", "99302", "99303", "93000", "99200", "99201" }, orders);
                    // A is flagged and has a row, so it yields data. B is flagged but empty and
                    // UTILBUY is not flagged, so both yield null.
                    Assert.NotNull(ds.GetTableDataList(report, "A"));
                    Assert.Null(ds.GetTableDataList(report, "B"));
                    Assert.Null(ds.GetTableDataList(report, "UTILBUY"));
                }
            }
        }

        [Fact]
        public void DataSource_PrefersHtmlPagesColumnsAndFormatsValues()
        {
            // A's column Text is left out, as TEXT is, and the rest still fill their pages.
            using (TestModel tm = new TestModel()
                .Table("A", "ROWNAMES,TEXT,Text,V1,V2,V3,V4", "R1,Row one,note,1.5,,2,3")
                .Table("PRNTABS", "ROWNAMES,TEXT", "A,"))
            {
                PimsModel model = tm.Load();
                // NarrowTable reuses A's DataTable under the name N, flagged for the report and
                // paging at four columns.
                var narrow = new NarrowTable(model.Tables["A"].DataView.Table);
                var text = new ValidationTextReport(model, new PimsSolutionInfo(), model.Tables);
                var html = new ValidationHtmlReport(model, new List<PimsSolutionInfo> { new PimsSolutionInfo() }, model.Tables);
                // N is appended as the extra table, after every model table.
                using (var ds = NewSource(model, narrow))
                {
                    // Neither HtmlData nor TextData is set yet, so even the flagged table A yields
                    // null.
                    Assert.Null(ds.GetTableDataList(text, "A"));
                    ds.HtmlData = true;
                    ds.TextData = true;
                    // With both flags on, the text report receives the HTML layout: column 1
                    // starts at 3, against 12 once HtmlData is turned off below.
                    var both = (FixPositionTableData)ds.GetTableDataList(text, "A").Single();
                    Assert.Equal(3, both.GetColumnSpec(1).StartPos);
                    // Row 1 shows numbers formatted to four decimals (1.5 becomes 1.5000 and 2
                    // becomes 2.0000) and the blank V2 left blank. The note from column Text does
                    // not appear.
                    Assert.Equal("R1|Row one|1.5000||2.0000|3.0000|", Cells(both, 1));
                    // Row 0 is the header row. At four columns a page, ROWNAMES and TEXT repeat on
                    // each page, and the four value columns split two and two.
                    Assert.Equal("ROWNAMES|TEXT|V1|V2", Cells(ds.GetTableDataList(html, "N").First(), 0));
                    Assert.Equal("ROWNAMES|TEXT|V3|V4", Cells(ds.GetTableDataList(html, "N").Last(), 0));

                    ds.HtmlData = false;
                    var txt = (FixPositionTableData)ds.GetTableDataList(text, "A").Single();
                    // With only TextData on, column 1 moves to 12, the same offset the text-report
                    // test above finds in the written file.
                    Assert.Equal(12, txt.GetColumnSpec(1).StartPos);
                    Assert.Equal("R1|Row one|1.5000||2.0000|3.0000|", Cells(txt, 1));
                    // The text report still splits N into two pages.
                    Assert.Equal(2, ds.GetTableDataList(text, "N").Count);

                    // With ExtendedTags on, N comes back as a single table for both reports, and
                    // its one data row keeps all four values.
                    model.Settings.ExtendedTags = true;
                    Assert.Equal(1, ds.GetTableDataList(text, "N").Count);
                    Assert.Equal("R1|Row one|1.5000||2.0000|3.0000|", Cells(ds.GetTableDataList(html, "N").Single(), 1));
                }
            }
        }

        [Fact]
        public void TextWriter_LaysOutTitleAlignmentSpansSecondRowAndFlagNotes()
        {
            // The flag text is 170 characters: 85 'n' followed by 85 't'.
            string longFlag = new string('n', 85) + new string('t', 85);
            // There are four columns, starting at 1, 10, 21 and 32 with widths 8, 10, 10 and 6, so
            // a full line ends at index 37.
            string output = WriteSection("Yields", new[] { Spec(1, 8), Spec(10, 10), Spec(21, 10), Spec(32, 6) }, t =>
            {
                // In row 1, 1.5 with two decimals becomes "1.50", right-aligned with its flag so
                // that "1.50*" ends at 19, the end of column 2. "xyz" is centred in column 3 at
                // 24–26, which is (10 - 3) / 2 = 3 past 21.
                TableRow row = t.AddRow();
                Cell(row, "AB", CellAlignment.Left);
                TableCell number = Cell(row, null, CellAlignment.Right);
                number.IsNumeric = true;
                number.Value = 1.5;
                number.DecimalPoint = 2;
                number.FlagText = "*";
                Cell(row, "xyz", CellAlignment.Center);
                Cell(row, "E", CellAlignment.Left);
                // In row 2, "span" covers columns 1 and 2 and ends at 19. "r" is right-aligned to
                // 30, and its second-row text "2nd" is placed on an extra line with the flag "+"
                // after it, ending at 30.
                row = t.AddRow();
                Cell(row, "span", CellAlignment.Right).Span = 2;
                TableCell second = Cell(row, "r", CellAlignment.Right);
                second.SecondRowText = "2nd";
                second.FlagText = "+";
                Cell(row, "z", CellAlignment.Left);
                // In row 3, "L" is followed by its long flag, and the result is cut to column 1's
                // width of 8, leaving "L" and seven 'n'.
                Cell(t.AddRow(), "L", CellAlignment.Left).FlagText = longFlag;
            });

            string pad = new string(' ', 30);
            // The expected output has the title indented 30 spaces and underlined by '=' to its
            // own length. After a blank line, each flag is listed as two spaces, the flag, a space
            // and its text. The 170-character flag text is split into two 85-character lines, and
            // the flag is repeated on each.
            Assert.Equal(string.Join("\n",
                " ", "", pad + "Yields", pad + "======", " ",
                " AB            1.50*    xyz     E     ",
                "                span          r z     ",
                "                           2nd+       ",
                " Lnnnnnnn",
                "", "  * *", "  + +",
                "  " + longFlag + " " + new string('n', 85),
                "  " + longFlag + " " + new string('t', 85), ""), output);
        }

        [Fact]
        public void TextWriter_RejectsTextRunningIntoTheNextColumn()
        {
            // Column 1 spans 1–8, but column 2 starts at 5, so the eight letters "ABCDEFGH" in
            // column 1 run into it.
            Exception e = Assert.Throws<Exception>(() => WriteSection("Bad", new[] { Spec(1, 8), Spec(5, 4) }, t =>
            {
                TableRow row = t.AddRow();
                Cell(row, "ABCDEFGH", CellAlignment.Left);
                Cell(row, "X", CellAlignment.Left);
            }));
            // The message names both the section and the report file.
            Assert.StartsWith("Exception was thrown when section Bad of report Validation.txt", e.Message);
            Assert.Contains("Reason: Data error in the table data", e.Message);
        }

        // The data source as Validator builds it, over every model table and optionally one more.
        private static ValidationModelTablesDataSrc NewSource(PimsModel model, PimsTable extra)
        {
            // Every model table is fetched again by name through GetTable before being added to
            // the new collection.
            var tables = new PimsTableCollection();
            foreach (PimsTable table in model.Tables)
                tables.Add(model.GetTable(table.TableName));
            if (extra != null)
                tables.Add(extra);
            // The solution list holds one null entry.
            return new ValidationModelTablesDataSrc(model, new List<PimsSolutionInfo> { null }, tables);
        }

        /// <summary>
        /// Row 0 of a paged table is its header row, so index 1 is the first data row.
        /// </summary>
        private static string Cells(TableData table, int row)
        {
            return string.Join("|", table.ElementAt(row).Select(c => c.Text));
        }

        /// <summary>
        /// The text report is built over an empty table collection, so the only table written is
        /// the one the Source stub supplies. Output is collected in a Recorder, which ends every
        /// line with '\n'.
        /// </summary>
        private static string WriteSection(string name, FixPositionColumnSpec[] specs, Action<FixPositionTableData> fill)
        {
            using (TestModel tm = new TestModel().Basic())
            {
                var report = new ValidationTextReport(tm.Load(), new PimsSolutionInfo(), new PimsTableCollection());
                var writer = new Recorder();
                report.WriteSectionTables(name, new Source(specs, fill), writer);
                return writer.Text.ToString();
            }
        }

        private static FixPositionColumnSpec Spec(int start, int width)
        {
            return new FixPositionColumnSpec(start, width);
        }

        private static TableCell Cell(TableRow row, string text, CellAlignment align)
        {
            // Cells are appended in order, so the order of Cell calls sets the column each cell
            // falls in; a spanning cell moves later cells to the right.
            TableCell cell = row.AddCell();
            cell.Text = text;
            cell.Align = align;
            return cell;
        }

        // A flagged table that pages at 4 columns, fewer than the 8 of ExtendedTags.
        private sealed class NarrowTable : PimsTable
        {
            public NarrowTable(DataTable data) : base("N", data)
            {
                // Without this flag the data source would skip N, just as it skipped the unflagged
                // UTILBUY.
                IsToValidationReport = true;
            }

            public override int ColumnPerPage => 4;
        }

        // One table of the test's own, titled with the section name.
        private sealed class Source : IPimsTableReportDataSrc
        {
            private readonly FixPositionColumnSpec[] m_Specs;
            private readonly Action<FixPositionTableData> m_Fill;

            public Source(FixPositionColumnSpec[] specs, Action<FixPositionTableData> fill)
            {
                m_Specs = specs;
                m_Fill = fill;
            }

            public TableDataList GetTableDataList(IPimsTableReport report, string sectionName)
            {
                // The table is created by the report itself, so for a ValidationTextReport the
                // cast to FixPositionTableData holds, and the column specs are the test's own.
                var table = (FixPositionTableData)report.CreateTableData(m_Specs);
                table.Title = sectionName;
                m_Fill(table);
                var list = new TableDataList();
                list.AddExistedTable(table);
                return list;
            }
        }

        /// <summary>
        /// Line ends are always '\n', so the expected strings in the writer tests do not depend on
        /// Environment.NewLine.
        /// </summary>
        private sealed class Recorder : ITextWriter
        {
            public readonly StringBuilder Text = new StringBuilder();

            public void WriteSingleLine(string line)
            {
                Text.Append(line).Append('\n');
            }

            public void WriteString(string text)
            {
                Text.Append(text);
            }

            public void WriteString(char c, int count)
            {
                Text.Append(c, count);
            }

            public void WriteLineTerminator()
            {
                Text.Append('\n');
            }
        }
    }
}
