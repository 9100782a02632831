/*
 * These classes map an XML settings document to objects and back through XmlSerializer.
 * AdditionalSettings holds Features, an IOMap of functions, outputs and joined outputs, forced
 * parameters and firmware links, and Update carries one device update item. Every attribute
 * declared here is a string, so a malformed number or date in an attribute does not stop
 * deserialization. Only ForcedParam adds typed, serializer-ignored views, and these parse its
 * strings through ImmoControl.Number or DateTime.Parse each time they are read.
 */
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Xml2CSharp
{
	/// <summary>
	/// XmlRoot only names the element when IOMap is deserialized as the document root. When it is
	/// nested under AdditionalSettings, the element name comes from the XmlElement on that
	/// property.
	/// </summary>
	[XmlRoot(ElementName="IOMap")]
	public class IOMap {
		[XmlElement(ElementName="Functions")]
		public Functions Functions { get; set; }
		[XmlElement(ElementName="Outputs")]
		public Outputs Outputs { get; set; }
		[XmlElement(ElementName="JoinedOutputs")]
		public JoinedOutputs JoinedOutputs { get; set; }
		[XmlAttribute(AttributeName="OBytesPerFunction")]
		public string OBytesPerFunction { get; set; }
		[XmlAttribute(AttributeName="DeviceOMappingData")]
		public string DeviceOMappingData { get; set; }
		[XmlAttribute(AttributeName="DeviceOMappingData_Default")]
		public string DeviceOMappingData_Default { get; set; }
		[XmlAttribute(AttributeName="FreeOutputs")]
		public string FreeOutputs { get; set; }
	}

	[XmlRoot(ElementName="Functions")]
	public class Functions {
		/// <summary>
		/// XmlElement on a list makes each Function a direct, repeated child of Functions with no
		/// extra wrapper element, and Outputs and JoinedOutputs use the same layout.
		/// </summary>
		[XmlElement(ElementName="Function")]
		public List<Function> Function { get; set; }
	}

	[XmlRoot(ElementName="Function")]
	public class Function {
		[XmlAttribute(AttributeName="Index")]
		public string Index { get; set; }
		[XmlAttribute(AttributeName="Name")]
		public string Name { get; set; }
		[XmlAttribute(AttributeName="Text")]
		public string Text { get; set; }
	}

	[XmlRoot(ElementName="Outputs")]
	public class Outputs {
		[XmlElement(ElementName="Output")]
		public List<Output> Output { get; set; }
	}

	[XmlRoot(ElementName="Output")]
	public class Output {
		[XmlAttribute(AttributeName="Index")]
		public string Index { get; set; }
		[XmlAttribute(AttributeName="Name")]
		public string Name { get; set; }
		[XmlAttribute(AttributeName="Text")]
		public string Text { get; set; }
		[XmlAttribute(AttributeName="Picture")]
		public string Picture { get; set; }
		[XmlAttribute(AttributeName="Colour")]
		public string Colour { get; set; }
	}

	[XmlRoot(ElementName="JoinedOutputs")]
	public class JoinedOutputs {
		[XmlElement(ElementName="JoinedOutput")]
		public List<JoinedOutput> JoinedOutput { get; set; }
	}

	[XmlRoot(ElementName="JoinedOutput")]
	public class JoinedOutput {
		[XmlAttribute(AttributeName="Items")]
		public string Items { get; set; }
	}
	[XmlRoot(ElementName = "Features")]
	public class Features
	{
		[XmlAttribute(AttributeName = "Available")]
		public string Available { get; set; }
		[XmlAttribute(AttributeName = "Inaccessible")]
		public string Inaccessible { get; set; }
	}

	[XmlRoot(ElementName="ForcedParams")]
	public class ForcedParams {
		[XmlElement(ElementName="ForcedParam")]
		public List<ForcedParam> ForcedParam { get; set; }
	}

	/// <summary>
	/// The value a Param is forced to on devices whose firmware has this date, a version no
	/// higher than the device's, and this IOMap set.
	/// </summary>
	[XmlRoot(ElementName="ForcedParam")]
	public class ForcedParam {
		/// <summary>
		/// Only this text property round-trips through XML. The FirmwareDate property below is
		/// derived from it and is not written back.
		/// </summary>
		[XmlAttribute(AttributeName="FirmwareDate")]
		public string FirmwareDateText { get; set; }
		/// <summary>
		/// The date is parsed with the invariant culture, so the same text reads the same on any
		/// machine locale. A missing attribute yields null, while text DateTime.Parse cannot read
		/// throws FormatException on every access.
		/// </summary>
		[XmlIgnore]
		public System.DateTime? FirmwareDate { get { return FirmwareDateText == null ? (System.DateTime?)null : System.DateTime.Parse(FirmwareDateText, System.Globalization.CultureInfo.InvariantCulture); } }
		[XmlAttribute(AttributeName="FirmwareVersion")]
		public string FirmwareVersionText { get; set; }
		/// <summary>
		/// Narrows the uint? from ImmoControl.Number to ushort?, and a null result stays null.
		/// </summary>
		[XmlIgnore]
		public ushort? FirmwareVersion { get { return (ushort?)ImmoControl.Number(FirmwareVersionText); } }
		[XmlAttribute(AttributeName="IOMap_SetID")]
		public string IOMap_SetIDText { get; set; }
		[XmlIgnore]
		public uint? IOMap_SetID { get { return ImmoControl.Number(IOMap_SetIDText); } }
		[XmlAttribute(AttributeName="ForcedValue")]
		public string ForcedValueText { get; set; }
		/// <summary>
		/// Unlike the nullable views, a null from ImmoControl.Number becomes 0 here, so a missing
		/// ForcedValue looks the same as an explicit zero.
		/// </summary>
		[XmlIgnore]
		public uint ForcedValue { get { return ImmoControl.Number(ForcedValueText) ?? 0; } }
		[XmlAttribute(AttributeName="Address")]
		public string AddressText { get; set; }
		/// <summary>
		/// Uses the same null-to-0 fallback as ForcedValue, so a missing Address reads as address
		/// 0.
		/// </summary>
		[XmlIgnore]
		public uint Address { get { return ImmoControl.Number(AddressText) ?? 0; } }
		[XmlAttribute(AttributeName="ForcedValueAfterInit")]
		public string ForcedValueAfterInitText { get; set; }
		/// <summary>
		/// Stays nullable so callers can tell that no after-init value was given.
		/// </summary>
		[XmlIgnore]
		public uint? ForcedValueAfterInit { get { return ImmoControl.Number(ForcedValueAfterInitText); } }
		[XmlAttribute(AttributeName="TypeAccess")]
		public string TypeAccess { get; set; }
	}

	[XmlRoot(ElementName="AdditionalSettings")]
	public class AdditionalSettings {
		[XmlElement(ElementName="Features")]
		public Features Features { get; set; }
		[XmlElement(ElementName="IOMap")]
		public IOMap IOMap { get; set; }
		[XmlElement(ElementName="ForcedParams")]
		public ForcedParams ForcedParams { get; set; }
		[XmlElement(ElementName="Firmware")]
		public string Firmware { get; set; }
		/// <summary>
		/// XmlArray writes a FirmwareLinks wrapper element with one FirmwareLink child per array
		/// entry, unlike the unwrapped lists under Functions, Outputs and JoinedOutputs.
		/// </summary>
		[XmlArray(ElementName="FirmwareLinks")]
		[XmlArrayItem(ElementName="FirmwareLink")]
		public FirmwareLink[] FirmwareLinks { get; set; }
		[XmlAttribute(AttributeName="Name")]
		public string Name { get; set; }
		[XmlAttribute(AttributeName="DeviceID")]
		public string DeviceID { get; set; }
		[XmlAttribute(AttributeName="FullFWVersion")]
		public string FullFWVersion { get; set; }
		[XmlAttribute(AttributeName="FWID")]
		public string FWID { get; set; }
		[XmlAttribute(AttributeName="CANBaudrate")]
		public string CANBaudrate { get; set; }
	}
	/// <summary>
	/// Update is a separate root element holding a single UpdateItem, and its DeviceSN and
	/// UpdateIndex attributes stay as text.
	/// </summary>
	[XmlRoot(ElementName = "Update")]
	public class Update
	{
		[XmlElement(ElementName = "UpdateItem")]
		public UpdateItem UpdateItem { get; set; }
		[XmlAttribute(AttributeName = "DeviceSN")]
		public string DeviceSN { get; set; }
		[XmlAttribute(AttributeName = "UpdateIndex")]
		public string UpdateIndex { get; set; }
	}

	[XmlRoot(ElementName = "UpdateItem")]
	public class UpdateItem
	{
		/// <summary>
		/// ElementsCount is kept as text, and nothing here checks it against the single Item_0
		/// attribute that is mapped.
		/// </summary>
		[XmlAttribute(AttributeName = "ElementsCount")]
		public string ElementsCount { get; set; }
		[XmlAttribute(AttributeName = "Item_0")]
		public string Item_0 { get; set; }
	}
}
