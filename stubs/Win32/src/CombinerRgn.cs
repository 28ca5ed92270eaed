// Stand-in for the gdi32 CombineRgn mode values (RGN_*).
namespace SolvaTra.Common.Win32
{
    public enum CombinerRgn
    {
        RGN_AND = 1,
        RGN_OR = 2,
        RGN_XOR = 3,
        RGN_DIFF = 4,
        RGN_COPY = 5
    }
}
