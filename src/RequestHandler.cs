/*
 * Sends GET requests to a base API address, taken from the LAUNCHER_API_URL environment variable
 * when it is set. Any exception is turned into a BadGateway response with a message body, so
 * callers check StatusCode instead of catching exceptions.
 */
using RestSharp;

namespace ZenviRex.Handlers
{
    public class RequestHandler
    {
        private static RequestHandler? _instance;
        public static RequestHandler GetInstance() => _instance ??= new();

        private readonly string URL = Environment.GetEnvironmentVariable("LAUNCHER_API_URL") ?? "https://api.launcher.example";

        private RequestHandler()
        {
        }

        public async Task<RestResponse> SendGet(string endpoint)
        {
            try
            {
                var request = new RestRequest();
                // Each call builds a new client whose base address is the configured URL joined to
                // the endpoint path.
                var client = new RestClient(URL + endpoint);
                return await client.GetAsync(request);
            } 
            catch (Exception)
            {
                var errorResponse = new RestResponse();
                errorResponse.StatusCode = System.Net.HttpStatusCode.BadGateway;
                errorResponse.Content = "Sunucuya bağlanılamadı";
                return errorResponse;
            }
        }
    }
}
