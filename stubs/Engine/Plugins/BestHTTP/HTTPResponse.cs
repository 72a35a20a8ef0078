// Stands in for BestHTTP's HTTPResponse: the status code and body of a finished request.
using System;
using System.Text;

namespace BestHTTP
{
    public class HTTPResponse : IDisposable
    {
        public int StatusCode { get; }
        public byte[] Data { get; private set; }
        public string DataAsText => Data == null ? null : Encoding.UTF8.GetString(Data);

        public HTTPResponse(int statusCode, byte[] data)
        {
            StatusCode = statusCode;
            Data = data;
        }

        public void Dispose() { Data = null; }
    }
}
