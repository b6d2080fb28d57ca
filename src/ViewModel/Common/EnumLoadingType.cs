/*
 * Enumerates eight loading styles with implicit values 0 through 7.
 */
namespace NorreNex.ViewModel.Common
{
    public enum EnumLoadingType
    {
        DoubleArc,
        DoubleRound,
        SingleRound,
        Win10,
        Android,
        Apple,
        Cogs,
        Normal
    }
}
