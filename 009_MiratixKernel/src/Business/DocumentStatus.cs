/*
 * Integer status codes for documents, held as constants numbered 0 to 3.
 */
namespace Miratix.Kernel.Business
{
	public sealed class DocumentStatus
	{
		public const int CANCELADO = 0;
		public const int BORRADOR = 1;
		public const int ACTIVO = 2;
		public const int QUEUED = 3;
	}
}
