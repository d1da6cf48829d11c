/*
 * Holds one work cycle as start date, end date, day count and two numbers, with no logic.
 */
using System;
using Miratix.Kernel.Security;
using Miratix.Kernel.Business;

namespace Miratix.Business.RH
{
    public class CicloLaboralInfo
    {
        public DateTime FechaInicio { get; set; }

        public DateTime FechaTermino { get; set; }

        public int Dias { get; set; }

        public int Numero { get; set; }

        public int NumCiclo { get; set; }

    }
}
