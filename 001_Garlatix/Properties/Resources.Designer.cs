//------------------------------------------------------------------------------
// Strongly typed access to Properties/Resources.resx (the form Visual Studio's ResXFileCodeGenerator
// writes). Add a property here for each new name in the .resx.
//------------------------------------------------------------------------------
namespace Garlatix.AmpManager.Properties
{
    using System.Globalization;
    using System.Resources;

    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                return resourceMan ?? (resourceMan = new ResourceManager("Garlatix.AmpManager.Properties.Resources", typeof(Resources).Assembly));
            }
        }

        internal static CultureInfo Culture { get; set; }

        internal static string Application_Name { get { return ResourceManager.GetString("Application_Name", Culture); } }
        internal static string Confirm_Destroy { get { return ResourceManager.GetString("Confirm_Destroy", Culture); } }
        internal static string Encrypt_None { get { return ResourceManager.GetString("Encrypt_None", Culture); } }
        internal static string Encrypt_TLS { get { return ResourceManager.GetString("Encrypt_TLS", Culture); } }
        internal static string Label_Enable { get { return ResourceManager.GetString("Label_Enable", Culture); } }
        internal static string Lable_Disable { get { return ResourceManager.GetString("Lable_Disable", Culture); } }
        internal static string License_Confirm { get { return ResourceManager.GetString("License_Confirm", Culture); } }
        internal static string License_Expried { get { return ResourceManager.GetString("License_Expried", Culture); } }
        internal static string License_Indefinite { get { return ResourceManager.GetString("License_Indefinite", Culture); } }
        internal static string License_Invalid { get { return ResourceManager.GetString("License_Invalid", Culture); } }
        internal static string License_NoEntry { get { return ResourceManager.GetString("License_NoEntry", Culture); } }
        internal static string License_Title { get { return ResourceManager.GetString("License_Title", Culture); } }
        internal static string Mail_Encode { get { return ResourceManager.GetString("Mail_Encode", Culture); } }
        internal static string Mail_Error_Logon_Account { get { return ResourceManager.GetString("Mail_Error_Logon_Account", Culture); } }
        internal static string Mail_Error_Logon_Password { get { return ResourceManager.GetString("Mail_Error_Logon_Password", Culture); } }
        internal static string Mail_Error_Server_Address { get { return ResourceManager.GetString("Mail_Error_Server_Address", Culture); } }
        internal static string Mail_Error_Server_PortNumber { get { return ResourceManager.GetString("Mail_Error_Server_PortNumber", Culture); } }
        internal static string Mail_Error_Server_Timeout { get { return ResourceManager.GetString("Mail_Error_Server_Timeout", Culture); } }
        internal static string Mail_Error_User_Address { get { return ResourceManager.GetString("Mail_Error_User_Address", Culture); } }
        internal static string Mail_Error_User_Name { get { return ResourceManager.GetString("Mail_Error_User_Name", Culture); } }
        internal static string Mail_Test_Fail { get { return ResourceManager.GetString("Mail_Test_Fail", Culture); } }
        internal static string Mail_Test_Progress { get { return ResourceManager.GetString("Mail_Test_Progress", Culture); } }
        internal static string Mail_Test_Success { get { return ResourceManager.GetString("Mail_Test_Success", Culture); } }
        internal static string Mail_Test_Title { get { return ResourceManager.GetString("Mail_Test_Title", Culture); } }
        internal static string Mail_Title { get { return ResourceManager.GetString("Mail_Title", Culture); } }
        internal static string Menu_About { get { return ResourceManager.GetString("Menu_About", Culture); } }
        internal static string Notify_CrcErrorOccured { get { return ResourceManager.GetString("Notify_CrcErrorOccured", Culture); } }
        internal static string Notify_DetectDfsMove { get { return ResourceManager.GetString("Notify_DetectDfsMove", Culture); } }
        internal static string Notify_DetectOpenAp { get { return ResourceManager.GetString("Notify_DetectOpenAp", Culture); } }
        internal static string Notify_DeviceFirstDetected { get { return ResourceManager.GetString("Notify_DeviceFirstDetected", Culture); } }
        internal static string Notify_DeviceNotFound { get { return ResourceManager.GetString("Notify_DeviceNotFound", Culture); } }
        internal static string Notify_Error_SXSMP { get { return ResourceManager.GetString("Notify_Error_SXSMP", Culture); } }
        internal static string Notify_ExcessiveCommunication { get { return ResourceManager.GetString("Notify_ExcessiveCommunication", Culture); } }
        internal static string Notify_FirmwareChanged { get { return ResourceManager.GetString("Notify_FirmwareChanged", Culture); } }
        internal static string Notify_HighCpuUtilization { get { return ResourceManager.GetString("Notify_HighCpuUtilization", Culture); } }
        internal static string Notify_Level_Alart { get { return ResourceManager.GetString("Notify_Level_Alart", Culture); } }
        internal static string Notify_Level_Info { get { return ResourceManager.GetString("Notify_Level_Info", Culture); } }
        internal static string Notify_Level_Warn { get { return ResourceManager.GetString("Notify_Level_Warn", Culture); } }
        internal static string Notify_Message_RangeError { get { return ResourceManager.GetString("Notify_Message_RangeError", Culture); } }
        internal static string Notify_NoiseFloorOver { get { return ResourceManager.GetString("Notify_NoiseFloorOver", Culture); } }
        internal static string Notify_SaveFail { get { return ResourceManager.GetString("Notify_SaveFail", Culture); } }
        internal static string Notify_SettingChanged { get { return ResourceManager.GetString("Notify_SettingChanged", Culture); } }
        internal static string Notify_SettingDefaulted { get { return ResourceManager.GetString("Notify_SettingDefaulted", Culture); } }
        internal static string Notify_Title { get { return ResourceManager.GetString("Notify_Title", Culture); } }
        internal static string Notify_TooManyStations { get { return ResourceManager.GetString("Notify_TooManyStations", Culture); } }
        internal static string Notify_Unit_CrcErrorOccured { get { return ResourceManager.GetString("Notify_Unit_CrcErrorOccured", Culture); } }
        internal static string Notify_Unit_ExcessiveCommunication { get { return ResourceManager.GetString("Notify_Unit_ExcessiveCommunication", Culture); } }
        internal static string Notify_Unit_HighCpuUtilization { get { return ResourceManager.GetString("Notify_Unit_HighCpuUtilization", Culture); } }
        internal static string Notify_Unit_NoiseFloorOver { get { return ResourceManager.GetString("Notify_Unit_NoiseFloorOver", Culture); } }
        internal static string Notify_Unit_TooManyStations { get { return ResourceManager.GetString("Notify_Unit_TooManyStations", Culture); } }
        internal static string Role_Admin { get { return ResourceManager.GetString("Role_Admin", Culture); } }
        internal static string Role_User { get { return ResourceManager.GetString("Role_User", Culture); } }
        internal static string Site_Error_PortNumber { get { return ResourceManager.GetString("Site_Error_PortNumber", Culture); } }
        internal static string Site_SaveFail { get { return ResourceManager.GetString("Site_SaveFail", Culture); } }
        internal static string Site_Title { get { return ResourceManager.GetString("Site_Title", Culture); } }
        internal static string User_DeleteConfirm { get { return ResourceManager.GetString("User_DeleteConfirm", Culture); } }
        internal static string User_Error_Address { get { return ResourceManager.GetString("User_Error_Address", Culture); } }
        internal static string User_Error_Id_Duplicated { get { return ResourceManager.GetString("User_Error_Id_Duplicated", Culture); } }
        internal static string User_Error_Password { get { return ResourceManager.GetString("User_Error_Password", Culture); } }
        internal static string User_SaveFail { get { return ResourceManager.GetString("User_SaveFail", Culture); } }
        internal static string User_Title { get { return ResourceManager.GetString("User_Title", Culture); } }
    }
}
