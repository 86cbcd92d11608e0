// Stand-in for the product's model data library: the validation report's group titles (the other
// part of Helper is in the model data core).
using Belnelia.SupplyChain.PIMS.PimsModelData.PimsTableSubclasses;

namespace Belnelia.SupplyChain.PIMS.PimsModelData.Util
{
    public static partial class Helper
    {
        // The title of the group that a ValidationReportGroupOrder starts; "" for an order that
        // continues a group (e.g. 99201) or starts none.
        public static string GetValidationreportTitle(string validationReportGroupOrder)
        {
            int order;
            if (!int.TryParse(validationReportGroupOrder, out order))
            {
                return "";
            }
            switch (order)
            {
                case RptData.OrderErrorSummary: return "Error Summary";
                case RptData.OrderNonDefaultSettings: return "Non-Default Settings";
                case 93000: return "Blending Data";     // BLNXXX, set by the report's data source
                case RptData.OrderBlendComposite: return "Blend Composites";
                case RptData.OrderFormulaBlend: return "Formula Blend Composites";
                case RptData.OrderDistRecursion: return "Distributive Recursion";
                case RptData.OrderRecursedPropRange: return "Recursed Property Ranges";
                case RptData.OrderStreamDisp: return "Stream Disposition Map";
                case RptData.OrderUtilityDisp: return "Utility Disposition Map";
                case 99200: return "Submodels";         // first submodel, set by the data source
                case 99300: return "Print Tables";      // first print table with rows, likewise
                default: return "";
            }
        }
    }
}
