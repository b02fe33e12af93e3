// Stand-in for printing a workbook through Excel: records the workbook that it was given,
// as a line on the console.
using System;

namespace Com.Garravik.MES.AP
{
    public class MyExcel
    {
        public static void Print(string path)
        {
            Console.WriteLine("Excel prints " + path);
        }
    }
}
