/*
 * Declares an empty public class with no members in this namespace.
 */
namespace RENBERA.SQLiteDatabase
{
    public class Class1
    {
    }
}
