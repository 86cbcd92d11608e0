// Stand-in for the product's model data library: the utility disposition map of the validation report.
using PimsReporting;

namespace Belnelia.SupplyChain.PIMS.PimsModelData.PimsTableSubclasses
{
    // A row per utility with the tables that produce it and those that consume it.
    public class PimsRptTableUtilityDisp : PimsTable
    {
        private TextTableReport m_Report;

        public PimsRptTableUtilityDisp(PimsModel model, TextTableReport report)
            : base("Utility Disposition Map", RptData.Disposition(model.Tags.UtilityList))
        {
            m_Report = report;
            RptData.Flag(this, RptData.OrderUtilityDisp);
        }

        // Chooses the HTML form (the list as built) or the paged text form.
        public bool IsHtmlData { get; set; }

        public override TableDataList AdjustTextDataList(TableDataList list)
        {
            return IsHtmlData ? list : RptData.PageText(list, m_Report);
        }
    }
}
