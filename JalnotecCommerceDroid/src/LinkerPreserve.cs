/*
 * References Akavache's SQLitePersistentBlobCache from a [Preserve]-marked static class whose
 * static constructor throws if it runs.
 */
using System;
using Akavache.Sqlite3;

namespace Jalnotec.Commerce.Droid
{
    [Preserve]
    public static class LinkerPreserve
    {
        static LinkerPreserve()
        {
            throw new Exception(typeof(SQLitePersistentBlobCache).FullName);
        }
    }

    public class PreserveAttribute : Attribute
    {
    }
}
