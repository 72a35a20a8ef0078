namespace Jaltalia
{
    /// <summary>
    /// Result codes of the API's reply envelope { "code": int, "data": ... }.
    /// </summary>
    public static class Codes
    {
        public const int SUCCESS = 1;
    }
}
