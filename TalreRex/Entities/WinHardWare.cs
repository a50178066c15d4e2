namespace TalreRex.Entities
{
    /// <summary>
    /// 磁盘分区信息
    /// </summary>
    class WinHardWare
    {
        /// <summary>
        /// 分区名
        /// </summary>
        public string PartitionName { get; set; }
        /// <summary>
        /// 可用空间(GB)
        /// </summary>
        public double FreeSpace { get; set; }
        /// <summary>
        /// 总空间(GB)
        /// </summary>
        public double SumSpace { get; set; }
    }
}
