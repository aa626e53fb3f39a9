// The term class I2 Localization generates: one property per term the scripts use, read from Resources/Terms.json.
namespace I2.Loc
{
    /// <summary>
    /// Each nested class groups the terms whose key starts with its own name and a slash, so
    /// PauseMenu.Deaths asks for PauseMenu/Deaths. The key is the string literal and is not taken
    /// from the property name, so renaming a property leaves the lookup as it was, while a typo in
    /// a literal makes the property ask for a different term.
    /// </summary>
    public static class ScriptLocalization
    {
        /// <summary>
        /// Every getter calls GetTranslation again on each read and keeps nothing, so a string read
        /// after the language changes comes from whatever the manager returns then. A caller that
        /// stores the result keeps the old text.
        /// </summary>
        public static class PauseMenu
        {
            public static string Atomiks { get { return LocalizationManager.GetTranslation("PauseMenu/Atomiks"); } }
            public static string Deaths { get { return LocalizationManager.GetTranslation("PauseMenu/Deaths"); } }
            /// <summary>
            /// Incomplete and Locked are separate terms, and the caller chooses which one to read.
            /// </summary>
            public static string Incomplete { get { return LocalizationManager.GetTranslation("PauseMenu/Incomplete"); } }
            public static string Locked { get { return LocalizationManager.GetTranslation("PauseMenu/Locked"); } }
            public static string NoSelectTrial { get { return LocalizationManager.GetTranslation("PauseMenu/NoSelectTrial"); } }
            public static string Select { get { return LocalizationManager.GetTranslation("PauseMenu/Select"); } }
        }

        /// <summary>
        /// The Demo section has two keys, one for a level and one for a world.
        /// </summary>
        public static class Demo
        {
            public static string LockedLevel { get { return LocalizationManager.GetTranslation("Demo/LockedLevel"); } }
            public static string LockedWorld { get { return LocalizationManager.GetTranslation("Demo/LockedWorld"); } }
        }

        /// <summary>
        /// The MainMenu section holds eleven terms; adding one means adding a getter with its key
        /// here.
        /// </summary>
        public static class MainMenu
        {
            public static string AtomiksNeeded { get { return LocalizationManager.GetTranslation("MainMenu/AtomiksNeeded"); } }
            public static string Loading { get { return LocalizationManager.GetTranslation("MainMenu/Loading"); } }
            /// <summary>
            /// MarathonMode and MarathonModeOffline are two distinct keys, and the choice between
            /// them lies with the caller.
            /// </summary>
            public static string MarathonMode { get { return LocalizationManager.GetTranslation("MainMenu/MarathonMode"); } }
            public static string MarathonModeOffline { get { return LocalizationManager.GetTranslation("MainMenu/MarathonModeOffline"); } }
            /// <summary>
            /// The friends and global board titles are read separately.
            /// </summary>
            public static string MarathonTopFriends { get { return LocalizationManager.GetTranslation("MainMenu/MarathonTopFriends"); } }
            public static string MarathonTopGlobal { get { return LocalizationManager.GetTranslation("MainMenu/MarathonTopGlobal"); } }
            public static string Quit { get { return LocalizationManager.GetTranslation("MainMenu/Quit"); } }
            public static string ScavengerMode { get { return LocalizationManager.GetTranslation("MainMenu/ScavengerMode"); } }
            public static string Start { get { return LocalizationManager.GetTranslation("MainMenu/Start"); } }
            public static string TotalAtomiks { get { return LocalizationManager.GetTranslation("MainMenu/TotalAtomiks"); } }
            /// <summary>
            /// MainMenu/WorldUnlocked is a different key from Misc/WorldUnlock and
            /// Misc/NewWorldUnlocked, so all three must exist as terms.
            /// </summary>
            public static string WorldUnlocked { get { return LocalizationManager.GetTranslation("MainMenu/WorldUnlocked"); } }
        }

        /// <summary>
        /// The Misc section holds seventeen terms from different screens under one key prefix.
        /// </summary>
        public static class Misc
        {
            public static string HighScore { get { return LocalizationManager.GetTranslation("Misc/HighScore"); } }
            public static string LevelComplete { get { return LocalizationManager.GetTranslation("Misc/LevelComplete"); } }
            public static string LevelScore { get { return LocalizationManager.GetTranslation("Misc/LevelScore"); } }
            public static string MarathonEnd { get { return LocalizationManager.GetTranslation("Misc/MarathonEnd"); } }
            public static string MarathonUnlocked { get { return LocalizationManager.GetTranslation("Misc/MarathonUnlocked"); } }
            public static string NewHighScore { get { return LocalizationManager.GetTranslation("Misc/NewHighScore"); } }
            public static string NewModeUnlocked { get { return LocalizationManager.GetTranslation("Misc/NewModeUnlocked"); } }
            public static string NewWorldUnlocked { get { return LocalizationManager.GetTranslation("Misc/NewWorldUnlocked"); } }
            /// <summary>
            /// OmegaLevelUnlockText and OmegaLevelUnlocked differ only by their suffix, and each
            /// names its own term.
            /// </summary>
            public static string OmegaLevelUnlockText { get { return LocalizationManager.GetTranslation("Misc/OmegaLevelUnlockText"); } }
            public static string OmegaLevelUnlocked { get { return LocalizationManager.GetTranslation("Misc/OmegaLevelUnlocked"); } }
            public static string TotalScore { get { return LocalizationManager.GetTranslation("Misc/TotalScore"); } }
            /// <summary>
            /// The Trial terms come in pairs: TrialAtomiks and TrialDeaths, and then their Total
            /// forms.
            /// </summary>
            public static string TrialAtomiks { get { return LocalizationManager.GetTranslation("Misc/TrialAtomiks"); } }
            public static string TrialDeaths { get { return LocalizationManager.GetTranslation("Misc/TrialDeaths"); } }
            public static string TrialTotalAtomiks { get { return LocalizationManager.GetTranslation("Misc/TrialTotalAtomiks"); } }
            public static string TrialTotalDeaths { get { return LocalizationManager.GetTranslation("Misc/TrialTotalDeaths"); } }
            public static string ViaMenu { get { return LocalizationManager.GetTranslation("Misc/ViaMenu"); } }
            public static string WorldUnlock { get { return LocalizationManager.GetTranslation("Misc/WorldUnlock"); } }
        }

        /// <summary>
        /// These getters return the term's string like all the others; the section name only groups
        /// them and does not change the lookup.
        /// </summary>
        public static class Images
        {
            public static string ActCard { get { return LocalizationManager.GetTranslation("Images/ActCard"); } }
            public static string Widget { get { return LocalizationManager.GetTranslation("Images/Widget"); } }
        }
    }
}
