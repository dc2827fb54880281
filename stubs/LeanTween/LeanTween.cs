// Stand-in for the LeanTween package (LeanTween is not part of this build): tweens made here are stepped once a frame by the engine stand-in's loop.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps every live tween in one static list, with ids counting up from 1. Push hooks Update and
/// Resetting into EngineLoop on first use, so tweens run even without init. Update steps each tween
/// that is not Done, giving a tween 0 seconds in the frame it was made; it logs and drops any tween
/// whose step throws, then removes the Done ones. Cancelling only marks a tween Done, so it is
/// skipped and removed at that frame's end. Resetting clears the list and unhooks.
/// </summary>
public static class LeanTween {
    private static readonly List<LTDescr> _tweens = new List<LTDescr>();
    private static int _lastId;
    private static bool _hooked;

    // The real package sizes its pools here; this one grows as needed, so only the frame hook is set up.
    public static void init(int maxSimultaneousTweens) {
        Hook();
    }

    public static LTDescr value(GameObject gameObject, float from, float to, float time) {
        return Push(gameObject, LTDescr.Kind.Value1, time, from, 0f, 0f, 0f, to, 0f, 0f, 0f);
    }

    public static LTDescr value(GameObject gameObject, Vector2 from, Vector2 to, float time) {
        return Push(gameObject, LTDescr.Kind.Value2, time, from.x, from.y, 0f, 0f, to.x, to.y, 0f, 0f);
    }

    public static LTDescr value(GameObject gameObject, Vector3 from, Vector3 to, float time) {
        return Push(gameObject, LTDescr.Kind.Value3, time, from.x, from.y, from.z, 0f, to.x, to.y, to.z, 0f);
    }

    public static LTDescr value(GameObject gameObject, Color from, Color to, float time) {
        return Push(gameObject, LTDescr.Kind.ValueColor, time, from.r, from.g, from.b, from.a, to.r, to.g, to.b, to.a);
    }

    public static LTDescr move(GameObject gameObject, Vector3 to, float time) {
        return Push(gameObject, LTDescr.Kind.Move, time, to);
    }

    public static LTDescr moveX(GameObject gameObject, float to, float time) {
        return Push(gameObject, LTDescr.Kind.MoveX, time, to);
    }

    public static LTDescr moveY(GameObject gameObject, float to, float time) {
        return Push(gameObject, LTDescr.Kind.MoveY, time, to);
    }

    public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time) {
        return Push(gameObject, LTDescr.Kind.MoveLocal, time, to);
    }

    public static LTDescr moveLocalX(GameObject gameObject, float to, float time) {
        return Push(gameObject, LTDescr.Kind.MoveLocalX, time, to);
    }

    public static LTDescr moveLocalY(GameObject gameObject, float to, float time) {
        return Push(gameObject, LTDescr.Kind.MoveLocalY, time, to);
    }

    public static LTDescr moveLocalZ(GameObject gameObject, float to, float time) {
        return Push(gameObject, LTDescr.Kind.MoveLocalZ, time, to);
    }

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time) {
        return Push(gameObject, LTDescr.Kind.Scale, time, to);
    }

    public static LTDescr scaleX(GameObject gameObject, float to, float time) {
        return Push(gameObject, LTDescr.Kind.ScaleX, time, to);
    }

    public static LTDescr scaleY(GameObject gameObject, float to, float time) {
        return Push(gameObject, LTDescr.Kind.ScaleY, time, to);
    }

    public static LTDescr scaleZ(GameObject gameObject, float to, float time) {
        return Push(gameObject, LTDescr.Kind.ScaleZ, time, to);
    }

    // Euler angles in degrees; each angle turns the short way from where it is when the tween starts.
    public static LTDescr rotate(GameObject gameObject, Vector3 to, float time) {
        return Push(gameObject, LTDescr.Kind.Rotate, time, to);
    }

    public static LTDescr rotateLocal(GameObject gameObject, Vector3 to, float time) {
        return Push(gameObject, LTDescr.Kind.RotateLocal, time, to);
    }

    public static LTDescr rotateX(GameObject gameObject, float to, float time) {
        return Push(gameObject, LTDescr.Kind.RotateX, time, to);
    }

    public static LTDescr rotateY(GameObject gameObject, float to, float time) {
        return Push(gameObject, LTDescr.Kind.RotateY, time, to);
    }

    public static LTDescr rotateZ(GameObject gameObject, float to, float time) {
        return Push(gameObject, LTDescr.Kind.RotateZ, time, to);
    }

    // Calls back after delayTime; tied to no object, so only cancel(id) ends it.
    public static LTDescr delayedCall(float delayTime, Action callback) {
        return Push(null, LTDescr.Kind.Delay, delayTime, 0f).setOnComplete(callback);
    }

    // Calls back after delayTime, unless the object is destroyed or cancel(gameObject) comes first.
    public static LTDescr delayedCall(GameObject gameObject, float delayTime, Action callback) {
        return Push(gameObject, LTDescr.Kind.Delay, delayTime, 0f).setOnComplete(callback);
    }

    public static void cancel(GameObject gameObject) {
        cancel(gameObject, false);
    }

    public static void cancel(GameObject gameObject, bool callOnComplete) {
        if ((object)gameObject == null) {
            return;
        }
        foreach (LTDescr tween in _tweens.ToArray()) {
            if (!tween.Done && ReferenceEquals(tween.Owner, gameObject)) {
                End(tween, callOnComplete);
            }
        }
    }

    public static void cancel(GameObject gameObject, int uniqueId) {
        LTDescr tween = Find(uniqueId);
        if (tween != null && (object)gameObject != null && ReferenceEquals(tween.Owner, gameObject)) {
            End(tween, false);
        }
    }

    public static void cancel(int uniqueId, bool callOnComplete) {
        LTDescr tween = Find(uniqueId);
        if (tween != null) {
            End(tween, callOnComplete);
        }
    }

    // True from the tween's creation (its delay included) until it completes or is cancelled.
    public static bool isTweening(int uniqueId) {
        return Find(uniqueId) != null;
    }

    public static bool isTweening(GameObject gameObject) {
        if ((object)gameObject == null) {
            return false;
        }
        foreach (LTDescr tween in _tweens) {
            if (!tween.Done && ReferenceEquals(tween.Owner, gameObject)) {
                return true;
            }
        }
        return false;
    }

    private static LTDescr Push(GameObject gameObject, LTDescr.Kind kind, float time, Vector3 to) {
        return Push(gameObject, kind, time, 0f, 0f, 0f, 0f, to.x, to.y, to.z, 0f);
    }

    private static LTDescr Push(GameObject gameObject, LTDescr.Kind kind, float time, float to) {
        return Push(gameObject, kind, time, 0f, 0f, 0f, 0f, to, 0f, 0f, 0f);
    }

    private static LTDescr Push(GameObject gameObject, LTDescr.Kind kind, float time,
                                float fromX, float fromY, float fromZ, float fromW,
                                float toX, float toY, float toZ, float toW) {
        Hook();
        var tween = new LTDescr(++_lastId, kind, gameObject, time, Time.frameCount);
        tween.SetFrom(fromX, fromY, fromZ, fromW);
        tween.SetTo(toX, toY, toZ, toW);
        _tweens.Add(tween);
        return tween;
    }

    private static LTDescr Find(int uniqueId) {
        foreach (LTDescr tween in _tweens) {
            if (!tween.Done && tween.id == uniqueId) {
                return tween;
            }
        }
        return null;
    }

    private static void End(LTDescr tween, bool callOnComplete) {
        tween.Done = true;
        if (!callOnComplete) {
            return;
        }
        try {
            tween.CallOnComplete();
        }
        catch (Exception e) {
            Debug.LogException(e);
        }
    }

    private static void Hook() {
        if (_hooked) {
            return;
        }
        _hooked = true;
        EngineLoop.AfterCoroutines += Update;
        EngineLoop.Resetting += OnResetting;
    }

    private static void OnResetting() {
        _tweens.Clear();
        EngineLoop.AfterCoroutines -= Update;
        EngineLoop.Resetting -= OnResetting;
        _hooked = false;
    }

    // Steps the tweens that existed when the frame's turn came; tweens made meanwhile start next frame.
    private static void Update() {
        int count = _tweens.Count;
        if (count == 0) {
            return;
        }
        int frame = Time.frameCount;
        float dt = Time.deltaTime;
        for (int i = 0; i < count && i < _tweens.Count; i++) {
            LTDescr tween = _tweens[i];
            if (tween.Done) {
                continue;
            }
            try {
                tween.Step(tween.CreatedFrame == frame ? 0f : dt);
            }
            catch (Exception e) {
                tween.Done = true;
                Debug.LogException(e);
            }
        }
        _tweens.RemoveAll(t => t.Done);
    }
}
