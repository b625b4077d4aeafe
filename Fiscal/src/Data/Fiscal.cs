/*
 * Holds the data passed to and from fiscal operations: a barcode event argument, header and footer
 * line sets, normalized print strings, registration fields, payments, receipts and a result type
 * that pairs a status code with an optional value. FiscalResult and FiscalResult<T> form a small
 * hierarchy. The static Ok and Fail helpers build results, and ReplaceValue carries a status over
 * to a new value. Receipt.MergeDiscountToPositions is the main computation. It spreads the
 * receipt-level discount across positions through MergeDiscount, then shifts single cents until
 * the position net prices add up to what was paid. Cliche, FiscalFormatedString, FiscalResult,
 * Payment and Receipt expose only getters set in their constructors.
 */
namespace Fiscal.Data
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Carries a scanned barcode to event handlers; Handled is the only member they can change.
    /// </summary>
    public sealed class BarcodeScannedArgs
    {
        public BarcodeScannedArgs(string barcode)
        {
            Barcode = barcode;
        }

        public string Barcode { get; }
        public bool Handled { get; set; }
    }


    /// <summary>
    /// Pairs a header list and a footer list of formatted lines, with a combined cap of 20 lines.
    /// </summary>
    public sealed class Cliche
    {
        public IReadOnlyList<FiscalFormatedString> HeaderLines { get; }

        public IReadOnlyList<FiscalFormatedString> FooterLines { get; }

        public Cliche(IReadOnlyList<FiscalFormatedString> headerLines, IReadOnlyList<FiscalFormatedString> footerLines)
        {
            if (headerLines == null)
            {
                throw new ArgumentNullException(nameof(headerLines));
            }

            if (footerLines == null)
            {
                throw new ArgumentNullException(nameof(footerLines));
            }

            // The limit counts both lists together, so 15 header lines leave room for at most 5
            // footer lines; both lists are stored by reference as given.
            if (headerLines.Count + footerLines.Count > 20)
            {
                throw new ArgumentException("Max 20 cliche lines allowed.");
            }

            HeaderLines = headerLines;
            FooterLines = footerLines;
        }

        /// <summary>
        /// Builds a fresh instance on each call with two header and two footer lines, all with both
        /// flags set to true.
        /// </summary>
        public static Cliche GetDefaultCliche()
        {
            return new Cliche(
                new FiscalFormatedString[]
                    {
                        new FiscalFormatedString("ТОРГ. ОБЪЕКТ №1", true, true),
                        new FiscalFormatedString("ДОБРО ПОЖАЛОВАТЬ", true, true)
                    },
                new FiscalFormatedString[]
                    {
                        new FiscalFormatedString("СПАСИБО", true, true),
                        new FiscalFormatedString("ЗА ПОКУПКУ!", true, true),
                    });
        }
    }

    /// <summary>
    /// Stores one line of text with its two layout flags after normalizing the text.
    /// </summary>
    public sealed class FiscalFormatedString
    {
        public FiscalFormatedString(string @string, bool extendChars, bool alignCenter)
        {
            if (@string == null)
            {
                @string = string.Empty;
            }

            // Any run of whitespace, including tabs and newlines, becomes one space, so a
            // multi-line value turns into a single line; leading whitespace is reduced but kept,
            // e.g. "  A\t\tB \n" ends as " A B" after the trim below.
            @string = Regex.Replace(@string, @"\s+", " ");

            @string = @string.TrimEnd();

            String = @string;
            ExtendChars = extendChars;
            AlignCenter = alignCenter;
        }

        public string String { get; }
        public bool ExtendChars { get; }

        public bool AlignCenter { get; }
    }

    /// <summary>
    /// Mutable set of registration fields; nothing here checks or fills them.
    /// </summary>
    public sealed class FiscalRegistrationData
    {
        public CorrectionReason CorrectionReason { get; set; }

        public string Cashier { get; set; }

        public string Inn { get; set; }

        public string RegistrationNumber { get; set; }

        public TaxCode TaxSystem { get; set; }

        public OperatingMode OperatingMode { get; set; }

        public bool Gambling { get; set; }

        public bool Lottery { get; set; }

        public AgentTag Agent { get; set; }
    }

    /// <summary>
    /// Result that also carries a value; when built through Fail&lt;T&gt;, Value holds default(T).
    /// </summary>
    public sealed class FiscalResult<T> : FiscalResult
    {
        public T Value { get; }

        public FiscalResult(
            ResultCode code,
            int rawCode,
            string description,
            string badParamDescription,
            T value)
            : base(code, rawCode, description, badParamDescription)
        {
            Value = value;
        }

        /// <summary>
        /// Maps the value to another type while keeping the code, raw code and both descriptions;
        /// the converter also runs for failed results and then receives the default value.
        /// </summary>
        public FiscalResult<TT> ReplaceValue<TT>(Func<T, TT> converter)
        {
            if (converter == null)
            {
                throw new ArgumentNullException(nameof(converter));
            }

            return new FiscalResult<TT>(Code, RawCode, Description, BadParamDescription, converter(Value));
        }
    }

    /// <summary>
    /// Status of an operation: a mapped ResultCode plus the raw numeric code and two optional
    /// texts.
    /// </summary>
    public class FiscalResult
    {
        public int RawCode { get; }
        public ResultCode Code { get; }
        public string Description { get; }
        public string BadParamDescription { get; }

        public FiscalResult(
            ResultCode code,
            int rawCode,
            string description,
            string badParamDescription)
        {
            Code = code;
            Description = description;
            BadParamDescription = badParamDescription;
            RawCode = rawCode;
        }

        /// <summary>
        /// Lets callers write var (code, description) = result; RawCode and BadParamDescription are
        /// left out.
        /// </summary>
        public void Deconstruct(out ResultCode code, out string description)
        {
            code = Code;
            description = Description;
        }

        /// <summary>
        /// Attaches a value to an existing status, e.g. to turn a plain failure into a
        /// FiscalResult&lt;T&gt; with the same code and texts.
        /// </summary>
        public FiscalResult<T> ReplaceValue<T>(T newValue)
        {
            return new FiscalResult<T>(Code, RawCode, Description, BadParamDescription, newValue);
        }

        /// <summary>
        /// Every success built by these helpers uses raw code 0 and null descriptions.
        /// </summary>
        public static FiscalResult Ok()
        {
            return new FiscalResult(ResultCode.Ok, 0, null, null);
        }
        
        /// <summary>
        /// badParamDescription is optional and stays null when it is not given.
        /// </summary>
        public static FiscalResult Fail(
            ResultCode resultCode,
            int rawResultCode,
            string resultDescription,
            string badParamDescription = null)
        {
           return new FiscalResult(resultCode, rawResultCode, resultDescription, badParamDescription);
        }
        
        public static FiscalResult<T> Ok<T>(T value)
        {
            return new FiscalResult<T>(ResultCode.Ok, 0, null, null, value);
        }

        public static FiscalResult<T> Fail<T>(
            ResultCode resultCode,
            int rawResultCode,
            string resultDescription,
            string badParamDescription = null)
        {
            return new FiscalResult<T>(resultCode, rawResultCode, resultDescription, badParamDescription, default(T));
        }
    }

    /// <summary>
    /// One payment: its type, the amount tendered and OddPart, which Receipt subtracts from the
    /// amount when it totals what was paid.
    /// </summary>
    public sealed class Payment
    {
        public Payment(
            PaymentType paymentType,
            decimal paymentSumm,
            decimal oddPart)
        {
            PaymentType = paymentType;
            PaymentSumm = paymentSumm;
            OddPart = oddPart;
        }

        public PaymentType PaymentType { get; }
        public decimal PaymentSumm { get; }
        public decimal OddPart { get; }
    }

    /// <summary>
    /// A sale made of positions, one receipt-wide discount, payments and text fields; the
    /// constructor checks nothing, so null lists fail only later, e.g. in MergeDiscountToPositions.
    /// </summary>
    public sealed class Receipt
    {
        public Receipt(
            IReadOnlyList<ReceiptPosition> checkPositions,
            decimal discount,
            IReadOnlyList<Payment> payments,
            string cashier,
            string client,
            string tradePoint,
            string saleNumber,
            string customerEmailOrPhone,
            string cashierInn,
            string tradePointAddress,
            Guid id)
        {
            CheckPositions = checkPositions;
            Discount = discount;
            Payments = payments;

            Cashier = cashier;
            CashierInn = cashierInn;
            Client = client;
            TradePoint = tradePoint;
            TradePointAddress = tradePointAddress;
            Id = id;
            SaleNumber = saleNumber;
            CustomerEmailOrPhone = customerEmailOrPhone;
        }

        public Guid Id { get; }
        public IReadOnlyList<ReceiptPosition> CheckPositions { get; }
        public IReadOnlyList<Payment> Payments { get; }
        public decimal Discount { get; }

        public string Cashier { get; }

        public string CashierInn { get; }

        public string Client { get; }

        public string TradePoint { get; }

        public string TradePointAddress { get; }
        public string SaleNumber { get; }
        public string CustomerEmailOrPhone { get; }

        /// <summary>
        /// Returns a copy whose Discount is zero and whose positions carry that discount instead,
        /// with position net prices summing exactly to the payments minus OddPart. Throws
        /// InvalidOperationException when no position can absorb another cent, or when the totals
        /// still differ after the adjustment.
        /// </summary>
        public Receipt MergeDiscountToPositions()
        {
            var newPositions = CheckPositions.Select(MergeDiscount).ToList();

            decimal newPositionsSumm = newPositions.Sum(t => t.NetPrice);

            // Target total: what was paid, less each payment's OddPart.
            decimal paymentSumm = Payments.Sum(t => t.PaymentSumm - t.OddPart);

            // Rounding each share in MergeDiscount can leave a few cents over or under the payment
            // total, and the loop below closes this gap one cent per pass.
            decimal totalPaymentDelta = paymentSumm - newPositionsSumm;

            // Runs |delta| × 100 passes; e.g. a delta of -0.03 gives three passes, each moving
            // 0.01 from net price into discount. Each pass searches from the start again, so the
            // earliest positions that stay valid take all the cents.
            for (int i = 0; i < Math.Abs(totalPaymentDelta) * 100; i++)
            {
                // A position qualifies only if neither its net price nor its discount would drop
                // below zero; when more was paid than the net total, the position needs at least a
                // cent of discount to give back.
                int positionIndex = newPositions.FindIndex(
                    position => position.NetPrice + (Math.Sign(totalPaymentDelta) * 0.01m) >= decimal.Zero
                                && position.Discount - (Math.Sign(totalPaymentDelta) * 0.01m) >= decimal.Zero);

                if (positionIndex < 0)
                {
                    throw new InvalidOperationException();
                }

                newPositions[positionIndex] = new ReceiptPosition(
                    newPositions[positionIndex].Quantity,
                    newPositions[positionIndex].UnitPrice,
                    newPositions[positionIndex].NetPrice + (Math.Sign(totalPaymentDelta)) * 0.01m,
                    newPositions[positionIndex].Name,
                    newPositions[positionIndex].Discount - (Math.Sign(totalPaymentDelta)) * 0.01m,
                    newPositions[positionIndex].TaxNumber,
                    newPositions[positionIndex].Barcodes,
                    newPositions[positionIndex].Article,
                    newPositions[positionIndex].MarkingCode,
                    newPositions[positionIndex].IsExcisable,
                    newPositions[positionIndex].PrintBarcode,
                    newPositions[positionIndex].ProductMeasureValue);
            }

            // Verifies that the adjusted total equals the payment total; a delta that holds a
            // fraction of a cent leaves the sums unequal, so this throws.
            if (newPositions.Sum(t => t.NetPrice) != paymentSumm)
            {
                throw new InvalidOperationException();
            }

            return new Receipt(
                newPositions,
                decimal.Zero,
                Payments,
                Cashier,
                Client,
                TradePoint,
                SaleNumber,
                CustomerEmailOrPhone,
                CashierInn,
                TradePointAddress,
                Id);
        }

        /// <summary>
        /// Gives one position its share of the receipt discount in proportion to its net price,
        /// rounded to cents with midpoints away from zero. Example: nets of 10, 10 and 10 with a
        /// Discount of 10 give each position 3.333…, which rounds to 3.33, so the nets become 6.67
        /// and sum to 20.01; with 20 paid, the caller moves one cent back on the first position
        /// (6.66 net, 3.34 discount).
        /// </summary>
        private ReceiptPosition MergeDiscount(ReceiptPosition receiptPosition)
        {
            // No discount to spread, so this returns an unchanged copy of the position.
            if (Discount == decimal.Zero)
            {
                return new ReceiptPosition(
                    receiptPosition.Quantity,
                    receiptPosition.UnitPrice,
                    receiptPosition.NetPrice,
                    receiptPosition.Name,
                    receiptPosition.Discount,
                    receiptPosition.TaxNumber,
                    receiptPosition.Barcodes,
                    receiptPosition.Article,
                    receiptPosition.MarkingCode,
                    receiptPosition.IsExcisable,
                    receiptPosition.PrintBarcode,
                    receiptPosition.ProductMeasureValue);
            }

            // Recomputed from the original positions on every call, so each share is based on the
            // pre-discount total.
            var productsTotal = CheckPositions.Sum(t => t.NetPrice);

            // Guards the division below; the position comes back as the same instance.
            if (productsTotal == decimal.Zero)
            {
                return receiptPosition;
            }

            var discountDecimal = Discount / productsTotal;
            decimal newDiscount = Math.Round(receiptPosition.NetPrice * discountDecimal, 2, MidpointRounding.AwayFromZero);
            return new ReceiptPosition(
                receiptPosition.Quantity,
                receiptPosition.UnitPrice,
                receiptPosition.NetPrice - newDiscount,
                receiptPosition.Name,
                receiptPosition.Discount + newDiscount,
                receiptPosition.TaxNumber,
                receiptPosition.Barcodes,
                receiptPosition.Article,
                receiptPosition.MarkingCode,
                receiptPosition.IsExcisable,
                receiptPosition.PrintBarcode,
                receiptPosition.ProductMeasureValue);
        }
    }

    /// <summary>
    /// Plain pair of a key and a description.
    /// </summary>
    public sealed class Atol10SettingsElement
    {
        public string Description { get; set; }

        public string Key { get; set; }
    }
}
