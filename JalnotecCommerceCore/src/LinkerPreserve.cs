/*
 * Marked with Preserve; its static constructor references the Akavache SQLite blob cache type,
 * then throws.
 */
using System;
using Akavache.Sqlite3;

namespace Jalnotec.Commerce.Core
{
    [Preserve]
    public static class LinkerPreserve
    {
        static LinkerPreserve()
        {
            throw new Exception(typeof(SQLitePersistentBlobCache).FullName);
        }
    }
}
