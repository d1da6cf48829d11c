using System;
using System.Runtime.Serialization;

namespace Miratix.Data
{

	/// <summary>
	/// Excepción contenedora para las excepciones generadas por ADO.
	/// </summary>
	[Serializable]
	public class DataException : Exception
	{
		///<sumary>
		///<para>Esta clase represents las excepciones generadas por ADO</para>
		///</sumary>
		public DataException()
		{ }

		///<param name="message">Defines the message of the exception</param>
		public DataException(string message): base(message)
		{ }

		/**<param name="ex">the inner exception that caused this one</param>
		**/
		public DataException(string message, Exception ex): base(message,ex)
		{ }

		/**<param name="info">contains information about tpe exception</param>
		*<param name="context">describes the source and destination of the serialized stream</param>
		**/
		public DataException( SerializationInfo info, StreamingContext context): base(info,context)
		{ }
	}
}
