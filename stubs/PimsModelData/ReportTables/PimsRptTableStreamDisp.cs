// Stand-in for the product's model data library: the stream disposition map of the validation report.
using PimsReporting;

namespace Belnelia.SupplyChain.PIMS.PimsModelData.PimsTableSubclasses
{
    // A row per material with the tables that produce it and those that consume it.
    public class PimsRptTableStreamDisp : PimsTable
    {
        private TextTableReport m_Report;

        public PimsRptTableStreamDisp(PimsModel model, TextTableReport report)
            : base("Stream Disposition Map", RptData.Disposition(model.Tags.MaterialList))
        {
            m_Report = report;
            RptData.Flag(this, RptData.OrderStreamDisp);
        }

        // Chooses the HTML form (the list as built) or the paged text form.
        public bool IsHtmlData { get; set; }

        public override TableDataList AdjustTextDataList(TableDataList list)
        {
            return IsHtmlData ? list : RptData.PageText(list, m_Report);
        }
    }
}
