/*
 * Checks user input strings against a TypeCode or a maximum length and collects German error
 * messages on the instance instead of throwing. Each failed check appends its message. Both check
 * methods return true only while the collected text is empty, so after one failure every later
 * call on the same instance returns false until GetErrors(true) clears it. ValidateEmailBody is a
 * separate static helper that percent-encodes a fixed set of characters.
 */
using System;

namespace MKValidate
{
    public class clValidate
    {
        /// <summary>
        /// Null until the first error; GetErrors(true) sets it to empty.
        /// </summary>
        private string error;

        /// <summary>
        /// The setter appends, putting '&lt;br /&gt;' before every message but the first; being
        /// private, it is fed only by the check methods.
        /// </summary>
        private string Error
        {
            set
            {
                if (!string.IsNullOrEmpty(error)) { error += "<br />"; }
                error += value;
            }
            get
            {
                return error;
            }
        }

        /// <summary>
        /// May return null when nothing has failed yet; with clearErrors the text is emptied after
        /// being read, so the next checks start from valid.
        /// </summary>
        public string GetErrors(bool clearErrors)
        {
            if (clearErrors)
            {
                string sRes = error;
                error = "";
                return sRes;
            }
            return error;
        }

        /// <summary>
        /// returns true if the given value is valid for the given type
        /// </summary>
        /// <param name="val"></param>
        /// <param name="fieldname"></param>
        /// <returns></returns>
        public bool IsUserInputValid(string val, string fieldname, TypeCode type)
        {
            // Empty or null input passes every numeric and date case, while String and Char need a
            // non-null val. TypeCodes not listed, such as Boolean, Byte or Single, are not
            // checked, so the result then only reflects earlier errors.
            switch (type)
            {
                case TypeCode.String:
                case TypeCode.Char:
                    // A single quote or angle bracket anywhere fails the check; lower-casing does
                    // not change these characters.
                    if (val.ToLower().IndexOf("'") != -1 || val.ToLower().IndexOf("<") != -1 || val.ToLower().IndexOf(">") != -1)
                    {
                        Error = "Die Eingabe im Feld " + fieldname + " enthält ungültige Zeichen (',&gt,&lt)!";
                    }
                    break;
                case TypeCode.Int16:
                    try
                    {
                        if (!string.IsNullOrEmpty(val))
                        {
                            // The converted value is discarded; only whether Convert throws
                            // matters, overflow included, so '40000' fails here but passes the
                            // Int32 case.
                            Convert.ToInt16(val);
                        }
                    }
                    catch (Exception)
                    {
                        Error = "Die Eingabe im Feld " + fieldname + " ist kein gültige Zahl(16 bit)!";
                    }
                    break;
                case TypeCode.Int32:
                    try
                    {
                        if (!string.IsNullOrEmpty(val))
                        {
                            Convert.ToInt32(val);
                        }
                    }
                    catch (Exception)
                    {
                        Error = "Die Eingabe im Feld " + fieldname + " ist kein gültige Zahl(32 bit)!";
                    }
                    break;
                case TypeCode.Int64:
                    try
                    {
                        if (!string.IsNullOrEmpty(val))
                        {
                            Convert.ToInt64(val);
                        }
                    }
                    catch (Exception)
                    {
                        Error = "Die Eingabe im Feld " + fieldname + " ist kein gültige Zahl(64 bit)!";
                    }
                    break;
                case TypeCode.UInt16:
                    try
                    {
                        if (!string.IsNullOrEmpty(val))
                        {
                            Convert.ToUInt16(val);
                        }
                    }
                    catch (Exception)
                    {
                        Error = "Die Eingabe im Feld " + fieldname + " ist kein gültige vorzeichenlose Zahl(16 bit)!";
                    }
                    break;
                case TypeCode.UInt32:
                    try
                    {
                        if (!string.IsNullOrEmpty(val))
                        {
                            Convert.ToUInt32(val);
                        }
                    }
                    catch (Exception)
                    {
                        Error = "Die Eingabe im Feld " + fieldname + " ist kein gültige vorzeichenlose Zahl(32 bit)!";
                    }
                    break;
                case TypeCode.UInt64:
                    try
                    {
                        if (!string.IsNullOrEmpty(val))
                        {
                            Convert.ToUInt64(val);
                        }
                    }
                    catch (Exception)
                    {
                        Error = "Die Eingabe im Feld " + fieldname + " ist kein gültige vorzeichenlose Zahl(64 bit)!";
                    }
                    break;
                case TypeCode.DateTime:
                    try
                    {
                        // '__:__' is accepted like empty input.
                        if (!string.IsNullOrEmpty(val) && val != "__:__")
                        {
                            // Parsing follows the current thread culture, as in the Decimal and
                            // Double cases, so the same text can pass under one culture and fail
                            // under another.
                            Convert.ToDateTime(val);
                        }
                    }
                    catch (Exception)
                    {
                        Error = "Die Eingabe im Feld " + fieldname + " ist kein gültiges Datum!";
                    }
                    break;
                case TypeCode.Decimal:
                    try
                    {
                        if (!string.IsNullOrEmpty(val))
                        {
                            Convert.ToDecimal(val);
                        }
                    }
                    catch (Exception)
                    {
                        Error = "Die Eingabe im Feld " + fieldname + " ist keine gültige Dezimalzahl!";
                    }
                    break;
                case TypeCode.Double:
                    try
                    {
                        if (!string.IsNullOrEmpty(val))
                        {
                            Convert.ToDouble(val);
                        }
                    }
                    catch (Exception)
                    {
                        Error = "Die Eingabe im Feld " + fieldname + " ist keine gültige Zahl!";
                    }
                    break;
            }
            // Tests the whole collected text, not just this call's outcome.
            return string.IsNullOrEmpty(error);
        }

        /// <summary>
        /// Validate the given value for the max supported length
        /// </summary>
        /// <param name="val">string value to use for the test</param>
        /// <param name="fieldname">fieldname</param>
        /// <param name="len">maximum length</param>
        /// <returns></returns>
        public bool IsLengthValid(string val, string fieldname, int len)
        {
            // val must not be null. Example: len 5 and 'abcdef' (6 characters) appends a message,
            // while exactly 5 characters passes.
            if (val.Length > len)
            {
                Error = "Die Eingabe im Feld " + fieldname + " ist zu lang, gültig sind maximal " + len.ToString() + " Zeichen!";
            }
            return string.IsNullOrEmpty(error);
        }

        public clValidate()
        {
            
        }

        /// <summary>
        /// '%' is replaced first so the '%' of escapes added later is not encoded again; doing it
        /// last would turn a space into '%2520'. Umlauts and ß become single-byte escapes, not
        /// multi-byte UTF-8 sequences. Characters not listed, such as '+' or '=', pass through
        /// unchanged.
        /// </summary>
        public static string ValidateEmailBody(string message)
        {
            message = message.Replace("%", "%25");
            message = message.Replace("\n", "%0A");
            message = message.Replace("\r", "%0D");
            message = message.Replace(" ", "%20");
            message = message.Replace("!", "%21");
            message = message.Replace("#", "%23");
            message = message.Replace("&", "%26");
            message = message.Replace("*", "%2A");
            message = message.Replace("/", "%2F");
            message = message.Replace("<", "%3C");
            message = message.Replace(">", "%3E");
            message = message.Replace("?", "%3F");

            message = message.Replace("ä", "%E4");
            message = message.Replace("Ä", "%C4");
            message = message.Replace("ü", "%FC");
            message = message.Replace("Ü", "%DC");
            message = message.Replace("ö", "%F6");
            message = message.Replace("Ö", "%D6");
            message = message.Replace("ß", "%DF");
            return message;
        }
    }
}
