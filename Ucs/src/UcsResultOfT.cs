/*
 * A UcsResult that also carries a typed result, such as PaymentResult.
 */
namespace Ucs
{
    public class UcsResult<T> : UcsResult
    {
        public T Result { get; set; }
    }
}
