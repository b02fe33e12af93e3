/*
 * Reads and writes the data behind releasing sort orders on a customer production line: the
 * g_vw_order view, its detail rows, trays, shifts and the serial numbers printed for them. Each
 * method builds SQL text or a stored-procedure parameter list and passes it to the _remotingProxy
 * inherited from BaseApp. Apart from the table and key names set in the constructor, no state is
 * kept between calls. Query values travel as "@name" keys in a Hashtable, and BuildInList turns
 * comma-separated status codes into numbered IN parameters. The stored-procedure wrappers read
 * OUTPUT parameters back from a Hashtable by name and return them as strings, with status 1 or 3
 * marking orders awaiting release and negative status marking error orders.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Data;
using ApServerProvider;
using DbCommon;

namespace Com.Garravik.MES.App
{
    public class ProdOrderReleaseApp : BaseApp
    {
        /// <summary>
        /// Points the BaseApp members TABLE_NAME and PK_NAME at the order view and its order_id
        /// key; no other state is set up here.
        /// </summary>
        public ProdOrderReleaseApp(RemotingProxy remotingProxy)
            : base(remotingProxy)
        {
            this.TABLE_NAME = "dbo.g_vw_order";
            this.PK_NAME = "order_id";
        }


        /// <summary>
        /// 获取车种生产线
        /// </summary>
        public DataTable GetCustPDLine()
        {
            // Only enabled lines are listed, and the second column joins name and description for
            // display, so line "L1" with description "Body" shows as "L1 : Body".
            StringBuilder strSql = new StringBuilder(1024);
    
            strSql.Append("SELECT  cust_pdline_name , ");
            strSql.Append("        cust_pdline_name + ' : ' + cust_pdline_desc AS cust_pdline_desc ");
            strSql.Append("FROM    dbo.sys_cust_pdline ");
            strSql.Append("WHERE   enabled = 'Y' ");
            strSql.Append("ORDER BY cust_pdline_name ");

            return _remotingProxy.GetDataTable(strSql.ToString());
        }

        /// <summary>
        /// Passes the four values to dbo.updateStatus, sending userid under the DbType.String
        /// parameter type; no output is read, so the result is true whenever ExecuteSotreProcedure
        /// returns.
        /// </summary>
        public bool update(string status, string car_no, string order_id, int userid)
        {
            List<StoreProcedureParameter> pList = new List<StoreProcedureParameter>();

            pList.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "@status", status));

            pList.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "@car_no", car_no));

            pList.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "@order_id", order_id));

            pList.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "@update_userid", userid));

            _remotingProxy.ExecuteSotreProcedure("dbo.updateStatus", pList);

            return true;
        }

        /// <summary>
        /// Same pattern as update, but calls dbo.UpdateDetail for one order detail line; it reads
        /// no output parameter and returns true whenever the call returns.
        /// </summary>
        public bool updateDetail(string orderid, string ischarge, string list_elno, int userid)
        {
            List<StoreProcedureParameter> pList = new List<StoreProcedureParameter>();

            pList.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "@orderid", orderid));

            pList.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "@ischarge", ischarge));

            pList.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "@list_elno", list_elno));

            pList.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "@update_userid", userid));

            _remotingProxy.ExecuteSotreProcedure("dbo.UpdateDetail", pList);


            return true;
        }
        /// <summary>
        /// 获取排序单摘要信息
        /// </summary>
        public DataTable GetOrderSummary(string factory_id,string custPDLine)
        {
            // Returns one row per order on the given line and factory whose status is below 2 or
            // equal to 3, with model and type names filled through left joins, so orders with no
            // part or model still appear with nulls.
            StringBuilder strSql = new StringBuilder(1024);

            strSql.Append("SELECT  a.order_seq , ");
            strSql.Append("        a.order_id , ");
            strSql.Append("        a.car_no , ");
            strSql.Append("        c.model_name , ");
            strSql.Append("        d.type_name , ");
            // Status 1 becomes 'N' and every other value 'Y'; status 3 also sets isEmpty to 'Y'.
            // For example, status 0 gives ('Y','N') and status 3 gives ('Y','Y').
            strSql.Append("        CASE a.status ");
            strSql.Append("          WHEN 1 THEN 'N' ");
            strSql.Append("          ELSE 'Y' ");
            strSql.Append("        END AS status ,");
            strSql.Append("        CASE a.status ");
            strSql.Append("          WHEN 3 THEN 'Y' ");
            strSql.Append("          ELSE 'N' ");
            strSql.Append("        END AS isEmpty ");
            strSql.Append("FROM    dbo.g_vw_order a ");
            strSql.Append("        LEFT JOIN dbo.sys_part b ON a.model_part_id = b.part_id ");
            strSql.Append("        LEFT JOIN dbo.sys_model c ON b.model_id = c.model_id ");
            strSql.Append("        LEFT JOIN dbo.sys_model_type d ON c.model_type_id = d.type_id ");
            strSql.Append("WHERE   a.cust_pdline = @cust_pdline AND (a.status<2 OR a.status=3) and a.factory_id=@factory_id ");
            strSql.Append("ORDER BY a.order_id ");

            Hashtable ht = new Hashtable(2);

            ht.Add("@factory_id", factory_id);
            ht.Add("@cust_pdline", custPDLine);

            return _remotingProxy.GetDataTable(strSql.ToString(), ht);
        }
        /// <summary>
        /// 获取车种生产线信息
        /// </summary>
        public DataRow GetCurstPdLint(string custPDName)
        {
            // Looks up a customer line by its name, not its id, and returns every column of it.
            StringBuilder strSql = new StringBuilder(1024);

            strSql.Append("SELECT * FROM dbo.sys_cust_pdline WHERE cust_pdline_name=@cust_pdline_name ");

            Hashtable ht = new Hashtable(1);

            ht.Add("@cust_pdline_name", custPDName);

            DataTable dt = _remotingProxy.GetDataTable(strSql.ToString(), ht);

            // Returns the first matching row, or null when the name is not found, so callers must
            // check for null before reading columns.
            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0];
            }
            return null;
        }

        /// <summary>
        /// Returns string.Empty when the first topLines pending orders are all usable, otherwise a
        /// user-facing message naming the first order that blocks release.
        /// </summary>
        public string CheckOrder(string custPDLine, string startCarNo, int topLines)
        {
            StringBuilder strSql = new StringBuilder(1024);
        
            // TOP takes a parameter here, so the row count comes from topLines, and rows follow
            // order_id, the same order GetStartCarNo uses.
            strSql.Append("SELECT TOP ( @top_lines ) ");
            strSql.Append("        order_id , ");
            strSql.Append("        model_part_id , ");
            strSql.Append("        order_seq , ");
            strSql.Append("        status , ");
            strSql.Append("        car_no ");
            strSql.Append("FROM    dbo.g_vw_order ");
            strSql.Append("WHERE   (status<2 OR status=3) ");
            strSql.Append("        AND cust_pdline = @cust_pdline ");
            strSql.Append("ORDER BY order_id ");

            Hashtable ht = new Hashtable(3);

            ht.Add("@start_car_no", startCarNo);
            ht.Add("@top_lines", topLines);
            ht.Add("@cust_pdline", custPDLine);

            DataTable dt = _remotingProxy.GetDataTable(strSql.ToString(), ht);

            // When CommonListData.CheckDataValid rejects the result, a retry message is returned
            // instead of an empty string, so callers cannot treat a failed query as a pass.
            if (!CommonListData.CheckDataValid(dt)) return "查询排序单时发生错误，请重试！";

            // i counts rows up to and including the offending one. With statuses 1, 3, 0 the loop
            // stops at the third row and reports that row's car_no with a count of 3.
            int i = 0;
            foreach (DataRow row in dt.Rows)
            {
                //有排序单状态异常的就停止本次操作
                i++;
                // The query already keeps only status below 2 or equal to 3, so this test catches
                // rows with status 0 or a negative value.
                if (row["status"].ToString() != "1" && row["status"].ToString() != "3")
                {
                    // car_no must convert to an integer, and a non-numeric value makes
                    // Convert.ToInt32 throw rather than produce a message.
                    int pCarNo=Convert.ToInt32(row["car_no"]);
                    return string.Format("车号 {0} 有异常未处理，只能释放 {1} 辆份！", pCarNo, i);
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// 获取排序单明细信息
        /// </summary>
        public DataTable GetOrderDetail(string factory_id, string custPDLine)
        {
            // Same filter as GetOrderSummary, but joined to the order detail rows, so an order
            // with three detail lines yields three rows, and an order with none yields one row
            // with null part columns.
            StringBuilder strSql = new StringBuilder(1024);

            strSql.Append("SELECT  a.order_seq , ");
            strSql.Append("        a.order_id , ");
            strSql.Append("        a.car_no , ");
            strSql.Append("        c.model_name , ");
            strSql.Append("        d.type_name , ");
            strSql.Append("        f.part_no, ");
            strSql.Append("        f.part_spec, ");
            strSql.Append("        f.part_location, ");
            strSql.Append("        e.is_charge, ");
            strSql.Append("        g.enum_desc ");
            strSql.Append("FROM    dbo.g_vw_order a ");
            strSql.Append("        LEFT JOIN dbo.sys_part b ON a.model_part_id = b.part_id ");
            strSql.Append("        LEFT JOIN dbo.sys_model c ON b.model_id = c.model_id ");
            strSql.Append("        LEFT JOIN dbo.sys_model_type d ON c.model_type_id = d.type_id ");
            strSql.Append("        LEFT JOIN dbo.g_vw_order_detail e ON a.order_id=e.order_id ");
            // The detail list_elno is matched to sys_part by part_no, and the part's location is
            // then described through sys_enum.
            strSql.Append("        LEFT JOIN dbo.sys_part f ON e.list_elno=f.part_no ");
            strSql.Append("        LEFT JOIN dbo.sys_enum g ON f.part_location=g.enum_value ");
            strSql.Append("WHERE   a.cust_pdline = @cust_pdline AND (a.status<2 OR a.status=3) and a.factory_id=@factory_id ");
            strSql.Append("ORDER BY a.order_id ");

            Hashtable ht = new Hashtable(2);
            ht.Add("@factory_id", factory_id);
            ht.Add("@cust_pdline", custPDLine);

            return _remotingProxy.GetDataTable(strSql.ToString(), ht);
        }

        /// <summary>
        /// 获取错误排序单信息
        /// </summary>
        public DataTable GetOrderErrorMessage(string custPDLine)
        {
            // Lists error orders, meaning negative status, for one line across all factories;
            // car_no is selected twice.
            StringBuilder strSql = new StringBuilder(1024);
        
            strSql.Append("SELECT  order_seq , ");
            strSql.Append("        order_id , ");
            strSql.Append("        car_no , ");
            strSql.Append("        car_no , ");
            // The status < 0 filter below means every returned row gets 'N' from this CASE.
            strSql.Append("        CASE status ");
            strSql.Append("          WHEN 3 THEN 'Y' ");
            strSql.Append("          ELSE 'N' ");
            strSql.Append("        END AS status, ");
            strSql.Append("        error_message ");
            strSql.Append("FROM    dbo.g_vw_order ");
            strSql.Append("WHERE   cust_pdline = @cust_pdline ");
            strSql.Append("        AND status < 0  ");

            Hashtable ht = new Hashtable(1);

            ht.Add("@cust_pdline", custPDLine);

            return _remotingProxy.GetDataTable(strSql.ToString(), ht);
        }
        /// <summary>
        /// Error orders for one factory and line, numbered by row_number and ordered by order_seq,
        /// with model and type columns placed before every joined column.
        /// </summary>
        public DataTable GetOrderErrorMessage2(string factory_id, string cust_pdlineName)
        {
            StringBuilder strSql = new StringBuilder(1024);

            strSql.Append("SELECT  row_number() OVER ( ORDER BY factory_id ASC ) AS number , ");
            strSql.Append("        d.model_type , ");
            strSql.Append("        c.type_name , ");
            strSql.Append("        d.model_name , ");
            // The CASE matches the text values '-2' to '3'; a negative status outside that set,
            // such as -3, gives a null isempty.
            strSql.Append("        (CASE status WHEN '-2' THEN 'N' WHEN '-1' THEN 'N' WHEN '0' THEN 'N' WHEN '1' THEN 'N' WHEN '2' THEN 'N' WHEN '3' THEN 'Y'  END) AS isempty, ");
            strSql.Append("        * ");
            strSql.Append("FROM    dbo.g_vw_order AS a ");
            strSql.Append("        LEFT JOIN sys_part AS b ON a.model_part_id = b.part_id ");
            strSql.Append("        LEFT JOIN dbo.sys_model AS d ON b.model_id=d.model_id ");
            strSql.Append("        LEFT JOIN dbo.sys_model_type AS c ON c.type_id = d.model_type_id ");
            strSql.Append("WHERE   factory_id =@factory_id and cust_pdline=@cust_pdline_name ");
            strSql.Append("        AND status < 0");
            strSql.Append("        AND a.enabled = 'Y' ORDER BY order_seq");

            Hashtable ht = new Hashtable(2);
            ht.Add("@factory_id", factory_id);
            ht.Add("@cust_pdline_name", cust_pdlineName);
            DataTable dt= _remotingProxy.GetDataTable(strSql.ToString(), ht);
            return dt;
        }
        /// <summary>
        /// 获取生产线中最早的一条处于异常状态的排序单计划号
        /// </summary>
        public string GetErrorOrderSeq(string custPDLine)
        {
            // Picks the order_seq with the lowest order_id among the line's negative-status
            // orders; a null scalar becomes string.Empty.
            string strSql = "SELECT top 1 order_seq FROM dbo.g_vw_order WHERE cust_pdline=@cust_pdline AND status < 0 ORDER BY order_id";

            Hashtable ht = new Hashtable(1);

            ht.Add("@cust_pdline", custPDLine);

            object obj = _remotingProxy.GetScalar(strSql, ht);

            if (obj == null) return string.Empty;

            return obj.ToString();
        }

        /// <summary>
        /// 获取生产线中最小的一个待释放的车号作为计算的起始车号
        /// </summary>
        public string GetStartCarNo(string custPDLine)
        {
            // Uses the same status 1 or 3 filter and order_id ordering as the pending queries, so
            // the car number returned is that of the first row CheckOrder would inspect.
            string strSql = "select top 1 car_no from dbo.g_vw_order where cust_pdline=@cust_pdline and (status=1 or status=3) order by order_id";

            Hashtable ht = new Hashtable(1);

            ht.Add("@cust_pdline", custPDLine);

            object obj = _remotingProxy.GetScalar(strSql, ht);

            if (obj == null) return string.Empty;

            return obj.ToString();
        }
        /// <summary>
        /// 获取品名车种
        /// </summary>
        public DataTable GetMode(string model_id)
        {
            // The query is skipped and null returned when the argument is the text
            // "System.Data.DataRowView", which is what a DataRowView's ToString yields, so callers
            // must handle a null table.
            DataTable dt =null;
            if (model_id!="System.Data.DataRowView")
            {
                string strSql = "select * from dbo.sys_model where model_type_id=@model_id and enabled='Y'";

                Hashtable ht = new Hashtable(1);

                ht.Add("@model_id", model_id);
            
                dt = _remotingProxy.GetDataTable(strSql, ht);
            }
            return dt;
        }

        //获取机型的最大车号
        public DataTable GetMaxCode(string CurstName, string mode_code, string factory_id)
        {
            // Same DataRowView guard as GetMode, returning null when it applies.
            DataTable dt = null;
            if ("System.Data.DataRowView" != mode_code)
            {
                StringBuilder strSql = new StringBuilder(1024);

                // MAX without GROUP BY always yields a single row, holding NULL when no order
                // matches the line, model type and factory.
                strSql.Append("SELECT MAX(car_no) FROM dbo.sys_model_type  AS a INNER JOIN dbo.sys_model AS b ON a.type_id=b.model_type_id ");
                strSql.Append("INNER JOIN dbo.sys_part AS c ON c.model_id=b.model_id  ");
                strSql.Append("INNER JOIN dbo.g_vw_order AS d ON c.part_id=d.model_part_id ");
                strSql.Append("WHERE d.cust_pdline=@CurstName AND a.type_id=@mode_code and  d.factory_id=@factory_id ");

                Hashtable ht = new Hashtable(2);

                ht.Add("@CurstName", CurstName);

                ht.Add("@mode_code", mode_code);

                ht.Add("@factory_id", factory_id);

                dt = _remotingProxy.GetDataTable(strSql.ToString(), ht);
            }
            return dt;
        }

        /// <summary>
        /// 获取当前行的排序单信息
        /// </summary>
        public DataTable GetRow(string factory_id, string curstName, string status, string car_no, string order_seq)
        {
            // Inner joins drop orders whose part, model or type is missing, so this can return
            // fewer rows than GetAll would for the same order.
            Hashtable ht = new Hashtable(3);

            StringBuilder strSql = new StringBuilder(1024);

            strSql.Append("SELECT  row_number() OVER ( ORDER BY factory_id ASC ) AS number , ");
            strSql.Append("        d.model_type , ");
            strSql.Append("        c.type_name , ");
            strSql.Append("        d.model_name , ");
            strSql.Append("        * ");
            strSql.Append("FROM    dbo.g_vw_order AS a ");
            strSql.Append("        INNER JOIN sys_part AS b ON a.model_part_id = b.part_id ");
            strSql.Append("        INNER JOIN dbo.sys_model AS d ON b.model_id=d.model_id ");
            strSql.Append("        INNER JOIN dbo.sys_model_type AS c ON c.type_id = d.model_type_id ");
            strSql.Append("WHERE   cust_pdline =@curstName ");
            strSql.Append("  and   order_seq =@order_seq ");
            strSql.Append("  AND   car_no =@car_no ");
            // status is a comma list such as "1,3". BuildInList adds @status_0, @status_1 and so
            // on to ht while the text is built, before the other keys are added below.
            strSql.Append("        AND status in (" + BuildInList(status, "@status_", ht) + ") and a.factory_id=@factory_id");
            strSql.Append("        AND a.enabled = 'Y' ");

            ht.Add("@factory_id", factory_id);
            ht.Add("@curstName", curstName);
            ht.Add("@car_no", car_no);
            ht.Add("@order_seq", order_seq);
            DataTable dt = _remotingProxy.GetDataTable(strSql.ToString(), ht);
            return dt;
        }
        /// <summary>
        /// 根据车种获取部件信息
        /// </summary>
        public DataTable GetPart_type(string part_type,string type_id)
        {
            // Returns the BOM item parts of any part whose model_id equals type_id and whose
            // part_type matches, sorted by part number; null when the DataRowView guard applies.
            DataTable dt = null;
            if (type_id!="System.Data.DataRowView")
            {
                StringBuilder strSql = new StringBuilder(1024);
                strSql.Append(" SELECT  e.* ");
                strSql.Append("FROM    dbo.sys_bom a , ");
                strSql.Append("        dbo.sys_bom_detail b , ");
                strSql.Append("        dbo.sys_model c , ");
                strSql.Append("        dbo.sys_part d, ");
                strSql.Append("        dbo.sys_part e ");
                strSql.Append("WHERE   a.bom_id = b.bom_id ");
                strSql.Append("        AND a.part_id = d.part_id ");
                strSql.Append("        AND c.model_id = d.model_id ");
                strSql.Append("        AND b.item_part_id=e.part_id ");
                strSql.Append("        AND c.model_id = @type_id and d.part_type=@part_type order by e.part_no ASC");

                Hashtable ht = new Hashtable(2);
                ht.Add("@part_type", part_type);
                ht.Add("@type_id", type_id);

                dt = _remotingProxy.GetDataTable(strSql.ToString(), ht);
            }
            return dt;
        }

        //修改标题页
        public string updateTitle(string factory_id, string comMode, string order_seq, string site, string car_no, string model_code, int orderid, int userid,string is_charge)
        {
            // The proxy fills ht by reference with OUTPUT values keyed by parameter name; here
            // only "@isok" is read.
            Hashtable ht = new Hashtable();

            List<StoreProcedureParameter> pList = new List<StoreProcedureParameter>();

            pList.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "@factory_id", factory_id));

            pList.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "@comMode", comMode));

            pList.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "@order_seq", order_seq));

            pList.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "@site", site));

            pList.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "@car_no", car_no));

            pList.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "@model_code", model_code));

            // The output parameter is created with 50 as its value, which is the only size-like
            // figure given for it.
            pList.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Output, "@isok", 50));

            pList.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "@order_id", orderid));

            pList.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "@update_userid", userid));
            pList.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "@is_charge", is_charge));
            _remotingProxy.ExecuteSotreProcedure("dbo.UpdatePacketReception", pList,ref ht);
            // A missing "@isok" key gives string.Empty, otherwise the procedure's text result is
            // returned as is.
            if (!ht.ContainsKey("@isok")) return string.Empty;
            return ht["@isok"].ToString();
        }
        //插入标题页
        public string InsertTitle(string factory_id, string cust_pdline, string comMode, string order_seq, string site, string car_no, string model_code, string knr, int num, string vin, ref int orderid, int userid,string is_charge)
        {
             // Inserts a new order header through dbo.InsertPacketReception and hands the new id
             // back through orderid.
             Hashtable ht = new Hashtable();

            List<StoreProcedureParameter> pList = new List<StoreProcedureParameter>();

            pList.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "@factory_id", factory_id));

            pList.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "@cust_pdline", cust_pdline));

            pList.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "@comMode", comMode));

            pList.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "@order_seq", order_seq));

            pList.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "@site", site));

            pList.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "@car_no", car_no));

            pList.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "@model_code", model_code));

            pList.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "@knr", knr));

            pList.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "@num", num));

            pList.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "@vin", vin));

            pList.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Output, "@isok", 50));
            pList.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Output, "@order_id", 50));
            pList.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "@update_userid", userid));
            pList.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "@is_charge", is_charge));
            _remotingProxy.ExecuteSotreProcedure("dbo.InsertPacketReception", pList, ref ht);
            // orderid is read before "@isok" is checked, so a missing or non-numeric "@order_id"
            // output throws here instead of returning string.Empty.
            orderid = Convert.ToInt32(ht["@order_id"].ToString());
            if (!ht.ContainsKey("@isok")) return string.Empty;
            return ht["@isok"].ToString();
        }

        /// <summary>
        /// 获取机型
        /// </summary>
        public DataTable GetMode_type()
        {
            string strSql = "select * from dbo.sys_model_type WHERE enabled='Y'";

            DataTable dt = _remotingProxy.GetDataTable(strSql);

            return dt;
        }

        /// <summary>
        /// 获取所有排序单
        /// </summary>
        public DataTable GetAll(string factoryid, string status)
        {
            // Like GetRow but across all lines of one factory, with left joins so orders lacking
            // part or model data are kept.
            Hashtable ht = new Hashtable(2);

            StringBuilder strSql = new StringBuilder(1024);

            strSql.Append("SELECT  row_number() OVER ( ORDER BY factory_id ASC ) AS number , ");
            strSql.Append("        d.model_type , ");
            strSql.Append("        c.type_name , ");
            strSql.Append("        d.model_name , ");
            strSql.Append("        (CASE status WHEN '-2' THEN 'N' WHEN '-1' THEN 'N' WHEN '0' THEN 'N' WHEN '1' THEN 'N' WHEN '2' THEN 'N' WHEN '3' THEN 'Y'  END) AS isempty, ");
            strSql.Append("        * ");
            strSql.Append("FROM    dbo.g_vw_order AS a ");
            strSql.Append("        LEFT JOIN sys_part AS b ON a.model_part_id = b.part_id ");
            strSql.Append("        LEFT JOIN dbo.sys_model AS d ON b.model_id=d.model_id ");
            strSql.Append("        LEFT JOIN dbo.sys_model_type AS c ON c.type_id = d.model_type_id ");
            strSql.Append("WHERE   factory_id =@factoryid ");
            // An empty or null status list becomes "IN (NULL)", which matches no rows, so the
            // result is empty rather than unfiltered.
            strSql.Append("        AND status in (" + BuildInList(status, "@status_", ht) + ") ");
            strSql.Append("        AND a.enabled = 'Y' ORDER BY order_seq");

            ht.Add("@factoryid", factoryid);
            DataTable dt = _remotingProxy.GetDataTable(strSql.ToString(), ht);
            return dt;
        }

        private static string BuildInList(string values, string prefix, Hashtable ht)
        {
            List<string> names = new List<string>();
            if (values != null)
            {
                foreach (string item in values.Split(','))
                {
                    // Spaces, then single quotes, then spaces again are trimmed, so both 1 and '1'
                    // give the value 1.
                    string value = item.Trim().Trim('\'').Trim();
                    if (value.Length == 0) continue;
                    // The index comes from names.Count, so skipped items leave no gaps. ht.Add
                    // throws if the prefix produces a key already in ht.
                    string name = prefix + names.Count;
                    ht.Add(name, value);
                    names.Add(name);
                }
            }
            // "NULL" is returned instead of an empty list, so the IN clause always has something
            // inside its brackets.
            return names.Count > 0 ? string.Join(",", names.ToArray()) : "NULL";
        }

        /// <summary>
        /// Returns 0 when the tray number is not found; 0 therefore cannot be told apart from a
        /// real id of 0.
        /// </summary>
        public int GetTrayIDByTrayNo(string trayNo)
        {
            string strSql = "select tray_id from dbo.g_tray_status where tray_no=@tray_no";

            Hashtable ht = new Hashtable(1);

            ht.Add("@tray_no", trayNo);

            object obj = _remotingProxy.GetScalar(strSql, ht);

            if (obj == null) return 0;

            return Convert.ToInt32(obj);
        }

        /// <summary>
        /// 获取生产线当前正在使用中的启动托盘
        /// </summary>
        public string GetNotFullTrayNo(string custPDLine)
        {
            // Finds a tray in status 'E' on the named line by joining the tray's line id to the
            // line name.
            StringBuilder strSql = new StringBuilder(1024);
            // TOP 1 has no ORDER BY, so when several trays match, which one comes back is left to
            // the database.
            strSql.Append("SELECT TOP 1 ");
            strSql.Append("        a.tray_no ");
            strSql.Append("FROM    dbo.g_tray_status a , ");
            strSql.Append("        dbo.sys_cust_pdline b ");
            strSql.Append("WHERE   a.cust_pdline_id = b.cust_pdline_id ");
            strSql.Append("        AND b.cust_pdline_name = @cust_pdline ");
            strSql.Append("        AND a.status = 'E' ");

            Hashtable ht = new Hashtable(1);

            ht.Add("@cust_pdline", custPDLine);

            object obj = _remotingProxy.GetScalar(strSql.ToString(), ht);

            if (obj == null) return string.Empty;

            return obj.ToString();

        }

        /// <summary>
        /// 获取最大的组托位置
        /// </summary>
        public int GetMaxLocByTrayNo(string trayNo)
        {
            // One row per distinct tray_loc, so the count is the number of occupied positions.
            // Positions 1, 1, 2 and 5 give 3, which equals the highest position only when
            // positions run 1 to n without gaps.
            string strSql = "SELECT 1 FROM dbo.g_sn_tray WHERE tray_no=@tray_no GROUP BY tray_loc";

            Hashtable ht = new Hashtable(1);

            ht.Add("@tray_no", trayNo);

            DataTable dt = _remotingProxy.GetDataTable(strSql, ht);

            // When CheckDataValid rejects the table, 0 is returned, the same as a tray with no
            // positions.
            if (!CommonListData.CheckDataValid(dt)) return 0;

            return dt.Rows.Count;

        }
        /// <summary>
        /// 获取下一个托码号
        /// </summary>
        public string GetNewTrayNo()
        {
            // ISNULL gives 0 for an empty table, so the first tray number is "0001".
            string strSql = "select ISNULL(MAX(tray_no),0) FROM dbo.g_tray_status";

            object obj = _remotingProxy.GetScalar(strSql);

            // The maximum is converted to an integer and incremented, so "0041" becomes 42, which
            // is formatted as "0042". D4 pads to at least four digits, so 10000 stays "10000".
            int i = Convert.ToInt32(obj) + 1;

            return string.Format("{0:D4}", i);

        }
        /// <summary>
        /// 获取班次
        /// </summary>
        public DataTable GetSysShift()
        {
            // Only enabled shifts are listed, sorted by shift_code.
            StringBuilder strSql = new StringBuilder(1024);

            strSql.Append("SELECT  shift_code , ");
            strSql.Append("        shift_name ");
            strSql.Append("FROM    dbo.sys_shift ");
            strSql.Append("WHERE   enabled = 'Y' ");
            strSql.Append("ORDER BY shift_code ");

            return _remotingProxy.GetDataTable(strSql.ToString());
        }

        /// <summary>
        /// 释放排序单
        /// </summary>
        public string ReleaseOrder(string startCarNo, string trayNo, int useOldTray, string custPDLine, string shiftCode, int qty)
        {
            // Hands the release to dbo.sys_release_order; the proxy returns the OUTPUT values as a
            // Hashtable here instead of filling one by reference.
            List<StoreProcedureParameter> pList = new List<StoreProcedureParameter>();

            pList.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "@start_car_no", startCarNo));

            pList.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "@tray_no", trayNo));

            // useOldTray and qty go out as Int16 parameters, so their values must fit in that
            // range.
            pList.Add(new StoreProcedureParameter(DbType.Int16, ParameterDirection.Input, "@use_old_tray", useOldTray));

            pList.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "@cust_pdline", custPDLine));

            pList.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "@shift_code", shiftCode));

            pList.Add(new StoreProcedureParameter(DbType.Int16, ParameterDirection.Input, "@qty", qty));

            // "@tres" can hold up to 500 characters of result text, which is returned to the
            // caller, or string.Empty when the key is missing.
            pList.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Output, "@tres", 500));

            Hashtable ht = _remotingProxy.ExecuteSotreProcedure("dbo.sys_release_order", pList);

            if (!ht.ContainsKey("@tres")) return string.Empty;

            return ht["@tres"].ToString();
        }
        /// <summary>
        /// 获取SN数据
        /// </summary>
        public DataTable GetSNDetial()
        {
            // Lists every serial number not yet printed, oldest ruid first, with part, model, tray
            // and print-style columns for the label.
            StringBuilder strSql = new StringBuilder(1024);
            strSql.Append("SELECT  a.serial_number , ");
            // The part_no_3c column is used when present; otherwise the plain part number is used.
            strSql.Append("        ISNULL(d.part_no_3c, d.part_no) AS part_no , ");
            strSql.Append("        f.model_name , ");
            strSql.Append("        f.model_alias , ");
            strSql.Append("        f.model_id , ");
            strSql.Append("        g.type_name , ");
            strSql.Append("        d.part_location , ");
            strSql.Append("        h.enum_desc , ");
            strSql.Append("        b.type AS wo_detail_type , ");
            strSql.Append("        c.type AS wo_type , ");
            strSql.Append("        a.printed , ");
            strSql.Append("        a.create_ymd , ");
            strSql.Append("        a.ruid AS wo_detial_id , ");
            strSql.Append("        c.car_no , ");
            strSql.Append("        c.knr , ");
            strSql.Append("        i.tray_no , ");
            strSql.Append("        i.tray_loc , ");
            strSql.Append("        j.tray_code , ");
            strSql.Append("        j.tray_name , ");
            strSql.Append("        j.tray_seq , ");
            strSql.Append("        k.insp_page_fillpattern as fill_pattern, ");
            strSql.Append("        k.insp_page_bgcolor as bg_color , ");
            strSql.Append("        k.insp_page_forecolor as fore_color , ");
            strSql.Append("        k.insp_special_char , ");
            // An empty remark column is included so the returned table already has that column.
            strSql.Append("        '' AS remark ");
            strSql.Append("FROM    dbo.g_workorder_sn a ");
            strSql.Append("        LEFT JOIN dbo.g_workorder_detail b ON a.wo_detail_id = b.ruid ");
            strSql.Append("        LEFT JOIN dbo.g_workorder c ON b.workorder_id = c.ruid ");
            strSql.Append("        LEFT JOIN dbo.sys_part d ON a.part_id = d.part_id ");
            strSql.Append("        LEFT JOIN dbo.sys_part e ON c.part_id = e.part_id ");
            strSql.Append("        LEFT JOIN dbo.sys_model f ON e.model_id = f.model_id ");
            strSql.Append("        LEFT JOIN dbo.sys_model_type g ON f.model_type_id = g.type_id ");
            strSql.Append("        LEFT JOIN dbo.sys_enum h ON h.enum_type = 'sys_part_location' ");
            strSql.Append("                                    AND d.part_location = h.enum_value ");
            strSql.Append("        LEFT JOIN dbo.g_sn_tray i ON a.serial_number = i.serial_number ");
            strSql.Append("        LEFT JOIN dbo.g_tray j ON i.tray_id = j.tray_id ");
            strSql.Append("        LEFT JOIN dbo.sys_model_prodinfo k ON f.model_id = k.model_id ");
            strSql.Append("WHERE   a.printed = 0 ");
            strSql.Append("ORDER BY a.ruid ");

           return _remotingProxy.GetDataTable(strSql.ToString());

        }

        /// <summary>
        /// 补打查询：value 为附加条件，查询值以 @参数 写入条件，值放在 ht 中
        /// </summary>
        public DataTable GetComplementSNDetial(string value, Hashtable ht)
        {
            // Same columns as GetSNDetial, but for serial numbers already printed, narrowed by the
            // caller's condition.
            StringBuilder strSql = new StringBuilder(1024);
            strSql.Append("SELECT  a.serial_number , ");
            strSql.Append("        ISNULL(d.part_no_3c, d.part_no) AS part_no , ");
            strSql.Append("        f.model_name , ");
            strSql.Append("        f.model_alias , ");
            strSql.Append("        f.model_id , ");
            strSql.Append("        g.type_name , ");
            strSql.Append("        d.part_location , ");
            strSql.Append("        h.enum_desc , ");
            strSql.Append("        b.type AS wo_detail_type , ");
            strSql.Append("        c.type AS wo_type , ");
            strSql.Append("        a.printed , ");
            strSql.Append("        a.create_ymd , ");
            strSql.Append("        a.ruid AS wo_detial_id , ");
            strSql.Append("        c.car_no , ");
            strSql.Append("        c.knr , ");
            strSql.Append("        i.tray_no , ");
            strSql.Append("        i.tray_loc , ");
            strSql.Append("        j.tray_code , ");
            strSql.Append("        j.tray_name , ");
            strSql.Append("        j.tray_seq , ");
            strSql.Append("        k.insp_page_fillpattern as fill_pattern, ");
            strSql.Append("        k.insp_page_bgcolor as bg_color , ");
            strSql.Append("        k.insp_page_forecolor as fore_color , ");
            strSql.Append("        k.insp_special_char , ");
            strSql.Append("        '' AS remark ");
            strSql.Append("FROM    dbo.g_workorder_sn a ");
            strSql.Append("        LEFT JOIN dbo.g_workorder_detail b ON a.wo_detail_id = b.ruid ");
            strSql.Append("        LEFT JOIN dbo.g_workorder c ON b.workorder_id = c.ruid ");
            strSql.Append("        LEFT JOIN dbo.sys_part d ON a.part_id = d.part_id ");
            strSql.Append("        LEFT JOIN dbo.sys_part e ON c.part_id = e.part_id ");
            strSql.Append("        LEFT JOIN dbo.sys_model f ON e.model_id = f.model_id ");
            strSql.Append("        LEFT JOIN dbo.sys_model_type g ON f.model_type_id = g.type_id ");
            strSql.Append("        LEFT JOIN dbo.sys_enum h ON h.enum_type = 'sys_part_location' ");
            strSql.Append("                                    AND d.part_location = h.enum_value ");
            strSql.Append("        LEFT JOIN dbo.g_sn_tray i ON a.serial_number = i.serial_number ");
            strSql.Append("        LEFT JOIN dbo.g_tray j ON i.tray_id = j.tray_id ");
            strSql.Append("        LEFT JOIN dbo.sys_model_prodinfo k ON f.model_id = k.model_id ");
            // value is appended directly after "a.printed = 1 ", so it must begin with a
            // connective such as "AND c.car_no = @car_no " and end with a space before ORDER BY.
            // Its @ parameters must be in ht, and an empty value returns all printed rows.
            strSql.Append("WHERE   a.printed = 1 " + value);
            strSql.Append("ORDER BY a.ruid ");

            return _remotingProxy.GetDataTable(strSql.ToString(), ht);

        }

        //获取车型生产信息
        public DataTable GetModelProdInfo(int modelID)
        {
            // Returns the printing settings of one model: which documents to print, their
            // templates and counts.
            StringBuilder strSql = new StringBuilder(1024);

            strSql.Append("SELECT  print_barcode , ");
            strSql.Append("        print_tray_page , ");
            strSql.Append("        print_insp_page , ");
            strSql.Append("        barcode_template , ");
            strSql.Append("        tray_page_template , ");
            strSql.Append("        insp_page_template , ");
            strSql.Append("        barcode_count , ");
            strSql.Append("        tray_page_count , ");
            strSql.Append("        insp_page_count , ");
            strSql.Append("        insp_page_fillpattern ");
            strSql.Append("FROM    dbo.sys_model_prodinfo ");
            strSql.Append("WHERE   model_id = @model_id ");

            Hashtable ht = new Hashtable(1);

            ht.Add("@model_id", modelID);

            return _remotingProxy.GetDataTable(strSql.ToString(), ht);
        }
        /// <summary>
        /// 更新打印状态
        /// </summary>
        public bool UpdateBarcodePrintStatus(DataTable SNData)
        {
            // Builds two parallel lists, where entry i of strSQLs pairs with entry i of htParas;
            // an empty table gives empty lists.
            List<string> strSQLs = new List<string>(SNData.Rows.Count);

            List<Hashtable> htParas = new List<Hashtable>(SNData.Rows.Count);

            // Each row runs two statements: it marks the serial number as printed and sets its
            // work-order detail status to 2.
            string strSql = @"update dbo.g_workorder_sn set printed=1 where serial_number=@sn; 
                                 update dbo.g_workorder_detail set status=2 where ruid=@wo_detial_id";

            foreach (DataRow row in SNData.Rows)
            {
                strSQLs.Add(strSql);

                Hashtable ht = new Hashtable(2);

                ht.Add("@sn", row["serial_number"].ToString());

                // wo_detial_id must convert to an integer, and a DBNull value makes
                // Convert.ToInt32 throw before anything is sent.
                ht.Add("@wo_detial_id", Convert.ToInt32(row["wo_detial_id"]));

                htParas.Add(ht);
            }

            return _remotingProxy.ExecuteSqlTransaction(strSQLs, htParas);
        }

        /// <summary>
        /// 更新托盘页打印状态
        /// </summary>
        public bool UpdateTrayPagePrintStatus(DataTable SNData)
        {
            // Same list-pairing as UpdateBarcodePrintStatus, but only marks the tray assignment of
            // each serial number as printed.
            List<string> strSQLs = new List<string>(SNData.Rows.Count);

            List<Hashtable> htParas = new List<Hashtable>(SNData.Rows.Count);

            string strSql = @"update dbo.g_sn_tray set printed=1 where serial_number=@sn;";

            foreach (DataRow row in SNData.Rows)
            {
                strSQLs.Add(strSql);

                Hashtable ht = new Hashtable(1);

                ht.Add("@sn", row["serial_number"].ToString());

                htParas.Add(ht);
            }

            return _remotingProxy.ExecuteSqlTransaction(strSQLs, htParas);
        }

        //导入排序单
        public string Update(string factory_code, string xmlName, string order_seq, string site, string car_no, string el_no, string knr, ref int orderid, ref string message, int userid)
        {
            // Imports one order header through dbo.PR_ImportPacketReception, returning the order
            // id and message text through the ref arguments.
            Hashtable ht = new Hashtable();

            List<StoreProcedureParameter> pList = new List<StoreProcedureParameter>();

            pList.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "@factory_code", factory_code));
           
            pList.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "@xmlName", xmlName));

            pList.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "@order_seq", order_seq));

            pList.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "@site", site));

            pList.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "@car_no", car_no));

            pList.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "@el_no", el_no));

            pList.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "@knr", knr));

            // "@isok" is given size 2, "@message" up to 4000 characters and "@order_id" 50.
            pList.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Output, "@isok", 2));
            pList.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Output, "@order_id", 50));
            pList.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Output, "@message", 4000));
            pList.Add(new StoreProcedureParameter(DbType.String, ParameterDirection.Input, "@update_userid", userid));
            _remotingProxy.ExecuteSotreProcedure("dbo.PR_ImportPacketReception", pList, ref ht);
            // orderid and message are read before "@isok" is checked, so a missing "@order_id" or
            // "@message" output throws rather than returning string.Empty.
            orderid = Convert.ToInt32(ht["@order_id"].ToString());
            message = ht["@message"].ToString();
            if (!ht.ContainsKey("@isok")) return string.Empty;
            return ht["@isok"].ToString();
        }
    }
}
