using System;
using System.CodeDom.Compiler;
using System.Configuration;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace PhotoLabQc.Properties
{

    [GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "18.7.0.0")]
    [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    internal sealed partial class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("COM1")]
        public string ComPort
        {
            get
            {
                return (string)this["ComPort"];
            }
            set
            {
                this["ComPort"] = (object)value;
            }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("9600")]
        public string Baud
        {
            get
            {
                return (string)this["Baud"];
            }
            set
            {
                this["Baud"] = (object)value;
            }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("0")]
        public short Densitometer
        {
            get
            {
                return (short)this["Densitometer"];
            }
            set
            {
                this["Densitometer"] = (object)value;
            }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("10")]
        public short ChartCount
        {
            get
            {
                return (short)this["ChartCount"];
            }
            set
            {
                this["ChartCount"] = (object)value;
            }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("False")]
        public bool ShowChart
        {
            get
            {
                return (bool)this["ShowChart"];
            }
            set
            {
                this["ShowChart"] = (object)value;
            }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string ChartSaveFolder
        {
            get
            {
                return (string)this["ChartSaveFolder"];
            }
            set
            {
                this["ChartSaveFolder"] = (object)value;
            }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string DataFile
        {
            get
            {
                return (string)this["DataFile"];
            }
            set
            {
                this["DataFile"] = (object)value;
            }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("False")]
        public bool OpenPort
        {
            get
            {
                return (bool)this["OpenPort"];
            }
            set
            {
                this["OpenPort"] = (object)value;
            }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string UserName
        {
            get
            {
                return (string)this["UserName"];
            }
            set
            {
                this["UserName"] = (object)value;
            }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string KeyCode
        {
            get
            {
                return (string)this["KeyCode"];
            }
            set
            {
                this["KeyCode"] = (object)value;
            }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("00000000-0000-0000-0000-000000000000")]
        public Guid SelectedLabId
        {
            get
            {
                return (Guid)this["SelectedLabId"];
            }
            set
            {
                this["SelectedLabId"] = (object)value;
            }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string MainWindowPlacement
        {
            get
            {
                return (string)this["MainWindowPlacement"];
            }
            set
            {
                this["MainWindowPlacement"] = (object)value;
            }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("00000000-0000-0000-0000-000000000000")]
        public Guid SiteId
        {
            get
            {
                return (Guid)this["SiteId"];
            }
            set
            {
                this["SiteId"] = (object)value;
            }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        public DateTime LastCheck
        {
            get
            {
                return (DateTime)this["LastCheck"];
            }
            set
            {
                this["LastCheck"] = (object)value;
            }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string BackupLocation
        {
            get
            {
                return (string)this["BackupLocation"];
            }
            set
            {
                this["BackupLocation"] = (object)value;
            }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("False")]
        public bool Verified
        {
            get
            {
                return (bool)this["Verified"];
            }
            set
            {
                this["Verified"] = (object)value;
            }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string LastBackupFile
        {
            get
            {
                return (string)this["LastBackupFile"];
            }
            set
            {
                this["LastBackupFile"] = (object)value;
            }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("0")]
        public int Labs
        {
            get
            {
                return (int)this["Labs"];
            }
            set
            {
                this["Labs"] = (object)value;
            }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        public DateTime LastBackup
        {
            get
            {
                return (DateTime)this["LastBackup"];
            }
            set
            {
                this["LastBackup"] = (object)value;
            }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string InputWindowPlacement
        {
            get
            {
                return (string)this["InputWindowPlacement"];
            }
            set
            {
                this["InputWindowPlacement"] = (object)value;
            }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string DensWindowPlacement
        {
            get
            {
                return (string)this["DensWindowPlacement"];
            }
            set
            {
                this["DensWindowPlacement"] = (object)value;
            }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        public DateTime ExpiryDate
        {
            get
            {
                return (DateTime)this["ExpiryDate"];
            }
            set
            {
                this["ExpiryDate"] = (object)value;
            }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("False")]
        public bool CheckForUpdates
        {
            get
            {
                return (bool)this["CheckForUpdates"];
            }
            set
            {
                this["CheckForUpdates"] = (object)value;
            }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string Owner
        {
            get
            {
                return (string)this["Owner"];
            }
            set
            {
                this["Owner"] = (object)value;
            }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("False")]
        public bool CanUpDate
        {
            get
            {
                return (bool)this["CanUpDate"];
            }
            set
            {
                this["CanUpDate"] = (object)value;
            }
        }
    }
}
