/*
 * Declares a class with only an empty public constructor. It holds no state and performs no work.
 */
using Miratix.Data;
using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using System.Net.Http;
using Miratix.Kernel.Search;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using Miratix.Kernel.Security;
using System.Data.SqlClient;
using FensaLin.Custom.Lockers.Models;

namespace FensaLin.Custom.Lockers.Services
{
    public class LockerService
    {
        public LockerService()
        {
        }
    }
}
