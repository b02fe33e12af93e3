/*
 * Runs one release on line VW-A from start to finish. It imports three received order lines, lists
 * the open orders and marks the abnormal ones to go out empty. It then picks a tray and an order
 * count, releases, prints the labels and pages for the new serial numbers, and marks them printed.
 * Every step goes through one ProdOrderReleaseApp over one proxy, and each step depends on the
 * database rows the earlier steps left.
 */
using System;
using System.Data;
using ApServerProvider;
using Com.Garravik.MES.App;

namespace Example
{
    /// <summary>
    /// One order release on line VW-A of the seed, from the import of received order lines to
    /// the printed pages, printing what each step returns.
    /// </summary>
    public class Program
    {
        private const string Factory = "F1";
        private const string Line = "VW-A";
        private const int UserId = 1;

        public static void Main()
        {
            ProdOrderReleaseApp app = new ProdOrderReleaseApp(new RemotingProxy());

            Console.WriteLine("== Import received order lines");
            // The two S005 rows share sequence and car, so they land in one order. LAV-ZZ is an
            // unknown part, so that line answers NG with a message and leaves order 1006 abnormal.
            string[,] lines = { { "S005", "1005", "LAV-FL" }, { "S005", "1005", "LAV-FR" }, { "S006", "1006", "LAV-ZZ" } };
            for (int i = 0; i < lines.GetLength(0); i++)
            {
                int orderId = 0;
                string message = null;
                string isOk = app.Update(Factory, "order.xml", lines[i, 0], "S1", lines[i, 1], lines[i, 2], "K" + lines[i, 1], ref orderId, ref message, UserId);
                Console.WriteLine("{0} car {1} part {2}: {3}, order {4} {5}", lines[i, 0], lines[i, 1], lines[i, 2], isOk, orderId, message);
            }

            Console.WriteLine("== Orders of line " + Line);
            foreach (DataRow row in app.GetOrderSummary(Factory, Line).Rows)
                Console.WriteLine("{0} car {1} {2} status {3} empty {4}", row["order_seq"], row["car_no"], row["model_name"], row["status"], row["isEmpty"]);

            Console.WriteLine("== Abnormal orders, to be released empty");
            foreach (DataRow row in app.GetOrderErrorMessage(Line).Rows)
            {
                Console.WriteLine("{0} car {1}: {2}", row["order_seq"], row["car_no"], row["error_message"]);
                // Puts the order in status 3, the status that the order queries report with
                // isempty Y.
                app.update("3", row["car_no"].ToString(), row["order_id"].ToString(), UserId);
            }

            Console.WriteLine("== Check and choose the tray");
            int capacity = Convert.ToInt32(app.GetCurstPdLint(Line)["tray_capacity"]);
            string trayNo = app.GetNotFullTrayNo(Line);
            int useOldTray = trayNo.Length > 0 ? 1 : 0;
            // With capacity 4 and an open tray filled to place 2, qty is 4 - 2 = 2; with no open
            // tray it is the full 4.
            int qty = capacity - (useOldTray == 1 ? app.GetMaxLocByTrayNo(trayNo) : 0);
            // A new tray number is drawn only when no open tray is being continued.
            if (useOldTray == 0) trayNo = app.GetNewTrayNo();
            string startCarNo = app.GetStartCarNo(Line);
            string shift = app.GetSysShift().Rows[0]["shift_code"].ToString();
            Console.WriteLine("start car {0}, check: '{1}', tray {2} (old {3}), {4} orders, shift {5}",
                startCarNo, app.CheckOrder(Line, startCarNo, qty), trayNo, useOldTray, qty, shift);

            Console.WriteLine("== Release");
            // An empty string means the release went through; a message means nothing was changed.
            Console.WriteLine("result: '{0}'", app.ReleaseOrder(startCarNo, trayNo, useOldTray, Line, shift, qty));

            Console.WriteLine("== Serial numbers to print");
            DataTable sn = app.GetSNDetial();
            foreach (DataRow row in sn.Rows)
                Console.WriteLine("{0} {1} car {2} tray {3} place {4} {5}{6}", row["serial_number"], row["part_no"], row["car_no"], row["tray_no"], row["tray_loc"], row["wo_type"], row["wo_detail_type"]);
            // The templates come from the model of the first row, so every row prints with that
            // model's templates.
            DataRow info = app.GetModelProdInfo(Convert.ToInt32(sn.Rows[0]["model_id"])).Rows[0];

            Console.WriteLine("== Print");
            Console.WriteLine("labels: " + Printer.PrintSerialNumber(sn, info["barcode_template"].ToString(), "Barcode.txt"));
            Console.WriteLine("tray pages: " + Printer.PrintTrayPages(sn, info["tray_page_template"].ToString()));
            Console.WriteLine("inspection page: " + Printer.PrintInspPage(sn, info["insp_page_template"].ToString()));

            Console.WriteLine("== Mark printed");
            Console.WriteLine("labels: {0}, tray pages: {1}", app.UpdateBarcodePrintStatus(sn), app.UpdateTrayPagePrintStatus(sn));
            // Once marked, the rows leave GetSNDetial and appear in GetComplementSNDetial, here
            // unfiltered: " " adds no condition and null adds no parameters.
            Console.WriteLine("to print: {0}, to print again: {1}", app.GetSNDetial().Rows.Count, app.GetComplementSNDetial(" ", null).Rows.Count);
        }
    }
}
