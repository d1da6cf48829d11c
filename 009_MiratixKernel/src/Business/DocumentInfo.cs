/*
 * Base class for a document with detail lines that carries its identity, dates, workflow status
 * and audit fields and serializes itself with Newtonsoft.Json. Static helpers split a fixed-width
 * identity string into type, branch, date and sequence number, and the instance helpers apply them
 * to Identity.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;



namespace Miratix.Kernel.Business
{
	/// <summary>
	/// OptOut serializes every public property, so FechaAfectacion and IdSucursal are written
	/// without JsonProperty; the attribute on members with internal setters lets the deserializer
	/// assign them.
	/// </summary>
	[JsonObject(MemberSerialization.OptOut)]
	public abstract class DocumentInfo<TDetail>
        where TDetail : DocumentDetail
	{
		[JsonProperty()]
		public string Identity { get; internal set; }

		[JsonProperty()]
		public DateTime FechaSys { get; internal set; }

		[JsonProperty()]
        public DateTimeOffset FechaCreacion { get; internal set; }

        public DateTimeOffset FechaAfectacion { get; set; }

		public Int32 IdSucursal { get; set; }

		[JsonProperty()]
		[Details("Detalle")]
		public List<TDetail> Details { get; set; }

		[JsonProperty()]
		public Int32 Status { get; internal set; }

		[JsonProperty()]
		public string StatusDescription { get; internal set; }

		[JsonProperty()]
		public WorkflowStep CurrentStep { get; internal set; }

		[JsonProperty()]
        public DateTimeOffset StartStep { get; internal set; }

		[JsonProperty()]
        public DateTimeOffset EndStep { get; internal set; }

		[JsonProperty()]
		public DateTime LastUpdate { get; internal set; }

		[JsonProperty()]
		public string PCUpdate { get; internal set; }

		[JsonProperty()]
		public Int32 UserUpdate { get; internal set; }

        public DocumentInfo()
        {
            this.Identity = String.Empty;
            // FechaSys keeps only the UTC calendar date at midnight, while FechaCreacion and
            // FechaAfectacion keep the local time with its offset.
            this.FechaSys = DateTime.UtcNow.Date;
			this.FechaCreacion = DateTimeOffset.Now;
            this.FechaAfectacion = DateTimeOffset.Now;
            this.Details = new List<TDetail>();
            this.Status = DocumentStatus.BORRADOR;
            this.CurrentStep = new WorkflowStep();
        }

		public string GetJSON()
		{
			return JsonConvert.SerializeObject(this);
		}



		/// <summary>
		/// Identity is fixed-width: 3 digits of type, 3 of branch, 4 of year, 3 of day of year and
		/// 5 of sequence, so it needs at least 18 characters; the empty Identity set by the
		/// constructor makes Substring throw.
		/// </summary>
		public static int GetDocumentID(string documentID)
		{
			return Int32.Parse(documentID.Substring(13,5));
		}

		public static DateTime GetDocumentDate(string documentID)
		{
			int year = Int32.Parse(documentID.Substring(6,4));
			DateTime date1 = new DateTime(year, 1, 1);
			// A day field of 032 adds 31 days to January 1, giving February 1 of that year.
			int days = Int32.Parse(documentID.Substring(10,3));
			return date1.AddDays(days-1);
		}

		public static int GetDocumentBranch(string documentID)
		{
			return Int32.Parse(documentID.Substring(3,3));
		}

		public static int GetDocumentType(string documentID)
		{
			return Int32.Parse(documentID.Substring(0,3));
		}

		public int GetDocumentID()
		{
			return DocumentInfo<TDetail>.GetDocumentID(this.Identity);
		}

		public DateTime GetDocumentDate()
		{
			return DocumentInfo<TDetail>.GetDocumentDate(this.Identity);
		}

		public int GetDocumentBranch()
		{
			return DocumentInfo<TDetail>.GetDocumentBranch(this.Identity);
		}

		public int GetDocumentType()
		{
			return DocumentInfo<TDetail>.GetDocumentType(this.Identity);
		}

	}
}
