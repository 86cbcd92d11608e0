// Stand-in for the product's model data library: the recursed property ranges of the validation
// report.
namespace Belnelia.SupplyChain.PIMS.PimsModelData.PimsTableSubclasses
{
    // The ranges come from the matrix engine's recursed properties. The engine is a stand-in that
    // recurses none, so the table has no rows and the report leaves it out.
    public class PimsRptTableRecursedPropRange : PimsTable
    {
        public PimsRptTableRecursedPropRange(PimsModel model)
            : base("Recursed Property Ranges", RptData.NewData(typeof(double), "MINIMUM", "MAXIMUM"))
        {
            RptData.Flag(this, RptData.OrderRecursedPropRange);
        }
    }
}
