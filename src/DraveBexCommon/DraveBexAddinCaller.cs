/*
 * Turns an addin id string into a native function-module id and asks DraveBexConKit to launch that
 * module. DraveBexConKit tries a download if the launch fails. When both fail, a localized
 * information box names the addin as unavailable. The launch result is always returned to the
 * caller.
 */
using SyroMex.DraveBexBackpMac;
using Syromex.DraveBex.Common.MsgBox;

namespace DraveBexCommon
{
	public class DraveBexAddinCaller : ZALRELIN.Addins.IAddinClientCaller
	{
		public bool RunAddin(string addinId , bool exitCurrent)
		{
            FunctionModuleID moduleId;
			// Ids are matched exactly and case-sensitively. The last listed id and any unknown id
			// both map to the invalid module id, which is still passed to the launcher rather than
			// rejected here.
			switch(addinId)
			{
			case "com.syromex.drfonemac.recovery":
				moduleId = FunctionModuleID.kFunctionModuleID_Recovery;
				break;
			case "com.syromex.drfonemac.backuprestore":
                moduleId = FunctionModuleID.kFunctionModuleID_BackupRestore;
				break;
			case "com.syromex.drfonemac.eraser":
                moduleId = FunctionModuleID.kFunctionModuleID_Eraser;
				break;
			case "com.syromex.drfonemac.repair":
                moduleId = FunctionModuleID.kFunctionModuleID_Repair;
				break;
			case "com.syromex.drfonemac.unlock":
                moduleId = FunctionModuleID.kFunctionModuleID_Unlock;
				break;
			case "com.syromex.drfonemac.clone":
                moduleId = FunctionModuleID.kFunctionModuleID_Clone;
				break;
			case "com.syromex.drfonemac.transfer":
                moduleId = FunctionModuleID.kFunctionModuleID_Transfer;
				break;
            case "com.syromex.drfonemac.newbackuprestore":
				moduleId = FunctionModuleID.kFunctionModuleID_NewBackupRestore;
				break;
            case "com.syromex.drfonemac.socialapp":
                moduleId =FunctionModuleID.kFunctionModuleID_Invalid;
                break;
            default:
				moduleId = FunctionModuleID.kFunctionModuleID_Invalid;
				break;
			}
		
		
			// The result is true if either the native launch or the fallback download call
			// reported success.
			bool result = DraveBexConKit.launchAppWithFunctionId(moduleId);
            if (!result)
            {
                // The template's {0} is filled with the raw addin id, not a display name.
                var showMsg = DORLAVIO.Localization.ML.GetText("INF_NoOtherSubmodel", "{0} is not available now, please download it first.");
                MsgBox.Show(null, string.Format(showMsg, addinId),
                    MsgBoxType.OK, System.Windows.Forms.MessageBoxIcon.Information);
            }
            return result;

        }
    }
}
