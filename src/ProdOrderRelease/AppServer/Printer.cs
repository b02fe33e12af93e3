/*
 * Turns rows of production data into printed output: tab-separated label data handed to a
 * BarTender executable, and Excel sheets filled from templates through NPOIReporter and sent to
 * MyExcel.Print. Label data goes through a single fixed data file next to the label template, so
 * writing, printing and clearing that file run under one shared static lock. Tray pages are
 * printed one sheet per distinct tray_no, with PrintTrayPages grouping the rows and PrintTrayPage
 * filling the placeholders. PrintInspPage fills one sheet for all rows and can also attach cell
 * fill styles.
 */
using System;
using System.Text;
using System.Data;
using System.IO;
using System.Collections;

using NPOIReport;
using Com.Garravik.MES.AP;
using Com.Garravik.MES.Entity;

namespace Com.Garravik.MES.App
{
    public class Printer
    {
        #region private member variable 

        /// <summary>
        /// Column separator for the label data file; every field, the last one included, is
        /// followed by one.
        /// </summary>
        private const char TAB = '\t';
        private const string NEW_LINE = "\r\n";
        /// <summary>
        /// All resource paths are fixed once under App_Data in the application base directory, so
        /// the executable, label templates, Excel templates and generated sheets must sit there.
        /// </summary>
        private static string BarTenderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "Bartend", "bartend.exe");
        private static string LabelPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "LabelFile");
        private static string TemplatePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "Template");
        private static string TempPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "Temp");

        /// <summary>
        /// Shared by every call so that two label jobs cannot overwrite each other's data file
        /// between writing and printing.
        /// </summary>
        private static object _lock_print_object = new object();

        #endregion

        #region Public function

        /// <summary>
        /// Only a null table returns false; once the data is written and printed the result is
        /// true, whatever the print call did.
        /// </summary>
        public static bool PrintSerialNumber(DataTable snData, string templateFile, string txtDataFile)
        {
            string templatePath = Path.Combine(LabelPath, templateFile);
            string dataFilePath = Path.Combine(LabelPath, txtDataFile);

            if (snData == null)
                return false;

            StringBuilder sb = new StringBuilder();
            foreach (DataRow row in snData.Rows)
            {
                // Rows whose wo_type is "T" are changed in the caller's DataTable itself, before
                // being written: part_no becomes "--", model_alias and remark are replaced with
                // fixed text, and text is appended to enum_desc.
                if (row["wo_type"].ToString() == "T")
                {
                    row["model_alias"] = "--抽样条码--";
                    row["part_no"] = "--";
                    row["enum_desc"] = row["enum_desc"].ToString() + "靠背";
                    row["remark"] = "气囊爆破";
                }

                sb.Append(row["serial_number"].ToString());
                sb.Append(TAB);
                sb.Append(row["part_no"].ToString());
                sb.Append(TAB);
                sb.Append(row["model_name"].ToString());
                sb.Append(TAB);
                sb.Append(row["model_alias"].ToString());
                sb.Append(TAB);
                sb.Append(row["type_name"].ToString());
                sb.Append(TAB);
                sb.Append(row["enum_desc"].ToString() + " " + row["tray_loc"].ToString());
                sb.Append(TAB);
                // create_ymd must be parseable by DateTime.Parse or the whole job throws before
                // anything is printed.
                sb.Append(DateTime.Parse(row["create_ymd"].ToString()).ToString("yyyy年MM月dd日"));
                sb.Append(TAB);
                sb.Append("YFJC");
                sb.Append(TAB);
                sb.Append(row["remark"].ToString());
                sb.Append(TAB);
                // Each row ends with a trailing tab before the line break, giving nine fields per
                // line.
                sb.Append(Environment.NewLine);
            }

            // Write, print and then clear the data file as one unit, so the template never reads
            // data left over from another job.
            lock (_lock_print_object)
            {
                //生成打印数据文件
                BarTenderPrinter.WriteFile(dataFilePath, sb.ToString(), Encoding.UTF8, false);

                //打印条码
                BarTenderPrinter.Print(BarTenderPath, templatePath);

                //清空数据文件
                BarTenderPrinter.WriteFile(dataFilePath, null, Encoding.UTF8, false);
            }

            return true;
        }

        /// <summary>
        /// Returns false when CommonListData.CheckDataValid rejects the table, otherwise true, even
        /// if a single tray page reports failure.
        /// </summary>
        public static bool PrintTrayPages(DataTable snData, string templateFile)
        {
            // Used only as a set of tray numbers already printed; the stored values are empty.
            Hashtable tray_hash = new Hashtable();
            if (!CommonListData.CheckDataValid(snData))
                return false;

            foreach (DataRow row in snData.Rows)
            {
                if (!tray_hash.ContainsKey(row["tray_no"].ToString()))
                {
                    tray_hash.Add(row["tray_no"].ToString(), string.Empty);

                    // Each tray number is printed once, on its first occurrence, with all rows
                    // that carry it; for rows with tray_no 7, 7, 8 two pages are printed.
                    PrintTrayPage(snData.Select(string.Format("tray_no='{0}'", row["tray_no"].ToString())), templateFile);
                }
            }

            return true;
        }

        public static bool PrintInspPage(DataTable snData, string templateFile)
        {
            // 定义图表模版路径和临时文件路径 
            string modelPath = Path.Combine(TemplatePath, templateFile);
            // The output name is the template name plus the current time to the second, under the
            // Temp folder.
            string reportPath = Path.Combine(TempPath, string.Format("{0}_{1}.xls", templateFile, DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss")));

            if (!CommonListData.CheckDataValid(snData))
                return false;

            // 创建Hashtable对象，用来存放替换内容对象
            Hashtable param = new Hashtable();
            Hashtable styleTable = new Hashtable();

            string hashKey = string.Empty;
            string hashVal = string.Empty;

            // The first row's tray number is the base; each row's tray number is turned into an
            // offset from it.
            int iTrayNo = Convert.ToInt32(snData.Rows[0]["tray_no"]);
            int iTrayIndex = 0;
            string sTrayLoc = string.Empty;
            int iFillPattern = 0;
            int iBgColor = 0;
            int iForeColor = 0;

            foreach (DataRow row in snData.Rows)
            {
                // For example, with a first tray_no of 1005, a row with tray_no 1007 gets index 2
                // and fills keys such as tray2, car_no2 plus its tray_loc, and so on.
                iTrayIndex = Convert.ToInt32(row["tray_no"]) - iTrayNo;
                sTrayLoc = row["tray_loc"].ToString();

                hashKey = string.Format("tray{0}", iTrayIndex);
                // For every placeholder key the first row that produces it wins; later rows with
                // the same index and location are ignored.
                if (!param.ContainsKey(hashKey))
                {
                    hashVal = row["tray_no"].ToString();
                    param.Add(hashKey, hashVal);
                }

                hashKey = string.Format("car_no{0}{1}", iTrayIndex, sTrayLoc);
                if (!param.ContainsKey(hashKey))
                {
                    hashVal = row["car_no"].ToString();
                    param.Add(hashKey, hashVal);
                }

                hashKey = string.Format("sp{0}{1}", iTrayIndex, sTrayLoc);
                if (!param.ContainsKey(hashKey))
                {
                    hashVal = row["insp_special_char"].ToString();
                    param.Add(hashKey, hashVal);
                }

                hashKey = string.Format("model{0}{1}", iTrayIndex, sTrayLoc);
                if (!param.ContainsKey(hashKey))
                {
                    hashVal = row["model_name"].ToString();
                    param.Add(hashKey, hashVal);

                    // Style values are read only for the row that first sets the model key, so the
                    // style belongs to the same cell as the model text.
                    iFillPattern = Convert.ToInt16(row["fill_pattern"]);
                    iBgColor = Convert.ToInt16(row["bg_color"]);
                    iForeColor = Convert.ToInt16(row["fore_color"]);

                    // All three values zero means no style entry, leaving the template's own
                    // formatting on that cell.
                    if (iFillPattern != 0 || iBgColor != 0 || iForeColor != 0)
                    {
                        FillStyle fillStyle = new FillStyle();
                        fillStyle.FillPattern = iFillPattern;
                        fillStyle.BgColor = iBgColor;
                        fillStyle.ForeColor = iForeColor;
                        styleTable.Add(hashKey, fillStyle);
                    }
                }
            }

            // 创建NPOIReporter对象,参数（模版文件路径，目标文件路径）
            NPOIReporter reporter = new NPOIReporter(modelPath, reportPath);

            // 调用GenerateReport()方法生成报表,传入参数Hashtable对象
            if (reporter.GeneratorReport(param, styleTable, null))
            {
                // 预览打印文件
                MyExcel.Print(reportPath);
            }

            // Returns true even when GeneratorReport fails and nothing is printed.
            return true;
        }

        #endregion

        #region Private function

        /// <summary>
        /// Fills the "TrayPage" sheet of the template with one tray's rows, keyed by tray_seq
        /// rather than tray_no, plus today's date under "date".
        /// </summary>
        private static bool PrintTrayPage(DataRow[] snData, string templateFile)
        {
            // 定义图表模版路径和临时文件路径 
            string modelPath = Path.Combine(TemplatePath, templateFile);
            string reportPath = Path.Combine(TempPath, string.Format("{0}_{1}.xls", templateFile, DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss")));

            if (snData == null)
                return false;

            // 创建Hashtable对象，用来存放替换内容对象
            Hashtable param = new Hashtable();

            string hashKey = string.Empty;
            string hashVal = string.Empty;

            // 生成页头数据
            param.Add("date", DateTime.Now.ToString("yyyy-MM-dd"));
            // As in the inspection page, the first row producing a key sets its value.
            foreach (DataRow row in snData)
            {
                string trayNo = row["tray_seq"].ToString();
                string partLoc = row["part_location"].ToString();
                string trayLoc = row["tray_loc"].ToString();

                hashKey = string.Format("tray_name{0}", trayNo);
                if (!param.ContainsKey(hashKey))
                {
                    hashVal = row["tray_name"].ToString();
                    param.Add(hashKey, hashVal);
                }

                hashKey = string.Format("tray_no{0}", trayNo);
                if (!param.ContainsKey(hashKey))
                {
                    // The tray number cell joins the literal "D+", tray_code and tray_no; for
                    // tray_code "A" and tray_no 12 it reads "D+A12", while tray_sno reads "*12*".
                    hashVal = string.Format("D+{0}{1}", row["tray_code"], row["tray_no"]);
                    param.Add(hashKey, hashVal);

                    hashKey = string.Format("tray_sno{0}", trayNo);
                    hashVal = string.Format("*{0}*", row["tray_no"]);
                    param.Add(hashKey, hashVal);
                }

                hashKey = string.Format("car_no{0}{1}", trayNo, trayLoc);
                if (!param.ContainsKey(hashKey))
                {
                    hashVal = row["car_no"].ToString();
                    // Both markers can apply: a row with wo_detail_type "C" and wo_type "K" gets
                    // text before and after car_no.
                    if (row["wo_detail_type"].ToString() == "C")
                    {
                        hashVal += "   充";
                    }
                    if (row["wo_type"].ToString() == "K")
                    {
                        hashVal = "放空  " + hashVal;
                    }
                    param.Add(hashKey, hashVal);
                }

                hashKey = string.Format("model{0}{1}", trayNo, trayLoc);
                if (!param.ContainsKey(hashKey))
                {
                    hashVal = row["model_name"].ToString();
                    param.Add(hashKey, hashVal);
                }

                hashKey = string.Format("knr{0}{1}", trayNo, trayLoc);
                if (!param.ContainsKey(hashKey))
                {
                    hashVal = row["knr"].ToString();
                    param.Add(hashKey, hashVal);
                }

                // Part numbers are also split by part_location, which comes first: part_location
                // "A", tray_seq "2" and tray_loc "L" give the key "part_noA2L".
                hashKey = string.Format("part_no{0}{1}{2}", partLoc, trayNo, trayLoc);
                if (!param.ContainsKey(hashKey))
                {
                    hashVal = row["part_no"].ToString();
                    param.Add(hashKey, hashVal);
                }
            }

            // 创建NPOIReporter对象,参数（模版文件路径，目标文件路径）
            NPOIReporter reporter = new NPOIReporter(modelPath, reportPath);

            // 调用GenerateReport()方法生成报表,传入参数Hashtable对象
            if (reporter.GeneratorReport("TrayPage", param, null))
            {
                // 预览打印文件
                MyExcel.Print(reportPath);
            }

            // Only a null row array gives false; a failed report generation still returns true.
            return true;
        }

        #endregion
    }
}
