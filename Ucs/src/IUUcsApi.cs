namespace Ucs
{
    /// <summary>
    /// The EFTPOS library ucs_ms. A handle is kept as a string, blank meaning none; eftp_do
    /// gives the library's result code ("0" is success) and the reply frame in reply.
    /// </summary>
    public interface IUUcsApi
    {
        void Load(string dir);

        string eftp_create(string configFile);

        string eftp_do(string handle, string request, ref string reply);

        void eftp_destroy(string handle);

        void Free();
    }
}
