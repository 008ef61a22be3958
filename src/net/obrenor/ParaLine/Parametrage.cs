using net.obrenor.EcompCS;
using net.obrenor.Net;
using net.obrenor.Sys;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace net.obrenor.ParaLine
{
	/// <summary>
	/// <para>Informations de configuration du paralineur.</para>
	/// </summary>
	[XmlRoot("settings")]
	public partial class Parametrage
	{

		/// <summary>
		/// Settings read from the XML "settings" root; each public property below maps one element,
		/// so renaming an element name breaks existing files.
		/// </summary>
		string _TitreAppli_s;
		ParamsFrontEndLink _FrontEndLink_pfe;
		string _LogoPng_s;
		string _RepertoireCible_s;
		Preset[] _Presets_a;
		[XmlElement("appTitle")]
		public string cTitreAppli_s { get => _TitreAppli_s; set => _TitreAppli_s = value; }
		[XmlElement("appLink")]
		public ParamsFrontEndLink cFrontEndLink_pfe { get => _FrontEndLink_pfe; set => _FrontEndLink_pfe = value; }
		[XmlElement("logoPng")]
		public string cLogoPng_s { get => _LogoPng_s; set => _LogoPng_s = value; }
		[XmlElement("defaultTargetFolder")]
		public string cRepertoireCible_s { get => _RepertoireCible_s; set => _RepertoireCible_s = value; }
		/// <summary>
		/// Presets sit under "presets", one "preset" element each; if the element is absent, this
		/// stays null.
		/// </summary>
		[XmlArray("presets"), XmlArrayItem("preset")]
		public Preset[] cPresets_a { get => _Presets_a; set => _Presets_a = value; }
		IEnumerable<CommandLineTool> _CommandLineTools_e;
		/// <summary>
		/// Not read from the XML, and only this class can set it.
		/// </summary>
		[XmlIgnore]
		public IEnumerable<CommandLineTool> cCommandLineTools_e { get => _CommandLineTools_e; private set => _CommandLineTools_e = value; }
	}
}
