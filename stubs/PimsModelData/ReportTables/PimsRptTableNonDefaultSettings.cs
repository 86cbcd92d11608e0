// Stand-in for the product's model data library: the non-default settings of the validation report.
using System.Collections.Generic;
using System.Data;

namespace Belnelia.SupplyChain.PIMS.PimsModelData.PimsTableSubclasses
{
    // A row per setting that the model holds at other than its default, with its value.
    public class PimsRptTableNonDefaultSettings : PimsTable
    {
        // nonDefaultSetting is PimsModel.NonDefaultSetting: setting name -> value.
        public PimsRptTableNonDefaultSettings(object nonDefaultSetting)
            : base("Non-Default Settings", Settings((IDictionary<string, string>)nonDefaultSetting))
        {
            RptData.Flag(this, RptData.OrderNonDefaultSettings);
        }

        private static DataTable Settings(IDictionary<string, string> settings)
        {
            DataTable data = RptData.NewData(typeof(string), "VALUE");
            foreach (KeyValuePair<string, string> setting in settings)
            {
                // The name goes in TEXT too, as the text report prints ROWNAMES 8 characters wide.
                RptData.AddRow(data, setting.Key, setting.Key, setting.Value ?? "");
            }
            return data;
        }
    }
}
