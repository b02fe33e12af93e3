/*
 * Checks the three print jobs on rows from GetSNDetial after releases on a fresh seed. The label
 * run is judged by the log it leaves beside the template and by its data file; the tray and
 * inspection jobs are judged by the workbooks they produce. Printed learns which workbooks were
 * sent to print from the console lines MyExcel writes. Cells reads a printed workbook through its
 * template, matching each {key} placeholder to the report cell at the same row and column.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Com.Garravik.MES.App;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;

namespace ProdOrderRelease.Tests
{
    /// <summary>
    /// Printing the rows that GetSNDetial returns: labels through the BarTender stand-in,
    /// pages from the templates in App_Data/Template, printed through the MyExcel stand-in.
    /// </summary>
    public class PrinterTests : DatabaseTests
    {
        [Fact]
        public void PrintBarcodeLabels()
        {
            Release("1001", 2);
            // Switching car 1002's work orders to type T turns its two labels into the form seen
            // in rows three and four, with "--" as the part number.
            Scalar("UPDATE dbo.g_workorder SET type = 'T' WHERE car_no = 1002");
            string log = AppData("LabelFile", "print.log");
            // Deleting the log first leaves only this run's lines: the template name, then one
            // tab-separated line per serial number in row order.
            File.Delete(log);

            DataTable sn = App.GetSNDetial();
            Assert.True(Printer.PrintSerialNumber(sn, "Barcode.btw", "Barcode.txt"));

            string date = DateTime.Now.ToString("yyyy年MM月dd日");
            Assert.Equal(new[] {
                "Barcode.btw",
                sn.Rows[0]["serial_number"] + "\tLAV-FL\tLavida\tLAV\t轿车\t左前 1\t" + date + "\tYFJC\t\t",
                sn.Rows[1]["serial_number"] + "\t3C-LAV-FR\tLavida\tLAV\t轿车\t右前 1\t" + date + "\tYFJC\t\t",
                sn.Rows[2]["serial_number"] + "\t--\tLavida\t--抽样条码--\t轿车\t左前靠背 2\t" + date + "\tYFJC\t气囊爆破\t",
                sn.Rows[3]["serial_number"] + "\t--\tLavida\t--抽样条码--\t轿车\t右前靠背 2\t" + date + "\tYFJC\t气囊爆破\t",
            }, File.ReadAllLines(log));
            // The data file is empty once printing is done.
            Assert.Equal(string.Empty, File.ReadAllText(AppData("LabelFile", "Barcode.txt")));

            string folder = AppData("LabelFile", "Label Copy");
            Directory.CreateDirectory(folder);
            // A template in a folder whose name has a space, addressed by a relative path, must
            // print the same labels, and its log lands beside that copy.
            File.Copy(AppData("LabelFile", "Barcode.btw"), Path.Combine(folder, "Barcode.btw"), true);
            File.Delete(Path.Combine(folder, "print.log"));
            Assert.True(Printer.PrintSerialNumber(sn, "Label Copy/Barcode.btw", "Label Copy/Barcode.txt"));
            Assert.Equal(File.ReadAllLines(log)[..3], File.ReadAllLines(Path.Combine(folder, "print.log"))[..3]);
        }

        [Fact]
        public void PrintTrayPages()
        {
            Release("1001", 1);
            // Each release takes a new tray, 0001 and then 0002, so one page per tray comes out.
            Release("1002", 1);
            DataTable sn = App.GetSNDetial();

            List<string> printed = Printed(() => Assert.True(Printer.PrintTrayPages(sn, "TrayPage.xls")));
            Assert.Equal(2, printed.Count);
            // In the asserted keys the first digit follows the side, 1 for the L row and 2 for the
            // R row, and the second digit follows the tray place; car_no12 stays blank because
            // tray 0002 holds one car.
            Dictionary<string, ICell> page = Cells("TrayPage.xls", printed[1]);
            Assert.Equal("D+L0002", page["tray_no1"].StringCellValue);
            Assert.Equal("*0002*", page["tray_sno1"].StringCellValue);
            Assert.Equal("右前托盘", page["tray_name2"].StringCellValue);
            // Car 1002 is the order the seed marks empty, and that shows as a prefix before its
            // number.
            Assert.Equal("放空  1002", page["car_no11"].StringCellValue);
            Assert.Equal("K1002", page["knr21"].StringCellValue);
            Assert.Equal("3C-LAV-FR", page["part_noR21"].StringCellValue);
            Assert.Equal(string.Empty, page["car_no12"].StringCellValue);

            // Only tray 0001's rows are printed, so there is a single page.
            printed = Printed(() => Printer.PrintTrayPages(sn.Select("tray_no = '0001'").CopyToDataTable(), "TrayPage.xls"));
            page = Cells("TrayPage.xls", printed[0]);
            Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), page["date"].StringCellValue);
            Assert.Equal("1001", page["car_no11"].StringCellValue);
            // The R row of car 1001 is the one with wo_detail_type C, and its cell carries a mark
            // after the number.
            Assert.Equal("1001   充", page["car_no21"].StringCellValue);
            Assert.Equal("Lavida", page["model21"].StringCellValue);
            Assert.Equal("LAV-FL", page["part_noL11"].StringCellValue);
        }

        [Fact]
        public void PrintInspectionPage()
        {
            // With nothing released there is no page to print, and the call answers false.
            Assert.False(Printer.PrintInspPage(App.GetSNDetial(), "InspPage.xls"));
            Release("1001", 2);

            List<string> printed = Printed(() => Assert.True(Printer.PrintInspPage(App.GetSNDetial(), "InspPage.xls")));
            Dictionary<string, ICell> page = Cells("InspPage.xls", printed[0]);
            Assert.Equal("0001", page["tray0"].StringCellValue);
            Assert.Equal("1002", page["car_no02"].StringCellValue);
            Assert.Equal("★", page["sp01"].StringCellValue);
            Assert.Equal("Lavida", page["model01"].StringCellValue);
            // tray1 stays blank because both cars went onto one tray.
            Assert.Equal(string.Empty, page["tray1"].StringCellValue);

            ICellStyle style = page["model01"].CellStyle;
            // The model cell gets a solid fill with these colour indexes, while car_no01 shows
            // that not every cell is filled.
            Assert.Equal(new object[] { FillPattern.SolidForeground, (short)13, (short)10 },
                         new object[] { style.FillPattern, style.FillForegroundColor, style.FillBackgroundColor });
            Assert.Equal(FillPattern.NoFill, page["car_no01"].CellStyle.FillPattern);
        }

        private static string AppData(string folder, string file)
        {
            // Files sit under App_Data in the test output folder.
            return Path.Combine(AppContext.BaseDirectory, "App_Data", folder, file);
        }

        /// <summary>
        /// The workbooks that the MyExcel stand-in was given while print ran.
        /// </summary>
        private static List<string> Printed(Action print)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            // Console.Out is restored in finally, so a failing assertion inside print cannot leave
            // the output captured.
            try { print(); }
            finally { Console.SetOut(console); }
            List<string> workbooks = new List<string>();
            foreach (string line in output.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries))
                workbooks.Add(line.Trim().Substring("Excel prints ".Length));
            return workbooks;
        }

        /// <summary>
        /// The report's cells, by the key whose placeholder the template holds there.
        /// </summary>
        private static Dictionary<string, ICell> Cells(string template, string report)
        {
            ISheet templateSheet = Open(AppData("Template", template)).GetSheetAt(0);
            ISheet reportSheet = Open(report).GetSheetAt(0);
            Dictionary<string, ICell> cells = new Dictionary<string, ICell>();
            foreach (IRow row in templateSheet)
                foreach (ICell cell in row)
                    if (cell.StringCellValue.StartsWith("{"))
                        cells.Add(cell.StringCellValue.Trim('{', '}'), reportSheet.GetRow(cell.RowIndex).GetCell(cell.ColumnIndex));
            return cells;
        }

        private static HSSFWorkbook Open(string path)
        {
            using (FileStream fs = File.OpenRead(path))
                return new HSSFWorkbook(fs);
        }
    }
}
