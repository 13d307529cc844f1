using log4net;
using PelteLin.NET;
using System.Reflection;
namespace SelvaLix.service
{
	/// <summary>
	/// The Collection of the activations
	/// </summary>
	public class WASActivations : PelteLinObjects
	{
		#region class methods
		/// <summary>
		/// Rolls back one use for every activation whose AckType is 2; all other entries are left
		/// untouched.
		/// </summary>
		public bool doRollbackByAcknowledge(SJDBProperty dbp)
			{
			bool bOk = true;
			foreach (WASActivation was in this)
				{
				if (was.getFieldByName("AckType").AsInteger == 2)
					bOk = bOk && was.removeTry(dbp);
				}
			return (bOk);
			}
		#endregion class methods

		#region class properties
		#endregion class properties

		public WASActivations()
			: base(new WASActivation().GetType())
			{
			InitBlock();
			if (log.IsDebugEnabled)
				{
				}
			// The field list below defines the columns of tblWASActivation, so names, types and
			// lengths must match the table.
			FieldDefs.Tablename = "tblWASActivation";
			FieldDefs.add("idWASActivation"
						  ,(int)SJDBFieldDef.Types.T_INT,4,false);
			FieldDefs.add("Projectname"
						  ,(int)SJDBFieldDef.Types.T_STRING,1,true,100);
			/// <summary>
			/// Der Wert für das Module wird in der Lizenzdatei des Moduls erfasst.
			/// Diese Angabe ist erforderlich damit die Software dem entsprechenden Projektteil
			/// zugeordnet werden kann.
			/// </summary>
			FieldDefs.add("ModuleID"
						  ,(int)SJDBFieldDef.Types.T_STRING,1,true,50);
			FieldDefs.add("Keytype"
						  ,(int)SJDBFieldDef.Types.T_INT,1,true);
			FieldDefs.add("Entrykey"
						  ,(int)SJDBFieldDef.Types.T_STRING,1,true,255);
			/// <summary>
			/// Gibt an, ob der Schlüssel gesperrt ist (ja = 1, nein = 0)
			/// </summary>
			FieldDefs.add("IsLocked"
						  ,(int)SJDBFieldDef.Types.T_BOOL,1,true);
			/// <summary>
			/// Gibt an, wie oft der Key schon verwendet wurde.
			/// </summary>
			FieldDefs.add("Tries"
						  ,(int)SJDBFieldDef.Types.T_INT,1,true);
			/// <summary>
			/// Maximale Anzahl von Aktivierungen pro Entrykey.
			/// </summary>
			FieldDefs.add("MaxTries"
						  ,(int)SJDBFieldDef.Types.T_INT,1,true);
			/// <summary>
			///  Anzahl Tage vor Lizenzende, ab der Lizenz geprüft und erneuert wird.
			/// </summary>
			FieldDefs.add("CheckLicenceDays"
						  ,(int)SJDBFieldDef.Types.T_INT,1,true);
			// ExternalGroup and ExternalId allow at most 50 characters each.
			FieldDefs.add("ExternalGroup"
						  ,(int)SJDBFieldDef.Types.T_STRING,1,true,50);
			FieldDefs.add("ExternalId"
						  ,(int)SJDBFieldDef.Types.T_STRING,1,true,50);
			FieldDefs.add("Notice"
						  ,(int)SJDBFieldDef.Types.T_STRING,1,true,8000);
			FieldDefs.add("Created"
						  ,(int)SJDBFieldDef.Types.T_DATETIME,1,true);
			FieldDefs.add("CreatedBy"
						  ,(int)SJDBFieldDef.Types.T_STRING,1,true,40);
			FieldDefs.add("Modified"
						  ,(int)SJDBFieldDef.Types.T_DATETIME,1,true);
			FieldDefs.add("ModifiedBy"
						  ,(int)SJDBFieldDef.Types.T_STRING,1,true,40);
			FieldDefs.add("Reseller"
						  ,(int)SJDBFieldDef.Types.T_STRING,1,true,255);
			// IsAbused is an integer, not a bool; checkKeyOk treats only the value 1 as abused.
			FieldDefs.add("IsAbused"
						  ,(int)SJDBFieldDef.Types.T_INT,1,true);
			FieldDefs.add("ExpiresAt"
						  ,(int)SJDBFieldDef.Types.T_DATETIME,1,true);
			FieldDefs.add("ExpiresAfterDays"
						  ,(int)SJDBFieldDef.Types.T_INT,1,true);
			FieldDefs.add("LicenceInfo"
						  ,(int)SJDBFieldDef.Types.T_STRING,1,true,1000);
			// MaxVersion is compared with the caller's version in checkKeyOk; a key whose
			// MaxVersion is outdated is rejected with -5.
			FieldDefs.add("MaxVersion",(int) SJDBFieldDef.Types.T_STRING,1,true,50);
			}
		#region overrides of PelteLinObject

		private void InitBlock()
			{
			}
		#endregion
		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		}
	}
