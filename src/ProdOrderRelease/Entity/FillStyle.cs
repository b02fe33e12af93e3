/*
 * Holds three integer fill settings that NPOIReporter casts to NPOI's FillPattern enum and short
 * colour indices.
 */
using System;

namespace Com.Garravik.MES.Entity
{
    /// <summary>
    /// 单元格填充样式：填充图案、背景色、前景色（NPOI 的编号）
    /// </summary>
    public class FillStyle
    {
        public int FillPattern { get; set; }
        public int BgColor { get; set; }
        public int ForeColor { get; set; }
    }
}
