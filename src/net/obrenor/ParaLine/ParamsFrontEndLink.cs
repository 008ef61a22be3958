/*
 * Holds a link's text and address, read from the "text" and "url" attributes of the appLink
 * element.
 */
using System.Xml.Serialization;

namespace net.obrenor.ParaLine
{
	public class ParamsFrontEndLink
	{

		string _Texte_s;
		string _Url_s;
		[XmlAttribute("text")]
		public string cTexte_s { get => _Texte_s; set => _Texte_s = value; }
		[XmlAttribute("url")]
		public string cUrl_s { get => _Url_s; set => _Url_s = value; }
	}
}
