// Stand-in for the product's model data library (PimsModelData): the model's tags (materials,
// utilities, alternate tags, periods, depots, local models and cases).
using System.Collections.Generic;

namespace Belnelia.SupplyChain.PIMS.PimsModelData
{
    // Type of PimsModel.Tags and PimsDepot.Tags.
    public class PimsModelTags
    {
        private readonly Dictionary<int, PimsCase> m_Cases = new Dictionary<int, PimsCase>();

        private PimsModelTags()
        {
        }

        // Materials are the rows of BUY and SELL, utilities the rows of UTILBUY. An ALTTAGS row
        // names an alternate tag and its TEXT the tag it stands for; the alternate is a tag too.
        internal PimsModelTags(PimsModel model)
        {
            PimsTable groups = model.GROUPS;
            foreach (string table in new[] { "BUY", "SELL" })
                foreach (PimsTableRow row in RowsOf(model, table))
                    if (Materials(row.Name) == null)
                        MaterialList.Add(new PimsMaterial(row.Name, groups.Rows[row.Name] != null));
            foreach (PimsTableRow row in RowsOf(model, "UTILBUY"))
                if (Utilities(row.Name) == null)
                    UtilityList.Add(new PimsUtility(row.Name));

            foreach (PimsTableRow row in RowsOf(model, "ALTTAGS"))
            {
                PimsMaterial material = Materials(row.Text);
                PimsUtility utility = Utilities(row.Text);
                if (material != null)
                {
                    AltMatTagHash[row.Name] = new PimsAltTag(row.Name, material);
                    if (Materials(row.Name) == null)
                        MaterialList.Add(new PimsMaterial(row.Name, false));
                }
                else if (utility != null)
                {
                    AltUtlTagHash[row.Name] = new PimsAltUTag(row.Name, utility);
                    if (Utilities(row.Name) == null)
                        UtilityList.Add(new PimsUtility(row.Name));
                }
            }

            foreach (PimsTableRow row in RowsOf(model, "PERIODS"))
                AddPeriod(row.Name, null);

            // Each depot holds its own copy of every model material.
            foreach (PimsTableRow row in RowsOf(model, "DEPOTS"))
            {
                var depotTags = new PimsModelTags();
                foreach (PimsMaterial material in MaterialList)
                    depotTags.MaterialList.Add(new PimsMaterial(material.Name, material.IsGroup));
                DepotTagList.Add(new PimsDepot(row.Name, depotTags));
            }
        }

        public List<PimsMaterial> MaterialList { get; } = new List<PimsMaterial>();
        public List<PimsUtility> UtilityList { get; } = new List<PimsUtility>();
        public List<PimsModel> ModelTagList { get; } = new List<PimsModel>();
        public List<PimsPeriod> PeriodTagList { get; } = new List<PimsPeriod>();
        public List<PimsDepot> DepotTagList { get; } = new List<PimsDepot>();
        public Dictionary<string, PimsAltTag> AltMatTagHash { get; } = new Dictionary<string, PimsAltTag>();
        public Dictionary<string, PimsAltUTag> AltUtlTagHash { get; } = new Dictionary<string, PimsAltUTag>();

        public PimsPeriod AddPeriod(string periodName, object periodData)
        {
            var period = new PimsPeriod(periodName);
            PeriodTagList.Add(period);
            return period;
        }

        public PimsCase Cases(int caseNumber) => m_Cases.TryGetValue(caseNumber, out PimsCase c) ? c : null;
        public PimsMaterial Materials(string name) => MaterialList.Find(m => m.Name == name);
        public PimsUtility Utilities(string name) => UtilityList.Find(u => u.Name == name);

        private static List<PimsTableRow> RowsOf(PimsModel model, string table) =>
            model.Tables[table]?.Rows.RowList ?? new List<PimsTableRow>();

        internal void AddCase(PimsCase pimsCase) => m_Cases[pimsCase.CaseNumber] = pimsCase;
    }

    public class PimsPeriod
    {
        internal PimsPeriod(string periodName)
        {
            PeriodName = periodName;
        }

        public string PeriodName { get; }
    }

    public class PimsTag
    {
        internal PimsTag(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public MaterialType TagType { get; set; }
        public MaterialUsage[] TagMap { get; } = new MaterialUsage[(int)DateType.MaxMaxUsage + 1];
        public List<string> Produced { get; } = new List<string>();
        public List<string> Consumed { get; } = new List<string>();
    }

    public class PimsMaterial : PimsTag
    {
        internal PimsMaterial(string name, bool isGroup) : base(name)
        {
            IsGroup = isGroup;
        }

        // -99: not yet set.
        public int IVol { get; set; } = -99;
        public int IBuy { get; set; } = -99;
        public int ISell { get; set; } = -99;

        // A material that also names a row of GROUPS.
        public bool IsGroup { get; }
    }

    public class PimsUtility : PimsTag
    {
        internal PimsUtility(string name) : base(name)
        {
        }
    }

    public class PimsAltTag
    {
        internal PimsAltTag(string name, PimsMaterial material)
        {
            Name = name;
            Material = material;
        }

        public string Name { get; }
        public PimsMaterial Material { get; }
    }

    public class PimsAltUTag
    {
        internal PimsAltUTag(string name, PimsUtility utility)
        {
            Name = name;
            Utility = utility;
        }

        public string Name { get; }
        public PimsUtility Utility { get; }
    }

    public class PimsDepot
    {
        internal PimsDepot(string name, PimsModelTags tags)
        {
            Name = name;
            Tags = tags;
        }

        public string Name { get; }
        public PimsModelTags Tags { get; }
    }
}
