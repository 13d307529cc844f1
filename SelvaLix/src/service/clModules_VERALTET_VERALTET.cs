/*
 * Keeps a list of clModule_VERALTET objects loaded from an XML file and looks them up by module
 * number. ReadModules needs Path set first. It parses each Module element under a Product's
 * Modules child into a new entry. It then adds one entry per Product ID, flagged with IsProductId,
 * or flags an existing entry that already has that number. The string indexer's getter, findModule
 * and ModulenumberAlreadyExists search linearly by ModuleNumber and stop at the first match.
 */
using System;
using System.Reflection;
using System.Collections;
using log4net;
using System.Xml;
using System.IO;
using PelteLinMySQL.NET;

namespace SelvaLix.service
{
    public class clModules_VERALTET_VERALTET : ArrayList
    {
        static private ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private string sPath;

        public clModules_VERALTET_VERALTET()
        {
            sPath = "";
        }

        /// <summary>
        /// Casts with as, so an item that is not a clModule_VERALTET, which the inherited
        /// ArrayList.Add accepts, reads as null.
        /// </summary>
        public new clModule_VERALTET this[int index]
        {
            get { return base[index] as clModule_VERALTET; }
            set { base[index] = value; }
        }

        public string Path
        {
            get { return sPath; }
            set { sPath = value; }
        }

        public clModule_VERALTET this[string moduleId]
        {
            get
            {
                clModule_VERALTET module;
                for (int i = 0; i < this.Count; i++)
                {
                    module = this[i];
                    if (module.ModuleNumber == moduleId)
                    {
                        return module;
                    }
                }
                return null;
            }
            // Replaces every entry whose number matches, not only the first; when none matches,
            // nothing is added.
            set
            {
                for (int i = 0; i < this.Count; i++)
                {
                    if (this[i].ModuleNumber == moduleId)
                    {
                        this[i] = value;
                    }
                }
            }
        }

        /// <summary>
        /// Returns 0 on success, 3002 when the file does not exist and 3003 when a Product lacks
        /// ProductID, and can also pass on a readFromNodeList result. Exceptions from
        /// XmlDocument.Load are not caught and reach the caller. Entries are appended, so a second
        /// call keeps the modules of the first.
        /// </summary>
        public int ReadModules()
        {
            int iReturn = 0;

            XmlDocument xml = new XmlDocument();
            // A null XmlResolver stops Load from fetching external DTDs or entities that the file
            // refers to.
            xml.XmlResolver = null;

            if (File.Exists(this.sPath))
            {
                xml.Load(this.sPath);

                XmlNodeList xnlProducts = xml.GetElementsByTagName("Product");
                clModule_VERALTET module;
                string sModuleName = "";
                for (int i = 0; i < xnlProducts.Count; i++)
                {
                    if (xnlProducts.Item(i).SelectSingleNode("ProductName") != null)
                    {
                        sModuleName = xnlProducts.Item(i).SelectSingleNode("ProductName").InnerText;
                    }

                    for (int iChild = 0; iChild < xnlProducts.Item(i).ChildNodes.Count; iChild++)
                    {
                        // Only direct Modules children of each Product, and their direct Module
                        // children, are read. ModuleName is assigned after reading because
                        // readFromNodeList does not fill it.
                        if (xnlProducts.Item(i).ChildNodes.Item(iChild).Name == "Modules")
                        {
                            for (int iModule = 0; iModule < xnlProducts.Item(i).ChildNodes.Item(iChild).ChildNodes.Count; iModule++)
                            {
                                if (xnlProducts.Item(i).ChildNodes.Item(iChild).ChildNodes.Item(iModule).Name == "Module")//its a module with data!
                                {
                                    module = new clModule_VERALTET();
                                    iReturn = module.readFromNodeList(xnlProducts.Item(i).ChildNodes.Item(iChild).ChildNodes.Item(iModule), false);
                                    module.ModuleName = sModuleName;
                                    this.Add(module);
                                }
                            }
                        }
                    }
                }

                // Runs after all modules are read, so a ProductID equal to a module number flags
                // that module instead of adding a duplicate. Example: a product with ID "100" and
                // a module numbered "100" give one entry with IsProductId true.
                for (int i = 0; i < xnlProducts.Count; i++)
                {
                    if (xnlProducts.Item(i).SelectSingleNode("ProductID") != null)
                    {
                        if (!this.ModulenumberAlreadyExists(xnlProducts.Item(i).SelectSingleNode("ProductID").InnerText))
                        {
                            module = new clModule_VERALTET();
                            module.ModuleNumber = xnlProducts.Item(i).SelectSingleNode("ProductID").InnerText;
                            if (xnlProducts.Item(i).SelectSingleNode("ProductName") != null)
                            {
                                module.ModuleName = xnlProducts.Item(i).SelectSingleNode("ProductName").InnerText;
                            }

                            module.IsProductId = true;
                            this.Add(module);
                        }
                        else
                        {
                            this[xnlProducts.Item(i).SelectSingleNode("ProductID").InnerText].IsProductId = true;
                        }
                    }
                    else
                    {
                        // A missing ProductID is logged, and the loop goes on with the next
                        // product.
                        iReturn = 3003;
                        log.Error("clModules_VERALTET.ReadModules failed: unsufficient project data!");
                    }
                }
            }
            else
            {
                iReturn = 3002;
                log.Error("clModules_VERALTET.ReadModules failed: file '" + this.sPath + "' doesn't exist!");
            }
            return iReturn;
        }

        private bool ModulenumberAlreadyExists(string number)
        {
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].ModuleNumber == number)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same lookup as the string getter, but compares with Equals; returns null when no module
        /// matches.
        /// </summary>
        public clModule_VERALTET findModule(string module)
        {
            clModule_VERALTET tmp_module = null;
            foreach (clModule_VERALTET oModule in this)
            {
                if (oModule.ModuleNumber.Equals(module))
                {
                    tmp_module = oModule;
                    break;
                }
            }
            return tmp_module;
        }
    }
}
