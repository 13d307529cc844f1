/*
 * Maps field names to target names, either reading pairs from XML nodes or seeding a default set,
 * and looks them up in either direction. lpFieldMap holds one pair and reports lpcProductData when
 * either side is empty. lpFieldMaps is a typed list searched linearly, and each of its lookups
 * returns the first match. Init adds defaults only for field names not yet present, so it can run
 * after loaded entries without overriding them.
 */
using log4net;
using System.Collections;
using System.Reflection;
using System.Xml;

namespace SelvaLix.service
{

    // Fieldmap class
    //

    public class lpFieldMap
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private string sFieldname;
        private string sMappedTo;

        public lpFieldMap()
        {
            sFieldname = "";
            sMappedTo = "";
        }

        public string Fieldname { get => sFieldname; set => sFieldname = value; }
        public string MappedTo { get => sMappedTo; set => sMappedTo = value; }

        /// <summary>
        /// Reads the Fieldname and MappedTo child elements, using "" for either one that is
        /// missing, then returns CheckData's code, so a node lacking either child yields
        /// lpcProductData.
        /// </summary>
        public int ReadFromNodeList(XmlNode item)
        {

            int iResult = lpConnConst.lpcNoError;

            try
            {

                XmlNode childNode;

                childNode = item.SelectSingleNode("Fieldname");
                if (childNode != null)
                {
                    sFieldname = childNode.InnerText;
                }
                else
                {
                    sFieldname = "";
                }

                childNode = item.SelectSingleNode("MappedTo");
                if (childNode != null)
                {
                    sMappedTo = childNode.InnerText;
                }
                else
                {
                    sMappedTo = "";
                }

                iResult = CheckData();
            }

            catch (System.Exception ex)
            {
                log.Error("lpFieldMap.ReadFromNodeList failed with: ", ex);
            }

            return iResult;
        }

        /// <summary>
        /// Returns lpcProductData when either value is empty, and lpcNoError otherwise.
        /// </summary>
        public int CheckData()
        {
            int result = lpConnConst.lpcNoError;

            if (sFieldname == "")
            {
                result = lpConnConst.lpcProductData;
            }

            if (sMappedTo == "")
            {
                result = lpConnConst.lpcProductData;
            }

            return result;
        }

        // Debug
        // log contents to Debug
        public void LogMe(int idx)
        {
            log.Debug("cmcmcmcmcm  content of Fieldmapping " + idx.ToString() + ":");
            log.Debug("  Fieldname    = " + sFieldname);
            log.Debug("  MappedTo     = " + sMappedTo);
            log.Debug("  -------------------------------------------");
        }

    }


    // collection
    //
    public class lpFieldMaps : CollectionBase
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public lpFieldMap this[int index]
        {
            get { return List[index] as lpFieldMap; }

            set { List[index] = value; }
        }

        public void Add(lpFieldMap obj)
        {
            List.Add(obj);
        }

        /// <summary>
        /// Returns MappedTo of the first entry with this field name, or the literal "unknown" when
        /// there is no match.
        /// </summary>
        public string GetMappingFor(string sFieldname)
        {
            string rVal = "unknown";
            lpFieldMap mapedItem = GetFieldMapByName(sFieldname);
            if (mapedItem != null)
            {
                rVal = mapedItem.MappedTo;
            }
            log.Debug("GetMappingFor('" + sFieldname + "') returns '" + rVal + "'");
            return rVal;
        }

        public lpFieldMap GetFieldMapByName(string sFieldname)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].Fieldname == sFieldname)
                {
                    return this[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Reverse lookup; when several entries share a target, the first one in list order wins.
        /// </summary>
        public lpFieldMap GetFieldMapByMapping(string sMapping)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].MappedTo == sMapping)
                {
                    return this[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Uniqueness is checked by field name only, so an existing entry keeps its mapping even
        /// when sMappedTo differs.
        /// </summary>
        public void AddFieldMapIfNotExists(string sFieldname, string sMappedTo)
        {
            if (GetFieldMapByName(sFieldname) == null)
            {
                lpFieldMap newMap = new lpFieldMap();
                newMap.Fieldname = sFieldname;
                newMap.MappedTo = sMappedTo;
                Add(newMap);
            }
        }


        // Initialization methods

        public void Init()
        {
            // Each default is added only when its field name is absent, so repeated calls add
            // nothing and mappings loaded earlier take precedence.
            AddFieldMapIfNotExists("OrderID", "PURCHASE_ID");
            AddFieldMapIfNotExists("RegistrationName1", "REG_NAME");
            AddFieldMapIfNotExists("RegistrationName2", "COMPANY");
            AddFieldMapIfNotExists("RegistrationName3", "LASTNAME");
            AddFieldMapIfNotExists("RegistrationName4", "EMAIL");
            AddFieldMapIfNotExists("Manufacturer", "RESELLER");
            AddFieldMapIfNotExists("InstallationCode", "ADDITIONAL1");
            AddFieldMapIfNotExists("ProductID", "PRODUCT_ID");
            AddFieldMapIfNotExists("Quantity", "QUANTITY");
        }

        public void LogAll()
        {
            log.Debug("MMMMMMMM All Fieldmappings:");
            log.Debug(Count.ToString() + " Fieldmappings...");

            for (int i = 0; i < Count; i++)
            {
                this[i].LogMe(i);
            }
        }
    }
}
