/*
 * Lets a MoonSharp script closure serve as a LeanTween start, update or complete callback. Each
 * method wraps the closure in a delegate that calls it and logs a ScriptRuntimeException as a
 * warning, so a failing script does not stop the tween. Other exception types are not caught. The
 * same descriptor is returned so calls can be chained.
 */
using log4net;
using MoonSharp.Interpreter;
using UnityEngine;

namespace LyricSpeaker.MotionScript
{
    public static class LTDescrExtension
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(LTDescrExtension));

        public static LTDescr setOnStart(this LTDescr desc, Closure closure) {
            desc.setOnStart(() => {
                try {
                    closure.Call();
                }
                catch (ScriptRuntimeException e) {
                    log.Warn(e.DecoratedMessage);
                }
            });

            return desc;
        }

        public static LTDescr setOnUpdate(this LTDescr desc, Closure closure) {
            desc.setOnUpdate((t) => {
                try {
                    // Passes the tween's current value as the closure's only argument.
                    closure.Call(t);
                }
                catch (ScriptRuntimeException e) {
                    log.Warn(e.DecoratedMessage);
                }
            });
            return desc;
        }

        public static LTDescr setOnComplete(this LTDescr desc, Closure closure) {
            desc.setOnComplete(() => {
                try {
                    closure.Call();
                }
                catch (ScriptRuntimeException e) {
                    log.Warn(e.DecoratedMessage);
                }
            });

            return desc;
        }
    }
}
