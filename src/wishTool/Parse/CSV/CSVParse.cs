/*
 * Splits CSV text into rows of cells without handling quotes, skipping the first line as a header
 * and turning any cell that contains '/' into a string array.
 */
using System.Collections.Generic;

namespace wishTool.Parse.CSV
{
    public static class CsvParse
    {
        /// <summary>
        /// 将csv内容解析为对应class对象的list集合并返回
        /// </summary>
        /// <param name="csvContent">csv格式的字符串</param>
        /// <returns></returns>
        public static List<List<object>> csvParse(string csvContent)
        {
            List<List<object>> csvList = new List<List<object>>();
            string[] rows = csvContent.Split('\n');
            for (int i = 1; i < rows.Length; i++)
            {
                // Blank lines, including the empty piece after a trailing newline, are skipped
                // rather than producing empty rows.
                if (rows[i] == null || rows[i] == "")
                {
                    continue;
                }
                /**
                * csv文件 每行的结尾都会有'\r'字符, 如果不去除会导致转义异常 
                */
                rows[i] = rows[i].Replace("\r", "");
                rows[i] = rows[i].Replace("\n", "");
                string[] cells = rows[i].Split(',');
                //创建泛型类型的对象集合(泛型允许不同数据类型的数据添加至集合中)
                List<object> cellList = new List<object>();
                for (int c = 0; c < cells.Length; c++)
                {
                    //判断当前字符串是否包含了/
                    //如果有则为数组类型的数据进行切割
                    if (!cells[c].Contains("/"))
                    {
                        cellList.Add(cells[c]);
                        continue;
                    }
                    // For the row "1,a/b" the row list holds the string "1" and the array {"a",
                    // "b"}, so callers must check each cell's type.
                    string[] cellArray = cells[c].Split('/');
                    //执行完毕后会将数组存储至对象集合中
                    cellList.Add(cellArray);
                }
                //创建泛型List集合(备注——此集合存储的是对象集合)
                csvList.Add(cellList);
            }
            return csvList;
        }
    }
}
