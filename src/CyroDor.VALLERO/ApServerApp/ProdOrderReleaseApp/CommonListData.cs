/*
 * Provides a static check that a query result table exists and has at least one row.
 */
using System;
using System.Data;

namespace Com.Garravik.MES.App
{
    public class CommonListData
    {
        /// <summary>
        /// 查询结果有数据时为真
        /// </summary>
        public static bool CheckDataValid(DataTable dt)
        {
            return dt != null && dt.Rows.Count > 0;
        }
    }
}
