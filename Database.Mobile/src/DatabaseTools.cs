/*
 * Reads version numbers from type names and finds the newest migration class. A migration's number
 * is the run of digits that ends its class name. The newest migration is the subclass of a given
 * base whose name sorts last under a comparer that orders embedded numbers by value instead of by
 * text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Database.Mobile
{
    public static class DatabaseTools
    {
        private static readonly Regex _lastNumberRegex = new Regex(@"\d+$");



        /// <summary>
        /// Splits both strings into matching runs of digits or non-digits and compares them pair by
        /// pair. The first pair that differs decides the result.
        /// </summary>
        private sealed class AlphanumComparatorFast : IComparer<string>
        {
            public int Compare(string s1, string s2)
            {
                int len1 = s1.Length;
                int len2 = s2.Length;
                int marker1 = 0;
                int marker2 = 0;


                while (marker1 < len1 && marker2 < len2)
                {
                    char ch1 = s1[marker1];
                    char ch2 = s2[marker2];
                    char[] space1 = new char[len1];
                    int loc1 = 0;
                    char[] space2 = new char[len2];
                    int loc2 = 0;


                    do
                    {
                        space1[loc1++] = ch1;
                        marker1++;

                        if (marker1 >= len1)
                            break;

                        ch1 = s1[marker1];
                    } while (char.IsDigit(ch1) == char.IsDigit(space1[0]));


                    do
                    {
                        space2[loc2++] = ch2;
                        marker2++;

                        if (marker2 >= len2)
                            break;

                        ch2 = s2[marker2];

                    } while (char.IsDigit(ch2) == char.IsDigit(space2[0]));


                    string str1 = new string(space1);
                    string str2 = new string(space2);
                    int result;

                    // Runs compare as numbers only when both are digits, so 10 ranks above 9 where
                    // text order would put 10 first. A digit run against a letter run falls to
                    // string comparison.
                    if (char.IsDigit(space1[0]) && char.IsDigit(space2[0]))
                    {
                        int thisNumericChunk = int.Parse(str1);
                        int thatNumericChunk = int.Parse(str2);
                        result = thisNumericChunk.CompareTo(thatNumericChunk);
                    }
                    else
                    {
                        result = string.Compare(str1, str2);
                    }

                    if (result != 0)
                        return result;
                }

                // Every compared run was equal and one string ran out, so the shorter string sorts
                // first.
                return len1 - len2;
            }
        }



        public static int GetMigrationNumber<TDatabaseConnection, TMigration>() where TMigration : IMigration<TDatabaseConnection> => GetMigrationNumber(typeof(TMigration));

        /// <summary>
        /// A type named Migration12 gives 12. A name with no trailing digits makes int.Parse throw.
        /// </summary>
        public static int GetMigrationNumber(Type migration) => int.Parse(_lastNumberRegex.Match(migration.Name).Value);

        public static Type GetActualMigration<TDatabaseConnection, TBaseMigration>() where TBaseMigration : IMigration<TDatabaseConnection>
        {
            // IsSubclassOf matches indirect descendants as well and leaves out the base type
            // itself. Only the assembly of TBaseMigration is searched.
            var migrations = Assembly.GetAssembly(typeof(TBaseMigration)).GetTypes().Where(myType => myType.IsClass && myType.IsSubclassOf(typeof(TBaseMigration)));
            // Descending order puts the highest number first. With no subclasses, the result is
            // null.
            return migrations.OrderByDescending(t => t.Name, new AlphanumComparatorFast()).FirstOrDefault();
        }
    }
}
