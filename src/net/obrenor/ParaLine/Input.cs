/*
 * Holds one input rule read from XML attributes: an input extension, a command line, a comment, a
 * link, an output extension, and flags for 8-bit console output and overwriting. Derived
 * properties strip the first character from each extension and take the first space-separated
 * token of the command as the executable path; they throw IOException when a value cannot be used.
 * Verifie fills in omitted fields from ref variables shared across successive calls. A missing
 * extension, command or output is therefore inherited from the previous entry, and a present one
 * becomes the new remembered value.
 */
using System;
using System.IO;
using System.Xml.Serialization;


namespace net.obrenor.ParaLine
{
    public class Input
    {
        private String pointExtension = null;
        private String command = null;
        private String comment = null;
        private String link = null;
        private Boolean console8Bits = false;
        private String pointOutputExtension = null;
        private Boolean overwrite = false;

        [XmlAttribute("extension")]
        public String cPointExtension_s
        {
            get { return this.pointExtension; }
            set { this.pointExtension = value; }
        }

        [XmlAttribute("command")]
        public String cCommande_s
        {
            get { return this.command; }
            set { this.command = value; }
        }

        [XmlAttribute("comment")]
        public String cCommandLineCommentaire_s
        {
            get { return this.comment; }
            set { this.comment = value; }
        }

        [XmlAttribute("link")]
        public String cCommandLineUrl_s
        {
            get { return this.link; }
            set { this.link = value; }
        }

        [XmlAttribute("console8bits")]
        public Boolean cCommandLine8bits_b
        {
            get { return this.console8Bits; }
            set { this.console8Bits = value; }
        }

        [XmlAttribute("output")]
        public String cPointOutputExtension_s
        {
            get { return this.pointOutputExtension; }
            set { this.pointOutputExtension = value; }
        }

        [XmlAttribute("overwrite")]
        public Boolean cOverwrite_b
        {
            get { return this.overwrite; }
            set { this.overwrite = value; }
        }

        public String cExePath_s
        {
            get
            {
                String ùpath_s;
                try {
                    // Text before the first space is kept, e.g. "tool.exe -x in" gives "tool.exe";
                    // a path containing spaces is cut at its first space.
                    ùpath_s = this.cCommande_s.Split(' ')[0];
                }
                catch(IndexOutOfRangeException ex)
                {
                    throw new IOException("Path is strange: " + this.cCommande_s, ex);
                }

                return ùpath_s;
            }
        }

        public String cExtension_s
        {
            get
            {
                // At least two characters are needed, e.g. ".txt" gives "txt" while "." or ""
                // throws; a null extension fails on Length before this check.
                if (this.cPointExtension_s.Length <= 1) {
                    throw new IOException("Extension is not possible: " + this.cPointExtension_s);
                }

                return this.cPointExtension_s.Substring(1);
            }
        }

        public String cOutputExtension_s
        {
            get
            {
                // Same rule as the input extension, e.g. ".out" gives "out".
                if (this.cPointOutputExtension_s.Length <= 1) {
                    throw new IOException("Extension is not possible: " + this.cPointOutputExtension_s);
                }

                return this.cPointOutputExtension_s.Substring(1);
            }
        }

        /// <summary>
        /// Call order matters: each entry inherits from whichever earlier entry last set a field,
        /// or from the caller's initial ref values if none did.
        /// </summary>
        public void Verifie(ref string ùDerniereInput_s, ref string ùDerniereCommande_s, ref string ùDerniereOutput_s)
        {
            // Check arg
            if (this.cCommandLineUrl_s != null && this.cCommandLineUrl_s.Length <= 0) {
                // An empty link attribute is turned into null, so empty and absent links look the
                // same afterwards.
                this.cCommandLineUrl_s = null;
            }

            // Remember
            if (this.cPointExtension_s == null) {
                // Example: the first entry sets ".c" and the second omits the extension, so the
                // second receives ".c".
                this.cPointExtension_s = ùDerniereInput_s;
            } else {
                ùDerniereInput_s = this.cPointExtension_s;
            }

            if (this.cCommande_s == null) {
                // The command follows the same inherit-or-remember rule as the extension.
                this.cCommande_s = ùDerniereCommande_s;
            } else {
                ùDerniereCommande_s = this.cCommande_s;
            }

            if (this.cPointOutputExtension_s == null) {
                // The output extension is inherited the same way, so omitting it reuses the
                // previous entry's output.
                this.cPointOutputExtension_s = ùDerniereOutput_s;
            } else {
                ùDerniereOutput_s = this.cPointOutputExtension_s;
            }
        }
    }
}
