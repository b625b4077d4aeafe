// Stand-in for SQLite.Net-PCL (see SQLiteConnection.cs): marks the column Update finds a row by.
using System;

namespace SQLite.Net.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyAttribute : Attribute
    {
    }
}
