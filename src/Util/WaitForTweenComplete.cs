// Coroutine wait that lasts while a LeanTween tween is running.
using UnityEngine;

namespace LyricSpeaker.Util {
    public class WaitForTweenComplete : CustomYieldInstruction {
        private readonly int _id;

        public WaitForTweenComplete(LTDescr tween) : this(tween.id) {
        }

        public WaitForTweenComplete(int id) {
            _id = id;
        }

        public override bool keepWaiting {
            // Ends once LeanTween no longer reports the id as tweening, so an id already finished
            // ends the wait at once.
            get { return LeanTween.isTweening(_id); }
        }
    }
}
