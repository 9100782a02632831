using System.Linq;
using System.Windows.Forms;
using Xml2CSharp;

namespace MelreLor
{
    /// <summary>
    /// The module's general parameters that its stop and status frames carry (ESMDevice).
    /// </summary>
    public class GeneralParameters
    {
        public CurrentValuesG1 CurrentValuesG1 { get; } = new CurrentValuesG1();
        public StopRunningConditionEx StopRunningConditionEx { get; } = new StopRunningConditionEx();
    }

    public class CurrentValuesG1
    {
        public ushort StopRunningCondition { get; set; }
    }

    /// <summary>The extension of the stop condition; null while the module has none.</summary>
    public class StopRunningConditionEx
    {
        public ushort? Value { get; set; }
    }

    /// <summary>
    /// One named value of a protocol parameter: Code holds its decimal values separated by ';'.
    /// </summary>
    public class EnumItem
    {
        public string DisplayedString { get; set; }
        public string Code { get; set; }
    }

    /// <summary>
    /// The ESM protocol's parameters by name: a setting in the module's flash (Address, BitIndex,
    /// BitSize, as the catalogue's params), or a reported value whose options name its values.
    /// </summary>
    public static class ProtocolHelper
    {
        private static readonly Param[] parameters =
        {
            new Param { Name = "in1_function", Address = 0x20, BitSize = 8 },
            new Param { Name = "LastStopRunningCondition", ComboboxOptions = new[] { new Option { OptionName = "Команда Стоп", ValueText = "0" } } },
        };

        public static Param GetParameter(string name)
        {
            return parameters.First(x => x.Name == name);
        }

        public static EnumItem[] GetEnumItems(this Param param)
        {
            return param.ComboboxOptions.Select(x => new EnumItem { DisplayedString = x.OptionName, Code = x.ValueText }).ToArray();
        }
    }

    /// <summary>
    /// Names of the states a module's control word reports: none (0), in progress (2), done
    /// (3), error (4), blocked (5).
    /// </summary>
    public static class ModuleController
    {
        private static readonly EnumItem[] controlByUshortStateNames = new[] { "Нет", "Есть", "Выполняется", "Выполнено", "Ошибка", "Заблокировано" }
            .Select(x => new EnumItem { DisplayedString = x }).ToArray();

        public static EnumItem[] GetControlByUshortStateNames(Device.DeviceType deviceType)
        {
            return controlByUshortStateNames;
        }
    }

    /// <summary>The service panels' car-data graph (declared by them, not shown).</summary>
    public class CarDataGraphControl : UserControl
    {
    }
}
