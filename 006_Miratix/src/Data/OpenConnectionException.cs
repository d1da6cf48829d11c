using System;
using System.Runtime.Serialization;

namespace Miratix.Data
{

	/// <summary>
	/// Manejo de Excepciones para mensajes Personalizadas.
	/// </summary>
	[Serializable]
	public class OpenConnectionException :DataException
	{
		///<sumary>
		///<para>Esta clase represents las excepciones generadas por ADO</para>
		///</sumary>
		public OpenConnectionException()
		{ }

		///<param name="message">Define el mensaje de la excepción</param>
		public OpenConnectionException(string message): base(message)
		{ }

		/**<param name="ex">La excepción interna que causó esta</param>
		**/
		public OpenConnectionException(string message, Exception ex): base(message,ex)
		{ }

		/**<param name="info">Contains class information</param>
		*<param name="context">Describes the source and destination of the serialized stream</param>
		**/
		public OpenConnectionException(SerializationInfo info, StreamingContext context): base(info,context)
		{ }
	}
}
