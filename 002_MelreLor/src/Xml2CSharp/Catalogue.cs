using System.Xml.Serialization;

namespace Xml2CSharp
{
	/// <summary>
	/// A catalogue parameter. selectedOption is the option currently chosen for it; it is not read
	/// from the XML.
	/// </summary>
	[XmlRoot(ElementName="Param")]
	public class Param {
		[XmlIgnore]
		public Option selectedOption { get; set; }
	}

	[XmlRoot(ElementName="Option")]
	public class Option {
	}
}
