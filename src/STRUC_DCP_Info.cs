    /// <summary>
    /// Pairs a device_count with an array of STRUC_DCP_SubInfo records.
    /// </summary>
    public struct STRUC_DCP_Info
    {
        public int device_count;
        public STRUC_DCP_SubInfo[] sub;
    }
