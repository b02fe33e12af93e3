using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Com.Garravik.MES.AP
{
    /// <summary>
    /// 经 BarTender 打印条码：标签模版从文本数据文件读取数据
    /// </summary>
    public class BarTenderPrinter
    {
        /// <summary>
        /// 写数据文件，text 为 null 时清空
        /// </summary>
        public static void WriteFile(string path, string text, Encoding encoding, bool append)
        {
            // Without append the file is truncated first; null text writes nothing, so the file is
            // left empty.
            using (StreamWriter writer = new StreamWriter(path, append, encoding))
                writer.Write(text);
        }

        /// <summary>
        /// 运行 BarTender 打印模版，打完后退出
        /// </summary>
        public static void Print(string barTenderPath, string templatePath)
        {
            // Waits for BarTender to exit, so the data file is not cleared while it is still being
            // read.
            using (Process process = Process.Start(barTenderPath, new[] { "/F=" + templatePath, "/P", "/X" }))
                process.WaitForExit();
        }
    }
}
