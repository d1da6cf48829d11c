/*
 * Finds, with one scalar query, the collection document whose IdComprobantePago matches the given
 * payment receipt.
 */
using System;
using Miratix.Data;


namespace Miratix.Business.Credito
{
    public partial class ComprobantePagoService
	{
		public string GetIdCobranza (string IdComprobantePago) {

			SentenceSQL ss = new SentenceSQL("select IdCobranzaTit from Credit.CobranzasTit where IdComprobantePago=@IdComprobantePago", Connection, Transaction);
			ss.Parameters.Add("@IdComprobantePago", System.Data.DbType.String).Value = IdComprobantePago;
			return ss.GetScalar().ToString() ;
		}

    }
}
