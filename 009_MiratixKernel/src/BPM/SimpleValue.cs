/*
 * Holds one field's value with its previous value, a state flag and display text, and converts
 * between that value and its text form according to a data type's Tag. One constructor fills
 * defaults for each type and another parses stored text. GetXmlValue writes the value back as
 * text. For the recognised tags, text written by GetXmlValue can be read again by the parsing
 * constructor under the same culture.
 */
using System;
using Miratix.Kernel.Business;

namespace Miratix.Kernel.BPM
{
   public class SimpleValue : IFieldValue
   {
      public object Value { get; set; }
      public object OldValue { get; set; }
      public string State { get; set; }
      public string DisplayValue { get; set; }

      public SimpleValue()
      {
         // Every instance starts as "UNCHANGED" with empty display text, and both typed
         // constructors chain here first.
         State = "UNCHANGED";
         DisplayValue = string.Empty;
      }

      /// <summary>
      /// Crear la nueva entidad con un valor por defecto
      /// </summary>
      public SimpleValue(TipoDatoInfo tipoDato)
       : this()
      {
         // A Tag that matches none of the branches leaves Value and OldValue null.
         if (tipoDato.Tag == "STRING")
         {
            Value = string.Empty;
            OldValue = string.Empty;
         }
         else if (tipoDato.Tag== "INT"|| tipoDato.Tag == "BIGINT" || tipoDato.Tag == "DECIMAL")
         {
            // Stores a boxed zero of the type matching the Tag: int, long or decimal.
            Value = tipoDato.Tag == "BIGINT" ? (object)0L : tipoDato.Tag == "DECIMAL" ? (object)0m : (object)0;
            OldValue = Value;
         }
         else if (tipoDato.Tag == "DATE"|| tipoDato.Tag == "TIME" || tipoDato.Tag == "DATETIME")
         {
            // All three date-like tags default to today's date at midnight.
            Value = DateTime.Today;
            OldValue = DateTime.Today;
         }
         else if (tipoDato.Tag == "BOOLEAN")
         {
            Value = false;
            OldValue = false;
         }
      }

      public SimpleValue(TipoDatoInfo tipoDato, string xmlValue)
        : this()
      {
         if (tipoDato.Tag == "STRING")
         {
            Value = xmlValue.ToString();
            OldValue = xmlValue.ToString();
         }
         else if (tipoDato.Tag == "INT")
         {
            int value = 0;
            // Blank or whitespace-only text yields 0 instead of a parse error. Other text must be
            // a valid integer, though int.Parse accepts surrounding spaces.
            if (xmlValue.Trim() != string.Empty)
               value = int.Parse(xmlValue);

            Value = value;
            OldValue = value;
         }
         else if (tipoDato.Tag == "BIGINT")
         {
            long value = 0;
            if (xmlValue.Trim() != string.Empty)
               value = long.Parse(xmlValue);

            Value = value;
            OldValue = value;
         }
         else if (tipoDato.Tag == "DECIMAL")
         {
            decimal value = 0;
            // decimal.Parse uses the current culture, so the decimal separator in the text must
            // match it.
            if (xmlValue.Trim() != string.Empty)
               value = decimal.Parse(xmlValue);

            Value = value;
            OldValue = value;
         }
         else if (tipoDato.Tag == "DATE" || tipoDato.Tag == "TIME" || tipoDato.Tag == "DATETIME")
         {
            // There is no blank fallback here or for booleans, so the text must parse.
            Value = DateTime.Parse(xmlValue);
            OldValue = DateTime.Parse(xmlValue);
         }
         else if (tipoDato.Tag == "BOOLEAN")
         {
            // bool.Parse ignores case, so the "True" and "False" written by GetXmlValue read back.
            Value = bool.Parse(xmlValue);
            OldValue = bool.Parse(xmlValue);
         }
      }

      /// <summary>
      /// Expects Value to hold the type the Tag implies: the DateTime cast fails otherwise, and a
      /// null Value fails in every branch.
      /// </summary>
      public string GetXmlValue(TipoDatoInfo tipoDato)
      {
         if (tipoDato.Tag == "STRING")
         {
            return Value.ToString();
         }
         else if(tipoDato.Tag == "INT" || tipoDato.Tag == "BIGINT" || tipoDato.Tag == "DECIMAL")
         {
            return Value.ToString();
         }
         else if (tipoDato.Tag == "DATE" || tipoDato.Tag == "TIME" || tipoDato.Tag == "DATETIME")
         {
            // Joins the date and the time with "T", so a value at 14:05:09 ends in "T14:05:09".
            // Fractional seconds are dropped.
            string xmlValue = ((DateTime)Value).ToString("yyyy-MM-dd") + "T" + ((DateTime)Value).ToString("HH:mm:ss");
            return xmlValue;
         }
         else if (tipoDato.Tag == "BOOLEAN")
         {
            return Value.ToString();
         }
         else
            return Value.ToString();
      }

   }
}
