// Stand-in for the product's reporting library (PimsReporting): the generator that writes a whole
// report file (banner, contents, sections) and the HTML and text writers it writes through.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace PimsReporting
{
    public class ReportGenerator
    {
        // The reports carry their own User, so the generator keeps none.
        public ReportGenerator(Apps user)
        {
        }

        /// <summary>Writes path + reportName + ".html": the banner page, the contents page, then
        /// one page per section GetSectionName(0 .. tocCount - 1).</summary>
        public void CreateValidationHtmlReport(string path, string reportName, HtmlReport report, PimsTableReportDataSrc dataSource)
        {
            report.m_fileName = Path.GetFullPath(path + reportName + ".html");
            report.m_anchors.Clear();
            List<string> written = SectionsWithData(report, dataSource, Enumerable.Range(0, report.tocCount).Select(report.GetSectionName));
            report.m_lastPage = report.tocPageStart + 1 + written.Count;
            // The sections are written first so the contents can list their anchors; they take
            // the pages after the banner and the contents page.
            HtmlReportWriter sections = new HtmlReportWriter();
            report.m_page = report.tocPageStart + 1;
            foreach (string name in written)
            {
                report.WritePageStart(sections);
                report.WriteSectionTables(name, dataSource, sections);
                report.WritePageEnd(sections);
            }

            HtmlReportWriter doc = new HtmlReportWriter();
            doc.WriteString("<html><head><meta charset=\"utf-8\"><title>" + WebUtility.HtmlEncode(report.GetTitleText()) + "</title>");
            doc.WriteString("<style>.bl{text-align:left} .bc{text-align:center} .br{text-align:right}</style></head><body>");
            report.m_page = report.tocPageStart;
            report.WriteBannerPage(doc);
            report.WritePageStart(doc);
            doc.WriteString("<a name=Contents></a><h2 class=bc>Contents</h2>");
            doc.WriteString("<table align=center border=0 cellpadding=2>");
            foreach (TocItem item in report.m_anchors)
            {
                doc.WriteString("<tr><td class=bl><a href=\"" + WebUtility.HtmlEncode(report.Link(item.AnchorName)) + "\">"
                    + WebUtility.HtmlEncode(item.TextName) + "</a></td><td class=br>" + item.PageNumber + "</td></tr>");
            }
            doc.WriteString("</table>");
            report.WritePageEnd(doc);
            doc.WriteString(sections.ToString());
            doc.WriteString("</body></html>");
            File.WriteAllText(report.m_fileName, doc.ToString());
        }

        // The sections the data source has tables for: the others are left out, page and all.
        private static List<string> SectionsWithData(IPimsTableReport report, PimsTableReportDataSrc dataSource, IEnumerable<string> names)
        {
            return names.Where(name => dataSource.GetTableDataList(report, name) != null).ToList();
        }

        /// <summary>Writes the file report.FormReportSectionFile("") names: the banner page, the
        /// contents pages, then one section per table name, each section on new pages.</summary>
        public void CreateValidationTextReport(string path, string reportName, TextTableReport report, PimsTableReportDataSrc dataSource, List<string> tableNames)
        {
            report.StartPaging(report.tocPageStart);
            TextReportWriter banner = new TextReportWriter(report);
            report.WriteBannerPage(banner);
            report.WritePageEnd(banner);
            int contentsPage = report.GetCurrentPage();
            List<string> written = SectionsWithData(report, dataSource, tableNames);

            // The contents list the anchors the sections write, and the sections' pages depend on
            // how many pages the contents take, so both are written again until that count holds.
            int contentsPages = 1;
            while (true)
            {
                report.m_anchors.Clear();
                report.StartPaging(contentsPage + contentsPages);
                TextReportWriter sections = new TextReportWriter(report);
                foreach (string name in written)
                {
                    report.WritePageStart(sections);
                    report.WriteSectionTables(name, dataSource, sections);
                    report.WritePageEnd(sections);
                }

                report.StartPaging(contentsPage);
                TextReportWriter contents = new TextReportWriter(report);
                report.WritePageStart(contents);
                contents.WriteSingleLine("");
                contents.WriteSingleLine(new string(' ', 30) + "TABLE OF CONTENTS");
                contents.WriteSingleLine(new string(' ', 30) + new string('=', 17));
                contents.WriteSingleLine("");
                foreach (TocItem item in report.m_anchors)
                    contents.WriteSingleLine(("      " + item.TextName + " ").PadRight(80, '.') + item.PageNumber.ToString().PadLeft(6));
                report.WritePageEnd(contents);

                int usedPages = report.GetCurrentPage() - contentsPage;
                if (usedPages == contentsPages)
                {
                    // Each part ends a page, so the next one begins with a form feed.
                    File.WriteAllText(report.FormReportSectionFile(""), banner + "\f" + contents + "\f" + sections);
                    return;
                }
                contentsPages = usedPages;
            }
        }
    }

    internal class HtmlReportWriter : IHtmlWriter
    {
        private readonly StringBuilder m_text = new StringBuilder();

        public void WriteString(string text)
        {
            m_text.AppendLine(text);
        }

        public override string ToString()
        {
            return m_text.ToString();
        }
    }

    /// <summary>Writes text and tells the report of every line, so it can count pages.</summary>
    internal class TextReportWriter : ITextWriter
    {
        private readonly StringBuilder m_text = new StringBuilder();
        private readonly PagingTableReport m_report;

        public TextReportWriter(PagingTableReport report)
        {
            m_report = report;
        }

        public void WriteSingleLine(string line)
        {
            WriteString(line);
            WriteLineTerminator();
        }

        public void WriteString(string text)
        {
            Feed();
            m_text.Append(text);
        }

        public void WriteString(char c, int count)
        {
            Feed();
            m_text.Append(c, count);
        }

        public void WriteLineTerminator()
        {
            Feed();
            m_text.AppendLine();
            m_report.CountLine();
        }

        private void Feed()
        {
            if (m_report.TakeFeed())
                m_text.Append('\f');
        }

        public override string ToString()
        {
            return m_text.ToString();
        }
    }
}
