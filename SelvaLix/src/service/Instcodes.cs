// Written for this build: the installation codes of a request (tblInstcode) for the older
// PelteLin classes WASRequest(s); the live code uses the Dapper entity ASInstCode.
using System;
using System.Collections;
using PelteLin.NET;

namespace SelvaLix.service
{
    /// <summary>
    /// One installation code: Code is its type number, Instcode its value.
    /// </summary>
    public class Instcode : PelteLinObject
    {
    }

    public class Instcodes : PelteLinObjects
    {
        public Instcodes()
            : base(new Instcode().GetType())
        {
            FieldDefs.Tablename = "tblInstcode";
            FieldDefs.add("idInstcode", (int)SJDBFieldDef.Types.T_INT, 4, false);
            FieldDefs.add("idxWASRequest", (int)SJDBFieldDef.Types.T_INT, 1, true);
            FieldDefs.add("Code", (int)SJDBFieldDef.Types.T_INT, 1, true);
            FieldDefs.add("Instcode", (int)SJDBFieldDef.Types.T_STRING, 1, true, 255);
        }

        /// <summary>
        /// The value of the code with this type number, "" when the request has none.
        /// </summary>
        public string getCode(int code)
        {
            foreach (Instcode ic in this)
            {
                if (ic.getFieldByName("Code").AsInteger == code)
                {
                    return ic.getFieldByName("Instcode").AsString ?? "";
                }
            }
            return "";
        }

        /// <summary>
        /// The codes in type order joined by ";" (the form insertInstcodes splits).
        /// </summary>
        public string getInstCodeString()
        {
            int max = 0;
            foreach (Instcode ic in this)
            {
                max = Math.Max(max, ic.getFieldByName("Code").AsInteger);
            }
            string[] codes = new string[max];
            for (int i = 1; i <= max; i++)
            {
                codes[i - 1] = getCode(i);
            }
            return string.Join(";", codes);
        }

        /// <summary>
        /// Whether the other request comes from the same computer: with check types given, every
        /// one of them (local types skipped when asked) must carry the same non-empty code in
        /// both; otherwise at least iMinIdenticalInstcodes codes of the same type must be equal
        /// (case ignored). Nothing to compare means no match.
        /// </summary>
        public bool checkSameInstcodes(WASRequest other, ArrayList alCheckInstCodeTypes, int iMinIdenticalInstcodes, bool ignoreLocalInstCodes)
        {
            int same = 0;
            if (alCheckInstCodeTypes != null && alCheckInstCodeTypes.Count > 0)
            {
                int compared = 0;
                foreach (object o in alCheckInstCodeTypes)
                {
                    int type = Convert.ToInt32(o);
                    if (ignoreLocalInstCodes && LPUtils.isInstcodeTypeLocal(type))
                    {
                        continue;
                    }
                    compared++;
                    string mine = getCode(type);
                    if (string.IsNullOrEmpty(mine) || !mine.Equals(other.getInstcode(type), StringComparison.InvariantCultureIgnoreCase))
                    {
                        return false;
                    }
                }
                return compared > 0;
            }
            foreach (Instcode ic in this)
            {
                int type = ic.getFieldByName("Code").AsInteger;
                string mine = ic.getFieldByName("Instcode").AsString;
                if ((ignoreLocalInstCodes && LPUtils.isInstcodeTypeLocal(type)) || string.IsNullOrEmpty(mine))
                {
                    continue;
                }
                if (mine.Equals(other.getInstcode(type), StringComparison.InvariantCultureIgnoreCase))
                {
                    same++;
                }
            }
            return same > 0 && same >= iMinIdenticalInstcodes;
        }
    }
}
