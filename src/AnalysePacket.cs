/*
 * Filters relayed chunks; only a 38-byte server chunk starting with byte 0x22 is rejected, closing
 * both sockets.
 */
namespace Zone_Fix
{
    internal class AnalysePacket
    {
        public bool CheckServer(string Hex, int Length)
        {
            if (Hex.StartsWith("22") && Length == 38)
            {
                return false;
            }
            return true;
        }

        public bool CheckClient(string Hex, int Length)
        {
            return true;
        }
    }
}
