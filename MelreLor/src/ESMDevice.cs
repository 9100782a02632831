namespace MelreLor
{
    /// <summary>
    /// An ESM module on USB (USBDeviceProvider_ESM). Its settings data is the module's flash, and
    /// the work on the module goes through the provider's tasks.
    /// </summary>
    public class ESMDevice : Device
    {
        /// <summary>A device to read a module's info into, before the module's GUID is known.</summary>
        public ESMDevice() : base(null, null, null)
        {
        }

        public override DeviceType Type
        {
            get { return DeviceType.ESM; }
        }

        /// <summary>The module's general parameters, which its stop and status frames carry.</summary>
        public GeneralParameters GeneralParameters { get; } = new GeneralParameters();

        /// <summary>The service window shows the module's state panel.</summary>
        public override void CreateServicePanel(DeviceService service)
        {
            service.CreateUnopenableService("State", (int)DataType.Data_Status, 0, false, typeof(ESMServiceControl_State), Priority.High);
        }

        public override UtilityType[] UtilityTypes
        {
            get { return new[] { UtilityType.Licensing }; }
        }
        /// <summary>Licensing opens the module's licensing window (inData: its owner), which reads the module's licences anew.</summary>
        public override bool ExecuteUtility(UtilityType type, object inData, out object outData)
        {
            if (type != UtilityType.Licensing)
                return base.ExecuteUtility(type, inData, out outData);
            outData = null;
            lastLicensedState = null;
            Licensing licensing = new Licensing(this);
            licensing.LoadDeviceInfo();
            licensing.Show(inData as System.Windows.Forms.IWin32Window);
            return true;
        }
        /// <summary>One panel: the params that Settings built for the module, named after their mode.</summary>
        public override LicenseParametersPanel[] LicenseParametersPanels
        {
            get
            {
                LicenseParametersPanel panel = new LicenseParametersPanel
                {
                    Name = DeviceSettings?.Mode?.ModeName ?? Name, Parameters = DeviceSettings?.Parameters ?? new Xml2CSharp.Params(),
                    Dock = System.Windows.Forms.DockStyle.Fill, AutoScroll = true, NameHeight = 20, SeparatorHeight = 2
                };
                lastLicensedParameters = new System.Collections.Generic.Dictionary<string, Xml2CSharp.Params> { { panel.Name, panel.Parameters } };
                return new[] { panel };
            }
        }

        /// <summary>The settings that Settings built for the module.</summary>
        public DeviceSettings StoredDeviceSettings
        {
            get { return DeviceSettings; }
        }

        /// <summary>Writes the settings data to the module's flash, now or when Apply is pressed.</summary>
        public void WriteSettings(bool atApply, bool removeTheSameTasks)
        {
            AddTask(DataType.Data_Settings, DeviceTask.Type.Set, atApply ? DeviceTask.Trigger.AtApply : DeviceTask.Trigger.Immidiatelly, 0, "Settings", null,
                GetData(DataType.Data_Settings), DataLocation.Device, null, 10000, removeTheSameTasks);
        }

        /// <summary>Sends a command frame to the module, which answers with its status.</summary>
        public void Exec(byte[] data)
        {
            AddTask(DataType.Data_Status, DeviceTask.Type.Exec, DeviceTask.Trigger.Immidiatelly, 0, "Exec", null, data, DataLocation.Device, null, 10000, false);
        }
    }
}
