using System;
using System.Runtime.Serialization;

namespace Miratix.Data
{

	/// <summary>
	/// Manejo de Excepciones para mensajes Personalizadas.
	/// </summary>
	[Serializable]
	public class CustomErrorException : DataException
	{
		///<sumary>
		///<para>Esta clase represents las excepciones generadas por ADO</para>
		///</sumary>
		public CustomErrorException()
		{ }

		///<param name="message">Defines the message of the exception</param>
		public CustomErrorException(string message): base(message)
		{ }

		/**<param name="ex">the inner exception that caused this one</param>
		**/
		public CustomErrorException(string message, Exception ex): base(message,ex)
		{ }

		/**<param name="info">contains information about tpe exception</param>
		*<param name="context">describes the source and destination of the serialized stream</param>
		**/
		public CustomErrorException(SerializationInfo info, StreamingContext context): base(info,context)
		{ }
	}
}
