// Sustituto de Microsoft.Office.Interop.Excel (ensamblado de interoperabilidad de Office COM, no servido).
// Sólo las interfaces y miembros que llama Miratix.Business.Translator.ExcelDriver. No hay implementación: la
// instancia de Excel la crea COM (Type.GetTypeFromCLSID), que aquí no existe, así que ExcelDriver.Read falla con su
// propio BusinessException ("Error reading data").
namespace Microsoft.Office.Interop.Excel
{
    public interface Application
    {
        bool DisplayAlerts { get; set; }
        bool Visible { get; set; }
        Workbooks Workbooks { get; }
        void Quit();
    }

    public interface Workbooks
    {
        Workbook Open(string filename);
    }

    public interface Workbook
    {
        Sheets Sheets { get; }
        void Close();
    }

    public interface Sheets
    {
        Worksheet this[object index] { get; }
    }

    public interface Worksheet
    {
        Range Range { get; }
    }

    public interface Range
    {
        Range this[object index] { get; }
        Range Cells { get; }
        object Value { get; }
    }
}
