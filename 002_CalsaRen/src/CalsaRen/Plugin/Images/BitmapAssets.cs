/*
 * Declares an empty internal class that has no members and no behavior.
 */
namespace CalsaRen.Plugin.Images
{
    class BitmapAssets
    {
    }
}
