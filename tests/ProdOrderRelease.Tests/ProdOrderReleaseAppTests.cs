/*
 * Runs the business layer against a live database. DatabaseTests replays seed.sql in its
 * constructor, and the test framework builds a new instance for every test, so each test starts
 * from the same seed. Parallel test runs are off for the assembly because all tests share that one
 * database. The seed holds line VW-A with tray capacity 4 and open orders for cars 1001 to 1004,
 * where car 1003 is abnormal and car 1002 is marked empty. Release and Column are shorthand shared
 * by the tests on queries, tray choice, releases, printed marks and order entry.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using ApServerProvider;
using Com.Garravik.MES.App;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ProdOrderRelease.Tests
{
    /// <summary>
    /// Tests on the running database, each on a fresh seed (tests/seed.sql).
    /// </summary>
    public abstract class DatabaseTests
    {
        protected readonly RemotingProxy Proxy = new RemotingProxy();
        protected readonly ProdOrderReleaseApp App;

        protected DatabaseTests()
        {
            // The whole script goes through one GetScalar call, and its result is dropped.
            Proxy.GetScalar(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.sql")));
            App = new ProdOrderReleaseApp(Proxy);
        }

        protected object Scalar(string sql)
        {
            return Proxy.GetScalar(sql);
        }

        /// <summary>
        /// Releases qty orders of line VW-A from the start car, as the release screen does.
        /// </summary>
        protected string Release(string startCarNo, int qty, bool useOldTray = false)
        {
            // The shift here is always "A"; with useOldTray the open tray is taken, otherwise a
            // new number.
            string trayNo = useOldTray ? App.GetNotFullTrayNo("VW-A") : App.GetNewTrayNo();
            return App.ReleaseOrder(startCarNo, trayNo, useOldTray ? 1 : 0, "VW-A", "A", qty);
        }

        protected static object[] Column(DataTable dt, string name)
        {
            // Select() with no filter returns every row in table order.
            return Column(dt.Select(), name);
        }

        protected static object[] Column(DataRow[] rows, string name)
        {
            return Array.ConvertAll(rows, row => row[name]);
        }
    }

    /// <summary>
    /// The business layer's jobs.
    /// </summary>
    public class ProdOrderReleaseAppTests : DatabaseTests
    {
        [Fact]
        public void ProductionLines()
        {
            DataTable lines = App.GetCustPDLine();
            Assert.Single(lines.Rows);
            Assert.Equal("VW-A : 前排座椅", lines.Rows[0]["cust_pdline_desc"]);

            Assert.Equal(4, App.GetCurstPdLint("VW-A")["tray_capacity"]);
            // An unknown line gives null rather than an empty row.
            Assert.Null(App.GetCurstPdLint("VW-X"));
        }

        [Fact]
        public void OpenOrdersOfALine()
        {
            DataTable summary = App.GetOrderSummary("F1", "VW-A");
            Assert.Equal(new object[] { 1001, 1002, 1003, 1004 }, Column(summary, "car_no"));
            Assert.Equal(new object[] { "N", "Y", "N", "N" }, Column(summary, "isEmpty"));
            Assert.Equal("Lavida", summary.Rows[0]["model_name"]);

            DataTable detail = App.GetOrderDetail("F1", "VW-A");
            // Four orders with two parts each.
            Assert.Equal(8, detail.Rows.Count);
            Assert.Equal("右前", detail.Select("part_no = 'LAV-FR'")[0]["enum_desc"]);
            Assert.Empty(App.GetOrderSummary("F2", "VW-A").Rows);
        }

        [Fact]
        public void OrdersByStatusAndOneOrder()
        {
            // The status list goes into the query as written, quoted or not. S003, the abnormal
            // order, is in neither status, and S002 is the one in status 3.
            Assert.Equal(new object[] { "S001", "S002", "S004" }, Column(App.GetAll("F1", "1,3"), "order_seq"));
            Assert.Equal(new object[] { "Y" }, Column(App.GetAll("F1", "'3'"), "isempty"));
            Assert.Empty(App.GetAll("F1", "").Rows);

            DataTable row = App.GetRow("F1", "VW-A", "1,3", "1002", "S002");
            Assert.Single(row.Rows);
            Assert.Equal("轿车", row.Rows[0]["type_name"]);
            // S002 is in status 3, so a status list of "1" alone misses it.
            Assert.Empty(App.GetRow("F1", "VW-A", "1", "1002", "S002").Rows);
        }

        [Fact]
        public void AbnormalOrders()
        {
            DataTable errors = App.GetOrderErrorMessage("VW-A");
            Assert.Equal(new object[] { "零件号 LAV-XX 不存在" }, Column(errors, "error_message"));

            DataTable errors2 = App.GetOrderErrorMessage2("F1", "VW-A");
            // Only car 1003 is abnormal on the fresh seed.
            Assert.Equal(new object[] { 1003 }, Column(errors2, "car_no"));
            Assert.Equal("N", errors2.Rows[0]["isempty"]);

            Assert.Equal("S003", App.GetErrorOrderSeq("VW-A"));
            Assert.Equal(string.Empty, App.GetErrorOrderSeq("VW-B"));
        }

        [Fact]
        public void CheckBeforeARelease()
        {
            Assert.Equal("1001", App.GetStartCarNo("VW-A"));
            // Four orders from 1001 would reach abnormal car 1003, so the check refuses them; two
            // orders stop at 1002 and pass with an empty answer.
            Assert.Equal("车号 1003 有异常未处理，只能释放 3 辆份！", App.CheckOrder("VW-A", "1001", 4));
            Assert.Equal(string.Empty, App.CheckOrder("VW-A", "1001", 2));
            // An unknown line gives the query-error message rather than an empty answer.
            Assert.Equal("查询排序单时发生错误，请重试！", App.CheckOrder("VW-B", "1001", 2));
        }

        [Fact]
        public void TrayAndShift()
        {
            Assert.Equal("0001", App.GetNewTrayNo());
            Assert.Equal(string.Empty, App.GetNotFullTrayNo("VW-A"));
            Assert.Equal(0, App.GetMaxLocByTrayNo("0009"));

            // Tray 0008 is in status F and 0009 in status E; only 0009 counts as a tray with room,
            // and three serial numbers sit on it.
            Scalar("INSERT INTO dbo.g_tray_status (tray_no, cust_pdline_id, status) VALUES ('0008', 1, 'F'), ('0009', 1, 'E');" +
                   "INSERT INTO dbo.g_sn_tray VALUES ('SN1', '0009', 1, 1, 0), ('SN2', '0009', 1, 2, 0), ('SN3', '0009', 2, 1, 0)");
            // The next new number follows the highest tray number with four digits: 0009 + 1 gives
            // 0010.
            Assert.Equal("0010", App.GetNewTrayNo());
            Assert.Equal("0009", App.GetNotFullTrayNo("VW-A"));
            Assert.Equal(2, App.GetMaxLocByTrayNo("0009"));
            Assert.Equal(2, App.GetTrayIDByTrayNo("0009"));
            Assert.Equal(new object[] { "A", "B" }, Column(App.GetSysShift(), "shift_code"));
        }

        [Fact]
        public void ModelsOfAType()
        {
            // A type id that is not a number gives null instead of a table.
            Assert.Null(App.GetMode("System.Data.DataRowView"));
            Assert.Equal(new object[] { "Lavida" }, Column(App.GetMode("1"), "model_name"));
        }

        [Fact]
        public void SerialNumbersToPrintAndToPrintAgain()
        {
            Release("1001", 1);
            DataTable sn = App.GetSNDetial();
            Assert.Equal(new object[] { "LAV-FL", "3C-LAV-FR" }, Column(sn, "part_no"));
            Assert.Equal("0001", sn.Rows[0]["tray_no"]);
            Assert.Equal("右前托盘", sn.Rows[1]["tray_name"]);
            // Nothing has been printed yet, so there is nothing to print again.
            Assert.Empty(App.GetComplementSNDetial(" ", null).Rows);

            DataTable info = App.GetModelProdInfo(Convert.ToInt32(sn.Rows[0]["model_id"]));
            Assert.Equal("Barcode.btw", info.Rows[0]["barcode_template"]);
        }

        [Fact]
        public void MarkPrinted()
        {
            Release("1001", 1);
            DataTable sn = App.GetSNDetial();
            Assert.True(App.UpdateBarcodePrintStatus(sn));
            Assert.True(App.UpdateTrayPagePrintStatus(sn));

            Assert.Empty(App.GetSNDetial().Rows);
            // The sum comes back as a long, hence 2L.
            Assert.Equal(2L, Scalar("SELECT sum(printed) FROM dbo.g_sn_tray"));
            // The filter text is appended to the query and its parameters are passed with it; car
            // 1004 was never released, so it finds nothing.
            Assert.Equal(2, App.GetComplementSNDetial(" AND c.car_no = @car_no ", new Hashtable { { "@car_no", "1001" } }).Rows.Count);
            Assert.Empty(App.GetComplementSNDetial(" AND c.car_no = @car_no ", new Hashtable { { "@car_no", "1004" } }).Rows);
        }

        [Fact]
        public void ReleaseOrders()
        {
            string startCarNo = App.GetStartCarNo("VW-A");
            Assert.Equal(string.Empty, App.CheckOrder("VW-A", startCarNo, 2));
            Assert.Equal(string.Empty, Release(startCarNo, 2));

            // Cars 1001 and 1002 went out and 1003 stays open as abnormal, so the next start car
            // is 1004.
            Assert.Equal("1004", App.GetStartCarNo("VW-A"));
            Assert.Equal(new object[] { 1003, 1004 }, Column(App.GetOrderSummary("F1", "VW-A"), "car_no"));
            DataTable sn = App.GetSNDetial();
            Assert.Equal(new object[] { 1001, 1001, 1002, 1002 }, Column(sn, "car_no"));
            // Each car takes one tray place for both its L and R rows.
            Assert.Equal(new object[] { 1, 1, 2, 2 }, Column(sn, "tray_loc"));
            Assert.Equal(new object[] { "N", "C", "N", "N" }, Column(sn, "wo_detail_type"));
            Assert.Equal(new object[] { "N", "N", "K", "K" }, Column(sn, "wo_type"));
            Assert.Equal(new object[] { "L", "R", "L", "R" }, Column(sn, "tray_code"));
            // Two of the four places are used, so tray 0001 is still open, with place 2 the
            // highest.
            Assert.Equal("0001", App.GetNotFullTrayNo("VW-A"));
            Assert.Equal(2, App.GetMaxLocByTrayNo("0001"));
        }

        [Fact]
        public void ReleaseContinuesATrayWithRoomAndFillsIt()
        {
            Release("1001", 2);
            // Puts order 3, car 1003, in status 1 so that it can be released.
            App.update("1", "1003", "3", 1);
            Assert.Equal(string.Empty, Release("1003", 2, true));

            // Places 3 and 4 go to cars 1003 and 1004, which reaches the capacity of 4, so no tray
            // is open and the next new one is 0002.
            Assert.Equal(4, App.GetMaxLocByTrayNo("0001"));
            Assert.Equal(string.Empty, App.GetNotFullTrayNo("VW-A"));
            Assert.Equal("0002", App.GetNewTrayNo());
        }

        [Fact]
        public void ReleaseFromACarThatIsNotWaitingChangesNothing()
        {
            // Car 1003 is abnormal, so the release answers with a message and leaves the serial
            // numbers, the start car and the tray numbering untouched.
            Assert.Equal("车号 1003 没有待释放的排序单", Release("1003", 2));
            Assert.Empty(App.GetSNDetial().Rows);
            Assert.Equal("1001", App.GetStartCarNo("VW-A"));
            Assert.Equal("0001", App.GetNewTrayNo());
        }

        [Fact]
        public void ImportReceivedOrderLines()
        {
            int orderId = 0;
            string message = null;
            Assert.Equal("OK", App.Update("F1", "order.xml", "S005", "S1", "1005", "LAV-FL", "K1005", ref orderId, ref message, 1));
            Assert.Equal(string.Empty, message);
            int firstId = orderId;
            Assert.Equal("OK", App.Update("F1", "order.xml", "S005", "S1", "1005", "LAV-FR", "K1005", ref orderId, ref message, 1));
            // A second line with the same sequence and car lands in the same order, which then
            // holds two detail rows.
            Assert.Equal(firstId, orderId);

            DataTable row = App.GetRow("F1", "VW-A", "1", "1005", "S005");
            Assert.Equal("Lavida", row.Rows[0]["model_name"]);
            Assert.Equal("K1005", row.Rows[0]["knr"]);
            Assert.Equal(2L, Scalar("SELECT count(*) FROM dbo.g_vw_order_detail WHERE order_id = " + orderId));
        }

        [Fact]
        public void ImportOfAnUnknownPartLeavesTheOrderAbnormal()
        {
            int orderId = 0;
            string message = null;
            Assert.Equal("NG", App.Update("F1", "order.xml", "S006", "S1", "1006", "LAV-ZZ", "K1006", ref orderId, ref message, 1));
            Assert.Equal("零件号 LAV-ZZ 不存在", message);
            // The new order 1006 now appears as abnormal next to 1003.
            Assert.Equal(new object[] { 1003, 1006 }, Column(App.GetOrderErrorMessage2("F1", "VW-A"), "car_no"));
        }

        [Fact]
        public void EnterAnOrderByHand()
        {
            Assert.Equal(new object[] { "轿车" }, Column(App.GetMode_type(), "type_name"));
            // The highest car number for the line and type, 1004 on the seed.
            Assert.Equal(1004, App.GetMaxCode("VW-A", "1", "F1").Rows[0][0]);
            Assert.Equal(new object[] { "LAV-FL", "LAV-FR" }, Column(App.GetPart_type("S", "1"), "part_no"));

            int orderId = 0;
            // The last argument "Y" becomes is_charge on the detail rows, one row per part of the
            // type.
            Assert.Equal("OK", App.InsertTitle("F1", "VW-A", "1", "S010", "S1", "1010", "1", "K1010", 1, "VIN1010", ref orderId, 1, "Y"));
            Assert.Equal(1010, App.GetRow("F1", "VW-A", "1", "1010", "S010").Rows[0]["car_no"]);
            Assert.Equal(2L, Scalar("SELECT count(*) FROM dbo.g_vw_order_detail WHERE is_charge = 'Y' AND order_id = " + orderId));
        }

        [Fact]
        public void EnteringACarAlreadyOnTheLineIsRefused()
        {
            int orderId = -1;
            Assert.Equal("车号 1001 已存在", App.InsertTitle("F1", "VW-A", "1", "S011", "S1", "1001", "1", "K1011", 1, "", ref orderId, 1, "N"));
            // On refusal orderId is set to 0 and no order is added.
            Assert.Equal(0, orderId);
            Assert.Equal(4L, Scalar("SELECT count(*) FROM dbo.g_vw_order"));
        }

        [Fact]
        public void EditAnOrder()
        {
            Assert.Equal("OK", App.updateTitle("F1", "1", "S101", "S1", "1101", "1", 1, 1, "Y"));
            Assert.True(App.updateDetail("1", "N", "LAV-FR", 1));
            // The order id "4" picks the order: car number 1102 matches no seed order, yet S004
            // moves to status 3.
            Assert.True(App.update("3", "1102", "4", 1));

            Assert.Single(App.GetRow("F1", "VW-A", "1", "1101", "S101").Rows);
            // After the detail update only LAV-FL keeps is_charge Y on the line.
            Assert.Equal(new object[] { "LAV-FL" }, Column(App.GetOrderDetail("F1", "VW-A").Select("is_charge = 'Y'"), "part_no"));
            Assert.Equal(new object[] { "S002", "S004" }, Column(App.GetAll("F1", "3"), "order_seq"));
        }
    }
}
