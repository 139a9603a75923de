// Replacement for BestHTTP: the response of a finished request (status, body as bytes, text or texture).
using System.Text;
using UnityEngine;

namespace BestHTTP
{
    public class HTTPResponse
    {
        public int StatusCode { get; }
        public string Message { get; }
        public byte[] Data { get; }
        public string DataAsText => _text ?? (_text = Encoding.UTF8.GetString(Data));

        // Decoded on first use; must be read on the main thread.
        public Texture2D DataAsTexture2D
        {
            get
            {
                if (_texture == null)
                {
                    _texture = new Texture2D(0, 0);
                    _texture.LoadImage(Data);
                }
                return _texture;
            }
        }

        string _text;
        Texture2D _texture;

        internal HTTPResponse(int statusCode, string message, byte[] data)
        {
            StatusCode = statusCode;
            Message = message;
            Data = data;
        }
    }
}
