using System;
using System.Runtime.Serialization;

namespace Miratix.Data
{

	/// <summary>
	/// Excepción contenedora para las excepciones generadas por ADO.
	/// </summary>
	[Serializable]
	public class UniqueKeyException :DataException
	{
		///<sumary>
		///<para>Esta clase represents las excepciones generadas por ADO</para>
		///</sumary>
		public UniqueKeyException()
		{ }

		///<param name="message">Defines the message of the exception</param>
		public UniqueKeyException(string message): base(message)
		{ }

		/**<param name="ex">the inner exception that caused this one</param>
		**/
		public UniqueKeyException(string message, Exception ex): base(message,ex)
		{ }
		/**<param name="info">contains information about tpe exception</param>
		*<param name="context">describes the source and destination of the serialized stream</param>
		**/
		public UniqueKeyException(SerializationInfo info, StreamingContext context): base(info,context)
		{ }
	}
}
