/*
 * Catalog service for the ConceptosFichas table in the RH schema, built on CatalogService.
 * GetDetail reads MascaraCuenta, Negativo, IsEmpleado, Nombre and Afectador from the row that the
 * base class loads into ItemInfo. Update adds the same five values to SPUpdate before the base
 * update runs.
 */
using System.Data.SqlClient;
using Miratix.Kernel.Business;
using System;
using Miratix.Data;
using System.Data;

namespace Miratix.Business.RH
{
    public class ConceptosFichasService : CatalogService<ConceptosFichasInfo>
    {

        public ConceptosFichasService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("RH", "ConceptosFichas", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        public ConceptosFichasService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null)
        {

        }

        public ConceptosFichasService(Guid sessionID) : this(sessionID, null)
        {

        }

        internal ConceptosFichasService() : this(Guid.Empty)
        {
        }

        public override void GetDetail(int idConceptosFichas, ConceptosFichasInfo conceptosFichas, bool checkStatus)
        {
            // ItemInfo is filled by this base call, so the field reads below depend on it coming
            // first.
            base.GetDetail(idConceptosFichas, conceptosFichas, checkStatus);
            conceptosFichas.MascaraCuenta = ItemInfo["MascaraCuenta"].ToString();
            conceptosFichas.Negativo = (bool)ItemInfo["Negativo"];
            conceptosFichas.IsEmpleado = (bool)ItemInfo["IsEmpleado"];
            conceptosFichas.Nombre = ItemInfo["Nombre"].ToString();
            conceptosFichas.Afectador = ItemInfo["Afectador"].ToString();
        }

        public override ConceptosFichasInfo Update(ConceptosFichasInfo conceptosFichas)
        {
            SPUpdate.Parameters.Add("@MascaraCuenta", DbType.String).Value = conceptosFichas.MascaraCuenta;
            SPUpdate.Parameters.Add("@Negativo", DbType.Boolean).Value = conceptosFichas.Negativo;
            SPUpdate.Parameters.Add("@IsEmpleado", DbType.Boolean).Value = conceptosFichas.IsEmpleado;
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = conceptosFichas.Nombre;
            SPUpdate.Parameters.Add("@Afectador", DbType.String).Value = conceptosFichas.Afectador;
            // Parameters must already be on SPUpdate when base.Update runs, which is why they are
            // added above this line.
            return base.Update(conceptosFichas);
        }

        protected override bool ValidateInfo(ConceptosFichasInfo conceptosFichas)
        {
            // Returns true for every record and does not call base validation.
            return true;
        }

        public override ConceptosFichasInfo Create()
        {
            return new ConceptosFichasInfo();
        }
    }
}
