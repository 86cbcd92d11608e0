/*
 * Tests single validation rules: how IVol is derived for stream tags and copied to depot
 * materials, how submodel rows mark materials as produced or consumed, the W040, W012, W737 and
 * E278 checks, how pumpMessages formats queued messages, and how a failure inside a local model's
 * pass is handled. The Hooked helper builds a Validator whose message callback logs "<severity>
 * <text>" and then runs a hook while Validate is still running. A test can use that hook to change
 * model state at a chosen step, or to make the host throw. Messages and Usage pick results out of
 * the log and the model's tags.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Belnelia.SupplyChain.PIMS.PimsModelData;
using Belnelia.SupplyChain.PIMS.PimsModelValidation;
using Xunit;

namespace PimsModelValidation.Tests
{
    public class ValidatorRuleTests
    {
        /// <summary>
        /// E278Tail is the ending that every E278 text checked here shares.
        /// </summary>
        private const string E278Tail = ", neither in its base row nor in some of its period rows.";

        // A host whose message callback records "<severity> <text>" and then runs the hook, which
        // runs inside Validate at the point the message is sent.
        private static Validator Hooked(List<string> log, Action<string> hook)
        {
            // The form and status callbacks are null, while the assistant and blank callbacks do
            // nothing, so the log receives only message callback entries.
            return new Validator(null, null, (severity, message) =>
            {
                log.Add(severity + " " + message);
                hook(message);
            }, (id, message, tableCount, tables, row, col, modelName, modelType) => { }, () => { });
        }

        // The messages of one ID the host received, without the error assistant's entries.
        private static string[] Messages(List<string> log, string id)
        {
            // Assistant entries start with "assist" and are dropped; the ID is matched with its
            // spaces and colon so that, for example, E278 does not match E2781.
            return log.Where(l => !l.StartsWith("assist") && l.Contains(" " + id + ": ")).ToArray();
        }

        private static string Usage(PimsModel model, string tag)
        {
            // A name is looked up first as a material, then as a utility. The result reads usage,
            // a colon, the producing submodels, a slash, and the consuming submodels, so
            // "Consumed:/SCD1" means consumed by SCD1 only.
            PimsTag t = (PimsTag)model.Tags.Materials(tag) ?? model.Tags.Utilities(tag);
            return t.TagMap[(int)DateType.DateTwoUsage] + ":" + string.Join(",", t.Produced) + "/" + string.Join(",", t.Consumed);
        }

        // Validates a fresh load; at "Processing stream tags ..." the hook sets the buy/sell flags
        // (IBuy ISell), SET's IVol and depot D1's SET. Gives name:model IVol/depot IVol.
        private static string StreamTags(TestModel tm, bool volumeBasis)
        {
            // Every call loads the model afresh, so both calls in the test start from the same
            // files and the same flags.
            PimsModel model = tm.Load();
            model.Settings.VolumeBasis = volumeBasis;
            PimsModelTags depot = model.Tags.DepotTagList[0].Tags;
            Validator validator = Hooked(new List<string>(), message =>
            {
                // The hook acts only when stream tag processing is announced, so the flags are in
                // place before IVol is derived.
                if (message != "Processing stream tags ...")
                    return;
                // Each entry reads name, IBuy and ISell.
                foreach (string flags in new[] { "BS 1 2", "B 1 -99", "SO 0 1", "SX 0 2", "GRP 1 2" })
                {
                    string[] f = flags.Split(' ');
                    model.Tags.Materials(f[0]).IBuy = int.Parse(f[1]);
                    model.Tags.Materials(f[0]).ISell = int.Parse(f[2]);
                }
                // SET gets an IVol before processing, in the model as 4 and in depot D1 as 7.
                model.Tags.Materials("SET").IVol = 4;
                depot.Materials("SET").IVol = 7;
            });

            validator.Validate(model);

            return string.Join(" ", model.Tags.MaterialList.Select(m => m.Name + ":" + m.IVol + "/" + depot.Materials(m.Name).IVol));
        }

        [Fact]
        public void StreamTags_IVolFromBuySellOrVolumeBasis_CopiedToUnsetDepotMaterialsExceptGroups()
        {
            using (TestModel tm = new TestModel()
                .Table("BUY", "ROWNAMES,TEXT,COST", "BS,,1", "B,,1", "SO,,1", "SX,,1", "NO,,1", "SET,,1", "GRP,,1")
                .Table("GROUPS", "ROWNAMES,TEXT,X", "GRP,,1")
                .Table("DEPOTS", "ROWNAMES,TEXT,X", "D1,,1"))
            {
                // Without volume basis: BS (IBuy 1, ISell 2) gives -2, B (1, -99) gives -1, SO (0,
                // 1) gives 2, SX (0, 2) gives -3, and the unflagged NO gives 0. The depot receives
                // the model's value except where it was set (SET keeps 7) and for the group GRP,
                // whose model -2 is not copied.
                Assert.Equal("BS:-2/-2 B:-1/-1 SO:2/2 SX:-3/-3 NO:0/0 SET:4/7 GRP:-2/-99", StreamTags(tm, false));
                // With volume basis, every model material gets IVol 1, even SET, which the hook
                // set to 4. The depot keeps SET's 7 and GRP's -99.
                Assert.Equal("BS:1/1 B:1/1 SO:1/1 SX:1/1 NO:1/1 SET:1/7 GRP:1/-99", StreamTags(tm, true));
            }
        }

        [Fact]
        public void MarketRows_MarkProducedOrConsumed_IgnoreEmptyAndSmall_EmptySubmodelRaisesE284_DisabledIsSkipped()
        {
            // In SCD1, a positive coefficient marks a consumer (MBUYANS, MBUYKWH) and a negative
            // one a producer (MSALLPG, PEXCGAS). NAP's -1e-10 is too small to count, and the row
            // OTHROTH marks nothing. SEMPTY has no rows, SNOCOL has no value columns, and SOFF
            // would produce OTH.
            using (TestModel tm = new TestModel()
                .Table("BUY", "ROWNAMES,TEXT,COST", "ANS,,1", "GAS,,1", "NAP,,1", "OTH,,1")
                .Table("SELL", "ROWNAMES,TEXT,PRICE", "LPG,,1")
                .Table("UTILBUY", "ROWNAMES,TEXT,COST", "KWH,,1")
                .Table("SCD1", "ROWNAMES,TEXT,C1,C2", "MBUYANS,,1,", "MSALLPG,,-0.1,", "PEXCGAS,,,-2",
                    "PEXCNAP,,,-1e-10", "MBUYKWH,,0.02,", "OTHROTH,,-1,1")
                .Table("SEMPTY", "ROWNAMES,TEXT,C1")
                .Table("SNOCOL", "ROWNAMES,TEXT", "MSALLPG,")
                .Table("SOFF", "ROWNAMES,TEXT,C1", "MSALOTH,,-1"))
            {
                PimsModel model = tm.Load();
                // SOFF is disabled before Validate, so OTH stays unused and SOFF raises no E284_1.
                model.Submodels.Find(s => s.TableName == "SOFF").IsDisabled = true;
                Host host = new Host();

                host.Validator.Validate(model);

                Assert.Equal("Consumed:/SCD1", Usage(model, "ANS"));
                Assert.Equal("Produced:SCD1/", Usage(model, "LPG"));
                Assert.Equal("Produced:SCD1/", Usage(model, "GAS"));
                Assert.Equal("None:/", Usage(model, "NAP"));
                Assert.Equal("None:/", Usage(model, "OTH"));
                Assert.Equal("Consumed:/SCD1", Usage(model, "KWH"));
                Assert.Equal(new[]
                {
                    "2 *** ERROR E284_1: Submodel SEMPTY has no rows or no columns.",
                    "2 *** ERROR E284_1: Submodel SNOCOL has no rows or no columns."
                }, Messages(host.Log, "E284_1"));
            }
        }

        [Fact]
        public void W040_OneSidedStreamsAndIdleUtilities_AlternateTagsShareUsage()
        {
            // PRD is only produced and CON is only consumed. ORIG is produced while its alternate
            // ALT is consumed, and FUEL is produced while its alternate ALTF is consumed. KWH is
            // both produced and consumed, and STM appears in no submodel row.
            using (TestModel tm = new TestModel()
                .Table("BUY", "ROWNAMES,TEXT,COST", "PRD,,1", "CON,,1", "BOTH,,1", "IDLE,,1", "ORIG,,1")
                .Table("UTILBUY", "ROWNAMES,TEXT,COST", "KWH,,1", "STM,,1", "FUEL,,1")
                .Table("ALTTAGS", "ROWNAMES,TEXT", "ALT,ORIG", "ALTF,FUEL")
                .Table("SCD1", "ROWNAMES,TEXT,C1", "MSALPRD,,-1", "MBUYCON,,1", "MSALBOTH,,-1", "MBUYBOTH,,1",
                    "MSALORIG,,-1", "MBUYALT,,1", "MSALKWH,,-1", "MBUYKWH,,1", "MSALFUEL,,-1", "MBUYALTF,,1"))
            {
                Host host = new Host();

                host.Validator.Validate(tm.Load());

                // The alternate tags share usage, so ORIG and FUEL raise nothing. The unused
                // stream IDLE raises nothing, but the unused utility STM does.
                Assert.Equal(new[]
                {
                    "1 *** WARNING W040: Stream PRD is not both produced and consumed.",
                    "1 *** WARNING W040: Stream CON is not both produced and consumed.",
                    "1 *** WARNING W040: Utility STM is not both produced and consumed."
                }, Messages(host.Log, "W040"));
            }
        }

        [Fact]
        public void Blnxxx_W012WithoutIt_W737OncePerMissingBaseRow_E278OnlyWhenAnotherPeriodLacksTheValue()
        {
            // For URG, RON has values in both periods. MON has a value only in period 1, and OCT
            // has a period 1 row but no period 2 row. PRM is set in the RON and OCT base rows and
            // nowhere for MON. VAP has period rows but no base row.
            using (TestModel plain = new TestModel().Basic())
            using (TestModel periodic = new TestModel().Basic()
                .Table("PERIODS", "ROWNAMES,TEXT", "1,", "2,")
                .Table("BLNXXX", "ROWNAMES,TEXT,URG,PRM",
                    "RON,,,1", "RON1,,5,2", "RON2,,6,",
                    "MON,,,", "MON1,,5,", "MON2,,,",
                    "OCT,,,1", "OCT1,,5,",
                    "VAP1,,1,", "VAP2,,2,"))
            {
                Host withoutTable = new Host();
                Host host = new Host();

                withoutTable.Validator.Validate(plain.Load());
                host.Validator.Validate(periodic.Load());

                // Only the model without BLNXXX raises W012.
                Assert.Equal(new[] { "1 *** WARNING W012: The model has no BLNXXX table." }, Messages(withoutTable.Log, "W012"));
                Assert.Empty(Messages(host.Log, "W012"));
                // W737 comes once for VAP, although VAP has two period rows.
                Assert.Equal(new[] { "1 *** WARNING W737: Table BLNXXX has period rows of VAP but no base row VAP." },
                    Messages(host.Log, "W737"));
                // E278 is raised for URG in MON and OCT, where one period has a value and another
                // lacks it. MON's PRM is blank in every row, and RON and OCT have a base PRM, so
                // PRM raises nothing.
                Assert.Equal(new[]
                {
                    "2 *** ERROR E278:   Row MON has no value in column URG" + E278Tail,
                    "2 *** ERROR E278:   Row OCT has no value in column URG" + E278Tail
                }, Messages(host.Log, "E278"));
            }
        }

        [Fact]
        public void PumpMessages_PadsTableValues_CountsNonBlankOnes_DefaultsEmptyTableRowAndColumn()
        {
            using (TestModel tm = new TestModel().Basic())
            {
                PimsModel model = tm.Load();
                Host host = new Host();
                host.Validator.Validate(model);
                // The log is cleared after Validate, so it only holds what pumpMessages sends for
                // the two queued messages.
                host.Log.Clear();
                PimsMessage defaulted = new PimsMessage("IDS_W012", new string[0], "", "");
                // Of the four table arguments, BLNXXX and CRUDE are not blank, so the assistant
                // reports 2 tables, each padded to 60 characters and joined.
                PimsSession.Singleton.PimsMessages.Add(
                    new PimsMessage("IDS_E278", new[] { "BLNXXX", "", " ", "CRUDE" }, "MON", "URG", "MON", "URG"));
                PimsSession.Singleton.PimsMessages.Add(defaulted);

                // Each queued message goes to the host and then to the assistant, in queue order.
                host.Validator.pumpMessages(model);

                string text = "Row MON has no value in column URG" + E278Tail;
                Assert.Equal(new[]
                {
                    "2 *** ERROR E278:   " + text,
                    "assist E278|" + text + "|2|" + "BLNXXX".PadRight(60) + "CRUDE".PadRight(60) + "|MON|URG|" + model.ModelName,
                    "1 *** WARNING W012: The model has no BLNXXX table.",
                    "assist W012|The model has no BLNXXX table.|0|DEFAULT|DEFAULT|DEFAULT|" + model.ModelName
                }, host.Log);
                // The empty row and column of the message are set to DEFAULT on the message object
                // itself.
                Assert.Equal("DEFAULT", defaulted.MessageRow);
                Assert.Equal("DEFAULT", defaulted.MessageCol);
                // pumpMessages empties the shared session queue.
                Assert.Empty(PimsSession.Singleton.PimsMessages);
            }
        }

        [Fact]
        public void FailureInLocalModel_LogsTrackCodeInSevereMessage_FlagsLocalAndGlobalModel()
        {
            using (TestModel tm = new TestModel().Basic().Table("LOCAL/BUY", "ROWNAMES,TEXT,COST", "ANS,Crude,60"))
            {
                PimsModel global = tm.Load();
                PimsModel local = global.Tags.ModelTagList[0];
                List<string> log = new List<string>();
                // The variable is declared first so that the hook can reach the Validator it is
                // being passed to.
                Validator validator = null;
                // The local pass sends its held warnings through NotifyMessage without a guard;
                // the host fails on that one, once (the global pass must not fail too).
                validator = Hooked(log, message =>
                {
                    // The held warning is added when the local model's pass starts.
                    if (message == "Commence validation model LOCAL ...")
                        validator.warnListMessages["HELD"] = "held warning";
                    // Clearing the held warnings before throwing means the text is sent only once,
                    // and only this send fails.
                    if (message != "held warning")
                        return;
                    validator.warnListMessages.Clear();
                    throw new InvalidOperationException("host failed");
                });

                validator.Validate(global);

                // Exactly one severity 3 message is sent, and it carries a one-word tracking code.
                Match severe = Regex.Match(log.Single(l => l.StartsWith("3 ")),
                    @"^3 Error in XLP Matrix Validation\.  Please send customer support (\w+)\.$");
                Assert.True(severe.Success);
                string exceptionLog = File.ReadAllText(Path.Combine(tm.Folder, "LOCAL", "ValidationExceptions.log"));
                // The exception log is written in the LOCAL folder and records the same code in
                // brackets, together with the exception text.
                Assert.Contains("[" + severe.Groups[1].Value + "]", exceptionLog);
                Assert.Contains("host failed", exceptionLog);
                // The failure sets both the error flag and the halt flag on the local model and on
                // the global model.
                Assert.True(local.m_bErrorGenerate);
                Assert.True(local.m_bHaltExecution);
                Assert.True(global.m_bErrorGenerate);
                Assert.True(global.m_bHaltExecution);
            }
        }
    }
}
