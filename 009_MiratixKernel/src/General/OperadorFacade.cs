/*
 * Catalog facade for operators; it adds nothing to CatalogFacade except the OperadorService it is
 * built on.
 */
using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Kernel.General
{
    public class OperadorFacade : CatalogFacade<OperadorInfo, OperadorService>
    {

        public OperadorFacade()
            : base(new OperadorService())
        {
        }
    }
}
