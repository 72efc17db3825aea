/*
 * Stores app version data as a serializable SQLObject. Version is a local constant, and
 * CheckVersion compares an incoming code with VersionCode. SaveVersionCode writes this record
 * under VersionInfo. LoadVersionCode returns null when no VersionInfo file exists in the
 * persistent data folder, otherwise the stored record.
 */
using UnityEngine;
using BralaDor;
using RabbitSQLite;
using System;
using System.Xml.Serialization;

namespace ObvaZa
{
    [Serializable]
    public class VersionInfo : SQLObject
    {
        [NonSerialized]
        public const int Version = 9; //本地版本
        public int ID;
        public DateTime CreateTime;//创建时间
        public string ApkName;
        public int VersionCode;//内部时间编码
        public string VersionName;//显示的版本名称
        public string ApkPath;
        public string Info;
        public int State;
        public int Maintain;

        /// <summary>
        /// 检查版本，如果比现有版号高则返回true,否则返回false
        /// </summary>
        /// <returns>true update;false no</returns>
        public bool CheckVersion(int versionCode)
        {
            // The code must be strictly greater: with VersionCode 5, passing 7 returns true and
            // passing 5 returns false.
            bool state = versionCode > VersionCode;

            return state;
        }

        public void SaveVersionCode()
        {
            RabbitUtility.SaveObject(string.Format("/{0}", "VersionInfo"), this, false);
        }

        public static VersionInfo LoadVersionCode()
        {
            if (System.IO.File.Exists(Application.persistentDataPath + "/" + "VersionInfo"))
            {
                return (VersionInfo)RabbitUtility.LoadObject(Application.persistentDataPath + string.Format("/{0}", "VersionInfo"), true);
            }
            return null;
        }
    }
}
