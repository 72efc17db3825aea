namespace com.dalrerex.ve
{
    /// <summary>
    /// 网络类型
    /// </summary>
    public enum Connectivity
    {
        /// <summary>
        /// Values equal Android ConnectivityManager network types; keep these numbers unchanged.
        /// </summary>
        TYPE_MOBILE = 0, TYPE_WIFI = 1
    }
}
