using BralaDor;

namespace ObvaZa
{
    /// <summary>
    /// One bundle entry; its public fields are the serialized data.
    /// </summary>
    [System.Serializable]
    public class BundleInfo
    {
        /// <summary>
        /// 包名
        /// </summary>
        public string BundleName;
        /// <summary>
        /// 包的Hash值
        /// </summary>
        public string Hash;
        /// <summary>
        /// 包的CRC值
        /// </summary>
        public uint CRC;
    }

}
