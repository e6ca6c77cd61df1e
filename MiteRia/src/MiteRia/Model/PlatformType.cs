/*
 * Names three platform kinds with explicit values 0 to 2, so reordering the members does not
 * change their numbers.
 */
namespace MiteRia.Model
{
    public enum PlatformType
    {
        Phone = 0,
        Tablet = 1,
        PC = 2,
    }
}
