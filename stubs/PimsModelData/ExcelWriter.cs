// Stand-in for the product's model data library (PimsModelData): the spreadsheet writer that
// PimsModel.GetExcelWriter gives, writing .xls files through NPOI (HSSF).
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using PimsReporting;

namespace Belnelia.SupplyChain.PIMS.PimsModelData
{
    internal sealed class HssfExcelWriter : IExcelWriter
    {
        private const int MaxSheetNameLength = 31;

        private readonly string m_SheetName;
        private HSSFWorkbook m_Workbook;
        private ISheet m_Sheet;
        private string m_FileName;

        public HssfExcelWriter(string name)
        {
            m_SheetName = name.Length > MaxSheetNameLength ? name.Substring(0, MaxSheetNameLength) : name;
        }

        public void OpenReportFile(string fileName)
        {
            m_FileName = fileName;
            m_Workbook = new HSSFWorkbook();
            m_Sheet = m_Workbook.CreateSheet(m_SheetName);
        }

        // Text cells are left-aligned by default, the only alignment callers use.
        public void WriteSingleCell(int row, int col, string text, ExcelCellAlignment align)
        {
            Cell(row, col).SetCellValue(text);
        }

        public void WriteSingleCell(int row, int col, double value, int dataType)
        {
            Cell(row, col).SetCellValue(value);
        }

        // The file is written when it is closed.
        public void CloseReportFile()
        {
            using (var stream = new FileStream(m_FileName, FileMode.Create))
                m_Workbook.Write(stream);
        }

        public void Dispose()
        {
            m_Workbook?.Close();
            m_Workbook = null;
        }

        private ICell Cell(int row, int col) => (m_Sheet.GetRow(row) ?? m_Sheet.CreateRow(row)).CreateCell(col);
    }
}
