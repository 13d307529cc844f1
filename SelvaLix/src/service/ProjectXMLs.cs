/*
 * Keeps a list of ProjectXML entries and finds one by licence id or source file path, returning
 * the first match or null. On the first read of MainProject it picks and caches a main project.
 */
using System.Collections.Generic;
using System.Reflection;
using log4net;


namespace SelvaLix.service
{
    public class ProjectXMLs  {
        private List<ProjectXML> allProjectXML = new List<ProjectXML>();
        /// <summary>
        /// Stays null until MainProject is first read. Add does not clear it, so entries added
        /// afterwards never change the cached choice.
        /// </summary>
        private ProjectXML myMainProjectXML = null;
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public ProjectXML MainProject  {
            get {
                if (myMainProjectXML == null) {
                    // With an empty list this stays null, so every later read scans again.
                    setMainProject();
                }
                return myMainProjectXML;
            }
        }

        public int Count  {
            get { return allProjectXML.Count; }
        }

      
        /// <summary>
        /// Returns the live list, so changes made through it alter this collection.
        /// </summary>
        public List<ProjectXML> AllProjectXML  {
            get {return allProjectXML;}
        }


        public void Add(ProjectXML pxml)  {
            allProjectXML.Add(pxml);
        }


        public ProjectXML getProjectXMLwithDBId(int idPLicence) {
            ProjectXML retP = null;
            foreach (ProjectXML p in allProjectXML) {
                if (p.idPLicence == idPLicence) {
                    retP = p;
                    break;
                }
            }
            return retP;
        }



        public ProjectXML getProjectXMLbyFilepath(string filename)  {
            ProjectXML retP = null;
            foreach (ProjectXML p in allProjectXML)
            {
                if (p.SourceFile == filename)
                {
                    retP = p;
                    break;
                }
            }
            return retP;
        }


        private void setMainProject()
        {
            foreach (ProjectXML p in allProjectXML)
            {
                // Falls back to the first entry. For [A, B(isMain), C] the result is B; for [A, C]
                // it stays A.
                if (myMainProjectXML == null)
                {
                    myMainProjectXML = p;
                }
                if (p.isMain)
                {
                    myMainProjectXML = p;
                    break;
                }
            }
            
        }
    }
}
