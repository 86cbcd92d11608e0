// Stand-in for the product's model data library: the blend composites of the validation report.
using System.Collections.Generic;
using System.Data;

namespace Belnelia.SupplyChain.PIMS.PimsModelData.PimsTableSubclasses
{
    // From [BLNMIX, BLNXXX, BLNSPEC]: a table per blended product (a BLNMIX column) with the rows
    // of the three tables that have a value for it: its components, BLNXXX rows and specs.
    public class PimsRptTableBlnComposite
    {
        public PimsRptTableBlnComposite(List<PimsTable> tables)
        {
            PimsBlnCompositeTables = new List<PimsTable>();
            foreach (PimsTableColumn product in tables[0].Columns.ColumnList)
            {
                if (RptData.IsText(product))
                {
                    continue;
                }
                DataTable data = RptData.NewData(typeof(double), product.Name);
                foreach (PimsTable table in tables)
                {
                    PimsTableColumn column = table.Columns[product.Name];
                    if (column != null)
                    {
                        RptData.AddValueRows(data, table, column);
                    }
                }
                if (data.Rows.Count > 0)
                {
                    // The first composite starts the group; the others continue it.
                    int order = RptData.OrderBlendComposite + PimsBlnCompositeTables.Count;
                    PimsBlnCompositeTables.Add(RptData.Flag(new PimsTable("Blend " + product.Name, data), order));
                }
            }
        }

        public List<PimsTable> PimsBlnCompositeTables { get; }
    }
}
