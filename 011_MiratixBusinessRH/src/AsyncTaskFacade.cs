/*
 * Declares an empty facade in the RH namespace that derives from Facade and adds no members.
 */
using Miratix.Kernel;
using Miratix.Kernel.Queue;
using Miratix.Data;

namespace Miratix.Business.RH
{
    public class AsyncTaskFacade : Facade
    {
    }
}
