/*
 * Holds an error code and message, set once in the constructor; the movie players build it from
 * native error callbacks.
 */
namespace BRITENEX.MoviePlayer
{
    public class Error
    {
        private string _code;
        private string _message;

        public string Code { get { return _code; } }
        public string Message { get { return _message; } }

        public Error(string code, string message)
        {
            _code = code;
            _message = message;
        }
    }
}
