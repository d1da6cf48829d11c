using System;
using System.Runtime.Serialization;

namespace Miratix.Data
{
    /// <summary>
    /// Excepción contenedora para las excepciones generadas por ADO.
    /// </summary>
    [Serializable]
    public class ForeignKeyException : DataException
    {
        ///<sumary>
        ///<para>Esta clase represents las excepciones generadas por ADO</para>
        ///</sumary>
        public ForeignKeyException()
        { }

        ///<param name="message">Defines the message of the exception</param>
        public ForeignKeyException(string message) : base(message)
        { }

        /**<param name="ex">the inner exception that caused this one</param>
        **/

        public ForeignKeyException(string message, Exception ex) : base(message, ex)
        { }

        /**<param name="info">contain information about the exceptions</param>
        *<param name="context">describes the source and destination of the serialized stream</param>
        **/
        public ForeignKeyException(SerializationInfo info, StreamingContext context) : base(info, context)
        { }
    }
}
