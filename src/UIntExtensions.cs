/// <summary>
/// Reverses the four bytes of a uint, e.g. 0x11223344 becomes 0x44332211.
/// </summary>
internal static class UIntExtensions
{
    public static uint SwapEndian(this uint x)
    {
        return ((x & 0xFF) << 24) + ((x & 0xFF00) << 8) + ((x & 0xFF0000) >> 8) + ((x & 0xFF000000) >> 24);
    }
}
