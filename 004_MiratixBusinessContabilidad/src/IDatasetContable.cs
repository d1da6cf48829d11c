/*
 * Contract that loads a dataset for idEmpresa and idSucursal from JSON parameters and returns it
 * untyped.
 */
namespace Miratix.Business.Contabilidad
{
    using Newtonsoft.Json.Linq;

    public interface IDatasetContable
    {
        object LoadDataset(int idEmpresa, int idSucursal, JObject paramteres);
    }
}
