// STAND-IN for the product's matrix-generation engine, which is not rebuilt. The model steps
// Validator calls in order, ReadSolutionFilFile, SetPropCalcRanges, each table's Validate,
// SetTransferredQualities and InfeasibleReportScan leave the model as it is; GenScd succeeds and
// CheckForRecursion finds no recursion.
using System.Data;
using Belnelia.SupplyChain.PIMS.PimsModelData.Delegates;
using PimsReporting;

namespace Belnelia.SupplyChain.PIMS.PimsModelData
{
    public partial class PimsModel
    {
        public void bldAllTables() { }
        public void AddAutomaticPenalties() { }
        public void CheckXVTWs() { }
        public void SetExpert() { }
        public void RunExpert() { }
        public void RemoveDisabledTags() { }
        public void RemoveDisabledSubmodels() { }
        public void CheckRequiredTables() { }
        public void CheckMaterialTags() { }
        public void SetWeightQualities() { }
        public void RemoveMaterial() { }
        public void LoadRFG() { }
        public void ABMLSetOrder() { }
        public void AddABMLOutputProps() { }
        public void ConvertPropToIndexSpec() { }
        public void GetAdditives() { }
        public void SetQualityScaleFactors() { }
        public void SplitBuy() { }
        public void SplitSell() { }
        public void BldCrdtanks() { }
        public void BldDepoolCrdtanks() { }
        public void ProcessCrudeUnits() { }
        public void BuildABML() { }
        public void ProcessAssayData() { }
        public void GenDst() { }
        public void DestroySCD() { }
        public void HandleInfeasibilityBreakers() { }
        public void HandleRecursionForSales() { }
        public void ProcessLimits() { }
        public void PadPCalc() { }
        public void BuildQPOOL() { }
        public void RemoveDisabledCrdUnit() { }
        public void ConvertFormulatoSpec() { }
        public void ConBlnd() { }
        public void CheckPBLNSPECdata() { }
        public void CheckPropRange() { }
        public void GenGasPlant() { }
        public void GenUpool() { }
        public void GenVpool() { }
        public void GenVblend() { }
        public void UseVpool() { }
        public void timeSlice() { }
        public void GenInt() { }
        public void ABMLFillMinMax() { }
        public void FillBlnxxxPrp() { }
        public void ABMLUpdBlnxxx() { }
        public void CheckRprp() { }
        public void AugmentRecursionWithPCALC() { }
        public void AddRatios() { }
        public void GenRec() { }
        public void Fil999() { }
        public void Check999() { }
        public void CheckInitSpec() { }
        public void ChkRFG() { }
        public void ChkCompQual() { }
        public void BldPriority() { }
        public void AugmentEXCLSPG() { }
        public void AddAutomaticPenaltiesBlendSpecs() { }
        public void Update999PRowValuesInSubmodels() { }
        public void OpenLogFiles() { }
        public void LogMaterials() { }
        public void LogUtilities() { }
        public void CloseLogFiles() { }

        public void ReadSolutionFilFile(NotifyMessageDelegate notify) { }
        public void SetPropCalcRanges(bool outOfConstraintsOnly) { }
        public bool GenScd(bool rebuild, NotifyMessageDelegate notify) => true;
        public int CheckForRecursion() => 0;
    }

    public partial class PimsTable
    {
        public void Validate() { }
        public virtual void InfeasibleReportScan(TableDataList list) { }
    }

    // Type of PimsModel.TRANSFER.
    public class PimsTransferTable : PimsTable
    {
        public PimsTransferTable(string tableName, DataTable data) : base(tableName, data)
        {
        }

        public void SetTransferredQualities() { }
    }
}
