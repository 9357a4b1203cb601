/*
 * Turns text into a fixed-length hex digest by alternating a character shuffle with MD5 hashing.
 * The shuffle step appends a constant suffix and reorders the characters, while the hash step
 * produces 32 uppercase hex characters. Both public methods end with shuffle, hash, shuffle, hash,
 * so the output is always 32 characters.
 */
using System;

namespace wishTool.Encryption
{
    public static class Encryption
    {
        /// <summary>
        /// [推荐] 使用撕裂+换序+加密的算法对content进行不可逆的加密
        /// 备注:以content直接加密不推荐, 因为这是很不安全的行为
        /// </summary>
        /// <param name="content">需要加密的内容</param>
        public static string encryption(string content)
        {
            //内容撕裂+换序 使用奇数位内容+偶数位内容的形式
            string str1 = disorganizeContent(content);
            //开始加密
            string str2 = encryptionContent(str1);
            //撕裂奇偶数位内容
            str1 = disorganizeContent(str2);
            //加密第二次
            str2 = encryptionContent(str1);
            return str2;
        }
        /// <summary>
        /// [运行中使用] 将用户密码混合checkCode
        /// 注意需要加密的文本内容长度至少大于1
        /// </summary>
        /// <param name="checkCode"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public static string userCheckCodeEncryption(string checkCode, string content)
        {
            //checkCode处理
            string str1 = disorganizeContent(checkCode);
            //content处理
            string str2 = disorganizeContent(content);
            //混合数据库校验内容
            str1 = disorganizeContent(str1 + str2);
            //使用二次加密+撕裂算法混合数据库校验码
            str2 = encryptionContent(str1);
            // By this point both inputs have been shuffled, joined with checkCode first and
            // shuffled once more; the same hash, shuffle, hash tail as in encryption follows.
            str1 = disorganizeContent(str2);
            str2 = encryptionContent(str1);
            return str2;
        }
        /// <summary>
        /// 使用md5加密算法获得密文字符串并返回
        /// </summary>
        /// <param name="content">需要加密的内容</param>
        private static string encryptionContent(string content)
        {
            //创建md5对象
            System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
            //获取指定内容的比特流
            byte[] data = System.Text.Encoding.Unicode.GetBytes(content);
            //加密比特流内容
            byte[] data2 = md5.ComputeHash(data);
            //将比特流数据强制转化为 密文类型 赋值给StringBuilder类型对象
            System.Text.StringBuilder temp = new System.Text.StringBuilder();
            // Each of MD5's 16 digest bytes becomes two uppercase hex digits, for example 10
            // becomes "0A". The input was encoded as UTF-16, so the same text hashed from UTF-8
            // bytes would give a different digest.
            for (int i = 0; i < data2.Length; i++)
            {
                temp.Append(data2[i].ToString("X2"));
            }
            return temp.ToString();
        }
        /// <summary>
        /// 将内容 奇数位和偶数位分割重组
        /// </summary>
        /// <param name="content">想要被处理的内容</param>
        private static string disorganizeContent(string content)
        {
            string str0 = "", str1 = "";
            // The fixed suffix is appended before splitting, so even an empty input yields a
            // non-empty shuffled string.
            content += "wishEncryption";
            //获取 content文本中奇数位内容
            for (int i = 0; i < content.Length; i++, i++)
            {
                str0 += content[i].ToString();
            }
            //将 奇数位内容反转处理
            char[] char1 = str0.ToCharArray();
            Array.Reverse(char1);
            //获取 content文本中偶数位内容
            for (int i = 1; i < content.Length; i++, i++)
            {
                str1 += content[i].ToString();
            }
            //将 偶数位内容反转处理
            char[] char2 = str1.ToCharArray();
            Array.Reverse(char2);
            //将指定容器内容清空 用于盛放 字符及文本重组过后的内容
            str0 = new string(char2);
            // The result is the odd-index characters reversed, followed by the even-index
            // characters reversed; a combined string s0 s1 s2 s3 s4 s5 becomes s5 s3 s1 s4 s2 s0.
            str1 = new string(char1);
            //返回 偶数位内容+奇数位内容 组合
            return str0 + str1;
        }
    }
}
