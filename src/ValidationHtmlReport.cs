/*
 * Builds an HTML validation summary report for a PIMS model on top of HtmlReport. The constructor
 * copies the tables flagged for the validation report, in their original order, into a private
 * collection and sets the table-of-contents size from how many there are. GetSectionName then maps
 * section indexes onto that collection, and GetDataSourceType sends every section to
 * ValidationModelTablesDataSrc. The page-header and banner overrides write fixed HTML around the
 * model name, the report title, resource strings and the first solution's timestamp.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Data;
using System.Reflection;
using Belnelia.SupplyChain.PIMS.PimsModelData;
using Belnelia.SupplyChain.PIMS.PimsModelData.Util;
using PimsReporting;


namespace Belnelia.SupplyChain.PIMS.PimsModelValidation
{
    public class ValidationHtmlReport : HtmlReport
    {
        /// <summary>
        /// Model whose name, settings and version fill the page headers and the banner.
        /// </summary>
        private PimsModel m_PimsModel;
        /// <summary>
        /// Tables chosen for the report, in input order. A section index is a position in this
        /// list.
        /// </summary>
        private PimsTableCollection pTempTables;
        /// <summary>
        /// Current case number, taken from the main model when the report is built.
        /// SettingReportName formats it.
        /// </summary>
        int m_nCase;
        public ValidationHtmlReport(PimsModel Model, List<PimsReporting.PimsSolutionInfo> solutionInfos, PimsTableCollection temptables)
            : base(Apps.NOTSET, ShowCases.Current, ShowTables.Expanded, solutionInfos)
        {
            this.m_PimsModel = Model;
            if (pTempTables != null)
                pTempTables.Clear();
            else
                pTempTables = new PimsTableCollection();

            m_nCase = Model.MainModel.m_CurrentCase;
            this.tocPageStart = 1;
            TOCCount = 0;
            int otherlines = 0;
            if (m_PimsModel != null)
            {
                // Only tables with IsToValidationReport set are kept. Tables with a group title
                // and tables without one are counted apart, but both kinds are added, so the total
                // equals pTempTables.Count.
                foreach (PimsTable table in temptables)
                {
                    if (table.IsToValidationReport)
                    {
                        if (Helper.GetValidationreportTitle(table.ValidationReportGroupOrder) != string.Empty)
                            TOCCount++;
                        else
                            otherlines++;
                        pTempTables.Add(table);
                    }
                }
                // Both counts are summed, so the table of contents gets one entry for each kept
                // table.
                SetTOCCount(TOCCount + otherlines);
            }
        }

        public override string GetTitleText()
        {
            return PimsTitle + " Validation Summary Report";
        }

        public override string SettingReportName
        {
            get
            {
                // A case of zero or below gives an empty name. Positive cases are zero-padded to
                // three digits: 7 becomes "007", 42 becomes "042", and 123 or 1234 stay as they
                // are.
                if (this.m_nCase > 0)
                {
                    string strCase = "";
                    if (this.m_nCase < 10)
                    {
                        strCase = "00" + this.m_nCase.ToString();
                    }
                    else if (this.m_nCase < 100)
                    {
                        strCase = "0" + this.m_nCase.ToString();
                    }
                    else
                    {
                        strCase = this.m_nCase.ToString();
                    }
                    return strCase;
                }
                else
                {
                    return "";
                }
            }
        }

        public override void WriteSectionTables(string sectionName, IPimsTableReportDataSrc dataSource, IReportWriter reportWriter)
        {
            base.WriteSectionTables(sectionName, dataSource, reportWriter);
        }

        /// <summary>
        /// The base page start is written first. Then a three-column header follows: the left cell
        /// holds the current time, the product name chosen by User and the model name; the centre
        /// holds the title and ExtraPageHeader; the right holds the page navigator. A blank
        /// spanning row ends the header.
        /// </summary>
        protected override void WritePageStart(IHtmlWriter htmlWriter)
        {
            base.WritePageStart(htmlWriter);

            htmlWriter.WriteString("<table width=\"100%\" border=0><tr>");
            htmlWriter.WriteString("<td class=bl>" + DateTime.Now.ToString() + "<br>" + (this.User != Apps.UPIMS ? resManager.GetString("IDS_STR_PIMS") : resManager.GetString("IDS_STR_UNIFIEDPIMS")) + " <br>");
            htmlWriter.WriteString(resManager.GetString("IDS_MODEL_NAME_COLON") + " " + m_PimsModel.ModelName + "</td>");
            htmlWriter.WriteString("<td class=bc>");
            htmlWriter.WriteString(GetTitleText() + "<br>");
            htmlWriter.WriteString(" <br>");
            htmlWriter.WriteString(base.ExtraPageHeader + "</td>");
            htmlWriter.WriteString("<td class=br>");
            htmlWriter.WriteString(GetPageNavigatorString() + "</td>");
            htmlWriter.WriteString("</tr><tr>");
            htmlWriter.WriteString("<td class=bl colspan=3>");
            htmlWriter.WriteString("&nbsp;&nbsp;&nbsp;</td></tr></table>");

        }

        /// <summary>
        /// The section name is ignored, so every section uses the same data-source type.
        /// </summary>
        public override Type GetDataSourceType(string reportSection)
        {
            return typeof(ValidationModelTablesDataSrc);
        }

        public static int SectionCount
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Valid indexes run from 0 to pTempTables.Count - 1. Any other index throws
        /// ArgumentException instead of returning a name.
        /// </summary>
        public override string GetSectionName(int index)
        {
            if (index < pTempTables.Count && index >= 0)
            {
                return pTempTables[index].TableName;
            }
            throw new ArgumentException("index is out of bound");
        }

        #region Write Banner PAGE

        private void WriteBanner(IHtmlWriter htmlWriter, string SolutionDateTime, string ApplicationSystemVersion, string ModelName)
        {
            htmlWriter.WriteString("<div>");
            htmlWriter.WriteString("<a name=page_1  ></a>");

            htmlWriter.WriteString("<a name=Banner></a>");
            htmlWriter.WriteString("<hr><table width=\"100%\" border=0>");
            htmlWriter.WriteString("<tr><td class=bl>" + SolutionDateTime + "</td>");
            htmlWriter.WriteString("<td class=br><custom>&nbsp;</custom></td></tr>");
            htmlWriter.WriteString("</table>");

            htmlWriter.WriteString("<p><table align=center border=1 cellpadding=7 cellspacing=0>");
            htmlWriter.WriteString("<tr><td>");

            htmlWriter.WriteString("<h1><p align=center>" + PimsTitle + "</h1>");

            htmlWriter.WriteString("<h3><p align=center>" + resManager.GetString("IDS_MODEL_SYSTEM") + "<br><br></h3>");

            htmlWriter.WriteString("<h4><p align=center>" + resManager.GetString("IDS_VERSION") + " " + ApplicationSystemVersion + "<br><br></h4>");

            htmlWriter.WriteString("<p class=bc>");
            htmlWriter.WriteString(Copyright + "</br>");
            htmlWriter.WriteString("All rights reserved and for internal use only<br>");

            htmlWriter.WriteString("</td></tr>");
            htmlWriter.WriteString("</table>");

            htmlWriter.WriteString("<p align=center><br>");
            htmlWriter.WriteString("<h3><p align=center>" + GetTitleText() + "</h3>");

            htmlWriter.WriteString("<strong><p align=center>" + resManager.GetString("Model:") + " " + ModelName
                        + "</br>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;" +
                        m_PimsModel.Settings.Title1 + "</br></p></strong>");

            htmlWriter.WriteString("</strong>");
            htmlWriter.WriteString("</div>");

        }

        public override void WriteBannerPage(IHtmlWriter htmlWriter)
        {
            // Only the first entry of SolutionInfoList is read, and its date is looked up by this
            // report's solutionID.
            PimsSolutionInfo info = this.SolutionInfoList[0];
            WriteBanner(htmlWriter, info.GetSolutionDateTime(this.solutionID).ToString(), GetPimsVersion(), m_PimsModel.ModelName);

            // Opens a centred Notes table whose value cell is written empty.
            htmlWriter.WriteString("<p class=c0>");
            htmlWriter.WriteString("<table align=center border=0 cellpadding=0 cellspacing=0>");
            htmlWriter.WriteString("<tr valign=top><td class=bl><strong>" + resManager.GetString("IDS_NOTES_COLON") + "&nbsp;&nbsp;&nbsp;</strong></td>");
            htmlWriter.WriteString("<td class=bl><strong>");

            htmlWriter.WriteString("</strong></td></tr></table>");
        }

        private string GetPimsVersion()
        {
            // Unified PIMS reports the version of the running assembly. Every other user type
            // reads the version through Helper from the model.
            if (this.User == Apps.UPIMS)
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            return Helper.GetPimsVersionFromPimx(m_PimsModel);
        }
        #endregion

        /// <summary>
        /// Stores the entry count in the base report's tocCount field. The constructor calls this
        /// after it has filtered the tables.
        /// </summary>
        private void SetTOCCount(int cnt)
        {
            tocCount = cnt;
        }
    }
}
