/*
 * Identifiers for the program's function modules, from recovery through backup and restore, with
 * zero marking an invalid module.
 */
namespace SyroMex.DraveBexBackpMac
{
	public enum FunctionModuleID
	{
		kFunctionModuleID_Invalid,
		kFunctionModuleID_Recovery,
		kFunctionModuleID_Transfer,
		kFunctionModuleID_Clone,
		kFunctionModuleID_Repair,
		kFunctionModuleID_Eraser,
		kFunctionModuleID_Unlock,
		kFunctionModuleID_BackupRestore,
		kFunctionModuleID_NewBackupRestore
	}
}
