/*
 * Spells a decimal amount out in Spanish words, can wrap it as a currency line with the cents
 * written as a fraction of 100, and applies a letter-case style. ToText pads the absolute value to
 * fifteen integer digits and two decimals. It then walks the five three-digit groups from the
 * largest down, building hundreds, tens and units words for each and appending the scale word for
 * that group's position. The Right extension supplies the rest of the string when only the first
 * letter is capitalized.
 */
using System;

namespace Miratix.Business.Utils
{
    public static class Number
    {
        /// <summary>
        /// formato "Mi" gives lower case, "Ma" upper case and "O" a capital first letter; any other
        /// value keeps the case as built. An empty divisa gives plain words, "MXN" ends with "/100
        /// M.N.)", and any other code is written after "/100".
        /// </summary>
        public static string ToText(decimal numero, string formato, string divisa = "")
        {
            string moneda = String.Empty;
            string valida;
            string cadena;
            string cadena1;
            string cadena2;
            string cadena3;
            string centenas;
            string retornar;
            string enteros = string.Empty;
            int fraccion1 = 0;
            int lee = 0;
            int a = 0;
            int b = 0;
            int c = 0;

            // The sign is dropped, so -25 and 25 give the same text.
            if (numero < 0)
                numero = numero * -1;
            // The format rounds to two decimals and pads to a fixed layout: offsets 0 to 14 hold
            // integer digits and the last two characters hold the cents, e.g. 1234.5 gives
            // "000000000001234.50".
            valida = numero.ToString("000000000000000.00");
            a = 1;
            lee = 0;
            cadena3 = "";

            // lee moves three places per pass, so pass h reads the group at offsets 3(h-1) to
            // 3h-1, from the 10^12 group (h=1) down to the units group (h=5).
            for (int h = 1; h <= 5; h++)
            {
                fraccion1 = 1;
                // The three digits land in a (hundreds), b (tens) and c (units); all three are
                // overwritten on every pass.
                while (fraccion1 <= 3)
                {
                    int d1 = int.Parse(valida.Substring(lee, 1));
                    switch (fraccion1)
                    {
                        case 1:
                            a = d1;
                            break;

                        case 2:
                            b = d1;
                            break;

                        case 3:
                            c = d1;
                            break;

                        default:
                            {
                                break;
                            }
                    }

                    fraccion1 += 1;
                    lee += 1;
                }

                switch (a)
                {
                    case 1:

                        // "cien" is used only for an exact hundred: 100 gives "cien ", 105 gives
                        // "ciento cinco ".
                        if (b + c == 0)
                            cadena1 = "cien ";
                        else
                            cadena1 = "ciento ";
                        break;

                    case 2:
                        cadena1 = "doscientos ";
                        break;

                    case 3:
                        cadena1 = "trescientos ";
                        break;

                    case 4:
                        cadena1 = "cuatrocientos ";
                        break;

                    case 5:
                        cadena1 = "quinientos ";
                        break;

                    case 6:
                        cadena1 = "seiscientos ";
                        break;

                    case 7:
                        cadena1 = "setecientos ";
                        break;

                    case 8:
                        cadena1 = "ochocientos ";
                        break;

                    case 9:
                        cadena1 = "novecientos ";
                        break;

                    default:
                        cadena1 = "";
                        break;
                }

                centenas = cadena1;
                cadena1 = "";

                switch (b)
                {
                    case 1:
                        switch (c)
                        {
                            case 0:
                                cadena1 = "diez ";
                                break;

                            case 1:
                                cadena1 = "once ";
                                break;

                            case 2:
                                cadena1 = "doce ";
                                break;

                            case 3:
                                cadena1 = "trece ";
                                break;

                            case 4:
                                cadena1 = "catorce ";
                                break;

                            case 5:
                                cadena1 = "quince ";
                                break;

                            // "dieci" is only a prefix; the units switch below handles 6 to 9
                            // whatever b is, so 17 becomes "dieci" + "siete ".
                            case 6:
                                cadena1 = "dieci";
                                break;

                            case 7:
                                cadena1 = "dieci";
                                break;

                            case 8:
                                cadena1 = "dieci";
                                break;

                            case 9:
                                cadena1 = "dieci";
                                break;

                            default:
                                break;
                        }
                        break;

                    case 2:
                        // For 21 to 29 the prefix joins the unit word: 21 gives "veinti" + "un ",
                        // i.e. "veintiun ".
                        if (c == 0)
                            cadena1 = "veinte ";
                        else if (c > 0)
                            cadena1 = "veinti";

                        break;

                    case 3:
                        cadena1 = "treinta ";
                        break;

                    case 4:
                        cadena1 = "cuarenta ";
                        break;

                    case 5:
                        cadena1 = "cincuenta ";
                        break;

                    case 6:
                        cadena1 = "sesenta ";
                        break;

                    case 7:
                        cadena1 = "setenta ";
                        break;

                    case 8:
                        cadena1 = "ochenta ";
                        break;

                    case 9:
                        cadena1 = "noventa ";
                        break;

                    default:
                        cadena1 = "";
                        break;
                }

                // "y " joins tens from thirty upward to a nonzero unit, e.g. 34 gives "treinta y
                // cuatro "; teens and twenties are written as one word instead.
                if (c > 0 && b > 2)
                    cadena1 = cadena1 + "y ";
                cadena2 = cadena1;
                cadena1 = "";

                // With b equal to 1 the units 1 to 5 are already part of the teen word, so they
                // are skipped here; 13 stays "trece " and not "trece tres ".
                if (b != 1)
                {
                    switch (c)
                    {
                        case 1:
                            cadena1 = "un ";
                            break;

                        case 2:
                            cadena1 = "dos ";
                            break;

                        case 3:
                            cadena1 = "tres ";
                            break;

                        case 4:
                            cadena1 = "cuatro ";
                            break;

                        case 5:
                            cadena1 = "cinco ";
                            break;
                    }
                }

                switch (c)
                {
                    case 6:
                        cadena1 = "seis ";
                        break;

                    case 7:
                        cadena1 = "siete ";
                        break;

                    case 8:
                        cadena1 = "ocho ";
                        break;

                    case 9:
                        cadena1 = "nueve ";
                        break;
                }

                cadena = cadena1;
                cadena1 = "";

                // Each scale word is set only when its group has a nonzero digit, so an all-zero
                // group adds nothing to the text.
                switch (h)
                {
                    case 1:
                        if (a + b + c == 1)
                            enteros = "billon ";
                        else if ((a + b + c) > 1)
                            enteros = "billones ";

                        break;

                    case 2:

                        // Offset 6 to 8 is the millions group; when it is empty the thousands
                        // group reads "mil millones" so the millions scale is not lost:
                        // 5,000,000,000 gives "cinco mil millones ".
                        if ((a + b + c) >= 1 && int.Parse(valida.Substring(6, 3)) == 0)
                            enteros = "mil millones ";
                        else if ((a + b + c) >= 1)
                            enteros = "mil ";

                        break;

                    // The singular "millon " is used only when the group is exactly 001; any other
                    // nonzero group takes "millones ".
                    case 3:
                        if (a + b == 0 && c == 1)
                            enteros = "millon ";
                        else if (!(a <= 0 && b <= 0) || (c > 1))
                            enteros = "millones ";

                        break;

                    case 4:
                        if ((a + b + c) >= 1)
                            enteros = "mil ";

                        break;

                    // The units group carries no scale word.
                    case 5:
                        if ((a + b + c) >= 1)
                            enteros = "";
                        break;
                }

                // Parts are joined as hundreds, tens, units, scale, then cleared so the next group
                // starts empty. For 1234.5, group 4 ("001") adds "un mil " and group 5 ("234")
                // adds "doscientos treinta y cuatro ".
                cadena3 = cadena3 + centenas + cadena2 + cadena + enteros;
                enteros = "";
                cadena = "";
                cadena2 = "";
                centenas = "";
            }

            // Without currency zero reads "cero"; with one, the currency word says "Cero Pesos".
            if (cadena3 == string.Empty && divisa == string.Empty)
                cadena3 = "cero ";

            // The currency word depends on the whole value, cents included: below 1 gives "Cero
            // Pesos ", below 2 gives "Peso ". Otherwise, if the last six integer digits are zero
            // (a whole number of millions), it gives "de Pesos ", as in "dos millones de Pesos ",
            // and else "Pesos ". The word is "Pesos" for every divisa value.
            if (divisa != string.Empty)
            {
                if (double.Parse(valida) == 0 || double.Parse(valida) < 1)
                    moneda = "Cero Pesos ";
                else if ((double.Parse(valida) == 1) || (double.Parse(valida) < 2))
                    moneda = "Peso ";
                else if (double.Parse(valida.Substring(4, 12)) == 0 || double.Parse(valida.Substring(9, 6)) == 0)
                    moneda = "de Pesos ";
                else
                    moneda = "Pesos ";
            }

            if (divisa != string.Empty) 
            {
                if (divisa == "MXN")
                {
                    // Substring(16) takes the two cent digits, so 1234.5 with "MXN" gives "(un mil
                    // doscientos treinta y cuatro Pesos 50/100 M.N.)".
                    cadena3 = "(" + cadena3 + moneda + valida.Substring(16) + "/100 M.N.)";
                }
                else 
                {
                    cadena3 = "(" + cadena3 + moneda + valida.Substring(16) + "/100 " + divisa + ")";
                }
            }
               

            // The case style is applied last, so it also changes the currency word and the code
            // written after "/100".
            switch (formato)
            {
                case "Mi":
                    cadena3 = cadena3.ToLower();
                    break;

                case "Ma":
                    cadena3 = cadena3.ToUpper();
                    break;

                case "O":
                    // Only the first letter is capitalized: with a currency the text starts with "(",
                    // so the first letter is the second character.
                    int letra = divisa != string.Empty ? 2 : 1;
                    cadena3 = cadena3.Substring(0, letra).ToUpper() + Number.Right(cadena3, cadena3.Length - letra);
                    break;
            }

            retornar = cadena3;

            return retornar;
        }

        public enum FormatoTexto
        {
            Minusculas,
            Mayusculas,
            Oracion
        }

        /// <summary>
        /// Returns the last length characters of str; a length greater than the string's length
        /// makes Substring throw.
        /// </summary>
        public static string Right(this string str, int length)
        {
            return str.Substring(str.Length - length, length);
        }


    }
}
