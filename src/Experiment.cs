using System;


namespace Dorvoza {
    /// <summary>
    /// Diagnostic switches off by default.
    /// </summary>
    public class Experiment : Serializable {
        public bool DumpMaskImage { get; set; }


        public Experiment () {
            DumpMaskImage = false;
        }

    }
}
