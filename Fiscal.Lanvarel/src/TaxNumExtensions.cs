using System;

namespace Fiscal.Lanvarel
{
   /// <summary>
   /// Maps the shared tax-rate value onto the register's own TaxNum code; only the seven listed
   /// values convert, anything else throws.
   /// </summary>
   public static class TaxNumExtensions
   {
      //Метод расширения для перечисления Fiscal.Data.TaxNumber
      public static TaxNum ToLanvarel(this Fiscal.Data.TaxNumber @this)
      {
         switch (@this)
         {
            case Fiscal.Data.TaxNumber.TaxVatByDepartment: return TaxNum._NO;
            case Fiscal.Data.TaxNumber.TaxVat0: return TaxNum._0;
            case Fiscal.Data.TaxNumber.TaxVat10: return TaxNum._10;
            case Fiscal.Data.TaxNumber.TaxVat18: return TaxNum._18;
            // Both TaxVatByDepartment and TaxVatNo land on _NO, so the mapping is not reversible.
            case Fiscal.Data.TaxNumber.TaxVatNo: return TaxNum._NO;
            case Fiscal.Data.TaxNumber.TaxVat110: return TaxNum._10_110;
            case Fiscal.Data.TaxNumber.TaxVat118: return TaxNum._18_118;
            // The argument passed is the type name rather than the parameter name, so the
            // exception's ParamName reads "TaxNumber".
            default: throw new ArgumentOutOfRangeException(nameof(Fiscal.Data.TaxNumber));
         }
      }
   }
}
