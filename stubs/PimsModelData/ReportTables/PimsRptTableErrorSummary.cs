// Stand-in for the product's model data library: the error summary of the validation report.
using System.Data;

namespace Belnelia.SupplyChain.PIMS.PimsModelData.PimsTableSubclasses
{
    // A row per message ID that the session counted, with its count.
    public class PimsRptTableErrorSummary : PimsTable
    {
        public PimsRptTableErrorSummary()
            : base("Error Summary", Counts())
        {
            RptData.Flag(this, RptData.OrderErrorSummary);
        }

        private static DataTable Counts()
        {
            DataTable data = RptData.NewData(typeof(double), "COUNT");
            foreach (var count in PimsSession.Singleton.MessageCounts)
            {
                RptData.AddRow(data, count.Key, "", (double)count.Value);
            }
            return data;
        }
    }
}
