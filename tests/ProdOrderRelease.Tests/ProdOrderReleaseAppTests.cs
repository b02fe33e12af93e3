using System;
using System.Data;
using System.IO;
using ApServerProvider;
using Com.Garravik.MES.App;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ProdOrderRelease.Tests
{
    /// <summary>
    /// The business layer's jobs on the running database, each test on a fresh seed (tests/seed.sql).
    /// </summary>
    public class ProdOrderReleaseAppTests
    {
        protected readonly RemotingProxy Proxy = new RemotingProxy();
        protected readonly ProdOrderReleaseApp App;

        public ProdOrderReleaseAppTests()
        {
            Proxy.GetScalar(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.sql")));
            App = new ProdOrderReleaseApp(Proxy);
        }

        protected object Scalar(string sql)
        {
            return Proxy.GetScalar(sql);
        }

        [Fact]
        public void ProductionLines()
        {
            DataTable lines = App.GetCustPDLine();
            Assert.Single(lines.Rows);
            Assert.Equal("VW-A : 前排座椅", lines.Rows[0]["cust_pdline_desc"]);

            Assert.Equal(4, App.GetCurstPdLint("VW-A")["tray_capacity"]);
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
            Assert.Equal(8, detail.Rows.Count);
            Assert.Equal("右前", detail.Select("part_no = 'LAV-FR'")[0]["enum_desc"]);
            Assert.Empty(App.GetOrderSummary("F2", "VW-A").Rows);
        }

        [Fact]
        public void OrdersByStatusAndOneOrder()
        {
            Assert.Equal(new object[] { "S001", "S002", "S004" }, Column(App.GetAll("F1", "1,3"), "order_seq"));
            Assert.Equal(new object[] { "Y" }, Column(App.GetAll("F1", "'3'"), "isempty"));
            Assert.Empty(App.GetAll("F1", "").Rows);

            DataTable row = App.GetRow("F1", "VW-A", "1,3", "1002", "S002");
            Assert.Single(row.Rows);
            Assert.Equal("轿车", row.Rows[0]["type_name"]);
            Assert.Empty(App.GetRow("F1", "VW-A", "1", "1002", "S002").Rows);
        }

        [Fact]
        public void AbnormalOrders()
        {
            DataTable errors = App.GetOrderErrorMessage("VW-A");
            Assert.Equal(new object[] { "零件号 LAV-XX 不存在" }, Column(errors, "error_message"));

            DataTable errors2 = App.GetOrderErrorMessage2("F1", "VW-A");
            Assert.Equal(new object[] { 1003 }, Column(errors2, "car_no"));
            Assert.Equal("N", errors2.Rows[0]["isempty"]);

            Assert.Equal("S003", App.GetErrorOrderSeq("VW-A"));
            Assert.Equal(string.Empty, App.GetErrorOrderSeq("VW-B"));
        }

        [Fact]
        public void CheckBeforeARelease()
        {
            Assert.Equal("1001", App.GetStartCarNo("VW-A"));
            Assert.Equal("车号 1003 有异常未处理，只能释放 3 辆份！", App.CheckOrder("VW-A", "1001", 4));
            Assert.Equal(string.Empty, App.CheckOrder("VW-A", "1001", 2));
            Assert.Equal("查询排序单时发生错误，请重试！", App.CheckOrder("VW-B", "1001", 2));
        }

        [Fact]
        public void TrayAndShift()
        {
            Assert.Equal("0001", App.GetNewTrayNo());
            Assert.Equal(string.Empty, App.GetNotFullTrayNo("VW-A"));
            Assert.Equal(0, App.GetMaxLocByTrayNo("0009"));

            Scalar("INSERT INTO dbo.g_tray_status (tray_no, cust_pdline_id, status) VALUES ('0008', 1, 'F'), ('0009', 1, 'E');" +
                   "INSERT INTO dbo.g_sn_tray VALUES ('SN1', '0009', 1, 1, 0), ('SN2', '0009', 1, 2, 0), ('SN3', '0009', 2, 1, 0)");
            Assert.Equal("0010", App.GetNewTrayNo());
            Assert.Equal("0009", App.GetNotFullTrayNo("VW-A"));
            Assert.Equal(2, App.GetMaxLocByTrayNo("0009"));
            Assert.Equal(2, App.GetTrayIDByTrayNo("0009"));
            Assert.Equal(new object[] { "A", "B" }, Column(App.GetSysShift(), "shift_code"));
        }

        [Fact]
        public void ModelsOfAType()
        {
            Assert.Null(App.GetMode("System.Data.DataRowView"));
            Assert.Equal(new object[] { "Lavida" }, Column(App.GetMode("1"), "model_name"));
        }

        [Fact]
        public void SerialNumbersToPrintAndToPrintAgain()
        {
            Release();
            DataTable sn = App.GetSNDetial();
            Assert.Equal(new object[] { "3C-LAV-FR" }, Column(sn, "part_no"));
            Assert.Equal("0001", sn.Rows[0]["tray_no"]);
            Assert.Equal("右前托盘", sn.Rows[0]["tray_name"]);
            Assert.Empty(App.GetComplementSNDetial(" ").Rows);

            DataTable info = App.GetModelProdInfo(Convert.ToInt32(sn.Rows[0]["model_id"]));
            Assert.Equal("Barcode.btw", info.Rows[0]["barcode_template"]);
        }

        [Fact]
        public void MarkPrinted()
        {
            Release();
            DataTable sn = App.GetSNDetial();
            Assert.True(App.UpdateBarcodePrintStatus(sn));
            Assert.True(App.UpdateTrayPagePrintStatus(sn));

            Assert.Empty(App.GetSNDetial().Rows);
            Assert.Equal(1, Scalar("SELECT printed FROM dbo.g_sn_tray"));
            Assert.Single(App.GetComplementSNDetial(" AND c.car_no = 1001 ").Rows);
            Assert.Empty(App.GetComplementSNDetial(" AND c.car_no = 1004 ").Rows);
        }

        private void Release()
        {
            Scalar("INSERT INTO dbo.g_workorder (part_id, type, car_no, knr, shift_code) VALUES (1, 'N', 1001, 'K1001', 'A');" +
                   "INSERT INTO dbo.g_workorder_detail (workorder_id, type) VALUES (1, 'C');" +
                   "INSERT INTO dbo.g_workorder_sn (serial_number, wo_detail_id, part_id) VALUES ('SN1', 1, 3);" +
                   "INSERT INTO dbo.g_sn_tray VALUES ('SN1', '0001', 1, 2, 0)");
        }

        protected static object[] Column(DataTable dt, string name)
        {
            object[] values = new object[dt.Rows.Count];
            for (int i = 0; i < values.Length; i++) values[i] = dt.Rows[i][name];
            return values;
        }
    }
}
