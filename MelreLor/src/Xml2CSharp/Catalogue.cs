using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using MelreLor;

namespace Xml2CSharp
{
	/// <summary>
	/// The vehicle catalogue (Properties.Settings.Default.CommonXmlFileName). As in
	/// XmlSerializations.cs, attributes bind as raw text; the typed members the program reads are
	/// converted from it. Numbers are hex ("0x0101" or "0101"), an absent one reads as null or 0.
	/// </summary>
	[XmlRoot(ElementName="ImmoControl")]
	public class ImmoControl {
		[XmlElement(ElementName="IDSettings")]
		public List<IDSettingsType> IDSettings { get; set; } = new List<IDSettingsType>();

		public void Load(string path) {
			using (FileStream stream = File.OpenRead(path))
				IDSettings = ((ImmoControl)new XmlSerializer(typeof(ImmoControl)).Deserialize(stream)).IDSettings;
		}

		internal static uint? Number(string text) {
			return String.IsNullOrWhiteSpace(text) ? (uint?)null : Utils.X2UInt32(text);
		}

		internal static string Text(uint? value) {
			return value == null ? null : "0x" + ((uint)value).ToString("X");
		}
	}

	/// <summary>
	/// One way of reading the car and kit IDs (from which device), with the catalogue that goes
	/// with it. Its car IDs run from StartCarID up to StartCarID + ModificationMaximum.
	/// </summary>
	public class IDSettingsType {
		[XmlArray(ElementName="Manufacturiers")]
		[XmlArrayItem(ElementName="Manufacturier")]
		public Manufacturier[] Manufacturiers { get; set; }
		[XmlElement(ElementName="GeneralSettings")]
		public GeneralSettings GeneralSettings { get; set; }
		[XmlAttribute(AttributeName="CarIDSourceDevice")]
		public USBDevice.DeviceType CarIDSourceDevice { get; set; }
		[XmlAttribute(AttributeName="KitIDSourceDevice")]
		public USBDevice.DeviceType KitIDSourceDevice { get; set; }
		[XmlElement(ElementName="TestKitID")]
		public int[] TestKitIDArray { get; set; }
		[XmlAttribute(AttributeName="StartCarID")]
		public string StartCarID { get; set; }
		[XmlAttribute(AttributeName="ModificationMaximum")]
		public string ModificationMaximum { get; set; }

		/// <summary>Every model of every manufacturier.</summary>
		[XmlIgnore]
		public Model[] Models { get { return Manufacturiers?.SelectMany(x => x.Models ?? new Model[0]).ToArray(); } }
	}

	/// <summary>Modifications for car IDs that have no entry of their own.</summary>
	public class GeneralSettings {
		[XmlArray(ElementName="Manufacturiers")]
		[XmlArrayItem(ElementName="Manufacturier")]
		public Manufacturier[] Manufacturiers { get; set; }

		[XmlIgnore]
		public Model[] Models { get { return Manufacturiers?.SelectMany(x => x.Models ?? new Model[0]).ToArray(); } }
	}

	public class Manufacturier {
		[XmlAttribute(AttributeName="Name")]
		public string Name { get; set; }
		[XmlArray(ElementName="Models")]
		[XmlArrayItem(ElementName="Model")]
		public Model[] Models { get; set; }
	}

	public class Model {
		[XmlAttribute(AttributeName="Name")]
		public string Name { get; set; }
		/// <summary>1 for a kit: its modifications' Id is the highest kit ID they serve.</summary>
		[XmlAttribute(AttributeName="IsKit")]
		public int IsKit { get; set; }
		[XmlArray(ElementName="Modifications")]
		[XmlArrayItem(ElementName="Modification")]
		public Modification[] Modifications { get; set; }
	}

	/// <summary>
	/// Found by one of four ID rules: CarId, CarIdMask (tokens of '0' for any hex digit and '1'),
	/// CarIdSearch (hex IDs) or CarIdRange (two hex bounds), all space-separated.
	/// </summary>
	public class Modification {
		[XmlAttribute(AttributeName="Id")]
		public string Id { get; set; }
		[XmlAttribute(AttributeName="CarId")]
		public string CarIdText { get; set; }
		[XmlIgnore]
		public ushort CarId { get { return (ushort)(ImmoControl.Number(CarIdText) ?? 0); } set { CarIdText = ImmoControl.Text(value); } }
		[XmlAttribute(AttributeName="CarIdMask")]
		public string CarIdMask { get; set; }
		[XmlAttribute(AttributeName="CarIdSearch")]
		public string CarIdSearch { get; set; }
		[XmlAttribute(AttributeName="CarIdRange")]
		public string CarIdRange { get; set; }
		[XmlArray(ElementName="Adapters")]
		[XmlArrayItem(ElementName="Adapter")]
		public Adapter[] Adapters { get; set; }
	}

	public enum AdapterType { ADAPTER, KIT }
	public enum AdapterType2 { ANY }

	/// <summary>The settings of one kind of device (AdapterId is the device's Name).</summary>
	public class Adapter {
		[XmlAttribute(AttributeName="AdapterId")]
		public string AdapterId { get; set; }
		[XmlAttribute(AttributeName="Default")]
		public bool Default { get; set; }
		[XmlAttribute(AttributeName="BetaVersion")]
		public bool BetaVersion { get; set; }
		[XmlAttribute(AttributeName="Type")]
		public string TypeText { get; set; }
		[XmlIgnore]
		public AdapterType? Type { get { return TypeText == null ? (AdapterType?)null : (AdapterType)Enum.Parse(typeof(AdapterType), TypeText); } }
		[XmlAttribute(AttributeName="Type2")]
		public string Type2Text { get; set; }
		[XmlIgnore]
		public AdapterType2? Type2 { get { return Type2Text == null ? (AdapterType2?)null : (AdapterType2)Enum.Parse(typeof(AdapterType2), Type2Text); } }
		[XmlAttribute(AttributeName="IOMap_SetID")]
		public string IOMap_SetIDText { get; set; }
		[XmlIgnore]
		public uint? IOMap_SetID { get { return ImmoControl.Number(IOMap_SetIDText); } }
		[XmlArray(ElementName="Modes")]
		[XmlArrayItem(ElementName="Mode")]
		public Mode[] Modes { get; set; }
		[XmlElement(ElementName="AdditionalSettings")]
		public AdditionalSettings[] AdditionalSettings { get; set; }
	}

	public class Mode {
		private Params parameters;
		private Param[] catalogue;

		[XmlAttribute(AttributeName="ModeName")]
		public string ModeName { get; set; }

		/// <summary>
		/// Loading a device's settings changes these params in place; the catalogue's own copy is
		/// kept on first use so that Reset can bring it back.
		/// </summary>
		[XmlElement(ElementName="Parameters")]
		public Params Parameters {
			get {
				if (catalogue == null && parameters != null)
					catalogue = parameters.ParamList.Select(x => x.Copy()).ToArray();
				return parameters;
			}
			set { parameters = value; catalogue = null; }
		}

		public void Reset() {
			if (catalogue != null)
				parameters.ParamList = catalogue.Select(x => x.Copy()).ToArray();
		}
	}

	public class Params {
		public Params() : this(0) { }

		public Params(int count) {
			ParamList = new Param[count];
		}

		[XmlAttribute(AttributeName="Name")]
		public string Name { get; set; }
		[XmlElement(ElementName="Param")]
		public Param[] ParamList { get; set; }

		/// <summary>
		/// The same params as a list, as the settings panels read them; each param's Index is
		/// its place in this list.
		/// </summary>
		[XmlIgnore]
		public List<Param> Param {
			get {
				for (int i = 0; i < ParamList.Length; i++)
					ParamList[i].Index = i;
				return ParamList.ToList();
			}
		}

		/// <summary>
		/// These (general) params after the main ones; a main param overrides a general one of
		/// the same name unless keepOverridden, and generalFirst puts these first.
		/// </summary>
		public Params MergeWithMainParams(Params main, bool generalFirst, bool keepOverridden) {
			Param[] mainList = main != null ? main.ParamList : new Param[0];
			Param[] general = keepOverridden ? ParamList : ParamList.Where(x => !mainList.Any(m => m.Name == x.Name)).ToArray();
			return new Params { ParamList = generalFirst ? general.Concat(mainList).ToArray() : mainList.Concat(general).ToArray() };
		}

		/// <summary>Whether every one of these params was last found licensed (see Param.IsValid).</summary>
		[XmlIgnore]
		public bool IsValid { get { return ParamList.All(x => x.IsValid); } }
	}

	/// <summary>
	/// A setting held in BitSize bits from BitIndex of the settings byte at Address. Option
	/// values, BitDefaultValue and the forced values are device values as Device.GetValue gives
	/// them: address, bit index, bit size and the setting itself in one number.
	/// </summary>
	public class Param {
		[XmlAttribute(AttributeName="Name")]
		public string Name { get; set; }
		[XmlAttribute(AttributeName="Description")]
		public string Description { get; set; }
		[XmlAttribute(AttributeName="Value")]
		public string Value { get; set; }
		[XmlAttribute(AttributeName="TypeAccess")]
		public string TypeAccess { get; set; }
		[XmlAttribute(AttributeName="TypeParameter")]
		public string TypeParameter { get; set; }
		[XmlAttribute(AttributeName="TypeVisible")]
		public string TypeVisible { get; set; }
		[XmlAttribute(AttributeName="Address")]
		public string AddressText { get; set; }
		[XmlIgnore]
		public uint Address { get { return ImmoControl.Number(AddressText) ?? 0; } set { AddressText = ImmoControl.Text(value); } }
		[XmlAttribute(AttributeName="BitIndex")]
		public byte BitIndex { get; set; }
		[XmlAttribute(AttributeName="BitSize")]
		public byte BitSize { get; set; }
		[XmlAttribute(AttributeName="BitDefaultValue")]
		public string BitDefaultValueText { get; set; }
		[XmlIgnore]
		public uint BitDefaultValue { get { return ImmoControl.Number(BitDefaultValueText) ?? 0; } set { BitDefaultValueText = ImmoControl.Text(value); } }
		[XmlAttribute(AttributeName="ForceBitDefaultValue")]
		public string ForceBitDefaultValueText { get; set; }
		[XmlIgnore]
		public uint ForceBitDefaultValue { get { return ImmoControl.Number(ForceBitDefaultValueText) ?? 0; } }
		[XmlAttribute(AttributeName="ForcedValueAfterInit")]
		public string ForcedValueAfterInitText { get; set; }
		[XmlIgnore]
		public uint? ForcedValueAfterInit { get { return ImmoControl.Number(ForcedValueAfterInitText); } set { ForcedValueAfterInitText = ImmoControl.Text(value); } }
		[XmlArray(ElementName="ComboboxOptions")]
		[XmlArrayItem(ElementName="Option")]
		public Option[] ComboboxOptions { get; set; }
		[XmlArray(ElementName="Forced")]
		[XmlArrayItem(ElementName="ForcedParam")]
		public ForcedParam[] Forced { get; set; }

		/// <summary>The value and option recorded for a forced or chosen setting.</summary>
		[XmlIgnore]
		public uint? ForcedParamValue { get; set; }
		[XmlIgnore]
		public Option ForcedParamOption { get; set; }
		private Option option;

		/// <summary>
		/// The option currently chosen for this param (selectedOption is the same datum). It
		/// answers for the param's choices: its Map is the param's ComboboxOptions.
		/// </summary>
		[XmlIgnore]
		public Option Option {
			get { return option; }
			set { option = value; if (value != null) value.param = this; }
		}
		[XmlIgnore]
		public Option selectedOption { get { return Option; } set { Option = value; } }
		[XmlIgnore]
		public bool Defined { get { return Option != null; } }
		/// <summary>Its place in the list a settings panel shows (see Params.Param).</summary>
		[XmlIgnore]
		public int Index { get; set; }
		/// <summary>Only a writable param can be changed in a settings panel.</summary>
		[XmlIgnore]
		public bool Configurable { get { return TypeAccess == USBDevice.WritableAccess; } }
		/// <summary>Whether a settings panel shows it (Settings.IsParameterVisible decides).</summary>
		[XmlIgnore]
		public bool Visible { get; set; } = true;
		/// <summary>The title a licence names the param by.</summary>
		[XmlIgnore]
		public string Title { get { return Name; } }
		/// <summary>Whether the licensing window last found the param licensed.</summary>
		[XmlIgnore]
		public bool IsValid { get; set; }

		/// <summary>Gives the param its default option (BitDefaultValue, else the first) when it has none.</summary>
		public void Define() {
			if (Option == null && ComboboxOptions != null)
				Option = ComboboxOptions.FirstOrDefault(x => x.Value == BitDefaultValue) ?? ComboboxOptions.FirstOrDefault();
		}

		/// <summary>A value typed in a settings panel: decimal digits, or hex after "0x".</summary>
		public static bool IsValidNumericString(string text, ref uint value) {
			text = text.Trim();
			bool hex = text.StartsWith("0x", StringComparison.OrdinalIgnoreCase);
			uint parsed;
			if (!UInt32.TryParse(hex ? text.Substring(2) : text, hex ? System.Globalization.NumberStyles.AllowHexSpecifier : System.Globalization.NumberStyles.None,
				System.Globalization.CultureInfo.InvariantCulture, out parsed))
				return false;
			value = parsed;
			return true;
		}

		internal Param Copy() {
			return (Param)MemberwiseClone();
		}
	}

	/// <summary>
	/// One choice of a param. As a param's current option (Param.Option) it also answers for the
	/// param's choices, which the value selector lays out: a list of the options (Map, or by
	/// group in GroupsMap), a range from ValueMin to ValueMax split at ValueDefault, or a text box.
	/// The selector makes options of its own for a range or a typed value; OptionValueMap turns
	/// their numbers into the param's device values.
	/// </summary>
	public class Option {
		public enum OPType { SPLIT, LIST }
		public enum OptionSubModeType { CUSTOM_SELECTOR, CUSTOM_SELECTOR1 }
		/// <summary>The digits of the longest value.</summary>
		public const int MaxStringValueLength = 10;

		internal Param param;

		public Option() { }
		public Option(OPType type, string text, string value) : this(type, text, UInt32.Parse(value)) { }
		public Option(OPType type, int value) : this(type, value.ToString(), (uint)value) { }
		/// <summary>An option the selector makes (type: the form it was made for; the option is the same either way).</summary>
		public Option(OPType type, string text, uint value) {
			Text = text;
			Value = value;
		}

		[XmlAttribute(AttributeName="OptionName")]
		public string OptionName { get; set; }
		[XmlAttribute(AttributeName="Value")]
		public string ValueText { get; set; }
		[XmlIgnore]
		public uint Value { get { return ImmoControl.Number(ValueText) ?? 0; } set { ValueText = ImmoControl.Text(value); } }
		/// <summary>An option whose value is typed in a text box (SplitListValue, hex).</summary>
		[XmlAttribute(AttributeName="TextBoxAssociated")]
		public bool TextBoxAssociated { get; set; }

		[XmlIgnore]
		public string Text { get { return OptionName; } set { OptionName = value; } }
		[XmlIgnore]
		public string SplitListValue { get; set; }
		/// <summary>The text after the group name (see GroupsMap).</summary>
		[XmlIgnore]
		public string SuffixString { get { return (Text ?? "").Substring((Text ?? "").IndexOf(':') + 1).Trim(); } }
		[XmlIgnore]
		public int ValueMin { get; set; }
		[XmlIgnore]
		public int ValueMax { get; set; }
		/// <summary>The value the selector starts on.</summary>
		[XmlIgnore]
		public int ValueDefault { get { return (int)Value; } }
		/// <summary>Up to how many choices the selector offers them as a list.</summary>
		[XmlIgnore]
		public int ValueMinMaxOptionsModeThreshold { get; set; } = 16;
		/// <summary>CUSTOM_SELECTOR (the default) offers the param's own options, not the numbers ValueMin to ValueMax.</summary>
		[XmlIgnore]
		public OptionSubModeType OptionSubMode { get; set; }
		/// <summary>The param's options.</summary>
		[XmlIgnore]
		public List<Option> Map { get { return param?.ComboboxOptions?.ToList() ?? new List<Option>(); } }
		/// <summary>The param's options by the text before a ':' in their names (one group when none has it).</summary>
		[XmlIgnore]
		public Dictionary<string, List<Option>> GroupsMap {
			get { return Map.GroupBy(x => (x.Text ?? "").Contains(':') ? x.Text.Substring(0, x.Text.IndexOf(':')).Trim() : "").ToDictionary(x => x.Key, x => x.ToList()); }
		}
		[XmlIgnore]
		public ValueMap OptionValueMap { get { return new ValueMap(param); } }
		/// <summary>The param this one's choices depend on, with the values of it that offer them (none in the catalogue).</summary>
		[XmlIgnore]
		public Param OptRemap { get; set; }
		[XmlIgnore]
		public List<uint> OptRemapValueMap { get; } = new List<uint>();

		public override string ToString() {
			return Text;
		}

		/// <summary>A number as the device value of the param that holds it there (a device value stays itself).</summary>
		public class ValueMap {
			private readonly Param param;
			internal ValueMap(Param param) { this.param = param; }
			public uint this[uint value] {
				get { return param == null ? value : Device.PackValue(param.Address, param.BitIndex, param.BitSize, value); }
			}
		}
	}

	public class FirmwareLink {
		[XmlAttribute(AttributeName="File")]
		public string File { get; set; }
	}

	/// <summary>The IDs ListBoxQuery offers, each with its text.</summary>
	[XmlRoot(ElementName="SupportList")]
	public class SupportList {
		[XmlElement(ElementName="Support")]
		public List<Support> Support { get; set; } = new List<Support>();
	}

	public class Support {
		[XmlAttribute(AttributeName="Id")]
		public string Id { get; set; }
		[XmlAttribute(AttributeName="Name")]
		public string Name { get; set; }
	}
}
