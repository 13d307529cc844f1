/*
 * Holds the instcodes of one side as ASInstCode entries keyed by their numeric Code type, and
 * compares them with the instcodes of another collection, called the request. Both comparison
 * methods read the other side only through getCode, so a type that is missing there and a type
 * that is present with an empty value look the same. Each method runs in one of two modes. If a
 * list of required types is given, every listed type must match. If the list is empty, the matches
 * among this collection's own entries are counted against a minimum, or else against the number of
 * entries compared. LPUtils.isInstcodeTypeLocal decides which types are skipped when local
 * instcodes are to be ignored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using log4net;
using System.Reflection;
using SelvaLix.Domain.Entities;
using SelvaLix.service;

namespace SelvaLix.Domain.Aggregates
{
    public class ASInstCodeAggregate : PelteLin.NET.Dapper.Domain.Aggregates.Aggregate<ASInstCode>
    {
        static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public ASInstCodeAggregate()
        {
        }

        public ASInstCodeAggregate(IEnumerable<ASInstCode> collection)
        {
            this.AddRange(collection);
        }

        /// <summary>
        /// Scans in order and returns the Instcode of the first entry whose Code equals the
        /// argument. A null Instcode and an unknown code both give an empty string, so callers can
        /// call ToLower on the result without a null check.
        /// </summary>
        public string getCode(int code)
        {
            string retval = "";
            foreach (ASInstCode aic in this)
            {
                if (aic.Code == code)
                {
                    retval = aic.Instcode ?? "";
                    break;
                }
            }
            return retval;
        }

        /// <summary>
        /// Returns the largest Code in the collection. It returns 0 for an empty collection, and
        /// also when no Code is above 0, because the scan starts at 0.
        /// </summary>
        public int getMaxInstcodetype() {
            int retval = 0;
            foreach (ASInstCode aic in this)
            {
                if (aic.Code > retval) retval = aic.Code;
            }
            return retval;
        }
        
        /// <summary>
        /// Returns true when the request's instcodes are close enough to this collection's. Matches
        /// compare the two values ignoring case. When alCheckInstCodeTypes has entries, each entry
        /// must be a boxed int or the cast throws. Example of count mode (empty type list) with
        /// three compared entries, two of them non-empty and equal to the request: a minimum of 2
        /// gives true, and a minimum of 0 gives false, because then all three would have to match.
        /// </summary>
        public bool checkSameInstcodes(ASInstCodeAggregate instcodesFromRequest, ArrayList alCheckInstCodeTypes, int iMinIdenticalInstcodes, bool ignoreLocalInstCodes)
        {
            bool bReturn = false;
            if (alCheckInstCodeTypes.Count > 0)
            {
                log.Debug(string.Format("  checking {0} InstCodeTypes...", alCheckInstCodeTypes.Count));
                for (int i = 0; i < alCheckInstCodeTypes.Count; i++)
                {
                    // This is reset to true on each pass. If every listed type is local and local
                    // types are ignored, no comparison runs and the method returns true.
                    bReturn = true;
                    bool islocal = LPUtils.isInstcodeTypeLocal((int)alCheckInstCodeTypes[i]);
                    // An entry is skipped only when both flags are true. The non-short-circuit &
                    // still evaluates both sides, but that changes nothing here.
                    if (!(ignoreLocalInstCodes & islocal))
                    {
                        string instcodeFromVMLM = getCode((int)alCheckInstCodeTypes[i]);
                        // A stored value that is empty fails the check even when the request's
                        // value is empty too, so a required type has to be actually present on
                        // this side.
                        if (!instcodeFromVMLM.ToLower().Equals(instcodesFromRequest.getCode((int)alCheckInstCodeTypes[i]).ToLower()) || string.IsNullOrEmpty(instcodeFromVMLM))
                        {
                            log.Debug(string.Format("Required Instcode type {0} does not match with request!", alCheckInstCodeTypes[i]));
                            bReturn = false;
                            break;
                        }
                    }
                    else
                        log.Debug(String.Format("   Instcode {0} is local and local Instcodes will be ignored.", alCheckInstCodeTypes[i]));
                }
            }
            else
            {
                log.Debug("  checking number of matches...");
                int equals = 0;
                int all = 0;
                for (int i = 0; i < Count; i++)
                {
                    // Count mode walks this collection's own entries. Codes that exist only in the
                    // request are never counted.
                    bool islocal = LPUtils.isInstcodeTypeLocal(this[i].Code);
                    if (!(ignoreLocalInstCodes & islocal))
                    {
                        all++;
                        string inc = this[i].Instcode ?? "";
                        // An empty stored value that equals an empty request value still adds to
                        // all but not to equals. In the all-must-match branch such an entry makes
                        // the check fail.
                        if (inc.ToLower().Equals(instcodesFromRequest.getCode(this[i].Code).ToLower()))
                        {
                            if (!string.IsNullOrEmpty(this[i].Instcode))
                            {
                                equals++;
                            }
                            else
                                log.Debug(String.Format("Ignoring empty Instcode {0}.", i + 1));
                        }
                    }
                    else
                        log.Debug(String.Format("   Instcode is local and local Instcodes will be ignored."));
                }
                // A positive minimum needs only that many non-empty matches. Zero or a negative
                // value means every compared entry must match, and at least one entry must have
                // been compared.
                if (iMinIdenticalInstcodes > 0)
                {
                    if (iMinIdenticalInstcodes <= equals)
                    {
                        bReturn = true;
                    }
                    else
                    {
                        log.Debug(string.Format("Necessary amount of identical instcodes ({0}) not reached. Only {1} are identical.", iMinIdenticalInstcodes, equals));
                        bReturn = false;
                    }
                }
                else
                {
                    if (all > 0)
                    {
                        if (all <= equals)
                        {
                            bReturn = true;
                        }
                        else
                        {
                            log.Debug(string.Format("Not all instcodes are identical. Only {0} of {1} are matching.", equals, all));
                            bReturn = false;
                        }
                    }
                    else
                    {
                        log.Debug(string.Format("No instcodes to compare."));
                        bReturn = false;
                    }
                }
            }
            return bReturn;
        }

        /// <summary>
        /// Runs the same two comparison modes as checkSameInstcodes, but returns a graded number
        /// instead of a bool. It returns 0 for no match. In count mode (empty type list) a match
        /// gives 1 when local instcodes were ignored and 2 otherwise. In type-list mode a match
        /// gives 3 when local instcodes were ignored and 4 otherwise.
        /// </summary>
        public int matchesWithType(ASInstCodeAggregate instcodesFromRequest, ArrayList alCheckInstCodeTypes, int iMinIdenticalInstcodes, bool ignoreLocalInstCodes)
        {
            int bReturn = 0;
            if (alCheckInstCodeTypes.Count > 0)
            {
                log.Debug(string.Format("  checking {0} InstCodeTypes...", alCheckInstCodeTypes.Count));
                bool allSameCodes = false;
                for (int i = 0; i < alCheckInstCodeTypes.Count; i++)
                {
                    // This is set to true on every pass, so any non-empty type list starts out as
                    // a match. If every listed type is local and ignored, the result is still 3.
                    allSameCodes = true;
                    bool islocal = LPUtils.isInstcodeTypeLocal((int)alCheckInstCodeTypes[i]);
                    if (!(ignoreLocalInstCodes & islocal))
                    {
                        string instcodeFromVMLM = getCode((int)alCheckInstCodeTypes[i]);
                        if (!instcodeFromVMLM.ToLower().Equals(instcodesFromRequest.getCode((int)alCheckInstCodeTypes[i]).ToLower()) || string.IsNullOrEmpty(instcodeFromVMLM))
                        {
                            log.Debug(string.Format("Required Instcode type {0} does not match with request!", alCheckInstCodeTypes[i]));
                            allSameCodes = false;
                            break;
                        }
                    }
                    else
                        log.Debug(String.Format("   Instcode {0} is local and local Instcodes will be ignored.", alCheckInstCodeTypes[i]));
                }
                if (allSameCodes)
                {
                    if (ignoreLocalInstCodes)
                        bReturn = 3;
                    else
                        bReturn = 4;
                }
            }
            else
            {
                log.Debug("  checking number of matches...");
                int equals = 0;
                int all = 0;
                for (int i = 0; i < Count; i++)
                {
                    bool islocal = LPUtils.isInstcodeTypeLocal(this[i].Code);
                    if (!(ignoreLocalInstCodes & islocal))
                    {
                        all++;
                        string inc = this[i].Instcode ?? "";
                        if (inc.ToLower().Equals(instcodesFromRequest.getCode(this[i].Code).ToLower()))
                        {
                            if (!string.IsNullOrEmpty(this[i].Instcode))
                            {
                                equals++;
                            }
                            else
                                log.Debug(String.Format("Ignoring empty Instcode {0}.", i + 1));
                        }
                    }
                    else
                        log.Debug(String.Format("   Instcode is local and local Instcodes will be ignored."));
                }
                // Same thresholds as the count branch of checkSameInstcodes. When the threshold is
                // missed, bReturn stays 0.
                if (iMinIdenticalInstcodes > 0)
                {
                    if (iMinIdenticalInstcodes <= equals)
                    {
                        if (ignoreLocalInstCodes)
                            bReturn = 1;
                        else
                            bReturn = 2;
                    }
                    else
                    {
                        log.Debug(string.Format("Necessary amount of identical instcodes ({0}) not reached. Only {1} are identical.", iMinIdenticalInstcodes, equals));
                    }
                }
                else
                {
                    if (all > 0)
                    {
                        if (all <= equals)
                        {
                            if (ignoreLocalInstCodes)
                                bReturn = 1;
                            else
                                bReturn = 2;
                        }
                        else
                        {
                            log.Debug(string.Format("Not all instcodes are identical. Only {0} of {1} are matching.", equals, all));
                        }
                    }
                    else
                    {
                        log.Debug(string.Format("No instcodes to compare."));
                    }
                }
            }
            return bReturn;
        }
    }
}
