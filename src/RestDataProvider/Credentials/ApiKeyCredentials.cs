namespace Fenleno.RestDataProvider.Credentials
{
    /// <summary>
    /// A header sent with every request.
    /// </summary>
    public class ApiKeyCredentials
    {
        public ApiKeyCredentials(string headerName, string headerValue)
        {
            HeaderName = headerName;
            HeaderValue = headerValue;
        }

        public string HeaderName { get; }

        public string HeaderValue { get; }
    }
}
