/*
 * Holds the names the text code loads fonts by. SDFFont combines each value with the configured
 * font directory and the .lsf extension to find its file. SDFFontCache uses the value as its
 * dictionary key, so two constants with the same value share one file and one cached font.
 */
namespace LyricSpeaker.Text
{
    /**
     * 参考
     * http://www.css-fontstack.com/#font-stack-generator
     */
    public static class FontNames
    {
        /// <summary>
        /// SDFFontCache.Init preloads the headers of exactly this first group of seventeen names.
        /// </summary>
        public static readonly string A_OTF_A1_MINCHO_STD_BOLD = "a-otf-a1-mincho-std-bold";
        public static readonly string A_OTF_FUTO_GO_B101_PRO_BOLD = "a-otf-futo-go-b101-pro-bold";
        public static readonly string A_OTF_GOTHIC_BBB_PRO_MEDIUM = "a-otf-gothic-bbb-pro-medium";
        public static readonly string A_OTF_GOTHIC_MB101_PRO_B = "a-otf-gothic-mb101-pro-b";
        public static readonly string A_OTF_GOTHIC_MB101_PRO_DB = "a-otf-gothic-mb101-pro-db";
        public static readonly string A_OTF_MIDASHI_GO_MB1_STD_DEBOLD = "a-otf-midashi-go-mb1-std-debold";
        public static readonly string A_OTF_MIDASHI_GO_MB31_PRO_MB31 = "a-otf-midashi-go-mb31-pro-mb31";
        public static readonly string A_OTF_REIMIN_PRO_R = "a-otf-reimin-pro-r";
        public static readonly string A_OTF_RYUMIN_PRO_L_KL = "a-otf-ryumin-pro-l-kl";
        public static readonly string A_OTF_RYUMIN_PRO_R_KL = "a-otf-ryumin-pro-r-kl";
        public static readonly string MO_CLEARTONE_SG_DEMIBOLD = "mo-cleartone-sg-demibold";
        public static readonly string MOT_MO_CITRINE_PRO_MEDIUM = "mot-mo-citrine-pro-medium";
        public static readonly string PIETRO_TEXT_REGULAR = "pietro-text-regular";
        public static readonly string PRELUDE_MEDIUM = "prelude-medium";
        public static readonly string VIBE_BOLD = "vibe-bold";
        public static readonly string VIBE_COMPRESSED_BOLD = "vibe-compressed-bold";
        public static readonly string WEARABLESANS_REGULAR = "wearablesans-regular";

        /// <summary>
        /// These aliases are not listed in Init. Each one holds a value from the first group, so
        /// looking it up finds that font's preloaded cache entry rather than a separate file.
        /// </summary>
        public static readonly string GOTHAM_BOOK = "prelude-medium";
        public static readonly string HOEFLER_TXT_ROMAN = "pietro-text-regular";
        public static readonly string KNOCKOUT_51_MIDDLEWEIGHT = "vibe-bold";
        public static readonly string TUNGSTEN_SEMIBOLD = "vibe-compressed-bold";
        public static readonly string VERLAG_BOLD = "mot-mo-citrine-pro-medium";
        public static readonly string WHITNEY_BOOK = "wearablesans-regular";
        public static readonly string WHITNEY_SEMIBOLD = "mo-cleartone-sg-demibold";
        /// <summary>
        /// Holds the same value as WHITNEY_SEMIBOLD, so both names resolve to one font and one
        /// cache entry.
        /// </summary>
        public static readonly string WHITNEY_SEMIBOLD_TABULAR_NUMBER = "mo-cleartone-sg-demibold";
    }
}
