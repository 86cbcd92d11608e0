using System.IO;
using Belnelia.SupplyChain.PIMS.PimsModelData;
using Xunit;

namespace PimsModelValidation.Tests
{
    public class ValidatorJobTests
    {
        [Fact]
        public void ValidateModel_SendsProgressInOrderAndRecordsInternalTables()
        {
            using (TestModel tm = new TestModel().Basic().Table("PGUESS", "ROWNAMES,TEXT,X", "R1,,1"))
            {
                PimsModel model = tm.Load();
                Host host = new Host();

                host.Validator.Validate(model);

                string name = Path.GetFileName(tm.Folder);
                Assert.StartsWith("0 Validation Start: ", host.Log[0]);
                Assert.Equal("0 Commence Processing Model: " + name, host.Log[1]);
                Assert.Equal("0 Model Has: 5 Tables", host.Log[2]);
                Assert.Equal("4 Commence validation model " + name + " ...", host.Log[3]);
                Assert.StartsWith("0 Validation End: ", host.Log[host.Log.Count - 3]);
                Assert.Matches(@"^0 Validation Time: \d+:\d\d:\d\d$", host.Log[host.Log.Count - 2]);
                Assert.Equal("4 Validation Done", host.Log[host.Log.Count - 1]);
                Assert.Contains("1 *** WARNING W040: Stream ANS is not both produced and consumed.", host.Log);
                Assert.False(model.m_bErrorGenerate);
                Assert.True(model.IsValidated);
                Assert.Contains("PGUESSORIG", model.NewInternalTables);
            }
        }
    }
}
