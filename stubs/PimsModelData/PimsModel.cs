// Stand-in for the product's model data library (PimsModelData): the model, loaded from a folder
// of NAME.csv tables, its settings and the version helper.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Belnelia.SupplyChain.PIMS.PimsModelData.PimsTableSubclasses;
using PimsReporting;

namespace Belnelia.SupplyChain.PIMS.PimsModelData
{
    public partial class PimsModel
    {
        // Row keys: the first four characters of a row name.
        private const int PipelineExchangeKey = 40, MarketSaleKey = 42, MarketBuyKey = 45;

        private static readonly Regex CaseFolder = new Regex(@"^CASE(\d+)$", RegexOptions.IgnoreCase);

        public PimsModel(string modelFolder) : this(modelFolder, null)
        {
        }

        // A subfolder CASEn holds case n's changes; any other subfolder holding tables is a local
        // model of this (then global) model.
        private PimsModel(string modelFolder, PimsModel mainModel)
        {
            string path = Path.GetFullPath(modelFolder).TrimEnd(Path.DirectorySeparatorChar);
            FullModelPath = path + Path.DirectorySeparatorChar;
            ModelName = Path.GetFileName(path);
            MainModel = mainModel ?? this;
            Settings = mainModel?.Settings ?? new PimsModelSettings();

            foreach (string file in SortedFiles(path))
            {
                string name = Path.GetFileNameWithoutExtension(file);
                Tables.Add(MakeTable(name, ReadTable(file)));
                LoadedTables.Add(name);
            }
            Tags = new PimsModelTags(this);

            foreach (string folder in Directory.GetDirectories(path).OrderBy(d => d, StringComparer.Ordinal))
            {
                Match m = CaseFolder.Match(Path.GetFileName(folder));
                if (m.Success)
                {
                    int n = int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
                    Tags.AddCase(new PimsCase(this, n, SortedFiles(folder).Select(ReadTable).ToList()));
                }
                else if (mainModel == null && SortedFiles(folder).Any())
                    Tags.ModelTagList.Add(new PimsModel(folder, this));
            }
        }

        public string ModelName { get; }
        public string FullModelPath { get; }
        public string ValidationReportName => "Validation";
        public PimsModel MainModel { get; }
        public PimsModelType ModelType { get; set; } = PimsModelType.Sales;
        public PimsModelSettings Settings { get; }
        public PimsModelTags Tags { get; }
        public PimsTableCollection Tables { get; } = new PimsTableCollection();
        public List<string> LoadedTables { get; } = new List<string>();
        public List<string> NewInternalTables { get; } = new List<string>();

        public bool IsGlobal => Tags.ModelTagList.Count > 0;
        public bool IsPeriodic => HaveTable("PERIODS");

        public int m_CurrentCase;
        public bool m_bErrorGenerate;
        public bool m_bHaltExecution;
        public bool m_WarnLstCreated;
        public int CurrentCase => m_CurrentCase;

        public bool ApplyPenaltyBreakers { get; set; }
        public bool DoValidationReport { get; set; }
        public bool ShowValidationReport { get; set; }
        public bool IsValidated { get; set; }
        public bool PeriodsActive { get; set; }
        public PimsPeriod PeriodContext { get; set; }

        public string[] Keys { get; } = MakeKeys();

        public List<PimsTableSubmodel> Submodels => Tables.OfType<PimsTableSubmodel>().ToList();

        // Settings whose value differs from a new PimsModelSettings: name -> value.
        public SortedDictionary<string, string> NonDefaultSetting
        {
            get
            {
                var result = new SortedDictionary<string, string>(StringComparer.Ordinal);
                var defaults = new PimsModelSettings();
                foreach (PropertyInfo p in typeof(PimsModelSettings).GetProperties())
                {
                    object value = p.GetValue(Settings);
                    if (!Equals(value, p.GetValue(defaults)))
                        result[p.Name] = Convert.ToString(value, CultureInfo.InvariantCulture);
                }
                return result;
            }
        }

        // Tables that Validator uses unconditionally: an empty table of that name when the model
        // has none.
        public PimsTable PGUESS => Named("PGUESS");
        public PimsTable BLNSPEC => Named("BLNSPEC");
        public PimsTransferTable TRANSFER => (PimsTransferTable)Named("TRANSFER");
        public PimsTable PROCLIM => Named("PROCLIM");
        public PimsTable DEMALLOC => Tables["DEMALLOC"];
        public PimsTable REPORT => Named("REPORT");
        public PimsTable GROUPS => Named("GROUPS");
        public PimsTable ABML => Named("ABML");
        public PimsTable ABMLMAP => Named("ABMLMAP");
        public PimsTable ABMLOPT => Named("ABMLOPT");
        public PimsTable ABMLSUBF => Named("ABMLSUBF");
        public PimsTable CRDDISTL => Named("CRDDISTL");
        public PimsTable PINV => Named("PINV");
        public PimsTable PRNTABS => Named("PRNTABS");

        public bool HaveTable(string tableName)
        {
            PimsTable table = Tables[tableName];
            return table != null && table.Rows.RowList.Count > 0;
        }

        // Case 0: the table as loaded; case n: a copy with case n's changes applied.
        public PimsTable GetTable(string tableName, int caseNumber = 0)
        {
            PimsTable table = Tables[tableName];
            PimsCase pimsCase = caseNumber > 0 ? Tags.Cases(caseNumber) : null;
            if (table == null || pimsCase == null)
                return table;
            DataTable data = table.DataView.Table.Copy();
            pimsCase.Apply(tableName, data);
            return MakeTable(tableName, data);
        }

        public string nameConcat(string baseName, string periodName) => baseName + periodName;

        public IExcelWriter GetExcelWriter(string name) => new HssfExcelWriter(name);

        // Appends the exception under a new track code to the model folder's exception log.
        public void WriteExceptionLog(int severity, Exception e, ref string exceptionTrackCode)
        {
            exceptionTrackCode = Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant();
            File.AppendAllText(FullModelPath + "ValidationExceptions.log",
                "[" + exceptionTrackCode + "] " + DateTime.Now.ToString("s", CultureInfo.InvariantCulture)
                + " severity " + severity + Environment.NewLine + e + Environment.NewLine);
        }

        // The submodel naming rule: a name starting with 'S', other than the known non-submodel tables.
        internal static bool IsSubmodelName(string name) => name.StartsWith("S", StringComparison.Ordinal) && name != "SELL";

        internal PimsTable MakeTable(string name, DataTable data)
        {
            PimsTable table;
            if (name == "MSGSUP")
                table = new PimsTableThirdNorm(name, data);
            else if (name == "REPORT")
                table = new PimsTableREPORT(name, data);
            else if (name == "TRANSFER")
                table = new PimsTransferTable(name, data);
            else if (IsSubmodelName(name))
                table = new PimsTableSubmodel(name, data);
            else
                table = new PimsTable(name, data);
            table.Model = this;
            return table;
        }

        private PimsTable Named(string name) => Tables[name] ?? MakeTable(name, NewData(name));

        private static string[] MakeKeys()
        {
            string[] keys = Enumerable.Repeat("", 46).ToArray();
            keys[PipelineExchangeKey] = "PEXC";
            keys[MarketSaleKey] = "MSAL";
            keys[MarketBuyKey] = "MBUY";
            return keys;
        }

        private static IEnumerable<string> SortedFiles(string folder) =>
            Directory.GetFiles(folder, "*.csv").OrderBy(f => f, StringComparer.Ordinal);

        // A table's layout: ROWNAMES, TEXT, then its value columns.
        internal static DataTable NewData(string name)
        {
            var data = new DataTable(name);
            data.Columns.Add("ROWNAMES", typeof(string));
            data.Columns.Add("TEXT", typeof(string));
            return data;
        }

        // '*' lines are comments; the first other line is the header ROWNAMES,TEXT,<columns>; an
        // empty cell holds no value; a column holding any non-numeric text is a text column.
        internal static DataTable ReadTable(string file)
        {
            List<string[]> lines = File.ReadAllLines(file)
                .Where(l => l.Trim().Length > 0 && !l.StartsWith("*", StringComparison.Ordinal))
                .Select(l => l.Split(',').Select(c => c.Trim()).ToArray()).ToList();
            DataTable data = NewData(Path.GetFileNameWithoutExtension(file));
            if (lines.Count == 0)
                return data;

            string[] header = lines[0];
            List<string[]> rows = lines.Skip(1).ToList();
            for (int c = 2; c < header.Length; c++)
            {
                bool isText = rows.Any(r => Cell(r, c) != "" && !IsNumber(Cell(r, c), out double unused));
                data.Columns.Add(header[c], isText ? typeof(string) : typeof(double));
            }
            foreach (string[] r in rows)
            {
                DataRow row = data.NewRow();
                row[0] = r[0];
                row[1] = Cell(r, 1);
                for (int c = 2; c < header.Length; c++)
                {
                    string cell = Cell(r, c);
                    if (cell == "")
                        row[c] = DBNull.Value;
                    else if (data.Columns[c].DataType == typeof(string))
                        row[c] = cell;
                    else
                        row[c] = double.Parse(cell, NumberStyles.Float, CultureInfo.InvariantCulture);
                }
                data.Rows.Add(row);
            }
            return data;
        }

        internal static bool IsNumber(string text, out double value) =>
            double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

        private static string Cell(string[] row, int index) => index < row.Length ? row[index] : "";
    }

    // Members are read/write with defaults; the host sets them by name through reflection.
    public class PimsModelSettings
    {
        public string Title1 { get; set; } = "";
        public string Title2 { get; set; } = "";
        public string Title3 { get; set; } = "";
        public bool ExtendedTags { get; set; }
        public bool DoCrudeXLS { get; set; }
        public bool PenaltiesOnLargeMarginals { get; set; }
        public bool PenaltiesCaseChangesOnly { get; set; }
        public bool LimitPenaltiesOn { get; set; }
        public bool SalePenaltiesOn { get; set; }
        public bool PurchasePenaltiesOn { get; set; }
        public bool BlendingPenaltiesOn { get; set; }
        public bool ConvertProp2IndexSpec { get; set; }
        public bool VolumeBasis { get; set; }
        public double SMALL { get; set; } = 1e-9;
        public bool AutoVolumeWeightOn { get; set; }
        public string ExcelOutputExtension { get; set; } = "xls";
        public int DefaultMaxWarn { get; set; } = 100;
    }
}

namespace Belnelia.SupplyChain.PIMS.PimsModelData.Util
{
    public static partial class Helper
    {
        // The version of this model data library.
        public static string GetPimsVersionFromPimx(PimsModel model) => typeof(PimsModel).Assembly.GetName().Version.ToString();
    }
}
