/*
 * Centres text in a fixed-width line by left-padding it with half the spare width, e.g. "ab" in
 * width 7 gets 2 spaces.
 */
namespace Fiscal
{
    public static class StringExtensions
    {
        public static string CenterLine(this string @string, int lineLength)
        {
            int requiredSpaces = lineLength - @string.Length;

            if (requiredSpaces <= 0)
            {
                return @string;
            }

            return new string(' ', requiredSpaces / 2) + @string;
        }
    }
}
