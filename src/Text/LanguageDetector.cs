// Picks the font-option key for a text: "ja" for Japanese, "*" (the default options) otherwise.
namespace LyricSpeaker.Text {
    public static class LanguageDetector {
        public static string Detect(string text) {
            if (text != null) {
                // A single kana or kanji anywhere makes the whole text "ja"; null or empty text
                // gives "*".
                foreach (var c in text) {
                    if (SDFFontSubsetAtlas.IsKana(c) || SDFFontSubsetAtlas.IsKanji(c)) {
                        return "ja";
                    }
                }
            }
            return "*";
        }
    }
}
