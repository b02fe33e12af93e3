/*
 * Copies an .xls template to a report file, replacing each string cell whose whole text is a {key}
 * placeholder with the matching Hashtable value. Both public overloads call Generate. One
 * processes every sheet and applies per-key fill styles; the other handles one named sheet without
 * styling. It returns true whenever no exception is thrown.
 */
using System;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;
using Com.Garravik.MES.Entity;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace NPOIReport
{
    /// <summary>
    /// 由 .xls 模版生成报表：单元格中的占位符 {key} 替换为参数表中 key 的值（无值则清空）
    /// </summary>
    public class NPOIReporter
    {
        /// <summary>
        /// The pattern is anchored at both ends, so only a cell holding exactly "{Name}" matches,
        /// while "Total: {Sum}" is left alone.
        /// </summary>
        private static readonly Regex Placeholder = new Regex(@"^\{(\w+)\}$");

        private readonly string _templatePath;
        private readonly string _reportPath;

        public NPOIReporter(string templatePath, string reportPath)
        {
            _templatePath = templatePath;
            _reportPath = reportPath;
        }

        /// <summary>
        /// 填充所有工作表，styleTable 中的 key 所在单元格使用其 FillStyle
        /// </summary>
        public bool GeneratorReport(Hashtable param, Hashtable styleTable, object x)
        {
            return Generate(null, param, styleTable);
        }

        /// <summary>
        /// 只填充名为 sheetName 的工作表
        /// </summary>
        public bool GeneratorReport(string sheetName, Hashtable param, object x)
        {
            return Generate(sheetName, param, new Hashtable());
        }

        private bool Generate(string sheetName, Hashtable param, Hashtable styleTable)
        {
            HSSFWorkbook book;
            // The template is loaded into memory and its stream closed before any output is
            // written.
            using (FileStream fs = File.OpenRead(_templatePath))
                book = new HSSFWorkbook(fs);

            for (int i = 0; i < book.NumberOfSheets; i++)
            {
                ISheet sheet = book.GetSheetAt(i);
                // A null sheetName selects every sheet. Otherwise the name must match exactly, and
                // if nothing matches, the report is still written with its placeholders intact.
                if (sheetName != null && sheet.SheetName != sheetName) continue;

                // Only rows and cells that exist in the file are enumerated, so blank cells that
                // were never created are skipped.
                foreach (IRow row in sheet)
                {
                    foreach (ICell cell in row)
                    {
                        if (cell.CellType != CellType.String) continue;
                        Match match = Placeholder.Match(cell.StringCellValue);
                        if (!match.Success) continue;

                        string key = match.Groups[1].Value;
                        // A missing key yields null, which Convert.ToString turns into an empty
                        // string and so clears the placeholder. Numbers are written as text, not
                        // as numeric cells.
                        cell.SetCellValue(Convert.ToString(param[key]));
                        FillStyle fillStyle = styleTable[key] as FillStyle;
                        if (fillStyle != null)
                        {
                            // Each matched cell gets a new style, because NPOI styles are shared
                            // and editing cell.CellStyle directly would recolour every cell that
                            // uses it. Cloning keeps the font, borders and alignment.
                            ICellStyle style = book.CreateCellStyle();
                            style.CloneStyleFrom(cell.CellStyle);
                            style.FillPattern = (FillPattern)fillStyle.FillPattern;
                            style.FillForegroundColor = (short)fillStyle.ForeColor;
                            style.FillBackgroundColor = (short)fillStyle.BgColor;
                            cell.CellStyle = style;
                        }
                    }
                }
            }

            // File.Create overwrites any existing file at the report path.
            using (FileStream fs = File.Create(_reportPath))
                book.Write(fs);
            return true;
        }
    }
}
