using net.obrenor.Sys;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace net.obrenor.ParaLine
{
	/// <summary>
	/// <para>Informations de configuration du paralineur.</para>
	/// </summary>
	[XmlRoot("settings")]
	public class Parametrage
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

		/// <summary>
		/// Reads the settings file beside the program (the one App.GetSettingsFilePath() opens)
		/// and fills each preset's tables, calling Input.Verifie on its inputs in file order. A
		/// missing or unreadable file, XML that doesn't fit, or a preset without a usable
		/// "parallelisationLevel" ends in IOException.
		/// </summary>
		public static Task<Parametrage> csChargeAsync_p()
		{
			return Task.Run(() =>
			{
				Parametrage ùParams_p;
				try
				{
					using (FileStream ùFichier_fs = File.OpenRead(PathUtils.CombinePath(PathUtils.GetDirectoryName(typeof(Parametrage).Assembly.Location), StringTable.wa(103528876))))
					{
						ùParams_p = (Parametrage)new XmlSerializer(typeof(Parametrage)).Deserialize(ùFichier_fs);
					}
				}
				catch (Exception ex) when (ex is InvalidOperationException || ex is UnauthorizedAccessException)
				{
					throw new IOException(ex.Message, ex);
				}
				SortedDictionary<string, CommandLineTool> ùOutils_sd = new SortedDictionary<string, CommandLineTool>();
				foreach (Preset ùPreset_p in ùParams_p.cPresets_a)
				{
					// Without the attribute, Preset's constructor leaves -93, and MainWindow would
					// make a worker array of negative size.
					if (ùPreset_p.cParallelisationLevel_s32 < 0)
						throw new IOException("parallelisationLevel is not possible: " + ùPreset_p.Name);
					string ùDerniereInput_s = null, ùDerniereCommande_s = null, ùDerniereOutput_s = null;
					List<KeyValuePair<string, FileNamingRule>> ùActions_l = new List<KeyValuePair<string, FileNamingRule>>();
					foreach (Input ùInput_i in ùPreset_p.cInputs_a)
					{
						ùInput_i.Verifie(ref ùDerniereInput_s, ref ùDerniereCommande_s, ref ùDerniereOutput_s);
						// The key is compared with lower-cased file names; console8bits gives the
						// rule's Kind Oem8Bits, otherwise Utf8.
						ùActions_l.Add(new KeyValuePair<string, FileNamingRule>(ùInput_i.cPointExtension_s.ToLowerInvariant(),
							new FileNamingRule(ùInput_i.cOutputExtension_s, ùInput_i.cCommandLine8bits_b ? TokenTemplate.ConsoleEncoding.Oem8Bits : TokenTemplate.ConsoleEncoding.Utf8, ùInput_i.cCommande_s, ùInput_i.cOverwrite_b)));
						ùPreset_p.cExtensionsSortie_sd[ùInput_i.cPointOutputExtension_s.ToLowerInvariant()] = true;
						if (ùInput_i.cCommandLineUrl_s != null)
							ùPreset_p.cUrlParExePath_sd[ùInput_i.cExePath_s] = ùInput_i.cCommandLineUrl_s;
						if (ùInput_i.cCommandLineCommentaire_s != null)
							ùPreset_p.cCommentaireParExePath_sd[ùInput_i.cExePath_s] = ùInput_i.cCommandLineCommentaire_s;
					}
					ùPreset_p._ActionParExtensionEntrante_a = ùActions_l.ToArray();
					foreach (string ùExclue_s in ùPreset_p.cExcludeExtensions_s.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
						ùPreset_p.cExtensionsExclues_sd[ùExclue_s.ToLowerInvariant()] = true;
					// One tool per executable across all presets; Merge keeps the non-empty values.
					foreach (string ùExe_s in ùPreset_p.cExePath_sd<bool>().Keys)
					{
						if (!ùOutils_sd.TryGetValue(ùExe_s, out CommandLineTool ùOutil_clt))
							ùOutils_sd[ùExe_s] = ùOutil_clt = new CommandLineTool();
						ùOutil_clt.Merge(new CommandLineTool { cTexte_s = PathUtils.GetFileName(ùExe_s), cUrl_s = ùPreset_p.cUrlParExePath_sd.GetValueOrDefault(ùExe_s), Title = ùPreset_p.cCommentaireParExePath_sd.GetValueOrDefault(ùExe_s) });
					}
				}
				ùParams_p.cCommandLineTools_e = ùOutils_sd.Values;
				return ùParams_p;
			});
		}
	}
}
