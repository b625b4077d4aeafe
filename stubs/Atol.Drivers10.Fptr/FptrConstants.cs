namespace Atol.Drivers10.Fptr
{
    /// <summary>
    /// Stand-in for the wrapper's constants: the one result code the callers compare with.
    /// </summary>
    public static class FptrConstants
    {
        public const int LIBFPTR_OK = 0;
    }
}
