/*
 * Shape of the JSON that ResultadoCarga deserializes: validity and duplicate flags plus a list of
 * validation items. The list starts empty, and its internal setter keeps code outside the assembly
 * from replacing it.
 */
using System.Collections.Generic;

namespace Lorlerel.Custom
{
    public class ValidationResultInfo
    {
        public string CodeValidation { get; set; }
        public string DescriptionValidation { get; set; }
        public string ValidationResult { get; set; }

        public ValidationResultInfo()
        {

        }
    }
    public class ResultadoInfo
    {
        public bool IsValid { get; set; }
        public bool IsDuplicated { get; set; }
        public List<ValidationResultInfo> ValidationItemResult { get; internal set; }

        public ResultadoInfo()
        {
            ValidationItemResult = new List<ValidationResultInfo>();
        }
    }
}
