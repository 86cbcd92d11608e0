// Stand-in for the product's model data library: the formula blends of the validation report.
using System.Collections.Generic;

namespace Belnelia.SupplyChain.PIMS.PimsModelData.PimsTableSubclasses
{
    public class PimsRptTableFormulaBlendComposite
    {
        public PimsRptTableFormulaBlendComposite(PimsModel model)
        {
            PimsFormulaBlnTables = new List<PimsTable>();
            foreach (PimsTable table in model.Tables)
            {
                // The model's formula blend tables are those named FORMULA...; each is reported as it is.
                if (table.TableName.ToUpper().StartsWith("FORMULA") && table.Rows.RowList.Count > 0)
                {
                    int order = RptData.OrderFormulaBlend + PimsFormulaBlnTables.Count;
                    PimsFormulaBlnTables.Add(RptData.Flag(table.ReplicateTable("Formula Blend " + table.TableName), order));
                }
            }
        }

        public List<PimsTable> PimsFormulaBlnTables { get; }
    }
}
