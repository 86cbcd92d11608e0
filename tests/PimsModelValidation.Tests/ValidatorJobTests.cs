/*
 * Tests whole validation jobs: the order of progress messages sent to the host, validating local
 * models inside a global model, case validation, crude XLS export, the .lst listing, and how
 * messages are split between form callbacks, host callbacks and the suppressed-warnings file. Each
 * test writes a model folder with TestModel and runs Validate through a Host whose callbacks log
 * each call as one string. It then checks the log order, the models' flags, or files left in the
 * model folder. Several tests run Validate first because ValidateCase and printValidation work on
 * a model that has already been validated.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Belnelia.SupplyChain.PIMS.PimsModelData;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;

namespace PimsModelValidation.Tests
{
    public class ValidatorJobTests
    {
        [Fact]
        public void ValidateModel_SendsProgressInOrderAndRecordsInternalTables()
        {
            // Basic's four tables plus PGUESS make the five tables reported in the "Model Has"
            // line.
            using (TestModel tm = new TestModel().Basic().Table("PGUESS", "ROWNAMES,TEXT,X", "R1,,1"))
            {
                PimsModel model = tm.Load();
                Host host = new Host();

                host.Validator.Validate(model);

                string name = Path.GetFileName(tm.Folder);
                // Each entry starts with the severity number the host callback received: 0 for the
                // start and timing lines, 4 for the commence and done lines, 1 for warnings.
                Assert.StartsWith("0 Validation Start: ", host.Log[0]);
                Assert.Equal("0 Commence Processing Model: " + name, host.Log[1]);
                Assert.Equal("0 Model Has: 5 Tables", host.Log[2]);
                Assert.Equal("4 Commence validation model " + name + " ...", host.Log[3]);
                // The last three entries are always the end time, the elapsed time in h:mm:ss
                // form, and then "Validation Done".
                Assert.StartsWith("0 Validation End: ", host.Log[host.Log.Count - 3]);
                Assert.Matches(@"^0 Validation Time: \d+:\d\d:\d\d$", host.Log[host.Log.Count - 2]);
                Assert.Equal("4 Validation Done", host.Log[host.Log.Count - 1]);
                // In SCD1, ANS appears only in MBUYANS with a positive value, so it is consumed
                // but never produced.
                Assert.Contains("1 *** WARNING W040: Stream ANS is not both produced and consumed.", host.Log);
                Assert.False(model.m_bErrorGenerate);
                Assert.True(model.IsValidated);
                // Because the model has PGUESS, validation records PGUESSORIG among its new
                // internal tables.
                Assert.Contains("PGUESSORIG", model.NewInternalTables);
            }
        }

        [Fact]
        public void ValidateGlobalModel_ValidatesEachLocalModelAfterTheGlobalTablesWithItsOwnMessages()
        {
            // The LOCAL subfolder loads as a local model, which becomes ModelTagList[0] of the
            // folder's model.
            using (TestModel tm = new TestModel().Basic()
                .Table("LOCAL/BUY", "ROWNAMES,TEXT,COST", "NAP,Naphtha,50")
                .Table("LOCAL/SCD2", "ROWNAMES,TEXT,NAP", "MBUYNAP,Naphtha,1"))
            {
                PimsModel model = tm.Load();
                PimsModel local = model.Tags.ModelTagList[0];
                Host host = new Host();

                host.Validator.Validate(model);

                int global = host.Log.IndexOf("0 Commence Processing Model: " + Path.GetFileName(tm.Folder));
                int start = host.Log.IndexOf("0 Commence Processing Model: LOCAL");
                int nap = host.Log.IndexOf("1 *** WARNING W040: Stream NAP is not both produced and consumed.");
                int done = host.Log.IndexOf("4 Validation Done");
                int ans = host.Log.IndexOf("1 *** WARNING W040: Stream ANS is not both produced and consumed.");
                // The global model is processed first, then the local one runs from its start line
                // through its NAP warning to its own "Validation Done". The global model's ANS
                // warning is only sent after that.
                Assert.True(0 < global && global < start && start < nap && nap < done && done < ans);
                // The local model has only its own BUY and SCD2, so it reports 2 tables.
                Assert.Equal("0 Model Has: 2 Tables", host.Log[start + 1]);
                // The NAP warning goes to the local model's message file and not the global one's.
                Assert.Contains("Stream NAP", File.ReadAllText(local.FullModelPath + PimsSession.MessageFileName));
                Assert.DoesNotContain("Stream NAP", tm.Read(PimsSession.MessageFileName));
                Assert.True(local.IsValidated);
            }
        }

        // The case belongs to a local model, so its main model is another model.
        [Fact]
        public void ValidateCase_ChangeToMissingTable_FlagsModelAndMainModel()
        {
            // The CASE1 folder under LOCAL defines case 1 of the local model, which changes a
            // table named NOSUCH that the local model does not have.
            using (TestModel tm = new TestModel().Basic()
                .Table("LOCAL/BUY", "ROWNAMES,TEXT,COST", "NAP,Naphtha,50")
                .Table("LOCAL/CASE1/NOSUCH", "ROWNAMES,TEXT,X", "R1,,1"))
            {
                PimsModel model = tm.Load();
                PimsModel local = model.Tags.ModelTagList[0];
                Host host = new Host();
                host.Validator.Validate(model);
                // After the plain Validate neither model has an error, so the flags checked below
                // are set only by ValidateCase.
                Assert.False(model.m_bErrorGenerate || local.m_bErrorGenerate);

                host.Validator.ValidateCase(local.Tags.Cases(1));

                Assert.Contains("2 *** ERROR E900:   Case 1 changes table NOSUCH, which the model does not have.", host.Log);
                // The last log entry is the error assistant's call for E900, and its final field
                // is the model name LOCAL.
                Assert.StartsWith("assist E900|", host.Log.Last());
                Assert.EndsWith("|LOCAL", host.Log.Last());
                Assert.True(local.m_bErrorGenerate);
                // The error in the local model's case also flags the global model.
                Assert.True(model.m_bErrorGenerate);
            }
        }

        [Fact]
        public void CrudeXls_OnePerCrudeSubmodel_WithHeaderRowsAndCaseValues()
        {
            // Case 1 changes SCD1's C1 value for row MBUYANS from 1 to 2.
            using (TestModel tm = new TestModel()
                .Table("CRDDISTL", "ROWNAMES,TEXT", "CD1,Crude unit")
                .Table("SCD1", "ROWNAMES,TEXT,C1,C2", "MBUYANS,Crude,1,", "MSALLPG,LPG,,-0.1")
                .Table("SVAC", "ROWNAMES,TEXT,C1", "MBUYANS,Crude,1")
                .Table("CASE1/SCD1", "ROWNAMES,TEXT,C1", "MBUYANS,,2"))
            {
                PimsModel model = tm.Load();
                model.Settings.DoCrudeXLS = true;
                model.m_CurrentCase = 1;
                Host host = new Host();
                // The case number 1 is padded to six digits in the file name.
                string xls = Path.Combine(tm.Folder, "!SCD1_000001.xls");

                host.Validator.Validate(model);
                // With case 1 current, Validate leaves exactly one '!' file, the one for SCD1. The
                // file is then deleted so that the sheet read below must come from ValidateCase.
                Assert.Equal(new[] { xls }, Directory.GetFiles(tm.Folder, "!*"));
                File.Delete(xls);
                host.Validator.ValidateCase(model.Tags.Cases(1));

                ISheet sheet;
                using (FileStream fs = File.OpenRead(xls))
                    sheet = new HSSFWorkbook(fs).GetSheetAt(0);
                // The helper joins the first four cells of a row; missing cells show as empty.
                Func<int, string> row = r => string.Join("|", Enumerable.Range(0, 4).Select(c => sheet.GetRow(r).GetCell(c)?.ToString()));
                Assert.Equal("* TABLE SCD1 FOR MODEL " + Path.GetFileName(tm.Folder) + "|||", row(0));
                Assert.StartsWith("* IMPORTED FROM SOLUTION AT ", row(1));
                // Rows 2 and 3 are '*' filler rows and row 4 holds the column names. In the data
                // rows, C1 of MBUYANS carries the case value 2 instead of 1, and blank cells stay
                // blank.
                Assert.Equal(new[] { "*|||", "*|||", "ROWNAMES|TEXT|C1|C2", "MBUYANS|Crude|2|", "MSALLPG|LPG||-0.1" },
                    Enumerable.Range(2, 5).Select(row));
                // The sheet ends after the two data rows of SCD1.
                Assert.Null(sheet.GetRow(7));
            }
        }

        [Fact]
        public void PrintValidation_WritesListWithHeaderAndEveryTable()
        {
            using (TestModel tm = new TestModel().Basic())
            {
                PimsModel model = tm.Load();
                Host host = new Host();
                host.Validator.Validate(model);

                // The listing is written as NAME.lst in the model folder.
                host.Validator.printValidation(model, "NAME");

                string text = tm.Read("NAME.lst");
                string nl = Environment.NewLine;
                // The header lines use Environment.NewLine, and the first table follows directly
                // after a blank line.
                Assert.StartsWith(nl + "H E L L O   W O R L D" + nl + "- - - - -   - - - - - " + nl + nl + "TABLE ", text);
                // The listing holds Basic's four tables, in alphabetical order.
                Assert.Equal(new[] { "BUY", "SCD1", "SELL", "UTILBUY" },
                    Regex.Matches(text, @"^TABLE (\w+)", RegexOptions.Multiline).Cast<Match>().Select(m => m.Groups[1].Value));
            }
        }

        [Fact]
        public void Messages_GoToFormOrHostCallbacks_SuppressedOnesToWarningFile()
        {
            // MSGSUP names W040 with SHOWN 1 and E284_1 with 0. SEMPTY is an empty submodel that
            // raises E284_1, and the LOCAL folder adds a local model.
            using (TestModel tm = new TestModel().Basic()
                .Table("MSGSUP", "ROWNAMES,TEXT,SHOWN", "W040,,1", "E284_1,,0")
                .Table("SEMPTY", "ROWNAMES,TEXT,C1")
                .Table("LOCAL/BUY", "ROWNAMES,TEXT,COST", "NAP,Naphtha,50"))
            {
                const string ans = "*** WARNING W040: Stream ANS is not both produced and consumed.";
                string nl = Environment.NewLine;
                Host form = new Host();
                // With bShowForm set, every entry goes through the form callbacks, and none
                // reaches the host's message, assistant or blank callbacks.
                form.Validator.bShowForm = true;
                form.Validator.Validate(tm.Load());
                Host host = new Host();

                host.Validator.Validate(tm.Load());

                Assert.All(form.Log, e => Assert.StartsWith("form", e));
                Assert.Contains("form 1 " + ans, form.Log);
                Assert.Contains("formstatus Validation Done", form.Log);
                Assert.DoesNotContain(host.Log, e => e.StartsWith("form"));
                Assert.Contains("1 " + ans, host.Log);
                // MSGSUP limits warnings only: an error it names still reaches the host.
                Assert.Contains("2 *** ERROR E284_1: Submodel SEMPTY has no rows or no columns.", host.Log);
                Assert.Contains("blank", host.Log);
                // The assistant receives the text without its first 18 characters, "*** WARNING
                // W040: ". It reports a table count of 0, DEFAULT for tables, row and column, and
                // the model's folder name.
                Assert.Contains("assist W040|" + ans.Substring(18) + "|0|DEFAULT|DEFAULT|DEFAULT|" + Path.GetFileName(tm.Folder), host.Log);
                Assert.DoesNotContain(form.Log.Concat(host.Log), e => e.Contains("LPG is not"));
                // With SHOWN 1, the ANS warning reaches the host while the LPG and KWH W040
                // warnings go, in that order, only to SuppressedWarnings.lst.
                Assert.Equal("*** WARNING W040: Stream LPG is not both produced and consumed." + nl
                    + "*** WARNING W040: Utility KWH is not both produced and consumed." + nl, tm.Read("SuppressedWarnings.lst"));
            }
        }
    }
}
