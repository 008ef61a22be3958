/*
 * Describes one preset from the settings XML: name, worker count, excluded extensions, default
 * flag and supported input files; the XmlIgnore fields are filled afterwards from those inputs by
 * Parametrage.csChargeAsync_p.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace net.obrenor.ParaLine
{
	public class Preset
	{

		string _Nom_s;
		int _ParallelisationLevel_s32;
		/// <summary>
		/// Starts empty so that the loader's Split still works when the exclude attribute is
		/// absent.
		/// </summary>
		string _ExcludeExtensions_s = string.Empty;
		bool _ParDefaut_b;
		Input[] _Inputs_a;
		[XmlAttribute("name")]
		public string Name { get => _Nom_s; set => _Nom_s = value; }
		[XmlAttribute("parallelisationLevel")]
		public int cParallelisationLevel_s32 { get => _ParallelisationLevel_s32; set => _ParallelisationLevel_s32 = value; }
		[XmlAttribute("exclude")]
		public string cExcludeExtensions_s { get => _ExcludeExtensions_s; set => _ExcludeExtensions_s = value; }
		[XmlAttribute("isDefault")]
		public bool cParDefaut_b { get => _ParDefaut_b; set => _ParDefaut_b = value; }
		[XmlArray("supportedFiles"), XmlArrayItem("inputFile")]
		public Input[] cInputs_a { get => _Inputs_a; set => _Inputs_a = value; }
		[XmlIgnore]
		public KeyValuePair<string, FileNamingRule>[] _ActionParExtensionEntrante_a;
		[XmlIgnore]
		public readonly SortedDictionary<string, bool> cExtensionsSortie_sd = new();
		[XmlIgnore]
		public readonly SortedDictionary<string, string> cUrlParExePath_sd = new();
		[XmlIgnore]
		public readonly SortedDictionary<string, string> cCommentaireParExePath_sd = new();
		[XmlIgnore]
		public readonly SortedDictionary<string, bool> cExtensionsExclues_sd = new();

		public Preset()
		{
			// The deserializer runs this constructor first, so this value remains only when the
			// XML has no parallelisationLevel attribute.
			cParallelisationLevel_s32 = -93;
		}

		public override string ToString()
		{
			return Name;
		}

		/// <summary>
		/// Builds the set of distinct executables named by cInputs_a, each mapped to default(T); a
		/// null cInputs_a throws NullReferenceException.
		/// </summary>
		public SortedDictionary<string, T> cExePath_sd<T>()
		{
			SortedDictionary<string, T> sortedDictionary = new SortedDictionary<string, T>();
			Input[] array = cInputs_a;
			for (int i = 0; i < array.Length; i++)
			{
				sortedDictionary[array[i].cExePath_s] = default(T);
			}
			return sortedDictionary;
		}
	}
}
