/*
 * Result records for image requests. Each holds a string error code, with "0" meaning success,
 * plus either one HeadInfo or an array of them, each an ID and a URL.
 */
using System;

using UnityEngine;

using RabbitSQLite;
using BralaDor;

namespace ObvaZa
{
    public class HeadInfo : SQLObject
    {
        public int ID;
        public string Url;
    }

    public class PicsResultData : SQLObject
    {
        /// <summary>
        /// 错误代码 
        /// </summary>
        public string error;
        public HeadInfo[] json;

        public bool Success()
        {
            return error == "0";
        }

        public ServerErrorCode GetErrorCode()
        {
            // Int32.Parse throws FormatException for a non-numeric code and ArgumentNullException
            // for null, so call this only when error holds an integer.
            return (ServerErrorCode)Int32.Parse(error);
        }
    }

    public class FileResultData : SQLObject
    {
        /// <summary>
        /// 错误代码 
        /// </summary>
        public string error;
        public HeadInfo json;

        public bool Success()
        {
            return error == "0";
        }

        public ServerErrorCode GetErrorCode()
        {
            return (ServerErrorCode)Int32.Parse(error);
        }
    }
}
