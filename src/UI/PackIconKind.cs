/*
 * Names the three icon kinds: account circle, cog and logout.
 */
namespace IxbeTia.UI
{
    public enum PackIconKind
    {
        AccountCircle,
        Cog,
        Logout
    }

}
