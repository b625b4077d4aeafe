// Stand-in for SQLite.Net-PCL (see SQLiteConnection.cs): on the primary key, SQLite assigns the
// value on Insert and it is written back to the object.
using System;

namespace SQLite.Net.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class AutoIncrementAttribute : Attribute
    {
    }
}
