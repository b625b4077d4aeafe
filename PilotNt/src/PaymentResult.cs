/*
 * Mutable data holders for a payment outcome: an Rrn string and a nested check-printing flag with
 * untyped data.
 */
namespace PilotNt
{
	public sealed class CheckPrintingResult
	{
		public bool CheckPrintingSuccess { get; set; }
		public object CheckPrintingData { get; set; }
	}

	public sealed class PaymentResult
	{

		public string Rrn { get; set; }
		public CheckPrintingResult PrintCheckResult { get; set; }

		/// <summary>
		/// Leaves Rrn and PrintCheckResult null until a caller sets them.
		/// </summary>
		public PaymentResult()
		{
		}

	}
}
