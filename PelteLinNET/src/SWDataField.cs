/*
 * Holds one column value of a record together with an original copy, and uses the definition at
 * collection.MyDefs[Index] to pick which typed backing field is live in most members.
 * readFromRecord fills the current and original values from an IDataReader row, and can merge the
 * new value with what the field already holds. The put methods and As properties convert between
 * the caller's type and the live field. Changed compares current against original, and
 * getQueryString turns the current value into a SQL literal through an SJDBProperty. setOrgData
 * and resetDataToOrg copy values between the two sets, and the constructor runs init, so the index
 * must point at a definition with a handled datatype.
 */
#region

using System;
using System.Data;
using System.Globalization;
using log4net;

#endregion

namespace PelteLin.NET
{
    /// <summary>
    /// One typed column value of a record: holds a current and an original value plus a null flag
    /// for each, and the definition at MyDefs[Index] decides which backing field is live. Numeric,
    /// boolean, double, date and string values sit in separate fields, so only the one matching the
    /// datatype is meaningful.
    /// </summary>
    public class SWDataField
    {
        // logging
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        // data types
        private const int DATA_WORD = 2;
        /// <summary>
        /// Every datatype switch below matches Datatype from the definition against these codes. A
        /// code that is not listed in a given switch makes that member throw PelteLinException, so
        /// a new code needs a case in each switch.
        /// </summary>
        private const int DATA_INTEGER = 3;
        private const int DATA_FLOAT = 4;
        private const int DATA_DOUBLE = 5;
        private const int DATA_BOOLEAN = 11;
        private const int DATA_BYTE = 16;
        private const int DATA_LONGINT = 20;
        private const int DATA_STRING = 129;
        private const int DATA_DECIMAL = 131;
        private const int DATA_DATE = 133;
        private const int DATA_TIME = 134;
        private const int DATA_TIMESTAMP = 135;
        private const int DATA_STRINGU = 200;
        private const int DATA_MEMO = 201;

        // field types
        private const int FIELD_ALL = 1;
        /// <summary>
        /// Apart from FIELD_OPTIONAL, which adds a schema lookup, none of these values changes how
        /// readFromRecord reads a column. They only admit the field to the read; any other
        /// Fieldtype skips it.
        /// </summary>
        private const int FIELD_READONLY = 2;
        private const int FIELD_READWRITEDATE = 4;
        private const int FIELD_OPTIONAL = 32;

        // function types
        private const int FKT_NONE = 0;
        /// <summary>
        /// FktType decides how readFromRecord combines a newly read value with the one already
        /// held. A value that is not listed in a datatype's inner switch leaves the held value as
        /// it was, and the original is still overwritten with it.
        /// </summary>
        private const int FKT_KEEP = 1;
        private const int FKT_ADD = 2;
        private const int FKT_SUB = 3;
        private const int FKT_MUL = 4;
        private const int FKT_DIV = 5;

        /// <summary>
        /// Position of this field's definition in collection.MyDefs. Every datatype switch and
        /// every FromDef property reads the definition through it, and only the constructor assigns
        /// the backing field.
        /// </summary>
        public virtual int Index
        {
            get { return fIndex; }
        }

        /// <summary>
        /// Returns "" for a null field even when a value is held.
        /// </summary>
        public virtual String AsString
        {
            // A null field and a date at tick 0 both give "". A string field holding a null
            // reference returns null here unless the null flag is set, because _getAsString passes
            // the reference through unchanged.
            get
            {
                string val = _getAsString();
                if (fIsNull)
                {
                    val = "";
                }
                return val;
            }

            // Setting goes through the one-argument putAsString. An empty or zero result therefore
            // leaves a null field null; use putAsString(value, false) to clear the flag
            // explicitly.
            set { putAsString(value); }
        }

        /// <summary>
        /// Original value for logging; "&lt;NULL&gt;" marks a null original and "!&lt;NULL&gt;!" a
        /// null string reference.
        /// </summary>
        public virtual string OrgValToLog
        {
            // may contain NULL, so be careful
            get
            {
                string val = "";

                // Only the original backing field for the live datatype is read here; the current
                // value plays no part.
                switch (collection.MyDefs[Index].Datatype)
                {
                    case DATA_BYTE:
                    case DATA_INTEGER:
                    case DATA_WORD:
                    case DATA_LONGINT:
                        val = fIntValueOrg.ToString();
                        break;
                    case DATA_BOOLEAN:
                        // Any nonzero original prints as true, e.g. 2 or -1. This matches how the
                        // current value is treated elsewhere.
                        val = fIntValueOrg != 0 ? "true" : "false";
                        break;
                    case DATA_FLOAT:
                    case DATA_DOUBLE:
                    case DATA_DECIMAL:
                        // Double.ToString follows the current culture, so the decimal separator in
                        // the log depends on the thread's culture.
                        val = fDoubleValueOrg.ToString();
                        break;
                    case DATA_MEMO:
                        val = fStringValueOrg;
                        break;
                    case DATA_TIMESTAMP:
                    case DATA_DATE:
                    case DATA_TIME:
                        // A DateTime is a struct, so Equals(null) is always false and only the
                        // tick test decides.
                        if (fDateValueOrg.Equals(null) || fDateValueOrg.Ticks == 0)
                        {
                            val = "";
                        }
                        else
                        {
                            // _getAsString writes dates as yyyy-MM-dd HH:mm:ss, but the original
                            // date is logged in the "r" pattern. ValToLog and OrgValToLog
                            // therefore print the same date in different formats.
                            val = fDateValueOrg.ToString("r");
                        }
                        break;
                    case DATA_STRING:
                    case DATA_STRINGU:
                        val = fStringValueOrg;
                        break;
                    default:
                        // Datatypes without a case throw here rather than logging an empty value,
                        // so a logging call can fail for an unhandled datatype.
                        throw new PelteLinException("getOrgAsString: Datatype of field " + collection.MyDefs[Index].Fieldname + " is not supported yet.");
                }

                // Only the string and memo cases can produce a null reference, since every other
                // branch builds a fresh string.
                if (val == null)
                {
                    val = "!<NULL>!";
                }

                // The null check comes last so it overrides any value text.
                if (fIsNullOrg)
                {
                    val = "<NULL>";
                }

                return val;
            }
        }

        /// <summary>
        /// Current value for logging with the same markers as OrgValToLog.
        /// </summary>
        public virtual string ValToLog
        {
            // may contain NULL, so be careful
            get
            {
                // Built on _getAsString, so dates are shown as yyyy-MM-dd HH:mm:ss and tick 0 as
                // "". A field that was put to 5 and then flagged null logs <NULL>, not 5.
                string val = _getAsString();
                if (val == null)
                {
                    val = "!<NULL>!";
                }
                if (fIsNull)
                {
                    val = "<NULL>";
                }
                return val;
            }
        }

        /// <summary>
        /// Converts the current value to int; unparseable text and null fields give 0.
        /// </summary>
        public virtual int AsInteger
        {
            get
            {
                int myInt = 0;

                // Each case converts from the live backing field. Fields belonging to other
                // datatypes are ignored, even when they hold values from earlier puts.
                switch (collection.MyDefs[Index].Datatype)
                {
                    case DATA_BYTE:
                    case DATA_INTEGER:
                    case DATA_WORD:
                    case DATA_LONGINT:
                        myInt = fIntValue;
                        break;
                    case DATA_BOOLEAN:
                        // readFromRecord and putAsBoolean store only 0 or 1 in a boolean.
                        // putAsInteger and putAsDouble store the number as given, so this can also
                        // return values such as 7.
                        myInt = fIntValue;
                        break;
                    case DATA_FLOAT:
                    case DATA_DOUBLE:
                    case DATA_DECIMAL:
                        // The cast truncates toward zero.
                        myInt = (int) fDoubleValue;
                        break;
                    case DATA_TIMESTAMP:
                    case DATA_DATE:
                    case DATA_TIME:
                        // For the DateTime struct the Equals(null) test is false, so the else
                        // branch with 0 is never reached.
                        if (!fDateValue.Equals(null))
                        {
                            // The tick count is cast to int and so overflows for most real dates.
                            myInt = (int) fDateValue.Ticks;
                        }
                        else
                        {
                            myInt = 0;
                        }
                        break;
                    case DATA_STRING:
                    case DATA_STRINGU:
                        try
                        {
                            // Int32.Parse uses the current culture and rejects decimals, so "2.5"
                            // or "7x" give 0 through the catch. A null string also lands in the
                            // catch, because Parse throws for null.
                            myInt = Int32.Parse(fStringValue);
                        }
                        catch
                        {
                            myInt = 0;
                        }
                        break;
                    case DATA_MEMO:
                        try
                        {
                            // Memo text is converted exactly like DATA_STRING; only the case label
                            // differs.
                            myInt = Int32.Parse(fStringValue);
                        }
                        catch
                        {
                            myInt = 0;
                        }
                        break;
                    default:
                        throw new PelteLinException("getAsInteger: Datatype of field " + collection.MyDefs[Index].Fieldname + " is not supported yet.");
                }

                // The null flag is applied after conversion, so a stale value behind a null flag
                // is never returned; the result is 0.
                if (fIsNull)
                {
                    myInt = 0;
                }

                return myInt;
            }

            set { putAsInteger(value); }
        }

        /// <summary>
        /// Converts the current value to double; unparseable text and null fields give 0.
        /// </summary>
        public virtual double AsDouble
        {
            get
            {
                // Mirrors AsInteger case by case, except that floating values keep their fraction
                // and dates keep the full tick count.
                double myFloat = 0;

                switch (collection.MyDefs[Index].Datatype)
                {
                    case DATA_BYTE:
                    case DATA_INTEGER:
                    case DATA_WORD:
                    case DATA_LONGINT:
                        myFloat = fIntValue;
                        break;
                    case DATA_BOOLEAN:
                        myFloat = fIntValue;
                        break;
                    case DATA_FLOAT:
                    case DATA_DOUBLE:
                    case DATA_DECIMAL:
                        myFloat = fDoubleValue;
                        break;
                    case DATA_TIMESTAMP:
                    case DATA_DATE:
                    case DATA_TIME:
                        if (!fDateValue.Equals(null))
                        {
                            // Tick counts exceed the int range but fit a double. Large counts can
                            // lose their lowest digits, since a double holds about 15 to 16
                            // significant digits.
                            myFloat = fDateValue.Ticks;
                        }
                        else
                        {
                            myFloat = 0;
                        }
                        break;
                    case DATA_STRING:
                    case DATA_STRINGU:
                        try
                        {
                            // Double.Parse follows the current culture and also accepts group
                            // separators. How text such as "1,5" is read therefore depends on the
                            // culture, and a failure gives 0.
                            myFloat = Double.Parse(fStringValue);
                        }
                        catch
                        {
                            myFloat = 0;
                        }
                        break;
                    case DATA_MEMO:
                        try
                        {
                            myFloat = Double.Parse(fStringValue);
                        }
                        catch
                        {
                            myFloat = 0;
                        }
                        break;
                    default:
                        throw new PelteLinException("getAsFloat: Datatype of field " + collection.MyDefs[Index].Fieldname + " is not supported yet.");
                }

                if (fIsNull)
                {
                    myFloat = 0;
                }

                return myFloat;
            }

            set { putAsDouble(value); }
        }

        /// <summary>
        /// Text is parsed with the de-DE culture; failure or a null field gives tick 0.
        /// </summary>
        public virtual DateTime AsDate
        {
            get
            {
                // Tick 0 is the result of every failure and of the null flag. A caller cannot tell
                // a failed parse from an empty field, except by checking Null.
                DateTime myDate = new DateTime(0);

                switch (collection.MyDefs[Index].Datatype)
                {
                    case DATA_TIMESTAMP:
                    case DATA_DATE:
                    case DATA_TIME:
                        // Date fields return the stored value unchanged, including tick 0 and any
                        // time part.
                        myDate = fDateValue;
                        break;
                    case DATA_STRING:
                    case DATA_STRINGU:
                    case DATA_MEMO:
                        try
                        {
                            int i = 0;
                            // The loop tries the same parse twice before giving up, since i must
                            // exceed 1 before the fallback.
                            while (true)
                            {
                                i++;
                                try
                                {
                                    // The de-DE culture expects day-first dotted forms.
                                    // NoCurrentDateDefault makes a time-only string take the
                                    // minimum date rather than today's date.
                                    IFormatProvider theCulture = new CultureInfo("de-DE", true);
                                    myDate = DateTime.Parse(fStringValue, theCulture, DateTimeStyles.NoCurrentDateDefault);
                                    break;
                                }
                                catch
                                {
                                    if (i > 1)
                                    {
                                        myDate = new DateTime(0);
                                        break;
                                    }
                                }
                            }
                        }
                        catch
                        {
                            myDate = new DateTime(0);
                        }
                        break;
                    default:
                        // Unlike AsInteger and AsDouble, numeric and boolean datatypes are not
                        // converted here and throw.
                        throw new PelteLinException("getAsDate: Datatype of field " + collection.MyDefs[Index].Fieldname + " is not supported yet.");
                }

                if (fIsNull)
                {
                    myDate = new DateTime(0);
                }

                return myDate;
            }

            set { putAsDate(value); }
        }

        /// <summary>
        /// Text counts as true for true, t, j, ja, wahr or 1, ignoring case and surrounding blanks;
        /// unlike putAsString, "on" is not accepted here.
        /// </summary>
        public virtual bool AsBoolean
        {
            get
            {
                bool myBoolean = false;

                switch (collection.MyDefs[Index].Datatype)
                {
                    case DATA_BYTE:
                    case DATA_INTEGER:
                    case DATA_WORD:
                    case DATA_LONGINT:
                        // Any nonzero value counts as true, e.g. 2 or -1, unlike the merges in
                        // readFromRecord, which test for exactly 1.
                        myBoolean = fIntValue != 0;
                        break;
                    case DATA_BOOLEAN:
                        myBoolean = fIntValue != 0;
                        break;
                    case DATA_FLOAT:
                    case DATA_DOUBLE:
                    case DATA_DECIMAL:
                        // Any nonzero double is true, e.g. 0.1. A NaN also counts as true, since
                        // NaN != 0 holds.
                        myBoolean = fDoubleValue != 0;
                        break;
                    case DATA_STRING:
                    case DATA_STRINGU:
                        // A null fStringValue makes Trim throw NullReferenceException, and this
                        // getter has no catch for it.
                        if (fStringValue.Trim().ToUpper().Equals("true".ToUpper()) ||
                            fStringValue.Trim().ToUpper().Equals("t".ToUpper()) ||
                            fStringValue.Trim().ToUpper().Equals("j".ToUpper()) ||
                            fStringValue.Trim().ToUpper().Equals("ja".ToUpper()) ||
                            fStringValue.Trim().ToUpper().Equals("wahr".ToUpper()) ||
                            fStringValue.Trim().ToUpper().Equals("1".ToUpper()))
                        {
                            myBoolean = true;
                        }
                        else
                        {
                            myBoolean = false;
                        }
                        break;
                    case DATA_MEMO:
                        if (fStringValue.Trim().ToUpper().Equals("true".ToUpper()) ||
                            fStringValue.Trim().ToUpper().Equals("t".ToUpper()) ||
                            fStringValue.Trim().ToUpper().Equals("j".ToUpper()) ||
                            fStringValue.Trim().ToUpper().Equals("ja".ToUpper()) ||
                            fStringValue.Trim().ToUpper().Equals("wahr".ToUpper()) ||
                            fStringValue.Trim().ToUpper().Equals("1".ToUpper()))
                        {
                            myBoolean = true;
                        }
                        else
                        {
                            myBoolean = false;
                        }
                        break;
                    default:
                        // Date datatypes have no case here, so AsBoolean on a date field throws.
                        throw new PelteLinException("getAsBoolean: Datatype of field " + collection.MyDefs[Index].Fieldname + " is not supported yet.");
                }

                if (fIsNull)
                {
                    myBoolean = false;
                }

                return myBoolean;
            }

            set { putAsBoolean(value); }
        }

        /// <summary>
        /// These FromDef properties read the definition through collection.MyDefs on every call
        /// instead of keeping a copy.
        /// </summary>
        public virtual String FieldnameFromDef
        {
            get { return collection.MyDefs[Index].Fieldname; }
        }

        public virtual int FieldtypeFromDef
        {
            get { return collection.MyDefs[Index].Fieldtype; }
        }

        public virtual int DatatypeFromDef
        {
            get { return collection.MyDefs[Index].Datatype; }
        }

        public virtual int OrderFromDef
        {
            get { return collection.MyDefs[Index].Order; }
        }

        public virtual bool ReadLockedFromDef
        {
            get { return collection.MyDefs[Index].ReadLocked; }
        }

        public virtual bool WriteLockedFromDef
        {
            get { return collection.MyDefs[Index].WriteLocked; }
        }

        public virtual bool AllowedNULLFromDef
        {
            get { return collection.MyDefs[Index].AllowedNULL; }
        }

        public virtual bool CodedFromDef
        {
            get { return collection.MyDefs[Index].Coded; }
        }

        public virtual int FktTypeFromDef
        {
            get { return collection.MyDefs[Index].FktType; }
        }

        /// <summary>
        /// Setting the flag does not touch the held value. Clearing it later exposes the earlier
        /// value again, e.g. put 5, set Null true, then false, and AsInteger returns 5 once more.
        /// </summary>
        public virtual bool Null
        {
            get { return fIsNull; }
            set { fIsNull = value; }
        }

        /// <summary>
        /// Compares current and original for the live datatype only, then lets the null flags
        /// override: both null means unchanged and differing flags mean changed.
        /// </summary>
        public virtual bool Changed
        {
            get
            {
                bool changed = false;

                switch (collection.MyDefs[Index].Datatype)
                {
                    case DATA_BYTE:
                    case DATA_INTEGER:
                    case DATA_WORD:
                    case DATA_LONGINT:
                        // Booleans are compared as stored integers, so a held 2 and an original 1
                        // count as changed even though both read as true.
                        changed = fIntValue != fIntValueOrg;
                        break;
                    case DATA_BOOLEAN:
                        changed = fIntValue != fIntValueOrg;
                        break;
                    case DATA_FLOAT:
                    case DATA_DOUBLE:
                    case DATA_DECIMAL:
                        // Doubles are compared exactly with !=. Any difference in the last bit
                        // counts as a change, and a NaN on both sides also counts as changed until
                        // the null flags decide otherwise.
                        changed = fDoubleValue != fDoubleValueOrg;
                        break;
                    case DATA_TIMESTAMP:
                    case DATA_DATE:
                    case DATA_TIME:
                        // As DateTime is a struct these null tests are always false, so the tick
                        // comparison is what runs.
                        if (fDateValue.Equals(null) || fDateValueOrg.Equals(null))
                        {
                            changed = (!(fDateValue.Equals(null)) || !(fDateValueOrg.Equals(null)));
                        }
                        else
                        {
                            changed = (fDateValue.Ticks != fDateValueOrg.Ticks);
                        }
                        break;
                    case DATA_STRING:
                    case DATA_STRINGU:
                        if (fStringValue == null || fStringValueOrg == null)
                        {
                            // Exactly one null reference counts as a change; two null references
                            // do not.
                            changed = (fStringValue != null || fStringValueOrg != null);
                        }
                        else
                        {
                            // String.Equals is ordinal and case-sensitive, so "abc" against "ABC"
                            // counts as changed.
                            changed = !fStringValue.Equals(fStringValueOrg);
                        }
                        break;
                    case DATA_MEMO:
                        if (fStringValue == null || fStringValueOrg == null)
                        {
                            changed = (fStringValue != null || fStringValueOrg != null);
                        }
                        else
                        {
                            changed = !fStringValue.Equals(fStringValueOrg);
                        }
                        break;
                    default:
                        throw new PelteLinException("isChanged: Datatype of field " + collection.MyDefs[Index].Fieldname + " is not supported yet.");
                }

                if (fIsNull && fIsNullOrg)
                {
                    changed = false;
                }
                else if (fIsNull != fIsNullOrg)
                {
                    changed = true;
                }

                return changed;
            }
        }

        /// <summary>
        /// Returns the original string backing field whatever the datatype and null flag. For
        /// non-text datatypes it stays empty, because no put or read for those types writes
        /// fStringValue.
        /// </summary>
        public virtual string getOrgString()
        {
            return fStringValueOrg;
        }

        /// <summary>
        /// -1 holds only until the constructor assigns the real index.
        /// </summary>
        private int fIndex = -1;
        /// <summary>
        /// Both string fields start empty rather than null. Only a put of a null string, or a null
        /// result from the read path, makes them null.
        /// </summary>
        private string fStringValue = "";

        // values
        private int fIntValue;
        /// <summary>
        /// Both null flags start true, and init does not touch them. A new field therefore stays
        /// null until a nonzero or nonempty put, a read, or an explicit Null assignment.
        /// </summary>
        private bool fIsNull = true;
        private double fDoubleValue;
        /// <summary>
        /// Date backing fields are DateTime structs and can never be null; tick 0 plays the role of
        /// an empty date throughout this class.
        /// </summary>
        private DateTime fDateValue;
        private string fStringValueOrg = "";

        // org value, used for comparison of change
        private int fIntValueOrg;
        private bool fIsNullOrg = true;
        private double fDoubleValueOrg;
        private DateTime fDateValueOrg;
        /// <summary>
        /// Owning collection and source of all definitions. Every datatype switch dereferences it,
        /// so a null collection makes the constructor fail inside init.
        /// </summary>
        private SWDataFields collection;

        /// <summary>
        /// The datatype from the definition must be known, or init throws from the constructor.
        /// </summary>
        public SWDataField(SWDataFields coll, int theIndex)
        {
            // Both dates start at tick 0, the value the class treats as no date. init sets them
            // again only for date datatypes.
            fDateValue = new DateTime(0);
            fDateValueOrg = new DateTime(0);
            collection = coll;
            fIndex = theIndex;
            // init reads MyDefs[Index], so collection and fIndex must be assigned before this
            // call.
            init();
        }

        /// <summary>
        /// Resets current and original values for the live datatype; the null flags are left as
        /// they are.
        /// </summary>
        public virtual void init()
        {
            // Current and original values are zeroed together, so Changed reports false afterwards
            // unless the two null flags differ. Backing fields of other datatypes keep their
            // contents.
            switch (collection.MyDefs[Index].Datatype)
            {
                case DATA_BYTE:
                case DATA_INTEGER:
                case DATA_WORD:
                case DATA_LONGINT:
                    fIntValue = 0;
                    fIntValueOrg = 0;
                    break;
                case DATA_BOOLEAN:
                    fIntValue = 0;
                    fIntValueOrg = 0;
                    break;
                case DATA_FLOAT:
                case DATA_DOUBLE:
                case DATA_DECIMAL:
                    fDoubleValue = 0;
                    fDoubleValueOrg = 0;
                    break;
                case DATA_TIMESTAMP:
                case DATA_DATE:
                case DATA_TIME:
                    fDateValue = new DateTime(0);
                    fDateValueOrg = new DateTime(0);
                    break;
                case DATA_STRING:
                case DATA_STRINGU:
                    fStringValue = "";
                    fStringValueOrg = "";
                    break;
                case DATA_MEMO:
                    fStringValue = "";
                    fStringValueOrg = "";
                    break;
                default:
                    throw new PelteLinException("init: Datatype of field " + collection.MyDefs[Index].Fieldname + " is not supported yet.");
            }
        }

        /// <summary>
        /// Column names are compared case-insensitively; schema errors are logged and reported as
        /// not found.
        /// </summary>
        private bool existsFieldInDS(string sName, IDataReader ds)
        {
            bool isExisting = false;

            try
            {
                // GetSchemaTable yields one row per result column with a ColumnName entry. Any
                // exception on the way, such as from a reader without schema support, is caught
                // below and the column is reported missing.
                System.Data.DataTable schemaTable = ds.GetSchemaTable();
                for (int rowIndex = 0; rowIndex < schemaTable.Rows.Count; rowIndex++)
                {
                    // Convert.ToString turns a DBNull ColumnName into "", so such rows never match
                    // a non-empty name.
                    if (Convert.ToString(schemaTable.Rows[rowIndex]["ColumnName"]).ToUpper().Equals(sName.ToUpper()))
                    {
                        isExisting = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Error in SWDataField::existsFieldInDS:" + ex.Message, ex);
            }
            return isExisting;
        }

        /// <summary>
        /// Loads this field from the reader's current row into both the current and the original
        /// values, so the field starts out unchanged. Read-locked fields, absent optional columns
        /// and Fieldtype values outside the four listed ones are skipped, and their previous values
        /// stay.
        /// </summary>
        public virtual bool readFromRecord(IDataReader ds)
        {
            bool success = true;

            try
            {
                // A Fieldtype outside these four falls out of the switch with no read and no log
                // entry, and the method still returns true.
                switch (collection.MyDefs[Index].Fieldtype)
                {
                    case FIELD_ALL:
                    case FIELD_READONLY:
                    case FIELD_READWRITEDATE:
                    case FIELD_OPTIONAL:
                        if (collection.MyDefs[Index].ReadLocked == false)
                        {
                            bool fieldExistsInDS = true;

                            // Only optional fields are looked up in the schema first; for other
                            // field types a missing column fails in getIndexOfField or the
                            // indexer.
                            if (collection.MyDefs[Index].Fieldtype == FIELD_OPTIONAL)
                            {
                                // When an optional column is absent, the whole read is skipped
                                // without a log entry. The previous values, including both null
                                // flags, stay as they were.
                                fieldExistsInDS = existsFieldInDS(collection.MyDefs[Index].Fieldname, ds);
                            }
                            if (fieldExistsInDS == true)
                            {
                                // The null flag is taken from the reader before the value, and the
                                // original flag is copied right away so that a freshly read field
                                // never reports Changed.
                                fIsNull = ds.IsDBNull(getIndexOfField(ds, collection.MyDefs[Index].Fieldname));

                                fIsNullOrg = fIsNull;

                                switch (collection.MyDefs[Index].Datatype)
                                {
                                    case DATA_BYTE:
                                    case DATA_INTEGER:
                                    case DATA_WORD:
                                    case DATA_LONGINT:
                                        int myInt;
                                        if (!fIsNull)
                                        {
                                            // For double or decimal column values Convert.ToInt32
                                            // rounds to the nearest even integer, e.g. 2.5 to 2
                                            // and 3.5 to 4. Values outside the int range throw,
                                            // and the outer catch rethrows them.
                                            myInt = Convert.ToInt32(ds[collection.MyDefs[Index].Fieldname]);
                                        }
                                        else
                                        {
                                            // A null column contributes 0 to the merge. FKT_ADD
                                            // and FKT_SUB leave the held value as it was, FKT_MUL
                                            // sets it to 0, and FKT_DIV sets it to 0 and logs.
                                            myInt = 0;
                                        }
                                        // FktType combines the new column value with what the
                                        // field already holds, so reading several records into the
                                        // same field can accumulate a value. FKT_NONE replaces it;
                                        // FKT_ADD, FKT_SUB and FKT_MUL fold the new value in, e.g.
                                        // 5 held and 3 read gives 8, 2 or 15.
                                        switch (collection.MyDefs[Index].FktType)
                                        {
                                            // FKT_KEEP has no case here, so the held integer stays
                                            // and only the original is synced to it.
                                            case FKT_NONE:
                                                fIntValue = myInt;
                                                break;
                                            case FKT_MUL:
                                                // Unless the build enables checked arithmetic,
                                                // overflow in these merges wraps around instead of
                                                // throwing.
                                                fIntValue *= myInt;
                                                break;
                                            case FKT_DIV:
                                                // Under FKT_DIV a zero divisor sets the value to 0
                                                // and only logs; a nonzero divisor divides the held
                                                // value.
                                                if (myInt == 0)
                                                {
                                                    fIntValue = 0;
                                                    log.Error("Division by Zero! Not raised.");
                                                }
                                                else
                                                {
                                                    // Integer division truncates toward zero, e.g. 7
                                                    // held and 2 read gives 3, and -7 held and 2 read
                                                    // gives -3.
                                                    fIntValue /= myInt;
                                                }
                                                break;
                                            case FKT_ADD:
                                                fIntValue += myInt;
                                                break;
                                            case FKT_SUB:
                                                fIntValue -= myInt;
                                                break;
                                        }
                                        // The original is set after the combining step, so Changed
                                        // compares against the combined value rather than the raw
                                        // column.
                                        fIntValueOrg = fIntValue;
                                        break;

                                    case DATA_BOOLEAN:
                                        bool myBoolean;
                                        if (!fIsNull)
                                        {
                                            // Convert.ToBoolean treats nonzero numbers as true and
                                            // parses the strings True and False regardless of
                                            // case. Other text throws FormatException, which the
                                            // outer catch rethrows.
                                            myBoolean = Convert.ToBoolean(ds[collection.MyDefs[Index].Fieldname]);
                                        }
                                        else
                                        {
                                            myBoolean = false;
                                        }

                                        // For booleans the held value counts as true only when it
                                        // equals 1. FKT_KEEP keeps it, FKT_MUL is a logical and,
                                        // FKT_ADD a logical or, and FKT_DIV an exclusive or; e.g.
                                        // held 1 and read true gives false under FKT_DIV.
                                        switch (collection.MyDefs[Index].FktType)
                                        {
                                            case FKT_NONE:
                                                // FKT_NONE, and any type not listed here such as
                                                // FKT_SUB, keeps the value just read, so it replaces
                                                // the held one.
                                                break;
                                            case FKT_KEEP:
                                                myBoolean = fIntValue == 1;
                                                break;
                                            case FKT_MUL:
                                                myBoolean = (fIntValue == 1) && myBoolean;
                                                break;
                                            case FKT_DIV:
                                                // Because the test is fIntValue == 1, a held 2
                                                // counts as false. For example, held 2 with FKT_ADD
                                                // and false read gives false.
                                                myBoolean = ((fIntValue == 1) != myBoolean);
                                                break;
                                            case FKT_ADD:
                                                myBoolean = (fIntValue == 1) || myBoolean;
                                                break;
                                        }
                                        // Booleans are always stored as exactly 0 or 1 after a
                                        // read, whatever the column held.
                                        if (myBoolean == false)
                                        {
                                            fIntValue = 0;
                                        }
                                        else
                                        {
                                            fIntValue = 1;
                                        }
                                        fIntValueOrg = fIntValue;
                                        break;

                                    case DATA_FLOAT:
                                    case DATA_DOUBLE:
                                    case DATA_DECIMAL:
                                        double myFloat;
                                        if (!fIsNull)
                                        {
                                            myFloat = Convert.ToDouble(ds[collection.MyDefs[Index].Fieldname]);
                                        }
                                        else
                                        {
                                            // As with integers, a null column merges as 0. FKT_MUL
                                            // then yields 0, and FKT_DIV yields 0 and logs.
                                            myFloat = 0;
                                        }
                                        switch (collection.MyDefs[Index].FktType)
                                        {
                                            case FKT_NONE:
                                                fDoubleValue = myFloat;
                                                break;
                                            case FKT_MUL:
                                                fDoubleValue *= myFloat;
                                                break;
                                            case FKT_DIV:
                                                if (myFloat == 0)
                                                {
                                                    fDoubleValue = 0;
                                                    log.Error("Division by Zero! Not raised.");
                                                }
                                                else
                                                {
                                                    // Double division keeps the fraction, e.g. 7 held
                                                    // and 2 read gives 3.5, unlike the integer branch.
                                                    fDoubleValue /= myFloat;
                                                }
                                                break;
                                            case FKT_ADD:
                                                fDoubleValue += myFloat;
                                                break;
                                            case FKT_SUB:
                                                fDoubleValue -= myFloat;
                                                break;
                                        }
                                        // The original is again taken after merging, so Changed
                                        // compares against the merged value.
                                        fDoubleValueOrg = fDoubleValue;
                                        break;

                                    case DATA_TIMESTAMP:
                                    case DATA_DATE:
                                    case DATA_TIME:
                                        DateTime myDate;
                                        if (!fIsNull)
                                        {
                                            // Convert.ToDateTime parses string columns with the
                                            // current culture. A value that is not a date throws,
                                            // and the exception is rethrown below.
                                            myDate = Convert.ToDateTime(ds[collection.MyDefs[Index].Fieldname]);
                                        }
                                        else
                                        {
                                            // A null date column yields 1899-12-30 here, not tick
                                            // 0, so AsString and getQueryString treat it as a real
                                            // date unless the null flag wins.
                                            myDate = new DateTime(1899, 12, 30);
                                        }
                                        // Only FKT_NONE stores a date; every other function type
                                        // leaves the held date and its original unchanged.
                                        switch (collection.MyDefs[Index].FktType)
                                        {
                                            case FKT_NONE:
                                                fDateValue = myDate;
                                                break;
                                            case FKT_MUL:
                                                break;
                                            case FKT_DIV:
                                                break;
                                            case FKT_ADD:
                                                break;
                                            case FKT_SUB:
                                                break;
                                        }
                                        // Whatever the FktType, the original becomes the date now
                                        // held, so a fresh read reports the date as unchanged.
                                        fDateValueOrg = fDateValue;
                                        break;

                                    case DATA_STRING:
                                    case DATA_STRINGU:
                                    case DATA_MEMO:
                                        string myStr;
                                        if (!fIsNull)
                                        {
                                            // Non-string columns are turned into text with
                                            // Convert.ToString, e.g. an int column holding 42
                                            // becomes "42".
                                            myStr = Convert.ToString(ds[collection.MyDefs[Index].Fieldname]);
                                        }
                                        else
                                        {
                                            // A null column reads as "", while fIsNull stays true.
                                            // AsString still returns "", but ValToLog shows
                                            // <NULL>.
                                            myStr = "";
                                        }

                                        // Coded columns are unscrambled before trimming, so the
                                        // trim applies to the plain text.
                                        if (collection.MyDefs[Index].Coded)
                                        {
                                            myStr = SWsecurity.unscramble(myStr);
                                        }

                                        // A null here skips the trim, and under FKT_NONE the null
                                        // is stored as it is.
                                        if (myStr != null)
                                        {
                                            myStr = myStr.Trim();
                                        }
                                        // FKT_ADD concatenates, e.g. "ab" held and "cd" read gives
                                        // "abcd"; the other arithmetic types leave the string
                                        // untouched.
                                        switch (collection.MyDefs[Index].FktType)
                                        {
                                            // FKT_KEEP and every other type not listed leave the
                                            // held text and only sync the original to it.
                                            case FKT_NONE:
                                                fStringValue = myStr;
                                                break;
                                            case FKT_MUL:
                                                break;
                                            case FKT_DIV:
                                                break;
                                            case FKT_ADD:
                                                // Appending null adds nothing, since C#
                                                // concatenation treats a null operand as empty, e.g.
                                                // "ab" plus null stays "ab".
                                                fStringValue += myStr;
                                                break;
                                            case FKT_SUB:
                                                break;
                                        }

                                        fStringValueOrg = fStringValue;
                                        break;

                                    default:
                                        throw new PelteLinException("readFromRecord: Datatype of field " + collection.MyDefs[Index].Fieldname + " is not supported yet.");
                                }
                            }
                        }
                        else
                        {
                            // A read-locked field is not read at all; only this warning is logged,
                            // and the current and original values remain.
                            log.Warn("Field " + collection.MyDefs[Index].Fieldname + " is read locked.");
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Every read error is logged with the field name and rethrown, so the caller sees
                // the failure.
                log.Error("SWDataField.readFromRecord(field " + collection.MyDefs[Index].Fieldname + ") error. Escalating...");
                throw ex;
            }
            // The result is always true; a failure surfaces only as an exception.
            return success;
        }

        /// <summary>
        /// Builds the SQL literal for this field. NULL is produced only when the definition allows
        /// it; otherwise a null field is written as its zero, false or empty value.
        /// </summary>
        public virtual string getQueryString(SJDBProperty dbp)
        {
            string query = "";

            // The null flag wins only when the definition allows NULL. Otherwise the held value is
            // written, so putAsInteger(5, true) on a field that forbids NULL still produces 5.
            if (fIsNull == true && collection.MyDefs[Index].AllowedNULL)
            {
                query = "NULL";
            }
            else
            {
                switch (collection.MyDefs[Index].Datatype)
                {
                    case DATA_BYTE:
                    case DATA_INTEGER:
                    case DATA_WORD:
                    case DATA_LONGINT:
                        // Integers need no quoting and are written as plain digits, e.g. -12.
                        query = Convert.ToString(fIntValue);
                        break;
                    case DATA_BOOLEAN:
                        // The boolean literal comes from dbp, so its spelling depends on that
                        // object. Any nonzero value counts as true.
                        query = dbp.getSQLBoolean(fIntValue != 0);
                        break;
                    case DATA_FLOAT:
                    case DATA_DOUBLE:
                    case DATA_DECIMAL:
                        // Number formatting is left to dbp rather than the current culture, unlike
                        // the text conversions in this class.
                        query = dbp.getSQLDouble(fDoubleValue);
                        break;
                    case DATA_TIMESTAMP:
                    case DATA_DATE:
                    case DATA_TIME:
                        if (fDateValue.Equals(null))
                        {
                            if (collection.MyDefs[Index].AllowedNULL)
                            {
                                query = "NULL";
                            }
                            else
                            {
                                query = dbp.getSQLTimestamp(new DateTime(0));
                            }
                        }
                        else
                        {
                            // When NULL is allowed, a date at tick 0 is written as NULL, so 0 acts
                            // as "no date".
                            if (fDateValue.Ticks == 0 && collection.MyDefs[Index].AllowedNULL)
                            {
                                query = "NULL";
                            }
                            else
                            {
                                // DATA_DATE, DATA_TIME and DATA_TIMESTAMP all go through the same
                                // getSQLTimestamp call, so a date field's time part is passed
                                // along as well.
                                query = dbp.getSQLTimestamp(fDateValue);
                            }
                        }
                        break;
                    case DATA_STRING:
                    case DATA_STRINGU:
                        if (fStringValue == null)
                        {
                            if (collection.MyDefs[Index].AllowedNULL)
                            {
                                query = "NULL";
                            }
                            else
                            {
                                // With NULL not allowed, a null reference yields empty query text
                                // rather than the quoted literal N''.
                                query = "";
                            }
                        }
                        else
                        {
                            // When NULL is allowed, an empty string is written as NULL, so empty
                            // and NULL cannot be told apart after saving.
                            if (fStringValue.Equals("") && collection.MyDefs[Index].AllowedNULL)
                            {
                                query = "NULL";
                            }
                            else
                            {
                                // Coded strings are scrambled and not cut to Fieldsize; plain
                                // strings are cut to Fieldsize when it is positive, e.g. size 3
                                // turns "abcdef" into "abc".
                                if (collection.MyDefs[Index].Coded)
                                {
                                    query = SWsecurity.scramble(fStringValue);
                                }
                                else
                                {
                                    int theSize = collection.MyDefs[Index].Fieldsize;
                                    if ((theSize > 0) && (theSize < fStringValue.Length))
                                    {
                                        query = fStringValue.Substring(0, theSize);
                                    }
                                    else
                                    {
                                        query = fStringValue;
                                    }
                                }
                                // Single quotes are doubled and the value is wrapped as an N''
                                // Unicode literal so it stays one SQL string.
                                query = "N'" + query.Replace("\\", "\\\\").Replace("'", "''") + "'";
                            }
                        }
                        break;
                    case DATA_MEMO:
                        if (fStringValue == null)
                        {
                            if (collection.MyDefs[Index].AllowedNULL)
                            {
                                query = "NULL";
                            }
                            else
                            {
                                query = "";
                            }
                        }
                        else
                        {
                            if (fStringValue.Equals("") && collection.MyDefs[Index].AllowedNULL)
                            {
                                // As with short strings, an empty memo becomes NULL when allowed,
                                // so empty text is not kept as such after saving.
                                query = "NULL";
                            }
                            else
                            {
                                // Memo values are never truncated or scrambled, unlike short
                                // strings.
                                query = "N'" + fStringValue.Replace("\\", "\\\\").Replace("'", "''") + "'";
                            }
                        }
                        break;
                    default:
                        throw new PelteLinException("getQueryString: Datatype of field " + collection.MyDefs[Index].Fieldname + " is not supported yet.");
                }
            }
            return query;
        }

        /// <summary>
        /// A put clears the null flag only when the new value is nonzero or nonempty; a put of 0,
        /// "" or tick 0 leaves the field null if it was null before. The two-argument put overloads
        /// set the flag explicitly afterwards.
        /// </summary>
        private void setNotNullIfValueIsNotNull()
        {
            // The flag is only ever cleared here, never set. After putAsInteger(5) and then
            // putAsInteger(0), the field is not null and holds 0.
            switch (collection.MyDefs[Index].Datatype)
            {
                case DATA_BYTE:
                case DATA_INTEGER:
                case DATA_WORD:
                case DATA_LONGINT:
                    if (!fIntValue.Equals(0))
                    {
                        fIsNull = false;
                    }
                    break;
                case DATA_BOOLEAN:
                    if (!fIntValue.Equals(0))
                    {
                        fIsNull = false;
                    }
                    break;
                case DATA_FLOAT:
                case DATA_DOUBLE:
                case DATA_DECIMAL:
                    if (!fDoubleValue.Equals(0))
                    {
                        fIsNull = false;
                    }
                    break;
                case DATA_TIMESTAMP:
                case DATA_DATE:
                case DATA_TIME:
                    // Ticks 0 counts as no value, matching the NULL handling in getQueryString and
                    // _getAsString.
                    if (!(fDateValue.Equals(null) || fDateValue.Ticks == 0))
                    {
                        fIsNull = false;
                    }
                    break;
                case DATA_STRING:
                case DATA_STRINGU:
                    if (!(fStringValue == null || fStringValue.Equals("")))
                    {
                        fIsNull = false;
                    }
                    break;
                case DATA_MEMO:
                    if (!(fStringValue == null || fStringValue.Equals("")))
                    {
                        fIsNull = false;
                    }
                    break;
                default:
                    // Reached only for datatypes that no other member handles, since the cases
                    // match those of init.
                    throw new PelteLinException("getQueryString: Datatype of field " + collection.MyDefs[Index].Fieldname + " is not supported yet.");
            }
        }

        /// <summary>
        /// Text form of the current value without regard to the null flag; callers apply it. Dates
        /// use "yyyy-MM-dd HH:mm:ss" and tick 0 gives "".
        /// </summary>
        private string _getAsString()
        {
            string myString = "";

            switch (collection.MyDefs[Index].Datatype)
            {
                case DATA_BYTE:
                case DATA_INTEGER:
                case DATA_WORD:
                case DATA_LONGINT:
                    // Integers are written with Convert.ToString, e.g. 42 becomes "42", so they
                    // read back through Int32.Parse in putAsString.
                    myString = Convert.ToString(fIntValue);
                    break;
                case DATA_BOOLEAN:
                    myString = fIntValue != 0 ? "true" : "false";
                    break;
                case DATA_FLOAT:
                case DATA_DOUBLE:
                case DATA_DECIMAL:
                    // The text follows the current culture, e.g. 1.5 may print as "1,5" under a
                    // culture that uses a decimal comma.
                    myString = fDoubleValue.ToString();
                    break;
                case DATA_TIMESTAMP:
                case DATA_DATE:
                case DATA_TIME:
                    if (fDateValue.Equals(null) || fDateValue.Ticks == 0)
                    {
                        myString = "";
                    }
                    else
                    {
                        // Seconds are the finest unit shown, so fractional seconds are dropped
                        // from the text.
                        myString = fDateValue.ToString("yyyy-MM-dd HH:mm:ss");
                    }
                    break;
                case DATA_STRING:
                case DATA_STRINGU:
                    // String and memo values pass through unchanged, including a null reference,
                    // which the callers handle.
                    myString = fStringValue;
                    break;
                case DATA_MEMO:
                    myString = fStringValue;
                    break;
                default:
                    throw new PelteLinException("getAsString: Datatype of field " + collection.MyDefs[Index].Fieldname + " is not supported yet.");
            }
            return myString;
        }

        /// <summary>
        /// Parses text into the backing field for the datatype. Unparseable numbers fall back to 0.
        /// For integer types the yes-words below count as 1.
        /// </summary>
        public virtual void putAsString(string sVal)
        {
            switch (collection.MyDefs[Index].Datatype)
            {
                case DATA_BYTE:
                case DATA_INTEGER:
                case DATA_WORD:
                case DATA_LONGINT:
                    try
                    {
                        // Text such as "12.0", or a number beyond the int range, fails to parse.
                        // It then falls into the yes-word test below and becomes 0.
                        fIntValue = Int32.Parse(sVal);
                    }
                    catch
                    {
                        // Accepted yes-words are compared case-insensitively after trimming: true,
                        // t, j, ja, wahr, on and 1; anything else becomes 0. A null sVal throws
                        // here.
                        if (sVal.Trim().ToUpper().Equals("true".ToUpper()) || sVal.Trim().ToUpper().Equals("t".ToUpper()) ||
                            sVal.Trim().ToUpper().Equals("j".ToUpper()) || sVal.Trim().ToUpper().Equals("ja".ToUpper()) ||
                            sVal.Trim().ToUpper().Equals("wahr".ToUpper()) || sVal.Trim().ToUpper().Equals("on".ToUpper()) ||
                            sVal.Trim().ToUpper().Equals("1".ToUpper()))
                        {
                            fIntValue = 1;
                        }
                        else
                        {
                            fIntValue = 0;
                        }
                    }
                    break;
                case DATA_BOOLEAN:
                    // Unlike the integer case, numbers are not parsed, so "2" or "-1" store 0
                    // here. A null sVal makes Trim throw NullReferenceException.
                    if (sVal.Trim().ToUpper().Equals("true".ToUpper()) || sVal.Trim().ToUpper().Equals("t".ToUpper()) ||
                        sVal.Trim().ToUpper().Equals("j".ToUpper()) || sVal.Trim().ToUpper().Equals("ja".ToUpper()) ||
                        sVal.Trim().ToUpper().Equals("wahr".ToUpper()) || sVal.Trim().ToUpper().Equals("on".ToUpper()) ||
                        sVal.Trim().ToUpper().Equals("1".ToUpper()))
                    {
                        fIntValue = 1;
                    }
                    else
                    {
                        fIntValue = 0;
                    }
                    break;
                case DATA_FLOAT:
                case DATA_DOUBLE:
                case DATA_DECIMAL:
                    try
                    {
                        // Double.Parse uses the current culture, the same culture _getAsString
                        // uses to format, so AsString output normally reads back here.
                        fDoubleValue = Double.Parse(sVal);
                    }
                    catch
                    {
                        fDoubleValue = 0;
                    }
                    break;
                case DATA_TIMESTAMP:
                case DATA_DATE:
                case DATA_TIME:
                    if (fDateValue.Equals(null))
                    {
                        fDateValue = new DateTime(0);
                    }
                    // Dates are parsed by SWUtil.parseISO, which replaces any previous value.
                    fDateValue = SWUtil.parseISO(sVal);
                    break;
                case DATA_STRING:
                case DATA_STRINGU:
                    // The text is stored as given, without trimming or truncation. Trimming
                    // happens only when reading from the database, and truncation only in
                    // getQueryString.
                    fStringValue = sVal;
                    break;
                case DATA_MEMO:
                    fStringValue = sVal;
                    break;
                default:
                    throw new PelteLinException("putAsString: Datatype of field " + collection.MyDefs[Index].Fieldname + " is not supported yet.");
            }
            // This runs after the store, so the null flag is cleared only when the stored result
            // is nonzero or nonempty. For example, "abc" put into an integer field stores 0 and
            // leaves a null field null.
            setNotNullIfValueIsNotNull();
        }

        public virtual void putAsString(string sVal, bool isNull)
        {
            putAsString(sVal);
            // Null is assigned after the put, so it overrides whatever the put did to the flag.
            // putAsString("x", true) holds "x" but AsString returns "".
            Null = isNull;
        }

        /// <summary>
        /// For date types the integer is taken as ticks, e.g. 1 gives one tick after 0001-01-01.
        /// </summary>
        public virtual void putAsInteger(int iVal)
        {
            switch (collection.MyDefs[Index].Datatype)
            {
                case DATA_BYTE:
                case DATA_INTEGER:
                case DATA_WORD:
                case DATA_LONGINT:
                    fIntValue = iVal;
                    break;
                case DATA_BOOLEAN:
                    // Any int is stored for a boolean. Later reads treat every nonzero value as
                    // true, while readFromRecord's merges test for exactly 1.
                    fIntValue = iVal;
                    break;
                case DATA_FLOAT:
                case DATA_DOUBLE:
                case DATA_DECIMAL:
                    fDoubleValue = iVal;
                    break;
                case DATA_TIMESTAMP:
                case DATA_DATE:
                case DATA_TIME:
                    // A negative value throws ArgumentOutOfRangeException from the DateTime
                    // constructor, and 0 stores the empty date.
                    fDateValue = new DateTime(iVal);
                    break;
                case DATA_STRING:
                case DATA_STRINGU:
                    // Numbers put into text fields become plain digit strings, e.g. 42 becomes
                    // "42". This clears the null flag, since the text is never empty.
                    fStringValue = Convert.ToString(iVal);
                    break;
                case DATA_MEMO:
                    fStringValue = Convert.ToString(iVal);
                    break;
                default:
                    throw new PelteLinException("putAsInteger: Datatype of field " + collection.MyDefs[Index].Fieldname + " is not supported yet.");
            }
            setNotNullIfValueIsNotNull();
        }

        public virtual void putAsInteger(int iVal, bool isNull)
        {
            putAsInteger(iVal);
            // As with the string overload, the explicit flag is applied last and wins.
            Null = isNull;
        }

        public virtual void putAsDouble(double fVal)
        {
            switch (collection.MyDefs[Index].Datatype)
            {
                case DATA_BYTE:
                case DATA_INTEGER:
                case DATA_WORD:
                case DATA_LONGINT:
                    // The cast truncates toward zero, e.g. 2.9 gives 2 and -2.9 gives -2.
                    fIntValue = (int) fVal;
                    break;
                case DATA_BOOLEAN:
                    // The truncating cast also applies to booleans, e.g. 0.5 stores 0, which reads
                    // as false.
                    fIntValue = (int) fVal;
                    break;
                case DATA_FLOAT:
                case DATA_DOUBLE:
                case DATA_DECIMAL:
                    fDoubleValue = (double) fVal;
                    break;
                // A double cannot be stored into a date field; the value stays as it was.
                case DATA_TIMESTAMP:
                case DATA_DATE:
                case DATA_TIME:
                    break;
                case DATA_STRING:
                case DATA_STRINGU:
                    // The text follows the current culture, the same culture that AsDouble's
                    // Double.Parse uses.
                    fStringValue = fVal.ToString();
                    break;
                case DATA_MEMO:
                    fStringValue = fVal.ToString();
                    break;
                default:
                    throw new PelteLinException("putAsFloat: Datatype of field " + collection.MyDefs[Index].Fieldname + " is not supported yet.");
            }
            // For date fields nothing was stored, but the check still runs on the existing date. A
            // field holding a nonzero date and flagged null becomes not null after putAsDouble.
            setNotNullIfValueIsNotNull();
        }

        public virtual void putAsDouble(double fVal, bool isNull)
        {
            putAsDouble(fVal);
            // The explicit flag overrides the check above, including the date case where no value
            // was stored.
            Null = isNull;
        }

        public virtual void putAsDate(DateTime dtVal)
        {
            switch (collection.MyDefs[Index].Datatype)
            {
                case DATA_TIMESTAMP:
                case DATA_DATE:
                case DATA_TIME:
                    // The date is stored as given. Tick 0 leaves a null field null, and
                    // getQueryString writes it as NULL when allowed.
                    fDateValue = dtVal;
                    break;
                case DATA_STRING:
                case DATA_STRINGU:
                    if (!dtVal.Equals(null))
                    {
                        // Dates written into text fields use the "r" (RFC1123) pattern, which
                        // AsDate's de-DE parse does not necessarily read back.
                        fStringValue = dtVal.ToString("r");
                    }
                    else
                    {
                        fStringValue = "";
                    }
                    break;
                case DATA_MEMO:
                    if (!dtVal.Equals(null))
                    {
                        fStringValue = dtVal.ToString("r");
                    }
                    else
                    {
                        fStringValue = "";
                    }
                    break;
                default:
                    // Numeric and boolean datatypes have no case here, so putAsDate on them throws
                    // instead of converting.
                    throw new PelteLinException("putAsDate: Datatype of field " + collection.MyDefs[Index].Fieldname + " is not supported yet.");
            }
            setNotNullIfValueIsNotNull();
        }

        public virtual void putAsDate(DateTime dtVal, bool isNull)
        {
            putAsDate(dtVal);
            // The flag is set after the store, as in the other two-argument overloads.
            Null = isNull;
        }

        public virtual void putAsBoolean(bool bVal)
        {
            switch (collection.MyDefs[Index].Datatype)
            {
                case DATA_BYTE:
                case DATA_INTEGER:
                case DATA_WORD:
                case DATA_LONGINT:
                    // Booleans become 1 or 0 in every numeric field, the same encoding the boolean
                    // datatype uses.
                    if (bVal)
                    {
                        fIntValue = 1;
                    }
                    else
                    {
                        fIntValue = 0;
                    }
                    break;
                case DATA_BOOLEAN:
                    if (bVal)
                    {
                        fIntValue = 1;
                    }
                    else
                    {
                        fIntValue = 0;
                    }
                    break;
                case DATA_FLOAT:
                case DATA_DOUBLE:
                case DATA_DECIMAL:
                    if (bVal)
                    {
                        fDoubleValue = 1;
                    }
                    else
                    {
                        fDoubleValue = 0;
                    }
                    break;
                case DATA_STRING:
                case DATA_STRINGU:
                    if (bVal)
                    {
                        // Text fields receive the lowercase words true and false, which AsBoolean
                        // reads back correctly.
                        fStringValue = "true";
                    }
                    else
                    {
                        fStringValue = "false";
                    }
                    break;
                case DATA_MEMO:
                    if (bVal)
                    {
                        fStringValue = "true";
                    }
                    else
                    {
                        fStringValue = "false";
                    }
                    break;
                default:
                    // Date datatypes have no case here, so putAsBoolean on a date field throws.
                    throw new PelteLinException("putAsBoolean: Datatype of field " + collection.MyDefs[Index].Fieldname + " is not supported yet.");
            }
            // putAsBoolean(false) clears the null flag for string fields, because "false" is
            // nonempty, but not for numeric fields, where it stores 0.
            setNotNullIfValueIsNotNull();
        }

        public virtual void putAsBoolean(bool bVal, bool isNull)
        {
            putAsBoolean(bVal);
            Null = isNull;
        }

        /// <summary>
        /// Restores the state read from the database, including the null flag.
        /// </summary>
        public virtual void resetDataToOrg()
        {
            // return to original values from DB
            fStringValue = fStringValueOrg;
            // Every backing field is copied, not only the live one, so values from other datatypes
            // are restored as well.
            fIntValue = fIntValueOrg;
            fDoubleValue = fDoubleValueOrg;
            fDateValue = fDateValueOrg;
            // Restoring the flag as well makes Changed report false afterwards.
            fIsNull = fIsNullOrg;
        }

        /// <summary>
        /// Makes the current state the new original, so Changed returns false afterwards.
        /// </summary>
        public virtual void setOrgData()
        {
            // set data as original values (from DB)
            fStringValueOrg = fStringValue;
            // All backing fields and the null flag are copied together, keeping the two sets in
            // step whatever the datatype.
            fIntValueOrg = fIntValue;
            fDoubleValueOrg = fDoubleValue;
            fDateValueOrg = fDateValue;
            fIsNullOrg = fIsNull;
        }

        /// <summary>
        /// Case-insensitive column lookup; a name that is not found returns 0, the first column,
        /// rather than failing.
        /// </summary>
        public int getIndexOfField(IDataReader ds, string fieldname)
        {
            // Starting at 0 is what makes a missing name resolve to the first column.
            int cols = 0;
            for (int ColumnNum = 0; ColumnNum < ds.FieldCount; ColumnNum++)
            {
                // ToLower follows the current culture, and the first match wins when two columns
                // differ only in case.
                if (ds.GetName(ColumnNum).ToLower().Equals((fieldname.ToLower())))
                {
                    cols = ColumnNum;
                    break;
                }
            }
            return cols;
        }
    }
}
