/*
 * Marks a component whose geometry can be merged with others; it declares no members.
 */
namespace PeldaTo.CommonTypes
{
    public interface IMergeableGeometry
    {
    }
}
