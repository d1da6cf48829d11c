/*
 * Declares the contract for a data source: read or write a DataTable described by parameter and
 * field arrays, or run a sentence.
 */
using System.Data;

namespace Miratix.Business.Translator
{
    public interface IDriver
    {
        DataTable Read(ParameterInfo[] parameters, FieldInfo[] fields);
        void Write(ParameterInfo[] parameters, FieldInfo[] fields, DataTable data);
        void Execute(string sentence, ParameterInfo[] parameters, FieldInfo[] fields);
        DataTable ExecuteRead(string sentence, ParameterInfo[] parameters, FieldInfo[] fields);
    }
}
