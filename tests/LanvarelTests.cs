/*
 * Checks that the first seven TaxNumber values, taken by number, map to the Lanvarel codes in
 * expected, and that TaxVat5 has no mapping.
 */
using System;
using Fiscal.Data;
using Fiscal.Lanvarel;
using Xunit;

namespace Tests
{
    public class LanvarelTests
    {
        [Fact]
        public void TaxNumbersMapToTheRegisterCodes()
        {
            var expected = new[] { TaxNum._NO, TaxNum._0, TaxNum._10, TaxNum._18, TaxNum._NO, TaxNum._10_110, TaxNum._18_118 };
            for (int i = 0; i < expected.Length; i++)
            {
                Assert.Equal(expected[i], ((TaxNumber)i).ToLanvarel());
            }

            Assert.Throws<ArgumentOutOfRangeException>(() => TaxNumber.TaxVat5.ToLanvarel());
        }
    }
}
