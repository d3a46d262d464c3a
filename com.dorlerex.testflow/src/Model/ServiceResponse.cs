/*
 * Plain data holder for the outcome of a service call, with the status code kept as text.
 */
namespace Ralsanex.TestFlowNGMobile.App.Model
{
    public class ServiceResponse
    {
        public string HttpStatusCode { get; set; }
        public bool IsSuccessStatusCode { get; set; }
        public string Reason { get; set; }
        public string Result { get; set; }
        public string Message { get; set; }
    }
}
