/*
 * Declares an empty public class with no members.
 */
namespace RENBERA.Signing
{
    public class Class1
    {
    }
}
