/*
 * Lets a MoonSharp script closure serve as a LeanTween start, update or complete callback. Each
 * overload wraps the closure in a C# delegate that calls it and logs a ScriptRuntimeException as a
 * warning, so a script error does not propagate out of the callback. Other exception types are not
 * caught.
 */
using log4net;
using MoonSharp.Interpreter;
using UnityEngine;

namespace LyricSpeaker.MotionScript {
    public static class LTDescrExtension {
        private static readonly ILog log = LogManager.GetLogger(typeof(LTDescrExtension));
        
        public static LTDescr setOnStart(this LTDescr desc, Closure closure) {
            return desc.setOnStart(() => {
                try {
                    closure.Call();
                } catch (ScriptRuntimeException e) {
                    log.Warn(e.DecoratedMessage);
                }
            });
        }
        
        public static LTDescr setOnUpdate(this LTDescr desc, Closure closure) {
            // The update wrapper passes the tween's current float value to the closure as its only
            // argument.
            return desc.setOnUpdate((float t) => {
                try {
                    closure.Call(t);
                } catch (ScriptRuntimeException e) {
                    log.Warn(e.DecoratedMessage);
                }
            });
        }

        public static LTDescr setOnComplete(this LTDescr desc, Closure closure) {
            return desc.setOnComplete(() => {
                try {
                    closure.Call();
                } catch (ScriptRuntimeException e) {
                    log.Warn(e.DecoratedMessage);
                }
            });
        }

    }
}
