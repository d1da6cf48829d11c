/*
 * Report output formats, numbered in order: PDF 0, Excel 1, Word 2.
 */
namespace Miratix.Web.Report
{
    public enum FormatReport
    {
        PDF,Excel,Word
    }
}
