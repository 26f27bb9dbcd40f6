/*
 * Holds one row of resource-string data as a mutable record: a key, its source text, a comment,
 * two flags, and for each of 24 culture codes a translated string plus a separately typed original
 * object. Every property is a plain pass-through to its backing field, so reading returns exactly
 * what was last written, and nothing is checked, converted or derived. No member links one field
 * to another. Any consistency between a culture's value and its original, or between the flags and
 * the texts, has to be kept by the code that fills the object.
 */
using System.Windows.Forms;

namespace WindowsPhoneCommands {
    /// <summary>
    /// A new instance starts with both flags false and every string and object null. No constructor
    /// sets anything, so a caller must assign each member it relies on before reading it.
    /// </summary>
    public class ModelResxTranslateAll {
        /// <summary>
        /// Nothing in this class reads or changes this flag apart from its own property. Its
        /// meaning comes entirely from whoever assigns it, and it stays false until then.
        /// </summary>
        private bool isValidString;
        private bool keyOrphans;
        private string key;
        private string sourceValue;
        /// <summary>
        /// Typed as object rather than string, so it can hold a non-string resource value as well
        /// as text. It is never compared with SourceValue or copied into it here.
        /// </summary>
        private object originalValue;
        private string comment;
        /// <summary>
        /// There is one string field per culture, and the 24 cultures are fixed members rather than
        /// a collection. Supporting another culture means adding a field, a property and a matching
        /// original pair by hand, and any code that walks the cultures must name each one.
        /// </summary>
        private string value_zh_CN;
        private string value_zh_TW;
        private string value_cs_CZ;
        private string value_da_DK;
        private string value_nl_NL;
        private string value_en_US;
        private string value_en_GB;
        private string value_fi_FI;
        private string value_fr_FR;
        private string value_de_DE;
        private string value_el_GR;
        private string value_hu_HU;
        private string value_id_ID;
        private string value_it_IT;
        private string value_ja_JP;
        private string value_ko_KR;
        private string value_ms_MY;
        private string value_nb_NO;
        private string value_pl_PL;
        private string value_pt_BR;
        private string value_pt_PT;
        private string value_ru_RU;
        private string value_es_ES;
        private string value_sv_SE;
        /// <summary>
        /// Each culture also has an object-typed original next to its string value. The two are
        /// independent fields, so setting a culture's value never updates its original, and setting
        /// the original never updates the value.
        /// </summary>
        private object original_zh_CN;
        private object original_zh_TW;
        private object original_cs_CZ;
        private object original_da_DK;
        private object original_nl_NL;
        private object original_en_US;
        private object original_en_GB;
        private object original_fi_FI;
        private object original_fr_FR;
        private object original_de_DE;
        private object original_el_GR;
        private object original_hu_HU;
        private object original_id_ID;
        private object original_it_IT;
        private object original_ja_JP;
        private object original_ko_KR;
        private object original_ms_MY;
        private object original_nb_NO;
        private object original_pl_PL;
        private object original_pt_BR;
        private object original_pt_PT;
        private object original_ru_RU;
        private object original_es_ES;
        private object original_sv_SE;

        /// <summary>
        /// Setters only store the incoming value. There is no range or null check and no change
        /// event, so anything displaying these properties sees a new value only when it reads the
        /// property again.
        /// </summary>
        public bool IsValidString { get => isValidString; set {
            isValidString = value;
        }}
        
        public bool KeyOrphans { get => keyOrphans; set {
            keyOrphans = value;
        }}
        
        public string Key { get => key; set {
            key = value;
        }}
        
        public string SourceValue { get => sourceValue; set {
            sourceValue = value;
        }}
        
        /// <summary>
        /// Stores any object, including null, without checking its type. A caller reading it back
        /// must test or cast it itself.
        /// </summary>
        public object OriginalValue { get => originalValue; set {
            originalValue = value;
        }}
        
        public string Comment { get => comment; set {
            comment = value;
        }}
        
        /// <summary>
        /// A null and an empty string are both stored as given and stay distinct. A caller that
        /// treats a missing translation differently from a blank one can therefore tell them apart
        /// here.
        /// </summary>
        public string Value_zh_CN { get => value_zh_CN; set {
            value_zh_CN = value;
        }}
        
        public string Value_zh_TW { get => value_zh_TW; set {
            value_zh_TW = value;
        }}
        
        public string Value_cs_CZ { get => value_cs_CZ; set {
            value_cs_CZ = value;
        }}
        
        public string Value_da_DK { get => value_da_DK; set {
            value_da_DK = value;
        }}
        
        public string Value_nl_NL { get => value_nl_NL; set {
            value_nl_NL = value;
        }}
        
        public string Value_en_US { get => value_en_US; set {
            value_en_US = value;
        }}
        
        public string Value_en_GB { get => value_en_GB; set {
            value_en_GB = value;
        }}
        
        public string Value_fi_FI { get => value_fi_FI; set {
            value_fi_FI = value;
        }}
        
        public string Value_fr_FR { get => value_fr_FR; set {
            value_fr_FR = value;
        }}
        
        public string Value_de_DE { get => value_de_DE; set {
            value_de_DE = value;
        }}
        
        public string Value_el_GR { get => value_el_GR; set {
            value_el_GR = value;
        }}
        
        public string Value_hu_HU { get => value_hu_HU; set {
            value_hu_HU = value;
        }}
        
        public string Value_id_ID { get => value_id_ID; set {
            value_id_ID = value;
        }}
        
        public string Value_it_IT { get => value_it_IT; set {
            value_it_IT = value;
        }}
        
        public string Value_ja_JP { get => value_ja_JP; set {
            value_ja_JP = value;
        }}
        
        public string Value_ko_KR { get => value_ko_KR; set {
            value_ko_KR = value;
        }}
        
        public string Value_ms_MY { get => value_ms_MY; set {
            value_ms_MY = value;
        }}
        
        public string Value_nb_NO { get => value_nb_NO; set {
            value_nb_NO = value;
        }}
        
        public string Value_pl_PL { get => value_pl_PL; set {
            value_pl_PL = value;
        }}
        
        public string Value_pt_BR { get => value_pt_BR; set {
            value_pt_BR = value;
        }}
        
        public string Value_pt_PT { get => value_pt_PT; set {
            value_pt_PT = value;
        }}
        
        public string Value_ru_RU { get => value_ru_RU; set {
            value_ru_RU = value;
        }}
        
        public string Value_es_ES { get => value_es_ES; set {
            value_es_ES = value;
        }}
        
        public string Value_sv_SE { get => value_sv_SE; set {
            value_sv_SE = value;
        }}
        
        /// <summary>
        /// Like OriginalValue, each per-culture original accepts any object, so a caller must test
        /// its type before using it as text.
        /// </summary>
        public object Original_zh_CN { get => original_zh_CN; set {
            original_zh_CN = value;
        }}
        
        public object Original_zh_TW { get => original_zh_TW; set {
            original_zh_TW = value;
        }}
        
        public object Original_cs_CZ { get => original_cs_CZ; set {
            original_cs_CZ = value;
        }}
        
        public object Original_da_DK { get => original_da_DK; set {
            original_da_DK = value;
        }}
        
        public object Original_nl_NL { get => original_nl_NL; set {
            original_nl_NL = value;
        }}
        
        public object Original_en_US { get => original_en_US; set {
            original_en_US = value;
        }}
        
        public object Original_en_GB { get => original_en_GB; set {
            original_en_GB = value;
        }}
        
        public object Original_fi_FI { get => original_fi_FI; set {
            original_fi_FI = value;
        }}
        
        public object Original_fr_FR { get => original_fr_FR; set {
            original_fr_FR = value;
        }}
        
        public object Original_de_DE { get => original_de_DE; set {
            original_de_DE = value;
        }}
        
        public object Original_el_GR { get => original_el_GR; set {
            original_el_GR = value;
        }}
        
        public object Original_hu_HU { get => original_hu_HU; set {
            original_hu_HU = value;
        }}
        
        public object Original_id_ID { get => original_id_ID; set {
            original_id_ID = value;
        }}
        
        public object Original_it_IT { get => original_it_IT; set {
            original_it_IT = value;
        }}
        
        public object Original_ja_JP { get => original_ja_JP; set {
            original_ja_JP = value;
        }}
        
        public object Original_ko_KR { get => original_ko_KR; set {
            original_ko_KR = value;
        }}
        
        public object Original_ms_MY { get => original_ms_MY; set {
            original_ms_MY = value;
        }}
        
        public object Original_nb_NO { get => original_nb_NO; set {
            original_nb_NO = value;
        }}
        
        public object Original_pl_PL { get => original_pl_PL; set {
            original_pl_PL = value;
        }}
        
        public object Original_pt_BR { get => original_pt_BR; set {
            original_pt_BR = value;
        }}
        
        public object Original_pt_PT { get => original_pt_PT; set {
            original_pt_PT = value;
        }}
        
        public object Original_ru_RU { get => original_ru_RU; set {
            original_ru_RU = value;
        }}
        
        public object Original_es_ES { get => original_es_ES; set {
            original_es_ES = value;
        }}
        
        /// <summary>
        /// This is the last of the 24 culture pairs. The original block lists the cultures in the
        /// same order as the value block, so each culture's matching pair is easy to find when
        /// adding or removing one.
        /// </summary>
        public object Original_sv_SE { get => original_sv_SE; set {
            original_sv_SE = value;
        }}
    }
}
