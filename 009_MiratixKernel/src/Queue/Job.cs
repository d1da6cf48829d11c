/*
 * Holds one queued job's data. Callers set Parameters, Reference, ReferenceDate and ScheduleDate
 * before JobService.EnqueueJob sends them to the queue. The fields with internal setters are
 * filled only inside the assembly, as JobService.GetDetail does when it maps a queue row.
 */
using System;
using System.Collections.Generic;
using Miratix.Kernel.Security;
using Newtonsoft.Json;

namespace Miratix.Kernel.Queue
{
    /// <summary>
    /// Representa los datos de un trabajo a procesar.
    /// </summary>
    public class Job
    {
        public int ID { get; set; }

        /// <summary>
        /// JsonProperty lets Json.NET assign Session during deserialization even though its setter
        /// is internal.
        /// </summary>
        [JsonProperty]
        public SessionInfo Session { get; internal set; }

        public int IdJobSource { get; internal set; }
        [JsonProperty]
        public JobSourceInfo Source { get; internal set; }
        public DateTimeOffset CreateDate { get; internal set; }
        public string Parameters { get; set; }
        public string Reference { get; set; }
        public DateTime ReferenceDate { get; set; }
        public DateTimeOffset ScheduleDate { get; set; }
        public DateTimeOffset StartDate { get; internal set; }
        public DateTimeOffset CompletedDate { get; internal set; }
        public bool Completed { get; internal set; }
        public bool Running { get; internal set; }
        public int ErrorCount { get; internal set; }
        public string ErrorMessage { get; internal set; }
        public int UserCreate { get; internal set; }
        /// <summary>
        /// Inicializa una nueva instancia de la clase <see cref="Job"/>.
        /// </summary>
        public Job()
        {
            this.CreateDate = DateTimeOffset.Now;
            // Source starts as an empty JobSourceInfo, so it is never null before GetDetail
            // replaces and fills it.
            this.Source = new JobSourceInfo();
        }
    }
}
