/*
 * Reads and writes key-value pairs in an INI file at url through the Windows private-profile
 * functions in kernel32, so it works only where that library exists. CreateIni makes an empty file
 * and returns the same instance for chaining, and IsExist reports whether the file is present.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Text;


namespace BralaDor
{
    public class RabbitINITool
    {
        public string url;

        [DllImport("kernel32", CharSet = CharSet.Ansi)]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        [DllImport("kernel32", CharSet = CharSet.Ansi)]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        public RabbitINITool(string url)
        {
            this.url = url;
        }

        /// <summary>
        /// 创建文件
        /// </summary>
        public RabbitINITool CreateIni()
        {
            // File.Create truncates an existing file, so calling this erases any stored settings.
            FileStream fs = File.Create(url);
            fs.Close();
            fs.Dispose();
            return this;
        }

        /// <summary>
        /// 写入INI文件
        /// </summary>
        /// <param name="section">分组名</param>
        /// <param name="Key">项目名</param>
        /// <param name="value">值</param>
        public void IniWriteValue(string section, string Key, string value)
        {
            WritePrivateProfileString(section, Key, value, url);
        }

        /// <summary>
        /// 读取INI文件
        /// </summary>
        /// <param name="section">分组</param>
        /// <param name="key">项目名</param>
        public string IniReadValue(string section, string key)
        {
            // The 500-character buffer caps a read value at 499 characters; a missing section or
            // key yields the empty default.
            StringBuilder temp = new StringBuilder(500);
            GetPrivateProfileString(section, key, "", temp, 500, url);
            return temp.ToString();
        }

        public bool IsExist()
        {
            return File.Exists(url);
        }
    }
}
