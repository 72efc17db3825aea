/*
 * Static validators match a whole string against one fixed regular expression and return the
 * result, and the MD5 helpers turn a string or a file's contents into hex digests. Each call
 * builds a new Regex and no state is shared; a null input makes Regex.IsMatch throw.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.IO;

namespace BralaDor
{
    /// <summary>
    /// 常用的验证方法
    /// </summary>
    public static class RegexUtility
    {
        //Internet URL 
        public static bool IsInternetURL(string value)
        {
            Regex rx = new Regex("^((https|http|ftp|rtsp|mms)?:\\/\\/)[^\\s]+");
            return rx.IsMatch(value);

        }

        //验证 是否为数字
        public static bool IsNumber(string value)
        {
            // The * lets an empty string pass; only ASCII digits count.
            Regex rx = new Regex("^[0-9]*$");
            return rx.IsMatch(value);
        }
        public static bool IsChinese(string value)
        {
            Regex rx = new Regex("^[\u4e00-\u9fa5]{0,}$");
            return rx.IsMatch(value);
        }
        /// <summary>
        /// 匹配大小写或者数字 长度4-40位
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool IsCharAndNumber(string value)
        {
            Regex rx = new Regex("^[A-Za-z0-9]{4,40}$");
            return rx.IsMatch(value);
        }
        /// <summary>
        /// 验证参数是否全部由特殊字符组成
        /// </summary>
        /// <param name="value">验证的参数</param>
        /// <returns></returns>
        public static bool IsSpecial(string value)
        {
            // The class holds just ( ' " ? and ), so "??" passes while "" and "a?" fail.
            Regex rx = new Regex("^[('\"\\?)]+$");
            return rx.IsMatch(value);
        }
        /// <summary>
        /// 验证是否为手机号码
        /// </summary>
        /// <param name="value">验证的参数</param>
        /// <returns></returns>
        public static bool IsPhoneNumber(this string value)
        {
            // Any one of the three patterns is enough, and each needs exactly 11 digits starting
            // with 1. "13912345678" matches the first: 3 is in [35789], 9 is in [01379], then
            // eight digits follow.
            string MobliePhone_1 = @"^1[35789][01379]\d{8}$";
            Regex reg1 = new Regex(MobliePhone_1);

            string MobliePhone_2 = @"^1[345678][01256]\d{8}$";
            Regex reg2 = new Regex(MobliePhone_2);

            string MobliePhone_3 = @"^(134[012345678]\d{7}|1[345789][012356789]\d{8})$";
            Regex reg3 = new Regex(MobliePhone_3);

            if (reg1.IsMatch(value) || reg2.IsMatch(value) || reg3.IsMatch(value))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// 验证是否为邮箱名称
        /// </summary>
        /// <param name="value">验证的参数</param>
        /// <returns></returns>
        public static bool IsEmail(string value)
        {
            Regex rx = new Regex("^(\\w)+(\\.\\w+)*@(\\w)+((\\.\\w+)+)$");
            return rx.IsMatch(value);
        }

        /// <summary>
        /// 验证是否符合身份证号的规则
        /// </summary>
        /// <param name="value">验证的参数</param>
        /// <returns></returns>
        public static bool IsIDCard(string value)
        {
            // Each alternative is anchored separately; only length and characters are checked.
            Regex rx = new Regex(@"(^\d{15}$)|(^\d{18}$)|(^\d{17}(\d|X|x)$)");
            return rx.IsMatch(value);
        }

        /// <summary>
        /// 验证字符串是否字母开头 长度5-16 可包含下划线
        /// </summary>
        /// <param name="value">验证的参数</param>
        /// <returns></returns>
        public static bool IsUserName(string value)
        {
            Regex rx = new Regex(@"^[a-zA-Z][a-zA-Z0-9_]{4,15}$");
            return rx.IsMatch(value);
        }

        /// <summary>
        /// 验证是否字母开头长度6-18 只能包含字符、数字和下划线
        /// </summary>
        /// <param name="value">验证的参数</param>
        /// <returns></returns>
        public static bool IsPassWord(this string value)
        {
            // A letter plus 5–17 \w gives 6–18 characters; .NET \w also admits non-ASCII letters
            // and digits.
            Regex rx = new Regex(@"^[a-zA-Z]\w{5,17}$");
            return rx.IsMatch(value);
        }

        /// <summary>
        /// 验证是否是强密码 必须包含大小写字母和数字的组合，可以使用特殊字符，长度在8-10之间
        /// </summary>
        /// <param name="value">验证的参数</param>
        /// <returns></returns>
        public static bool IsStrongPassWord(string value)
        {
            // The lookaheads require a digit, a lowercase and an uppercase letter; the length is 8
            // to 10, so an 11-character password fails.
            Regex rx = new Regex(@"^(?=.*\d)(?=.*[a-z])(?=.*[A-Z]).{8,10}$");
            return rx.IsMatch(value);
        }
        #region md5加密

        public static string MD5Encrypt16(string password)
        {
            var md5 = new MD5CryptoServiceProvider();
            // Encoding.Default varies by runtime, unlike the UTF-8 in MD5Encrypt32. Offset 4 and
            // length 8 take the middle bytes 4–11 of the 16-byte hash, which gives 16 uppercase
            // hex characters once the dashes are removed.
            string t2 = BitConverter.ToString(md5.ComputeHash(System.Text.Encoding.Default.GetBytes(password)), 4, 8);
            t2 = t2.Replace("-", string.Empty);
            return t2;
        }

        public static string MD5Encrypt32(this string password)
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] bytValue, bytHash;
            bytValue = System.Text.Encoding.UTF8.GetBytes(password);
            bytHash = md5.ComputeHash(bytValue);
            md5.Clear();
            string sTemp = "";
            for (int i = 0; i < bytHash.Length; i++)
            {
                // PadLeft keeps two digits per byte, so 0x0A gives "0A"; after ToLower the result
                // is 32 lowercase characters.
                sTemp += bytHash[i].ToString("X").PadLeft(2, '0');
            }
            return sTemp.ToLower();
        }
        
        /// <summary>
        /// 计算文件的 MD5 值
        /// </summary>
        /// <param name="fileName">要计算 MD5 值的文件名和路径</param>
        /// <returns></returns>
        public static string MD5File32(string fileName)
        {
            try
            {
                byte[] fileByte = null;
                FileStream file = new FileStream(fileName, FileMode.Open);
                MD5 md5 = new MD5CryptoServiceProvider();
                fileByte = md5.ComputeHash(file);
                file.Close();
                file.Dispose();

                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < fileByte.Length; i++)
                {
                    sb.Append(fileByte[i].ToString("x2"));
                }
                return sb.ToString();
            }
            catch (Exception)
            {
                // Failures return the literal "Error" rather than throwing, so callers must check
                // for it before using the digest.
                return "Error";
            }
        }
        #endregion
    }
}
