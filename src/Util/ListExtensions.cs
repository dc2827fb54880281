// Shuffling lists and arrays in place.
using System.Collections.Generic;

namespace LyricSpeaker.Util {
    public static class ListExtensions {
        // Fisher-Yates, with UnityEngine.Random.
        public static void Shuffle<T>(this IList<T> list) {
            for (var i = list.Count - 1; i > 0; i--) {
                // Range's int maximum is exclusive, so j runs over 0..i and the item may stay in
                // place; lists of zero or one item are unchanged.
                var j = UnityEngine.Random.Range(0, i + 1);
                var item = list[i];
                list[i] = list[j];
                list[j] = item;
            }
        }
    }
}
