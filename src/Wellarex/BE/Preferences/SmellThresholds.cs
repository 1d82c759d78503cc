/*
 * Loads the smell rule thresholds from SmellThreshold.config through one shared SmellThresholds
 * instance. A copy in the user's app data folder is preferred to the one shipped beside the
 * program. The file is read and deserialized anew on every call, so an edit takes effect at the
 * next call.
 */
using Wellarex.Utils;
using System.IO;
using System.Xml.Serialization;

namespace Wellarex.BE.Preferences
{
    /// <summary>
    /// The thresholds of the smell rules, as stored in SmellThreshold.config.
    /// </summary>
    public class SmellThresholdDTO
    {
        /// <summary>
        /// XmlSerializer matches elements to these public properties by name, so a renamed property
        /// no longer picks up its element. An element absent from the file leaves its property at
        /// 0.
        /// </summary>
        public int IM_NOPM_Threshold { get; set; }
        public int IM_NOM_Threshold { get; set; }
        public int IM_WMC_Threshold { get; set; }
        public double MA_LCOM_Threshold { get; set; }
        public int MA_NOM_Threshold { get; set; }
        public int MA_NOF_Threshold { get; set; }
        public int HUB_FANIN_Threshold { get; set; }
        public int HUB_FANOUT_Threshold { get; set; }
        public int WH_NC_Threshold { get; set; }
        public int DH_DIT_Threshold { get; set; }
        public int DUP_ABS_Threshold { get; set; }
        public int LM_LOC_Threshold { get; set; }
        public int CM_CC_Threshold { get; set; }
        public int LPL_PC_Threshold { get; set; }
        public int LI_Length_Threshold { get; set; }
        public int LS_Length_Threshold { get; set; }
        public int CC_Operators_Threshold { get; set; }
        public int GC_Types_Threshold { get; set; }
        public double DS_Degree_Threshold { get; set; }
        public int Hotspot_Threshold { get; set; }
    }

    class SmellThresholds
    {
        /// <summary>
        /// Built once when the class is first used; the private constructor keeps it the only
        /// instance.
        /// </summary>
        private static readonly SmellThresholds instance = new SmellThresholds();

        private SmellThresholds()
        {
        }

        public static SmellThresholds getInstance()
        {
            return instance;
        }

        /// <summary>
        /// Reads SmellThreshold.config from the app data folder, else the copy shipped beside the
        /// program.
        /// </summary>
        public SmellThresholdDTO getStoredSmellThresholdDTO()
        {
            string path = Path.Combine(RegistryReader.getWellarexAppDataDir(), "SmellThreshold.config");
            if (!File.Exists(path))
            {
                path = Path.Combine(RegistryWriter.getAssemblyFolderLocation(), "SmellThreshold.config");
            }
            // If neither file exists, File.OpenRead throws FileNotFoundException, which reaches
            // the caller.
            using (FileStream stream = File.OpenRead(path))
            {
                return (SmellThresholdDTO)new XmlSerializer(typeof(SmellThresholdDTO)).Deserialize(stream);
            }
        }
    }
}
