/*
 * Exception carrying only a message, passed unchanged to Exception.
 */
using System;

namespace Yandex.Money.WP.ViewModel
{
    public class InvalidParameterException : Exception
    {
        public InvalidParameterException(string message)
            : base(message)
        {
        }
    }
}
