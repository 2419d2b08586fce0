/*
 * Declares a serializable exception that adds no members of its own. Each of its four constructors
 * passes the message, inner exception or serialization data unchanged to the Exception base.
 */
using System;
using System.Runtime.Serialization;

namespace SerialDash
{
    [Serializable]
    class ArduinoUnavailableException : Exception
    {
        public ArduinoUnavailableException()
        {
        }

        public ArduinoUnavailableException(string message) : base(message)
        {
        }

        public ArduinoUnavailableException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected ArduinoUnavailableException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
