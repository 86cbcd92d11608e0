/*
 * Validates a PIMS model in a long, fixed sequence of stages and routes every message it raises to
 * the host. Validate builds and checks the model's tables and, for a global model, validates each
 * submodel through a recursive call. Between stages it calls pumpMessages, which drains the shared
 * PimsSession queue into host callbacks, a lazily opened warning file, or a sorted list of grouped
 * warnings; ValidateCase does the same around a single case. On request a delegate builds HTML and
 * text validation reports, and crude submodel tables are written to spreadsheet files. The warning
 * stream and the model name, path and type cached by SetAttributes are instance state that
 * pumpMessages reads.
 */
using BelneLia.Psc.PimsModelContainer; 
using PimsReporting;
using Belnelia.SupplyChain.PIMS.PimsModelData;
using Belnelia.SupplyChain.PIMS.PimsModelData.Delegates;
using Belnelia.SupplyChain.PIMS.PimsModelData.PimsTableSubclasses;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace Belnelia.SupplyChain.PIMS.PimsModelValidation
{
    /// <summary>
    /// Validate and ValidateCase both call SetAttributes before their first pumpMessages. The
    /// warning file path and the error-assistant fields come from the cached model attributes, not
    /// from the model argument.
    /// </summary>
    public class Validator
    {
        /// <summary>
        /// Written only by printValidation. OpenValidationFile creates this pair, and
        /// CloseValidationFile closes it without nulling the references.
        /// </summary>
        public FileStream validationStrmFile = null;
        public StreamWriter validationStrm = null;
        /// <summary>
        /// Opened lazily by pumpMessages on the first suppressed message, then closed and nulled at
        /// stage boundaries in Validate and ValidateCase. The next suppressed message opens the
        /// file again, appending or truncating by the rule in pumpMessages.
        /// </summary>
        public FileStream warnStrmFile = null;
        public StreamWriter warnStrm = null;

        /// <summary>
        /// In CreateValidationReport this is handed to ReportGenerator, and also to the HTML report
        /// when it equals Apps.Simulation.
        /// </summary>
        private Apps user;

        #region "Pims Delegates"
        /// <summary>
        /// Used only to run CreateValidationReport through BeginInvoke and EndInvoke, with
        /// DoneValidationReport as the completion callback.
        /// </summary>
        private delegate void ValidationReportDelg(PimsModel pimsModel);
        private ValidationReportDelg m_ReportDelegate;
        #endregion


        #region "Pims Delegates For Call Back"
        /// <summary>
        /// Host callbacks stored by the constructor. NotifyMessage takes a severity or colour code
        /// with text, AddNewLine emits a blank line, and NotifyErrorAssistant receives each
        /// message's structured fields. AddExtendedTagsToMessage may be null, in which case
        /// messages get no extended text.
        /// </summary>
        private NotifyMessageDelegate NotifyMessage;
        private NotifyErrorAssistantDelegate NotifyErrorAssistant;
        private AddNewLineDelegate AddNewLine;
        private AddExtendedTagsToMessageDelegate AddExtendedTagsToMessage;
        #endregion

        #region "app members used for messaging"
        /// <summary>
        /// When true, log and status text go to the sendMessage and statMessage events, and
        /// pumpMessages sends messages there as well. In that mode the W753 grouping and the
        /// error-assistant call are skipped.
        /// </summary>
        public bool bShowForm = false;
        /// <summary>
        /// Set by SetAttributes. strCurModelPath prefixes the warning file name, and strCurModel
        /// and nCurModelType are passed to NotifyErrorAssistant.
        /// </summary>
        private string strCurModel;
        private string strCurModelPath;
        /// <summary>
        /// Keeps its previous value when the model type is none of the four checked in
        /// SetAttributes.
        /// </summary>
        private int nCurModelType;
        #endregion

        /// <summary>
        /// W753 warnings collected by pumpMessages, keyed by the four characters after "for " in
        /// their text. Because the dictionary is sorted, Validate emits them in key order when it
        /// flushes them with NotifyMessage(1, ...), then clears them.
        /// </summary>
        public SortedDictionary<string, string> warnListMessages;

        /// <summary>
        /// The constructor assigns these handlers directly, and they are used only when bShowForm
        /// is true.
        /// </summary>
        public event SendMessageCallback sendMessage;
        public event SendStatLineCallback statMessage;
		/// <summary>
		/// Stores the host callbacks and points m_ReportDelegate at CreateValidationReport.
		/// AddExtendedTagsToMessage is optional; a null value turns off the extended message text
		/// in pumpMessages.
		/// </summary>
		public Validator(SendMessageCallback sendMsg, SendStatLineCallback statMsg, NotifyMessageDelegate NotifyMessage, NotifyErrorAssistantDelegate NotifyErrorAssistant, AddNewLineDelegate AddNewLine, AddExtendedTagsToMessageDelegate AddExtendedTagsToMessage = null)
		{
			this.sendMessage = sendMsg;
			this.statMessage = statMsg;
            m_ReportDelegate = CreateValidationReport;
			this.NotifyMessage = NotifyMessage;
			this.NotifyErrorAssistant = NotifyErrorAssistant;
			this.AddNewLine = AddNewLine;
            this.AddExtendedTagsToMessage = AddExtendedTagsToMessage;
			warnListMessages = new SortedDictionary<string, string>();
		}

        public Apps User
        {
            get { return user; }
            set { user = value; }
        }

        /// <summary>
        /// Validates one case against its own model. Counters are reset and attributes cached
        /// first, so the error count and the messages belong to this case. Queued messages are then
        /// drained, and any error flags both the model and its main model. The warning stream is
        /// closed so a later suppressed message opens it again. Crude spreadsheets are written when
        /// the model settings ask for them.
        /// </summary>
        public void ValidateCase(PimsCase Case)
        {
            PimsSession.Singleton.ResetCounters(Case.PimsModel);
            SetAttributes(Case.PimsModel);

            Case.Validate(Case.PimsModel);
            pumpMessages(Case.PimsModel);

            if (PimsSession.Singleton.NumberOfErrors > 0)
            {
                Case.PimsModel.m_bErrorGenerate = true;
                Case.PimsModel.MainModel.m_bErrorGenerate = true;
            }

            if (warnStrm != null)
            {
                warnStrm.Close();
                warnStrmFile.Close();
                warnStrm = null;
                warnStrmFile = null;
            }

            // The case is passed in so that each spreadsheet name carries its six-digit case
            // number.
            if (Case.PimsModel.Settings.DoCrudeXLS == true)     // validate after solving only for now
            {
                statusMessage("Generating Crude XLS files ...");
                CreateCrudeXls(Case.PimsModel, Case);
            }
        }

        /// <summary>
        /// Runs the full validation of one model and, for a global model, of each submodel through
        /// recursive calls. The stages run in a fixed order because later stages read what earlier
        /// ones built. An exception ends the run in the catch block, which flags the model and its
        /// main model as failed and halted. A GenScd failure takes a similar early return. Only a
        /// run that reaches the end sets IsValidated.
        /// </summary>
        public void Validate(PimsModel Model)
        {
            try
            {
                int rc;
                string ec;
                bool b;
                DateTime st;

                Model.Tables.Sort();

                // The value -99 marks the volume, buy and sell flags as unset. The stream-tag pass
                // after table validation recomputes IVol for any material still negative, and
                // depot materials copy the parent value only while they still hold -99.
                foreach (PimsMaterial mtl in Model.Tags.MaterialList)
                {
                    mtl.IVol = -99;
                    mtl.IBuy = -99;
                    mtl.ISell = -99;
                }

                // Counters are cleared before this model raises any message, and SetAttributes
                // must come before the first pumpMessages.
                PimsSession.Singleton.ResetCounters(Model);
                SetAttributes(Model);

                st = DateTime.Now;
                logMessage("Validation Start: " + st.ToString());

                // write header statement to errors
                logMessage("Commence Processing Model: " + Model.ModelName);
                logMessage("Model Has: " + Model.Tables.Count + " Tables");

                statusMessage("Commence validation model " + Model.ModelName + " ...");

                // if PGUESS exists, we need to make a copy for inputs and leave the original unchanged
                if (Model.HaveTable("PGUESS"))
                    Model.Tables.Add(Model.PGUESS.ReplicateTable("PGUESSORIG"));

                // The tables of the model, and of every submodel in a global model's tag list, are
                // built before any stage below reads them.
                Model.bldAllTables();
                if (Model.IsGlobal)
                {
                    foreach (PimsModel pModel in Model.Tags.ModelTagList)
                        pModel.bldAllTables();
                }

                if (!Model.IsPeriodic)     // no periods loaded, add a single default period
                {
                    Model.Tags.AddPeriod(".", null);
                }

                // With penalty breakers on, either the large-marginal setting or the
                // case-changes-only setting switches off the four penalty groups. This happens
                // before the solution file is read and before automatic penalties are added below,
                // and it changes the main model's settings.
                if (Model.MainModel.ApplyPenaltyBreakers == true)
                {
                    if (Model.MainModel.Settings.PenaltiesOnLargeMarginals == true ||
                                Model.MainModel.Settings.PenaltiesCaseChangesOnly == true)
                    {
                        //disable all penalites
                        Model.MainModel.Settings.LimitPenaltiesOn = false;
                        Model.MainModel.Settings.SalePenaltiesOn = false;
                        Model.MainModel.Settings.PurchasePenaltiesOn = false;
                        Model.MainModel.Settings.BlendingPenaltiesOn = false;
                    }

                }
                // Only the main model itself reads the solution file. A submodel whose MainModel
                // applies breakers skips this step but still adds automatic penalties in the next
                // step.
                if (Model.MainModel.ApplyPenaltyBreakers == true && Model.MainModel == Model)
                {
                    //read pims.fil or pims_<casenumber>_<bldflag> to find out the solution status
                    Model.ReadSolutionFilFile(this.NotifyMessage);
                }


                if (Model.MainModel.ApplyPenaltyBreakers == true)
                {
                    Model.AddAutomaticPenalties();
                }

                // In the global branch, BLNSPEC, TRANSFER and PROCLIM are processed at the global
                // level. Queued messages and grouped warnings are then flushed and the warning
                // stream closed, so the submodel runs that follow produce their own output. Each
                // submodel is validated recursively, and then the global model continues with the
                // common stages below.
                if (Model.IsGlobal)
                {

                    if (Model.HaveTable("BLNSPEC"))
                        Model.BLNSPEC.Validate();


                    // now calc TRANSFER Amounts
                    if (Model.HaveTable("TRANSFER"))
                        Model.TRANSFER.SetTransferredQualities();

                    if (Model.HaveTable("PROCLIM"))
                        Model.PROCLIM.Validate();

                    pumpMessages(Model);

                    // dump all warnings for submodels at end
                    foreach (KeyValuePair<string, string> item in warnListMessages)
                        NotifyMessage(1, item.Value);

                    // clear the submodel warnings...
                    warnListMessages.Clear();

                    logMessage(" ");

                    if (warnStrm != null)
                    {
                        warnStrm.Close();
                        warnStrmFile.Close();
                        warnStrm = null;
                        warnStrmFile = null;
                    }

                    // now do submodels
                    foreach (PimsModel pModel in Model.Tags.ModelTagList)
                        Validate(pModel);

                    // Counters are reset again after the submodels, so the NumberOfErrors test
                    // near the end of this call counts only errors raised from here on. Each
                    // submodel's own call has already flagged its MainModel if it had errors.
                    // SetAttributes restores this model's name, path and type, which the recursive
                    // calls overwrote.
                    if (Model.IsGlobal)
                        PimsSession.Singleton.ResetCounters(Model);

                    SetAttributes(Model);

                    // DEMALLOC is copied as DEMALLOCX before DEMALLOC itself is validated further
                    // below.
                    if (Model.DEMALLOC != null)
                        Model.Tables.Add(Model.DEMALLOC.ReplicateTable("DEMALLOCX"));

                    Model.CheckXVTWs();
                }
                else if (Model.MainModel != Model && Model.MainModel.m_CurrentCase > 0)
                {
                    PimsCase Case;

                    Case = Model.MainModel.Tags.Cases(Model.MainModel.m_CurrentCase);

                    if (Case != null && Case.ModelCases.Contains(Model))
                    {
                        PimsModelCase mCase;

                        mCase = Case.ModelCases[Model];             // Model potentially wants run with alternate case number

                        if (mCase.ModelCaseNumber > 0)
                            Model.m_CurrentCase = mCase.ModelCaseNumber;
                    }
                }

                // PeriodContext is cleared in both branches; only PeriodsActive depends on whether
                // the model is periodic.
                if (Model.IsPeriodic)
                {
                    Model.PeriodsActive = true;
                    Model.PeriodContext = null;
                }
                else
                {
                    Model.PeriodsActive = false;        // turn off periods actives after all tables are validated
                    Model.PeriodContext = null;         // so that messages do not show up as per p messages
                }

                // When MSGSUP or REPORT is present, its SetupPimsSession is called before the
                // message-heavy stages begin.
                if (Model.HaveTable("MSGSUP"))
                {
                    PimsTableThirdNorm mSup;

                    mSup = (PimsTableThirdNorm)Model.GetTable("MSGSUP");
                    mSup.SetupPimsSession();
                }

                if (Model.HaveTable("REPORT"))
                {
                    PimsTableREPORT report;

                    report = (PimsTableREPORT)Model.REPORT;
                    report.SetupPimsSession();
                }


                // Expert detection has three routes. The main model runs expert when its current
                // case, or any case reached by following Modifies links from it, has Expert set.
                // Otherwise, when the main model is global, each case in the Modifies chain
                // supplies this model's own case number, whose Modifies chain is walked in turn. A
                // chain ends at a missing case or at a case number of zero or less.
                if (Model.MainModel.CurrentCase > 0)        // can't process xl only case
                {
                    bool haveExpert;
                    PimsCase Case;

                    haveExpert = false;

                    Case = Model.MainModel.Tags.Cases(Model.MainModel.CurrentCase);


                    if (Model.MainModel == Model && Case != null && Case.Expert == true)
                        haveExpert = true;
                    else if (Model == Model.MainModel && Case != null && Case.Modifies > 0)
                    {
                        PimsCase Cmodified;

                        Cmodified = Model.Tags.Cases(Case.Modifies);

                        // Example: current case 5 has Modifies 4, and case 4 has Expert set.
                        // Cmodified starts at case 4, matches, and is set to null, which ends the
                        // loop.
                        while (Cmodified != null && Cmodified.CaseNumber > 0)
                        {
                            if (Cmodified.Expert == true)
                            {
                                Cmodified = null;
                                haveExpert = true;
                            }
                            else
                                Cmodified = Model.Tags.Cases(Cmodified.Modifies);
                        }
                    }
                    else if (Model.MainModel.IsGlobal && Case != null)
                    {
                        // Walks the main model's case chain until expert is found. For each case,
                        // this model's entry in ModelCases gives a case number, and that number's
                        // own Modifies chain is searched.
                        while (haveExpert == false && Case != null)
                        {
                            PimsModelCase mCase = null;

                            if (Case.ModelCases.Count > 0)
                                mCase = Case.ModelCases[Model];

                            if (mCase != null && mCase.ModelCaseNumber > 0)
                            {
                                PimsCase Cmodified;

                                Cmodified = Model.Tags.Cases(mCase.ModelCaseNumber);

                                while (haveExpert == false && Cmodified != null && Cmodified.CaseNumber > 0)
                                {
                                    if (Cmodified.Expert == true)
                                    {
                                        Cmodified = null;
                                        haveExpert = true;
                                    }
                                    else
                                        Cmodified = Model.Tags.Cases(Cmodified.Modifies);
                                }
                            }

                            // A Modifies value of zero or less ends the outer walk.
                            if (Case.Modifies > 0)
                            {
                                Case = Model.MainModel.Tags.Cases(Case.Modifies);
                            }
                            else
                                Case = null;
                        }

                    }

                    if (haveExpert)
                    {
                        Model.SetExpert();
                        Model.RunExpert();
                    }
                }

                if (Model.IsGlobal == true && Model.DEMALLOC != null) // IGlobal, validate DEMAlloc
                {
                    Model.DEMALLOC.Validate();
                }

                // Disabled tags and submodels are removed before the required-table and
                // material-tag checks run, so those checks see only the remaining entries.
                Model.RemoveDisabledTags();
                Model.RemoveDisabledSubmodels();
                Model.CheckRequiredTables();    // RUNDEF, CAPDATA, CRDPROPS CRDUASSAY
                Model.CheckMaterialTags();            // create special materials CRDUDIST ...

                Model.SetWeightQualities();     // move these out of CheckMaterialTags since it should share CRDUDIST special Lists ...
                if (Model.HaveTable("GROUPS"))
                    Model.GROUPS.Validate();            // emphasize this is done after SetWeightQualities since it depends on WEIGHT and PROP entries


                Model.RemoveMaterial();

                Model.ABML.Validate();      // This method is used to do the following using ABMLVAL, ABMLMAP, ABMLOPT and ABMLACT table entry data.
                //      * Check the ABML table rows for missing data entries in ABMLMAP, ABMLACT or ABMLOPT
                //      * Build a new list of SOURCE offers per unit (in Rows of the parent model's ABMLOFR table),
                //      * Build a new list of OFFER targets per unit (in Rows of the parent model's ABMLDMD table) 
                //      * Check column PNAMES
                //      * Generate and place into the Model's ABMLOFR, ABMLDMD and PNAMES tables, values for the new Null source and Null target 
                //        OFFERs, which feed the DFEED rows (in PNAMES) and the DMNDPRD rows (in BLNXXX data).

                Model.BLNSPEC.Validate(); // unlike other tables, BLNSPEC needs to be validated up to three times to support update and stream change
                Model.LoadRFG();

                Model.ABMLSetOrder();       // pull apart ABML name list and build PGUESS compatible order for rows and columns

                Model.ABMLMAP.Validate();

                Model.ABMLOPT.Validate();

                Model.ABMLSUBF.Validate();

                Model.AddABMLOutputProps();

                // The property-to-index-spec conversion runs when either this model's setting or
                // the main model's setting is on.
                if (Model.Settings.ConvertProp2IndexSpec || Model.MainModel.Settings.ConvertProp2IndexSpec)
                    Model.ConvertPropToIndexSpec();

                Model.GetAdditives();

                Model.SetQualityScaleFactors();

                // Buy/sell splitting and crude tank building run only for Sales models and for
                // submodels of a Case main model. The same test gates timeSlice further down.
                if (Model.ModelType == PimsModelType.Sales || (Model.MainModel.ModelType == PimsModelType.Case && Model != Model.MainModel))   // not required by expert system
                {
                    Model.SplitBuy();
                    Model.SplitSell();

                    Model.BldCrdtanks();
                    Model.BldDepoolCrdtanks();
                }

                // The code from CheckForRecursion selects the message: 1 for quality, 2 for
                // generalized, 3 for distributive plus generalized. Any other value logs nothing.
                // ec is then reused for the title line.
                ec = "";
                rc = Model.CheckForRecursion();
                if (rc == 1)
                {
                    ec = "Model includes Quality Recursion";
                    logMessage(ec);
                }
                else if (rc == 2)
                {
                    ec = "Model includes Generalized Recursion";
                    logMessage(ec);
                }
                else if (rc == 3)
                {
                    ec = "Model includes Distributive and Generalized Recursion";
                    logMessage(ec);
                }

                // The three title parts are joined without separators, so titles "A" and "B" log
                // as "Model Title is: AB".
                if (Model.Settings.Title1 != "" || Model.Settings.Title2 != "" || Model.Settings.Title3 != "")
                {
                    ec = "Model Title is: " + Model.Settings.Title1 + Model.Settings.Title2 + Model.Settings.Title3;
                    logMessage(ec);
                }

                // CRDDISTL is validated before ProcessCrudeUnits, and then BuildABML, assay
                // processing and GenDst follow in that order. Messages are drained after each
                // stage so they appear next to the stage that raised them.
                statusMessage("Processing Crude Units ...");
                Model.CRDDISTL.Validate();   // do this as a special table first ...
                Model.ProcessCrudeUnits();
                pumpMessages(Model);

                // Period inventory is validated only for periodic models. PeriodContext is cleared
                // straight after, so later messages are not tied to a period.
                if (Model.IsPeriodic)
                    if (Model.HaveTable("PINV"))
                    {
                        Model.PINV.Validate();
                        Model.PeriodContext = null;
                    }

                Model.BuildABML();
                pumpMessages(Model);


                statusMessage("Processing Assay Data ...");
                Model.ProcessAssayData();
                pumpMessages(Model);

                statusMessage("Building Crude Unit Submodels ...");
                Model.GenDst();
                pumpMessages(Model);

                // Note I resisted pushing this up ABOVE Procssassaydata() because I can't know that
                //    the PT based material flow quantity for the known output will not be over-ridden
                //    by the yield STYPE rows for that output, which appear later in that function.

                statusMessage("Building Shortcut Distillation Models ...");
                b = false;

                // A false return from GenScd is fatal. E747 is queued and drained together with
                // the pending warnings, and the warning stream and report files are closed. Error
                // and halt flags are set on both the model and its main model, the shortcut
                // structures are destroyed, and the method returns without setting IsValidated.
                if (Model.GenScd(b, this.NotifyMessage) == false)
                {
                    PimsMessage msg = new PimsMessage("IDS_E747", new string[0], "", "");
                    PimsSession.Singleton.PimsMessages.Add(msg);

                    //print all warning Messages first
                    pumpMessages(Model);


                    //close warning and report output
                    if (warnStrm != null)
                    {
                        warnStrm.Close();
                        warnStrmFile.Close();
                        warnStrm = null;
                        warnStrmFile = null;
                    }


                    PimsSession.Singleton.CloseReportFiles(Model);

                    Model.m_bErrorGenerate = true;
                    Model.MainModel.m_bErrorGenerate = true;
                    Model.m_bHaltExecution = true;
                    Model.MainModel.m_bHaltExecution = true;

                    Model.DestroySCD();

                    return;
                }


                pumpMessages(Model);

                statusMessage("Validating Tables ...");
                // Tables.Validate runs only after the crude, assay and shortcut stages.
                // PeriodContext is cleared after it, for the same reason as above.
                Model.Tables.Validate();        // Table objects are stored in Model.Tables tagCollection

                Model.PeriodContext = null;

                pumpMessages(Model);

                Model.HandleInfeasibilityBreakers();

                statusMessage("Processing stream tags ...");
                // The IVol rules run in order, so later tests override earlier ones. VolumeBasis
                // forces 1; otherwise a negative value is derived from IBuy and ISell. Example:
                // ISell 1 and IBuy 0 pass the ISell==1 test (giving 1) and then the ISell==1 &&
                // IBuy==0 test, ending at 2. IBuy 1 with ISell -99 ends at -1. Both still at -99
                // ends at 0.
                foreach (PimsMaterial pm in Model.Tags.MaterialList)
                {
                    if (Model.Settings.VolumeBasis == true)                 // IS has been forced to 1
                    {
                        pm.IVol = 1;
                    }
                    else if (pm.IVol < 0)
                    {
                        pm.IVol = 1;                                    // move this down when completetag is done again ...

                        if (pm.IBuy == 1) pm.IVol = -1;
                        if (pm.ISell == 1) pm.IVol = 1;
                        if (pm.ISell == 2) pm.IVol = -2;
                        if (pm.ISell == 2 && pm.IBuy == 0) pm.IVol = -3;
                        if (pm.ISell == 1 && pm.IBuy == 0) pm.IVol = 2;
                        if (pm.ISell <= 0 && pm.IBuy <= 0) pm.IVol = 0;     // don't know weight conversion as per mrgsol.f
                    }

                    // Group materials get no depot propagation. For every other material, a
                    // depot's material of the same name takes the parent IVol only if it still
                    // holds -99, so a value already set on the depot is kept.
                    if (pm.IsGroup) continue;

                    foreach (PimsDepot pd in Model.Tags.DepotTagList)       // set depot values this follows mssidx() logic of BlnpmIdx.cpp
                    {
                        PimsMaterial dpm;

                        dpm = pd.Tags.Materials(pm.Name);

                        if (dpm != null && dpm.IVol == -99)
                            dpm.IVol = pm.IVol;
                    }
                }

                Model.HandleRecursionForSales();

                Model.ProcessLimits();  // this must be done here, not earlier, since PROCLIM down deselects select prop tags from PCALC used by Limits

                Model.PadPCalc();

                Model.BuildQPOOL();     // must build AFTER PROCLIM cleanup happens ...
                                        // build QPOOL and set pool and split references ...


                Model.RemoveDisabledCrdUnit();

                statusMessage("Processing blending data ...");

                // ConBlnd builds the blend token structure that the later FillBlnxxxPrp step
                // relies on. Formulas are converted to specs before it, and blend spec data and
                // property ranges are checked after it.
                Model.ConvertFormulatoSpec();

                Model.ConBlnd();            // build the blend token structure
                Model.CheckPBLNSPECdata();
                Model.CheckPropRange();

                pumpMessages(Model);

                // Gas plant, user pooling, virtual pooling and virtual blend structures are added
                // in this order. UseVpool runs only after GenVpool and GenVblend have run.
                statusMessage("Adding GasPlant Structure to Submodels ...");
                Model.GenGasPlant();

                statusMessage("Adding User Pooling tables ...");
                Model.GenUpool();

                statusMessage("Adding Virtual Pooling tables ...");
                Model.GenVpool();

                statusMessage("Adding Virtual Pooling Blend tables ...");
                Model.GenVblend();

                statusMessage("Adding Virtual Pooling to Submodel tables ...");
                Model.UseVpool();

                // Same model-type gate as the buy/sell splitting above.
                if (Model.ModelType == PimsModelType.Sales || (Model.MainModel.ModelType == PimsModelType.Case && Model != Model.MainModel))
                {
                    statusMessage("Processing table Sequence ...");
                    Model.timeSlice();      // note also forces bldall
                }
                pumpMessages(Model);

                statusMessage("Processing table Interact ...");
                Model.GenInt();

                // establish preliminary ABMLVBK data - work to continue after CompondCalcsites & DifferencePooling (they continue to add data to the ABML matrix(es).
                Model.ABMLFillMinMax();

                // do this first thing, since others use the token structures prepared
                Model.FillBlnxxxPrp();

                Model.ABMLUpdBlnxxx();

                Model.CheckRprp();                      // handle REBLND design issues - and - SCDB might augment properties required in the component library

                Model.AugmentRecursionWithPCALC();

                statusMessage("Checking Submodel and Blending tables ...");

                // For each enabled submodel, an empty row list or column list raises E284_1 and
                // skips the table. Otherwise, rows whose system key matches one of the three
                // listed keys mark their material, or else their utility, as unchecked. Each of
                // those rows then records usage for every column holding a nonzero entry.
                foreach (PimsTableSubmodel ts in Model.Submodels)
                {
                    if (ts.IsDisabled == true)
                        continue;

                    if (ts.Rows.RowList.Count == 0 || ts.Columns.ColumnList.Count == 0)
                    {
                        PimsMessage msg = new PimsMessage("IDS_E284_1", new string[0], "", "", ts.TableName);
                        PimsSession.Singleton.PimsMessages.Add(msg);
                        continue;
                    }

                    foreach (PimsTableRow tr in ts.Rows)
                    {
                        if (tr.SystemKey.Value == Model.Keys[42] ||     // MktSale
                            tr.SystemKey.Value == Model.Keys[45] ||     // MktBuy
                            tr.SystemKey.Value == Model.Keys[40])       // PipelineExchg
                        {
                            if (tr.Material != null && tr.Utility != null)
                            {
                                PimsTag tag = null;

                                if (tr.Material.Value != null)
                                    tag = Model.Tags.Materials((string)tr.Material);
                                else if (tr.Utility.Value != null)
                                    tag = Model.Tags.Utilities((string)tr.Utility);

                                if (tag != null)
                                {
                                    tag.TagType = MaterialType.UncheckedMaterial;

                                    foreach (PimsTableColumn tc in ts.Columns)
                                    {
                                        // Entries equal to 1e30, and entries whose magnitude is
                                        // below SMALL, are ignored. Example: an entry of -2 sets
                                        // Produced in the DateTwoUsage slot and adds this table's
                                        // name to Produced; an entry of 3 would set Consumed
                                        // instead.
                                        if (tr[tc] != 1e30 && (Math.Abs(tr[tc]) >= Model.Settings.SMALL))
                                        {
                                            if (tr[tc] < 0.0)
                                            {
                                                tag.TagMap[(int)DateType.DateTwoUsage] |= MaterialUsage.Produced;
                                                tag.Produced.Add(ts.TableName);
                                            }
                                            else
                                            {
                                                tag.TagMap[(int)DateType.DateTwoUsage] |= MaterialUsage.Consumed;
                                                tag.Consumed.Add(ts.TableName);
                                            }
                                        }
                                    }

                                }
                            }
                        }
                    }
                }

                // Checks BLNXXX periods for consistency. A row whose second field is set belongs
                // to a period, and its first field holds the base row name. Each such base name is
                // collected once, and a base name with no row of its own raises W737.
                if (Model.HaveTable("BLNXXX"))
                {
                    if (Model.Tags.PeriodTagList.Count > 0)     // look for case where periods don't match
                    {
                        ArrayList missingBaseRow = new ArrayList();
                        ArrayList missingPeriodRows = new ArrayList();
                        PimsTable BLNXXX;
                        PimsTableRow oRow;

                        Model.PeriodContext = null;

                        BLNXXX = Model.GetTable("BLNXXX");

                        foreach (PimsTableRow ptr in BLNXXX.Rows)
                        {
                            if (ptr.Field[1] != null)
                            {
                                if (!missingPeriodRows.Contains(ptr.Field[0]))
                                    missingPeriodRows.Add(ptr.Field[0]);

                                oRow = (PimsTableRow)BLNXXX.Rows[ptr.Field[0]];

                                if (oRow == null)
                                    if (!missingBaseRow.Contains(ptr.Field[0]))
                                        missingBaseRow.Add(ptr.Field[0]);
                            }
                        }

                        foreach (string EntName in missingBaseRow)
                        {
                            PimsMessage msg = new PimsMessage("IDS_W737", new string[0], "", "", EntName, EntName);
                            PimsSession.Singleton.PimsMessages.Add(msg);
                        }

                        // For each base name, the first period in period tag order that has a row
                        // supplies the columns to check. A column with a value there but none in
                        // the base row must have a value in every other period's row. Example:
                        // with periods P1 and P2, row R has column C set for P1 and the base row R
                        // has no C. If the P2 row is missing or blank in C, E278 is raised for R
                        // and C.
                        foreach (string MyRowName in missingPeriodRows)
                        {
                            PimsTableRow TypRow;

                            TypRow = (PimsTableRow)BLNXXX.Rows[MyRowName];

                            PimsTableRow MessageRow = null;

                            foreach (PimsPeriod per in Model.Tags.PeriodTagList)
                            {
                                MessageRow = BLNXXX.Rows[Model.nameConcat(MyRowName, per.PeriodName)];

                                if (MessageRow != null)
                                    break;
                            }

                            if (MessageRow != null)
                            {
                                foreach (PimsTableColumn MyCol in MessageRow.SparseColumnEntries)
                                {
                                    // A missing base row, or a base value of 1e30, means the
                                    // period value has no base value behind it.
                                    if (TypRow == null || TypRow[MyCol] == 1e30)
                                    {
                                        Boolean missingDataFound = false;

                                        foreach (PimsPeriod per in Model.Tags.PeriodTagList)
                                        {
                                            if (per.PeriodName != MessageRow.Field[1])
                                            {
                                                PimsTableRow ThisRow;

                                                ThisRow = BLNXXX.Rows[Model.nameConcat(MessageRow.Field[0], per.PeriodName)];

                                                if (ThisRow == null || ThisRow[MyCol] == 1e30)
                                                {
                                                    missingDataFound = true;
                                                    break;
                                                }
                                            }
                                        }

                                        if (missingDataFound)
                                        {
                                            PimsMessage msg = new PimsMessage("IDS_E278", new string[] { BLNXXX.TableName }, "", "", MessageRow.Field[0], MyCol.Name);
                                            PimsSession.Singleton.PimsMessages.Add(msg);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Without a BLNXXX table, only W012 is queued.
                    PimsMessage msg = new PimsMessage("IDS_W012", new string[0], "", "");
                    PimsSession.Singleton.PimsMessages.Add(msg);
                }

                pumpMessages(Model);



                Model.AddRatios();

                // Every per-date usage slot below MaxDateUsage is OR-ed into the MaxMaxUsage slot,
                // so that slot records any role the material had at any date. FixAltTags then
                // merges this slot across alternate names before the W040 check reads it.
                foreach (PimsMaterial mtl in Model.Tags.MaterialList)
                    for (int i = 0; i < (int)DateType.MaxDateUsage; i++)
                        mtl.TagMap[(int)DateType.MaxMaxUsage] |= mtl.TagMap[i];

                FixAltTags(Model);

                // Materials used in only one role raise W040; materials whose usage is None or
                // BothRoleUsage pass.
                foreach (PimsMaterial mtl in Model.Tags.MaterialList)
                {
                    if (mtl.TagMap[(int)DateType.MaxMaxUsage] != MaterialUsage.BothRoleUsage && mtl.TagMap[(int)DateType.MaxMaxUsage] != MaterialUsage.None)
                    {
                        PimsMessage msg = new PimsMessage("IDS_W040", new string[0], "", "", "Stream", mtl.Name);
                        PimsSession.Singleton.PimsMessages.Add(msg);
                    }
                }

                foreach (PimsUtility utl in Model.Tags.UtilityList)
                    for (int i = 0; i < (int)DateType.MaxDateUsage; i++)
                        utl.TagMap[(int)DateType.MaxMaxUsage] |= utl.TagMap[i];

                FixUtilityAltTags(Model);

                // Unlike materials, a utility with usage None also raises W040, because only
                // BothRoleUsage passes here.
                foreach (PimsUtility utl in Model.Tags.UtilityList)
                {
                    if (utl.TagMap[(int)DateType.MaxMaxUsage] != MaterialUsage.BothRoleUsage)
                    {
                        PimsMessage msg = new PimsMessage("IDS_W040", new string[0], "", "", "Utility", utl.Name);
                        PimsSession.Singleton.PimsMessages.Add(msg);
                    }
                }

                // Recursion and 999 processing run only after all pooling and blending structures
                // exist. SetPropCalcRanges is called with true.
                statusMessage("Recursion checking ...");
                Model.GenRec();
                Model.Fil999();
                Model.Check999();
                Model.CheckInitSpec();
                Model.SetPropCalcRanges(true);      // out of constraints only

                Model.ChkRFG();     // for doc model base destruction
                Model.ChkCompQual();    // for doc model base destruction, after properties are brought in

                pumpMessages(Model);

                Model.BldPriority();    // moved this here after pool and blend stuff is comprehensively handled ...

                pumpMessages(Model);

                // the very last steps, check weights on partitioning tables and auto convert to volume if applies

                if (Model.Settings.AutoVolumeWeightOn == true ||
                    Model.MainModel.Settings.AutoVolumeWeightOn == true)
                {
                    // Runs when either this model's setting or the main model's AutoVolumeWeightOn
                    // setting is on.
                    Model.AugmentEXCLSPG();
                }

                if (Model.MainModel.ApplyPenaltyBreakers == true)
                {
                    //Note, if there is penalties added to blend spec, this function should be invoked after blend spec
                    //is handled such as BldPriority() and AugmentEXCLSPG().
                    Model.AddAutomaticPenaltiesBlendSpecs();
                }

                pumpMessages(Model);
                // The report is built only when DoValidationReport is set. Submodel P-row values
                // are updated, and the material and utility logs are written and closed, before
                // the report delegate runs. Messages are drained after the delegate returns.
                if (Model.DoValidationReport)
                {
                    Model.Update999PRowValuesInSubmodels();

                    statusMessage("Building Validation Report ...");
                    logMessage("Start Reporting: " + DateTime.Now);

                    Model.OpenLogFiles();
                    Model.LogMaterials();   // creates the matrix comparison data with inputs ...
                    Model.LogUtilities();
                    Model.CloseLogFiles();

                    // The report is built through its delegate, which hands the model on to
                    // DoneValidationReport once both files are written.
                    m_ReportDelegate.EndInvoke(m_ReportDelegate.BeginInvoke(Model, DoneValidationReport, Model));
                    pumpMessages(Model);
                }

                // Model-level crude spreadsheets use the main model's current case for the
                // file-name suffix; a null case gives no suffix.
                if (Model.Settings.DoCrudeXLS == true)          // generate crude XLS or not
                {
                    statusMessage("Generating Crude XLS files ...");
                    CreateCrudeXls(Model, Model.MainModel.Tags.Cases(Model.MainModel.CurrentCase));
                }

                // if we've gotten as far as a call for generate, the model is validated to the point that
                // we consider it succussfully validated, and will allow the lp file to be generated
                Model.IsValidated = true;

                // IsValidated has already been set even when errors were counted. Errors are
                // signalled separately through m_bErrorGenerate on the model and its main model.
                if (PimsSession.Singleton.NumberOfErrors > 0)
                {
                    Model.m_bErrorGenerate = true;
                    Model.MainModel.m_bErrorGenerate = true;
                }

                // Walk the tables after validation and record the internally created ones
                foreach (PimsTable pt in Model.Tables)
                {
                    string pts;

                    pts = pt.TableName;

                    // A table counts as internally created when it has rows, is not named TEMP,
                    // and was not among the loaded tables. The list is sorted once the walk ends.
                    if (pt.Rows.RowList.Count > 0)
                        if (pts != "TEMP")
                            if (!Model.LoadedTables.Contains(pts))
                                Model.NewInternalTables.Add(pts);
                }
                Model.NewInternalTables.Sort();

                // clear the submodel warnings...
                foreach (KeyValuePair<string, string> item in warnListMessages)
                    NotifyMessage(1, item.Value);
                warnListMessages.Clear();

                // The warning stream and report files are closed before the timing lines are
                // logged.
                if (warnStrm != null)
                {
                    warnStrm.Close();
                    warnStrmFile.Close();
                    warnStrm = null;
                    warnStrmFile = null;
                }


                PimsSession.Singleton.CloseReportFiles(Model);

                {
                    DateTime ed;
                    TimeSpan ts;

                    ed = DateTime.Now;
                    logMessage("Validation End: " + ed);
                    ts = ed.Subtract(st);
                    // Elapsed time prints as hours:minutes:seconds with two-digit minutes and
                    // seconds. For example, 1 hour 5 minutes 3 seconds gives 1:05:03.
                    logMessage("Validation Time: " + ts.Hours + ":" + ts.Minutes.ToString().PadLeft(2, '0') + ":" + ts.Seconds.ToString().PadLeft(2, '0'));
                }
                // A blank line separates the output of each submodel validated under a global main
                // model.
                if (Model.MainModel.IsGlobal && !Model.IsGlobal) logMessage(" ");
                statusMessage("Validation Done");

            }
            catch (Exception e)
            {
                // send back the exception message
                // let user know that there is problem in LP matrix generation
                pumpMessages(Model);


                if (warnStrm != null)
                {
                    warnStrm.Close();
                    warnStrmFile.Close();
                    warnStrm = null;
                    warnStrmFile = null;
                }

                // exceptionTrackCode is passed by reference so that WriteExceptionLog can set the
                // code quoted in the severe message below.
                string exceptionTrackCode = "";
                Model.WriteExceptionLog((int)MessageSeverityCode.Normal, e, ref exceptionTrackCode);

                NotifyMessage((int)MessageSeverityCode.Severe, "Error in XLP Matrix Validation.  Please send customer support " + exceptionTrackCode + ".");

                PimsSession.Singleton.CloseReportFiles(Model);

                // These are the same error and halt flags as on the GenScd failure path.
                Model.m_bErrorGenerate = true;
                Model.MainModel.m_bErrorGenerate = true;
                Model.m_bHaltExecution = true;
                Model.MainModel.m_bHaltExecution = true;

                Model.DestroySCD();
            }
        }

        /// <summary>
        /// Caches the name, path and type of the model being processed for pumpMessages, and sets
        /// the session's default warning counter from the model's DefaultMaxWarn. Validate calls it
        /// again after the submodel recursion, because each recursive call overwrites the cache.
        /// </summary>
        private void SetAttributes(PimsModel Model)
        {
            strCurModel = Model.ModelName;
            strCurModelPath = Model.FullModelPath;

            if (Model.ModelType == PimsModelType.Matrix)
                nCurModelType = (int)PimsModelType.Matrix;
            else if (Model.ModelType == PimsModelType.Sales)
                nCurModelType = (int)PimsModelType.Sales;
            else if (Model.ModelType == PimsModelType.Simulation)
                nCurModelType = (int)PimsModelType.Simulation;
            else if (Model.ModelType == PimsModelType.Case)
                nCurModelType = (int)PimsModelType.Case;

            PimsSession.Singleton.DefaultCounter = Model.Settings.DefaultMaxWarn;

        }

        /// <summary>
        /// Writes one spreadsheet per crude submodel table into the model folder. Each name is "!"
        /// + table name + an optional case suffix + the main model's Excel extension; for example,
        /// table CRDA for case 12 with extension xls gives !CRDA_000012.xls. Any exception disposes
        /// the writer, shows a message box and retries the whole set once with bSecondTry true. A
        /// second failure only shows a final box.
        /// </summary>
        private void CreateCrudeXls(PimsModel Model, PimsCase pCase, bool bSecondTry = false)
        {
            IExcelWriter ew = null;

            string postfix = "";
            int nCase = 0;


            if (pCase != null)              // solve always required CASE to be created
            {
                postfix = pCase.CaseNumber.ToString().PadLeft(6, '0');
                postfix = "_" + postfix;
                nCase = pCase.CaseNumber;
            }

            try
            {
                foreach (PimsTableSubmodel pt in Model.Submodels)
                {
                    if (Model.HaveTable(pt.TableName) && pt.IsCrudeSubmodel == true)
                    {
                        string fName;
                        PimsTableSubmodel tmp;
                        int rw = 0;
                        int cl = 0;

                        fName = "!" + pt.TableName;
                        ew = Model.GetExcelWriter(fName);         // !fName

                        ew.OpenReportFile(Model.FullModelPath + fName + postfix + "." + Model.MainModel.Settings.ExcelOutputExtension);

                        // Four header lines come first, then a heading row with ROWNAMES, TEXT and
                        // the column names at index 4. Data rows start at index 5, each with its
                        // name, its text and one cell per column.
                        ew.WriteSingleCell(rw++, cl, "* TABLE " + pt.TableName + " FOR MODEL " + Model.ModelName, ExcelCellAlignment.Left);
                        ew.WriteSingleCell(rw++, cl, "* IMPORTED FROM SOLUTION AT " + DateTime.Now, ExcelCellAlignment.Left);
                        ew.WriteSingleCell(rw++, cl, "*", ExcelCellAlignment.Left);
                        ew.WriteSingleCell(rw++, cl, "*", ExcelCellAlignment.Left);

                        ew.WriteSingleCell(rw, cl++, "ROWNAMES", ExcelCellAlignment.Left);
                        ew.WriteSingleCell(rw, cl++, "TEXT", ExcelCellAlignment.Left);


                        // The case-specific copy of the table is read, so the values are those for
                        // case nCase, which is 0 when no case was given.
                        tmp = (PimsTableSubmodel)Model.GetTable(pt.TableName, nCase);

                        foreach (PimsTableColumn tc in tmp.Columns)
                        {
                            ew.WriteSingleCell(rw, cl++, tc.Name, ExcelCellAlignment.Left);
                        }


                        foreach (PimsTableRow pr in tmp.Rows)
                        {
                            rw++;
                            cl = 0;

                            ew.WriteSingleCell(rw, cl++, pr.Name, ExcelCellAlignment.Left);
                            ew.WriteSingleCell(rw, cl++, pr.Text, ExcelCellAlignment.Left);

                            foreach (PimsTableColumn pc in tmp.Columns)
                            {
                                // Cells equal to 1e30 are left blank, but the column index still
                                // advances, which keeps values under their headings.
                                if (pr[pc] != 1e30)
                                {
                                    ew.WriteSingleCell(rw, cl++, pr[pc], (int)ExcelCellDataType.FloatType);
                                }
                                else
                                    cl++;
                            }
                        }

                        ew.CloseReportFile();
                    }
                    // The writer is disposed after each table, so at most one spreadsheet is open
                    // at a time.
                    if (ew != null)
                    {
                        ew.Dispose();
                        ew = null;
                    }
                }
            }
            catch (Exception e)
            {
                // send back the exception message
                // let user know that there is problem in Crude_###.xls generation
                string exceptionMsg;

                // The failed writer is released first, so that the retry can open the file again.
                if (ew != null)
                {
                    ew.Dispose();
                    ew = null;
                }

                if (!bSecondTry)
                {
                    exceptionMsg = "Please close the file, then click OK to try again.";
                    MessageBox.Show(e.Message + "\r\n" + exceptionMsg, "PIMS");

                    CreateCrudeXls(Model, pCase, true);
                }               
                else
                {
                    exceptionMsg = "This file cannot be created.";
                    MessageBox.Show(e.Message + "\r\n" + exceptionMsg, "PIMS");
                }
            }
        }


        /// <summary>
        /// Method to be used to open the validation file.
        /// </summary>
        /// <param name="validationFileName">Validation File Name</param>
        /// <returns>True on completion.</returns>
        public bool OpenValidationFile(string validationFileName)
        {
            // Any earlier stream pair is closed first. FileMode.Create overwrites an existing file
            // of the same name.
            CloseValidationFile();

            //Create the file
            validationStrmFile = new FileStream(validationFileName, FileMode.Create);

            //Create the Writer
            validationStrm = new StreamWriter(validationStrmFile);

            return true;
        }

        /// <summary>
        /// Method to be used to close the validation file. If its open it closes it.
        /// </summary>
        /// <returns>True on completion</returns>
        public bool CloseValidationFile()
        {
            if (validationStrm != null)
            {
                //Close it.
                validationStrm.Close();
                validationStrmFile.Close();
            }
            return true;
        }

        /// <summary>
        /// method to print out all the validation
        /// </summary>
        /// <param name="Model">model which will be used for creating the validation report</param>
        /// <param name="fName">filename which will have the extension lst added.</param>
        public void printValidation(PimsModel Model, string fName)
        {
            string Validation_File_name;

            // Output goes to the model folder as fName plus .lst. Two header lines and blank lines
            // come first, followed by each table's PrintValidation output, all written through the
            // shared validationStrm.
            Validation_File_name = Model.FullModelPath + fName + ".lst";

            OpenValidationFile(Validation_File_name);
            validationStrm.Write(validationStrm.NewLine);

            validationStrm.WriteLine("H E L L O   W O R L D");
            validationStrm.WriteLine("- - - - -   - - - - - ");
            validationStrm.Write(validationStrm.NewLine);


            //Print out all the tables in the model now.
            foreach (PimsTable PT in Model.Tables)
            {

                PT.PrintValidation(validationStrm);
            }

            CloseValidationFile();
        }

        /// <summary>
        /// Drains the session message queue once. After AdjustMessages(true), each message not
        /// marked deleted is extended when the callback exists and reported to the session, then
        /// takes one route. Suppressed messages go to the warning file; with bShowForm set, others
        /// go to sendMessage; W753 messages are held in warnListMessages; all remaining messages go
        /// to NotifyMessage or AddNewLine and then to NotifyErrorAssistant. At the end the whole
        /// queue is cleared, including deleted and suppressed entries.
        /// </summary>
        public void pumpMessages(PimsModel Model)
        {
            PimsSession.Singleton.AdjustMessages(true);

            int mcol;
            string strExtendedMSG = null;
            foreach (PimsMessage pm in PimsSession.Singleton.PimsMessages)
            {
                if (!pm.IsDeleted)
                {
                    // strExtendedMSG is shared across iterations and passed by reference, so each
                    // message gets whatever text the callback leaves in it.
                    if (AddExtendedTagsToMessage != null)
                    {
                        AddExtendedTagsToMessage(pm, ref strExtendedMSG);
                        pm.MessageWithExtendedTags = strExtendedMSG;
                    }

                    PimsSession.Singleton.ReportMessage(pm);

                    if (pm.IsSuppressed)
                    {
                        // The warning file is opened on the first suppressed message. It is
                        // appended to only when this model already created one and is global;
                        // otherwise it is truncated. Its name comes from the main model's current
                        // case, and its folder from the path cached by SetAttributes.
                        if (warnStrm == null)
                        {
                            if (Model.m_WarnLstCreated && Model.IsGlobal)
                            {
                                warnStrmFile = new FileStream(strCurModelPath + PimsFileNameManager.GetWarnFileName(Model.MainModel.m_CurrentCase), FileMode.Append);
                            }
                            else
                            {
                                warnStrmFile = new FileStream(strCurModelPath + PimsFileNameManager.GetWarnFileName(Model.MainModel.m_CurrentCase), FileMode.Create);
                            }

                            warnStrm = new StreamWriter(warnStrmFile);
                            Model.m_WarnLstCreated = true;
                        }

                        warnStrm.WriteLine(pm.ToString());

                        continue;
                    }

                    mcol = pm.MessageColor;

                    if (bShowForm)
                        sendMessage(pm.ToString(), mcol);
                    else
                    {
                        try
                        {
                            string strMessage;
                            int badChars;
                            string table;
                            string tableSQL;

                            // W753 texts are keyed by the four characters after the first "for ".
                            // A repeated key makes Add throw, and the catch below absorbs it, so
                            // that message is not shown.
                            if (pm.MessageID == "W753")
                            {
                                {
                                    string strMessageText;
                                    int pos;

                                    strMessageText = pm.ToString();
                                    pos = strMessageText.IndexOf("for ");
                                    warnListMessages.Add(strMessageText.Substring(pos + 4, 4), pm.ToString());
                                }
                                continue;
                            }

                            if (pm.ToString() == " " || pm.ToString().Length == 0)
                            {
                                AddNewLine();
                            }
                            else
                            {
                                NotifyMessage(mcol, pm.ToString());
                            }

                            // The first 18 characters of the formatted text are dropped before the
                            // text goes to the error assistant. A shorter text makes Substring
                            // throw, and the catch then skips the assistant call for that message,
                            // after NotifyMessage has already shown it.
                            strMessage = pm.ToString().Substring(18);

                            badChars = 0;
                            table = "";
                            tableSQL = "";
                            string strValue;

                            // Blank entries of MessageTable are counted and left out. Every other
                            // entry is padded with spaces to 60 characters and appended, so "ABC"
                            // contributes itself plus 57 spaces, while entries of 60 or more
                            // characters are added unpadded. The count passed on is the number of
                            // non-blank entries.
                            for (int idx = 0; idx < pm.MessageTable.Length; idx++)
                            {
                                strValue = pm.MessageTable.GetValue(idx).ToString();
                                if (strValue == "" || strValue == " ")
                                    badChars++;
                                else
                                {
                                    tableSQL += strValue;
                                    for (int i = 60; i > strValue.Length; i--)
                                    {
                                        tableSQL += " ";
                                    }
                                }
                            }

                            // Empty table, row and column values are sent as DEFAULT. The row and
                            // column replacements are written back into the message, which is
                            // cleared with the rest of the queue afterwards.
                            if (tableSQL == "") tableSQL = "DEFAULT";
                            if (pm.MessageRow == "") pm.MessageRow = "DEFAULT";
                            if (pm.MessageCol == "") pm.MessageCol = "DEFAULT";

                            NotifyErrorAssistant(pm.MessageID, strMessage, pm.MessageTable.Length - badChars, tableSQL, pm.MessageRow, pm.MessageCol, strCurModel, nCurModelType);
                        }
                        catch (Exception ex)
                        {
                            string strExceptionMsg = ex.Message;
                        }

                    }
                }

            }

            PimsSession.Singleton.PimsMessages.Clear();
        }

        /// <summary>
        /// Sends a log line through sendMessage with colour 0 when bShowForm is set. Otherwise a
        /// blank or single-space line becomes AddNewLine, and anything else goes to NotifyMessage
        /// at Normal severity. Exceptions from the callbacks are caught and ignored.
        /// </summary>
        public void logMessage(string strMessage)
        {
            if (bShowForm)
            {
                sendMessage(strMessage, 0);
                return;
            }

            try
            {
                if (strMessage == " " || strMessage.Length == 0)
                {
                    AddNewLine();
                }
                else
                {
                    NotifyMessage((int)MessageSeverityCode.Normal, strMessage);
                }
            }

            catch (Exception ex)
            {
                string strExceptionMsg = ex.Message;
            }

        }

        /// <summary>
        /// Routes status text the same way as logMessage: to statMessage when bShowForm is set,
        /// otherwise to NotifyMessage at Status severity, with callback exceptions ignored.
        /// </summary>
        public void statusMessage(string strMessage)
        {
            if (bShowForm)
            {
                statMessage(strMessage);
                return;
            }

            try
            {
                NotifyMessage((int)MessageSeverityCode.Status, strMessage);
            }

            catch (Exception ex)
            {
                string strExceptionMsg = ex.Message;
            }
        }

        /// <summary>
        /// Builds the HTML report and then the text report from one data source over all model
        /// tables. For each pass, the data source's HtmlData or TextData flag is set, along with
        /// the IsHtmlData flag of the two disposition-map tables. The table count is compared
        /// before and after. A difference, or any exception from either pass, goes to
        /// SendExceptionBackToPims instead of propagating.
        /// </summary>
        private void CreateValidationReport(PimsModel model)
        {
            ReportGenerator reportGen = null;
            PimsSolutionInfo pimsSolutionInfo = null;
            ValidationHtmlReport validationHTMLReport = null;
            ValidationTextReport validationTextReport = null;
            PimsTableCollection allModelPimsTables = null;

            try
            {
                allModelPimsTables = new PimsTableCollection();
                // The collection holds GetTable's result for each table name in model.Tables.
                foreach (PimsTable table in model.Tables)
                    allModelPimsTables.Add(model.GetTable(table.TableName));

                //--------------------- Just to make sure we did not miss any Pims model tables           
                int cntModelTables1;
                int cntModelTables2;

                cntModelTables1 = allModelPimsTables.ToList().Count;
                //--------------------------------------------------------------------------------------------

                // The solution info is made before the data source, which is handed it.
                if (pimsSolutionInfo == null)
                    pimsSolutionInfo = new PimsSolutionInfo();
                // The using block disposes the data source after both passes, and also when a pass
                // throws, before the catch reports the exception.
                using (var allModelTablesDS = new ValidationModelTablesDataSrc(model, new List<PimsSolutionInfo>() { pimsSolutionInfo }, allModelPimsTables))
                {
                    if (reportGen == null)
                        reportGen = new ReportGenerator(User);



                    //***********************************Build Html Report***************************************
                    if (validationHTMLReport == null)
                    {
                        validationHTMLReport = new
                            ValidationHtmlReport(model, new List<PimsSolutionInfo>() { pimsSolutionInfo }, allModelPimsTables);
                        // The HTML report receives the user and uses absolute paths only for
                        // Apps.Simulation.
                        if (User == Apps.Simulation)
                        {
                            validationHTMLReport.User = User;
                            validationHTMLReport.UseRelativePath = false;
                        }
                    }

                    allModelTablesDS.HtmlData = true;

                    // Disposition maps are found by display name; a missing one is skipped.
                    var utilityDisp =
                        allModelPimsTables.ToList().Find(t => t.TableName == "Utility Disposition Map");
                    if (utilityDisp != null)
                        ((PimsRptTableUtilityDisp)utilityDisp).IsHtmlData = true;

                    var streamDisp =
                        allModelPimsTables.ToList().Find(t => t.TableName == "Stream Disposition Map");
                    if (streamDisp != null)
                        ((PimsRptTableStreamDisp)streamDisp).IsHtmlData = true;

                    //Pass in Models to keep model and datasource together;                     
                    CreateValidationHTMLReport(model, validationHTMLReport, allModelTablesDS, reportGen);
                    allModelTablesDS.HtmlData = false;


                    //***********************************Build Text Report********************************
                    if (reportGen == null)
                        reportGen = new ReportGenerator(User);
                    if (pimsSolutionInfo == null)
                        pimsSolutionInfo = new PimsSolutionInfo();

                    if (validationTextReport == null)
                        validationTextReport = new
                                ValidationTextReport(model, pimsSolutionInfo, allModelPimsTables);

                    allModelTablesDS.TextData = true;

                    // The same two tables are switched back to non-HTML output for the text pass.
                    utilityDisp =
                        allModelPimsTables.ToList().Find(t => t.TableName == "Utility Disposition Map");
                    if (utilityDisp != null)
                        ((PimsRptTableUtilityDisp)utilityDisp).IsHtmlData = false;

                    streamDisp =
                        allModelPimsTables.ToList().Find(t => t.TableName == "Stream Disposition Map");
                    if (streamDisp != null)
                        ((PimsRptTableStreamDisp)streamDisp).IsHtmlData = false;

                    CreateValidationTextReport(model, validationTextReport, allModelTablesDS, reportGen);
                    allModelTablesDS.TextData = false;
                }



                //--------------------- Just to make sure we did not miss any Pims model tables 
                cntModelTables2 = allModelPimsTables.ToList().Count;
                if (cntModelTables1 != cntModelTables2)
                    throw new SystemException("Can not proceed! Pims Table Counts Does Match.");

            }
            catch (Exception e)
            {
                SendExceptionBackToPims(e);
            }
            finally
            {
            }

        }

        private void CreateValidationHTMLReport(PimsModel model, ValidationHtmlReport pimsReport, ValidationModelTablesDataSrc dataSource, ReportGenerator reportGen)
        {
            try
            {
                // The HTML report is written to the model folder under ValidationReportName
                // followed by the report's SettingReportName. Exceptions rise to
                // CreateValidationReport.
                reportGen.CreateValidationHtmlReport(model.FullModelPath, model.ValidationReportName + pimsReport.SettingReportName
                                   , pimsReport
                                   , dataSource
                                   );
            }
            catch
            {
                throw;
            }
        }

        private void CreateValidationTextReport(PimsModel model, ValidationTextReport pimsReport, ValidationModelTablesDataSrc dataSource, ReportGenerator reportGen)
        {
            List<string> reportTableNames;

            try
            {
                reportTableNames = new List<string>();
                // Each table name is passed once, in the order of its first appearance in the
                // report.
                foreach (var pimsTable in pimsReport.Tables)
                    if (!reportTableNames.Contains(pimsTable.TableName))
                        reportTableNames.Add(pimsTable.TableName);

                reportGen.CreateValidationTextReport(model.FullModelPath, model.ValidationReportName + pimsReport.SettingReportName
                                   , pimsReport
                                   , dataSource
                                   , reportTableNames
                                   );
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Completion callback of the report delegate. The model travels as AsyncState, and the
        /// HTML result is opened before the text result.
        /// </summary>
        private void DoneValidationReport(IAsyncResult ar)
        {
            PimsModel pimsModel;

            pimsModel = (PimsModel)ar.AsyncState;

            DoneHtmlValidationReport(pimsModel);
            DoneTextValidationReport(pimsModel);
        }

        /// <summary>
        /// Opens Validation_frame.html from the model folder with the program GetIEPath finds, or
        /// with the fixed path when the lookup returns null. Nothing is launched unless the program
        /// and the file both exist and ShowValidationReport is set.
        /// </summary>
        private void DoneHtmlValidationReport(PimsModel pimsModel)
        {
            string fullModelPath;
            string startFile;
            string iePath;
            string iePath2;

            fullModelPath = pimsModel.FullModelPath;

            startFile = fullModelPath + "Validation_frame" + ".html";
            iePath = @"C:\Program Files\Internet Explorer\iexplore.exe";
            iePath2 = GetIEPath();
            if (iePath2 != null) iePath = iePath2;

            if (File.Exists(iePath))
                if (File.Exists(startFile))
                    if (pimsModel.ShowValidationReport)
                        Process.Start(iePath, startFile);

            return;
        }

        /// <summary>
        /// Opens Validation.txt from the model folder with the program GetNotepadPath finds, or
        /// with the fixed path otherwise, under the same three conditions as the HTML report.
        /// </summary>
        private void DoneTextValidationReport(PimsModel pimsModel)
        {
            string fullModelPath;
            string startFile;
            string notepadPath;
            string notepadPath2;

            fullModelPath = pimsModel.FullModelPath;
            startFile = fullModelPath + "Validation" + ".txt";
            notepadPath = @"C:\WINDOWS\system32\notepad.exe";
            notepadPath2 = GetNotepadPath();
            if (notepadPath2 != null) notepadPath = notepadPath2;

            if (File.Exists(notepadPath))
                if (File.Exists(startFile))
                    if (pimsModel.ShowValidationReport)
                        Process.Start(notepadPath, startFile);

            return;
        }

        private string GetNotepadPath()
        {
            return GetShellProgPath("notepad.exe");
        }

        private string GetIEPath()
        {
            return GetShellProgPath("iexplore.exe");
        }

        /// <summary>
        /// Reads the default value of the shell open command registered for shellProg under
        /// HKEY_CLASSES_ROOT\Applications and extracts an executable path from it. A missing key
        /// throws, and the catch returns null; a missing value, or a command without ".EXE", also
        /// gives null.
        /// </summary>
        private string GetShellProgPath(string shellProg)
        {
            try
            {
                //SUBKEY: HKEY_CLASSES_ROOT
                //        Applications
                //           iexplore.exe
                //              shell
                //                 open
                //                    command

                Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.ClassesRoot;
                Microsoft.Win32.RegistryKey applRegKey = regKey.OpenSubKey("Applications");
                Microsoft.Win32.RegistryKey ieRegKey = applRegKey.OpenSubKey(shellProg);
                Microsoft.Win32.RegistryKey shellRegKey = ieRegKey.OpenSubKey("shell");
                Microsoft.Win32.RegistryKey openRegKey = shellRegKey.OpenSubKey("open");
                Microsoft.Win32.RegistryKey cmdRegKey = openRegKey.OpenSubKey("command");
                object cmdValue = cmdRegKey.GetValue("");

                int startExePos;
                int endExePos;

                startExePos = -99;
                endExePos = -99;

                int index;

                index = 0;

                if (cmdValue != null)
                {
                    string commandStr;
                    char[] invalidPathChars;

                    commandStr = cmdValue.ToString();
                    invalidPathChars = Path.GetInvalidFileNameChars();

                    // A character counts as invalid if it is an invalid file-name character,
                    // except that a backslash is allowed and a colon is allowed when the next
                    // character is a backslash. The first valid character sets startExePos, and
                    // the first invalid one after a start above index 0 sets endExePos to the
                    // index before it. Example: "C:\x.exe" %1, with the quotes, starts at 1 and
                    // ends at 8, and Substring(1, 8) yields C:\x.exe.
                    foreach (char c in commandStr)
                    {
                        bool isValid;

                        isValid = true;
                        foreach (char i in invalidPathChars)
                        {
                            if (i == c)
                            {
                                if (c == ':')
                                {
                                    if (commandStr[index + 1] == '\\') continue;    // don't invalidate c:\ prefix errors
                                    isValid = false;
                                    break;
                                }

                                if (c != '\\')
                                {
                                    isValid = false;
                                    break;
                                }
                            }
                        }

                        if (isValid == true)
                        {
                            if (startExePos < 0) startExePos = index;
                        }
                        else
                        {
                            if (startExePos > 0)
                            {
                                endExePos = index - 1;
                                break;
                            }
                        }

                        index++;

                    }

                    // When the path starts at index 0, no end is recorded and the whole command is
                    // kept. The .EXE cut below then trims it, so C:\x.exe %1 becomes C:\x.exe.
                    if (startExePos >= 0 && endExePos >= 0)
                    {
                        commandStr = commandStr.Substring(startExePos, endExePos);
                    }
                    // The match ignores case through ToUpper, and the kept text keeps the
                    // extension as written in the registry.
                    int exeIndex = commandStr.ToUpper().IndexOf(".EXE");
                    if (exeIndex >= 0)
                    {
                        commandStr = commandStr.Substring(0, exeIndex + ".EXE".Length);
                        return commandStr;
                    }
                    else
                        return null;
                }
                else
                    return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Logs the exception's full ToString text between blank lines, split by
        /// Send80CharInLength, followed by a note that the report is incomplete.
        /// </summary>
        private void SendExceptionBackToPims(Exception validationRptException)
        {
            string errMsg;

            errMsg = validationRptException.ToString();

            logMessage(" ");
            logMessage("Exception has encountered:");

            //The exception text can be one very long continuous line, and the command window
            //textbox cannot scroll horizontally. In order to display the exception correctly,
            //we break the errMsg into smaller lines of at most 80 characters in length.

            Send80CharInLength(errMsg);

            logMessage("Validation report is not completely generated.");
            logMessage(" ");
        }


        /// <summary>
        /// Of the first 80 characters, everything up to and including the last period is logged.
        /// The text after that period is prefixed to the rest of the string for the next recursive
        /// call; if the 80 characters hold no period, they are logged as they are. Example: with
        /// 100 characters and the only period at index 49, the first 50 characters are logged, and
        /// the remaining 50 are logged in the base case.
        /// </summary>
        private void Send80CharInLength(string strException)
        {
            int baseLength;
            baseLength = 80;
            if (strException.Length > baseLength)
            {
                string strBase = strException.Substring(0, baseLength);
                string strAppend = strException.Substring(baseLength);
                string[] subStrArray = strBase.Split(new Char[] { '.' });

                string strValue = String.Empty;

                //This for-Loop is to identify the end of the last complete sub-string
                for (int i = 0; subStrArray.Length != 0 && i < subStrArray.Length - 1; i++)
                {
                    strValue += subStrArray[i] + ".";
                }

                if (strValue != String.Empty)
                {
                    logMessage(strValue);
                }

                if (subStrArray.Length > 1)
                {
                    string remainder = subStrArray[subStrArray.Length - 1] + strAppend;
                    Send80CharInLength(remainder);
                }
                else
                {
                    logMessage(strBase);
                    Send80CharInLength(strAppend);
                }
            }
            else//Base condition
            {
                logMessage(strException);
                return;
            }
        }


        [Conditional("DEBUG")]
        private void ValidationReportDebugLog()
        {
        }

        /// <summary>
        /// Merges usage between each alternate material name and its original. The original gains
        /// the OR of both MaxMaxUsage values, and the alternate then copies it, so both end equal.
        /// Example: an alternate marked Produced and an original marked Consumed both end as
        /// Produced | Consumed. Pairs where either material is missing are skipped.
        /// </summary>
        private void FixAltTags(PimsModel pimsModel)
        {
            foreach (PimsAltTag altTag in pimsModel.Tags.AltMatTagHash.Values)
            {
                PimsMaterial ogMtl;
                PimsMaterial origMtl;

                ogMtl = pimsModel.Tags.Materials(altTag.Name);
                origMtl = altTag.Material;
                if (origMtl != null && ogMtl != null)
                {
                    origMtl.TagMap[(int)DateType.MaxMaxUsage] |= ogMtl.TagMap[(int)DateType.MaxMaxUsage];
                    ogMtl.TagMap[(int)DateType.MaxMaxUsage] = origMtl.TagMap[(int)DateType.MaxMaxUsage];
                }
            }
        }

        /// <summary>
        /// Applies the same merge to alternate utility names; Validate runs it before the utility
        /// W040 check.
        /// </summary>
        private void FixUtilityAltTags(PimsModel pimsModel)
        {
            foreach (PimsAltUTag altUTag in pimsModel.Tags.AltUtlTagHash.Values)
            {
                PimsUtility ogUtl;
                PimsUtility origUtl;

                ogUtl = pimsModel.Tags.Utilities(altUTag.Name);
                origUtl = altUTag.Utility;
                if (origUtl != null && ogUtl != null)
                {
                    origUtl.TagMap[(int)DateType.MaxMaxUsage] |= ogUtl.TagMap[(int)DateType.MaxMaxUsage];
                    ogUtl.TagMap[(int)DateType.MaxMaxUsage] = origUtl.TagMap[(int)DateType.MaxMaxUsage];
                }
            }
        }
    }
}
