/*
 * Maps people between PersonaInfo and the dbo.Personas catalog through the generic CatalogService.
 * It adds a company-filtered list and validates that a name is present. GetDetail reads columns
 * from the row the base loads into ItemInfo; Update binds matching parameters on SPUpdate before
 * the base runs it. The address locality is fetched through PoblacionService on the same
 * connection and transaction. Create(json) layers the nested address on top of the base's parsing.
 */
using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Newtonsoft.Json.Linq;

namespace Miratix.Kernel.General
{
    public class PersonaService : CatalogService<PersonaInfo>
    {
        public DataTable LoadList(int idEmpresa)
        {
            try
            {
                // Queries the dbo.fxPersonasCBO function on the service's current connection and
                // transaction.
                FunctionSQL fn = new FunctionSQL("dbo", "fxPersonasCBO", this.Connection, this.Transaction);
                fn.Parameters.Add("@IdEmpresa", DbType.Int32).Value = idEmpresa;

                DataTable dataItems = fn.GetTable();
                return dataItems;
            }
            catch (Exception ex)
            {
                // Any failure, including a missing connection, surfaces as a BusinessException
                // with the original error kept as its inner exception.
                throw new BusinessException("Error al cargar la lista de personas.", ex);
            }
        }

        #region Constructors
        /// <summary>
        /// All constructors chain into the full one; the parameterless one uses Guid.Empty and
        /// leaves connection and transaction null.
        /// </summary>
        internal PersonaService() : this(Guid.Empty) { }
        public PersonaService(Guid sessionID) : this(sessionID, null) { }
        public PersonaService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }
        public PersonaService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("dbo", "Personas", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }
        #endregion

        protected override bool ValidateInfo(PersonaInfo info)
        {
            // Whitespace-only names are rejected too: "  " trims to "" and throws before the base
            // checks run.
            if (info.Nombre.Trim() == string.Empty)
                throw new BusinessException("Debe especificar el nombre de la persona.");

            return base.ValidateInfo(info);
        }

        public override void GetDetail(int idPersona, PersonaInfo persona, bool checkStatus)
        {
            // The base call loads the row into ItemInfo; every column read below depends on it
            // having run first.
            base.GetDetail(idPersona, persona, checkStatus);

            persona.Nombre = this.ItemInfo["Nombre"].ToString();
            persona.ApellidoPaterno = this.ItemInfo["ApellidoPat"].ToString();
            persona.ApellidoMaterno = this.ItemInfo["ApellidoMat"].ToString();
            persona.TelefonoCasa = this.ItemInfo["TelCasa"].ToString();
            persona.TelefonoOficina = this.ItemInfo["TelOficina"].ToString();
            persona.Celular = this.ItemInfo["Celular"].ToString();
            persona.Correo = this.ItemInfo["Correo"].ToString();

            persona.Domicilio.Calle = this.ItemInfo["Calle"].ToString();
            persona.Domicilio.NumeroExterior = this.ItemInfo["NumExt"].ToString();
            persona.Domicilio.NumeroInterior = this.ItemInfo["NumInt"].ToString();
            persona.Domicilio.Colonia = this.ItemInfo["Colonia"].ToString();
            persona.Domicilio.Cruce1 = this.ItemInfo["Cruce1"].ToString();
            persona.Domicilio.Cruce2 = this.ItemInfo["Cruce2"].ToString();
            persona.Domicilio.CodigoPostal = this.ItemInfo["CP"].ToString();

            // A direct cast, so the column must hold an int.
            persona.Domicilio.IdPoblacion = (int)this.ItemInfo["IdPoblacion"];
            // The lookup runs only for ids above 0; for 0 or a negative id, Poblacion keeps the
            // empty object from the PersonaInfo constructor.
            if (persona.Domicilio.IdPoblacion > 0)
            {
                // Shares this service's connection and transaction, so the locality lookup runs
                // inside the same unit of work.
                PoblacionService serviceSvc = new PoblacionService(base.SessionID, this.Connection, this.Transaction);
                persona.Domicilio.Poblacion = serviceSvc.GetDetailFromCache(persona.Domicilio.IdPoblacion);
            }
        }

        public override PersonaInfo Update(PersonaInfo persona)
        {
            // Parameter names match the column names read in GetDetail, and all of them must be on
            // SPUpdate before base.Update executes it.
            this.SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = persona.Nombre;
            this.SPUpdate.Parameters.Add("@ApellidoPat", DbType.String).Value = persona.ApellidoPaterno;
            this.SPUpdate.Parameters.Add("@ApellidoMat", DbType.String).Value = persona.ApellidoMaterno;
            this.SPUpdate.Parameters.Add("@TelCasa", DbType.String).Value = persona.TelefonoCasa;
            this.SPUpdate.Parameters.Add("@TelOficina", DbType.String).Value = persona.TelefonoOficina;
            this.SPUpdate.Parameters.Add("@Celular", DbType.String).Value = persona.Celular;
            this.SPUpdate.Parameters.Add("@Correo", DbType.String).Value = persona.Correo;
            this.SPUpdate.Parameters.Add("@Calle", DbType.String).Value = persona.Domicilio.Calle;
            this.SPUpdate.Parameters.Add("@NumExt", DbType.String).Value = persona.Domicilio.NumeroExterior;
            this.SPUpdate.Parameters.Add("@NumInt", DbType.String).Value = persona.Domicilio.NumeroInterior;
            this.SPUpdate.Parameters.Add("@Cruce1", DbType.String).Value = persona.Domicilio.Cruce1;
            this.SPUpdate.Parameters.Add("@Cruce2", DbType.String).Value = persona.Domicilio.Cruce2;
            this.SPUpdate.Parameters.Add("@Colonia", DbType.String).Value = persona.Domicilio.Colonia;
            this.SPUpdate.Parameters.Add("@CP", DbType.String).Value = persona.Domicilio.CodigoPostal;
            this.SPUpdate.Parameters.Add("@IdPoblacion", DbType.String).Value = persona.Domicilio.IdPoblacion;

            return base.Update(persona);
        }

        public override PersonaInfo Create()
        {
            // Returns a fresh object with the defaults set by the PersonaInfo constructor.
            return new PersonaInfo();
        }

        public override PersonaInfo Create(string json)
        {
            // The base builds the person from the JSON; Domicilio is then replaced from the
            // "Domicilio" node.
            PersonaInfo persona = base.Create(json);

            JObject infoJSON = JObject.Parse(json);
            // If the JSON has no "Domicilio" key, the indexer yields null and the ToString call
            // throws. The new address also replaces the constructor's Poblacion with whatever the
            // node holds.
            persona.Domicilio = Newtonsoft.Json.JsonConvert.DeserializeObject<DomicilioInfo>(infoJSON["Domicilio"].ToString());

            return persona;
        }
    }
}
