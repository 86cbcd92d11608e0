// Stand-in for the product's reporting library (PimsReporting): the solution information a report
// prints. A validation has no solution, so it describes the validation run itself.
using System;

namespace PimsReporting
{
    public class PimsSolutionInfo
    {
        private readonly DateTime m_created = DateTime.Now;

        /// <summary>With no solution, the time this information was made.</summary>
        public DateTime GetSolutionDateTime(int solutionID)
        {
            return m_created;
        }

        /// <summary>The report type with the case as a three-digit suffix when there is a case
        /// ("Validation007"), as the report files are named.</summary>
        public string GetReportFileNameNoExt(int solutionID, int modelID, int caseID, string reportType)
        {
            return reportType + (caseID > 0 ? caseID.ToString("000") : "");
        }

        /// <summary>No model is recorded with a validation's solution information.</summary>
        public string GetModelName(int solutionID, int modelID)
        {
            return "";
        }
    }
}
