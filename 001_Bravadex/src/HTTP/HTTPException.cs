/*
 * Exception type carrying only a message, for web request errors.
 */
using System;

namespace Bravadex.HTTP
{
    public class HTTPException : Exception
    {
        public HTTPException(string message) : base(message)
        {
        }
    }
}
