namespace CMSMobile.Security
{
    /// <summary>
    /// CRC-32 (IEEE 802.3, reflected polynomial 0xEDB88320) of a file's bytes, the checksum the
    /// web service gives in Photo.CRC and Drawing.CRC; a local file whose checksum differs is
    /// downloaded again.
    /// </summary>
    public class CRC32
    {
        private static readonly uint[] table = CreateTable();

        private static uint[] CreateTable()
        {
            uint[] result = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint value = i;
                for (int bit = 0; bit < 8; bit++)
                {
                    value = (value & 1) != 0 ? (value >> 1) ^ 0xEDB88320 : value >> 1;
                }
                result[i] = value;
            }
            return result;
        }

        /// <summary>
        /// Returns the checksum of the bytes, e.g. 0xCBF43926 for the ASCII text "123456789".
        /// </summary>
        public uint ComputeChecksum(byte[] bytes)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in bytes)
            {
                crc = (crc >> 8) ^ table[(crc ^ b) & 0xFF];
            }
            return ~crc;
        }
    }
}
