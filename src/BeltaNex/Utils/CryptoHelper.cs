namespace BeltaNex.Utils
{
    /// <summary>
    /// 加密类; CryptoFactory only creates it, and nothing calls its members yet.
    /// </summary>
    public class CryptoHelper
    {
    }
}
