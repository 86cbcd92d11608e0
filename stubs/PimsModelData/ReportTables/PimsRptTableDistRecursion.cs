// Stand-in for the product's model data library: the distributive recursion section of the
// validation report.
namespace Belnelia.SupplyChain.PIMS.PimsModelData.PimsTableSubclasses
{
    // The pools (columns) and properties (rows) of POOLPROP with their values.
    public class PimsRptTableDistRecursion : PimsTable
    {
        public PimsRptTableDistRecursion(PimsTable poolPropTable)
            : base("Distributive Recursion", poolPropTable.DataView.Table.Copy())
        {
            RptData.Flag(this, RptData.OrderDistRecursion);
        }
    }
}
