// Stand-in for LeanTween's LTDescr (LeanTween is not part of this build): one tween, its settings and its per-frame step.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Holds one tween's start, target and current values in four-float arrays shared by every kind:
/// one-number kinds use slot 0, vectors use slots 0 to 2, and colours use all four. LeanTween fills
/// the arrays when it makes the tween. Step runs once a frame: it counts down the delay, calls
/// onStart and reads any transform start values. It then eases the ratio of passed time to duration
/// and writes the result to the transform and the update callbacks. At the end it marks Done,
/// optionally destroys the object and calls onComplete.
/// </summary>
public class LTDescr {
    // What a tween drives; transform tweens read their start values when they start.
    internal enum Kind {
        Delay, Value1, Value2, Value3, ValueColor,
        Move, MoveX, MoveY, MoveLocal, MoveLocalX, MoveLocalY, MoveLocalZ,
        Scale, ScaleX, ScaleY, ScaleZ,
        Rotate, RotateLocal, RotateX, RotateY, RotateZ
    }

    private readonly int _id;
    private readonly Kind _kind;
    private readonly GameObject _gameObject;
    private readonly float[] _from = new float[4];
    private readonly float[] _to = new float[4];
    private readonly float[] _value = new float[4];
    private float _time;
    private float _delay;
    private float _passed;
    private bool _started;
    private LeanTweenType _easeType = LeanTweenType.linear;
    private AnimationCurve _curve;
    private float _overshoot = 1f;
    private float _period = 0.3f;
    private bool _destroyOnComplete;
    private Action _onStart;
    private Action _onComplete;
    private Action<float> _onUpdateFloat;
    private Action<Vector2> _onUpdateVector2;
    private Action<Vector3> _onUpdateVector3;
    private Action<Color> _onUpdateColor;

    internal LTDescr(int id, Kind kind, GameObject gameObject, float time, int createdFrame) {
        _id = id;
        _kind = kind;
        _gameObject = gameObject;
        _time = time;
        CreatedFrame = createdFrame;
    }

    // Frame in which the tween was made: that frame's time passed before it existed.
    internal int CreatedFrame { get; }

    internal bool Done { get; set; }

    internal GameObject Owner {
        get { return _gameObject; }
    }

    public int id {
        get { return _id; }
    }

    /// <summary>
    /// Here this is the same number as id, a plain creation count; the real LTDescr packs a pool
    /// slot and a reuse counter into its uniqueId.
    /// </summary>
    public int uniqueId {
        get { return _id; }
    }

    internal void SetFrom(float x, float y, float z, float w) {
        Set(_from, x, y, z, w);
    }

    internal void SetTo(float x, float y, float z, float w) {
        Set(_to, x, y, z, w);
    }

    public LTDescr setEase(LeanTweenType easeType) {
        _easeType = easeType;
        _curve = null;
        return this;
    }

    public LTDescr setEase(AnimationCurve easeCurve) {
        _easeType = LeanTweenType.animationCurve;
        _curve = easeCurve;
        return this;
    }

    public LTDescr setDelay(float delay) {
        _delay = delay;
        return this;
    }

    public LTDescr setTime(float time) {
        _time = time;
        return this;
    }

    public LTDescr setOvershoot(float overshoot) {
        _overshoot = overshoot;
        return this;
    }

    public LTDescr setPeriod(float period) {
        _period = period;
        return this;
    }

    public LTDescr setDestroyOnComplete(bool doesDestroy) {
        _destroyOnComplete = doesDestroy;
        return this;
    }

    public LTDescr setOnStart(Action onStart) {
        _onStart = onStart;
        return this;
    }

    public LTDescr setOnComplete(Action onComplete) {
        _onComplete = onComplete;
        return this;
    }

    // An untyped lambda that fits several of these overloads goes to the float one.
    [OverloadResolutionPriority(1)]
    public LTDescr setOnUpdate(Action<float> onUpdate) {
        _onUpdateFloat = onUpdate;
        return this;
    }

    public LTDescr setOnUpdate(Action<Vector2> onUpdate) {
        _onUpdateVector2 = onUpdate;
        return this;
    }

    public LTDescr setOnUpdate(Action<Vector3> onUpdate) {
        _onUpdateVector3 = onUpdate;
        return this;
    }

    public LTDescr setOnUpdate(Action<Color> onUpdate) {
        _onUpdateColor = onUpdate;
        return this;
    }

    internal void CallOnComplete() {
        if (_onComplete != null) {
            _onComplete();
        }
    }

    // One frame: wait out the delay, start (onStart, then start values), ease, apply, complete.
    internal void Step(float dt) {
        if ((object)_gameObject != null && _gameObject == null) {
            Done = true; // its object was destroyed: dropped without callbacks
            return;
        }
        if (!_started) {
            if (_delay > 0f) {
                _delay -= dt;
                if (_delay > 0f) {
                    return;
                }
                dt = -_delay;
                _delay = 0f;
            }
            _started = true;
            if (_onStart != null) {
                _onStart();
            }
            if (Done) {
                return;
            }
            ReadStart();
        }

        _passed += dt;
        float ratio = _time > 0f ? Math.Min(_passed / _time, 1f) : 1f;
        float eased = _curve != null ? _curve.Evaluate(ratio) : LeanTweenEasing.Ease(_easeType, ratio, _overshoot, _period);
        for (int i = 0; i < 4; i++) {
            _value[i] = eased == 1f ? _to[i] : _from[i] + (_to[i] - _from[i]) * eased;
        }
        Apply(_value);
        CallOnUpdate(_value, eased);
        if (ratio < 1f || Done) {
            return;
        }

        Done = true;
        if (_destroyOnComplete && (object)_gameObject != null) {
            UnityEngine.Object.Destroy(_gameObject);
        }
        CallOnComplete();
    }

    private void ReadStart() {
        Transform t = (object)_gameObject != null ? _gameObject.transform : null;
        switch (_kind) {
            case Kind.Move: SetFrom(t.position); break;
            case Kind.MoveX: _from[0] = t.position.x; break;
            case Kind.MoveY: _from[0] = t.position.y; break;
            case Kind.MoveLocal: SetFrom(t.localPosition); break;
            case Kind.MoveLocalX: _from[0] = t.localPosition.x; break;
            case Kind.MoveLocalY: _from[0] = t.localPosition.y; break;
            case Kind.MoveLocalZ: _from[0] = t.localPosition.z; break;
            case Kind.Scale: SetFrom(t.localScale); break;
            case Kind.ScaleX: _from[0] = t.localScale.x; break;
            case Kind.ScaleY: _from[0] = t.localScale.y; break;
            case Kind.ScaleZ: _from[0] = t.localScale.z; break;
            case Kind.Rotate: SetFrom(t.eulerAngles); ClosestAngles(3); break;
            case Kind.RotateLocal: SetFrom(t.localEulerAngles); ClosestAngles(3); break;
            case Kind.RotateX: _from[0] = t.eulerAngles.x; ClosestAngles(1); break;
            case Kind.RotateY: _from[0] = t.eulerAngles.y; ClosestAngles(1); break;
            case Kind.RotateZ: _from[0] = t.eulerAngles.z; ClosestAngles(1); break;
        }
    }

    private void Apply(float[] v) {
        if ((object)_gameObject == null) {
            return;
        }
        Transform t = _gameObject.transform;
        Vector3 p;
        switch (_kind) {
            case Kind.Move: t.position = new Vector3(v[0], v[1], v[2]); break;
            case Kind.MoveX: p = t.position; p.x = v[0]; t.position = p; break;
            case Kind.MoveY: p = t.position; p.y = v[0]; t.position = p; break;
            case Kind.MoveLocal: t.localPosition = new Vector3(v[0], v[1], v[2]); break;
            case Kind.MoveLocalX: p = t.localPosition; p.x = v[0]; t.localPosition = p; break;
            case Kind.MoveLocalY: p = t.localPosition; p.y = v[0]; t.localPosition = p; break;
            case Kind.MoveLocalZ: p = t.localPosition; p.z = v[0]; t.localPosition = p; break;
            case Kind.Scale: t.localScale = new Vector3(v[0], v[1], v[2]); break;
            case Kind.ScaleX: p = t.localScale; p.x = v[0]; t.localScale = p; break;
            case Kind.ScaleY: p = t.localScale; p.y = v[0]; t.localScale = p; break;
            case Kind.ScaleZ: p = t.localScale; p.z = v[0]; t.localScale = p; break;
            case Kind.Rotate: t.eulerAngles = new Vector3(v[0], v[1], v[2]); break;
            case Kind.RotateLocal: t.localEulerAngles = new Vector3(v[0], v[1], v[2]); break;
            case Kind.RotateX: p = t.eulerAngles; p.x = v[0]; t.eulerAngles = p; break;
            case Kind.RotateY: p = t.eulerAngles; p.y = v[0]; t.eulerAngles = p; break;
            case Kind.RotateZ: p = t.eulerAngles; p.z = v[0]; t.eulerAngles = p; break;
        }
    }

    // Float callbacks get the tweened number of one-number tweens, else the eased ratio.
    private void CallOnUpdate(float[] v, float eased) {
        if (_onUpdateFloat != null) {
            _onUpdateFloat(IsSingle() ? v[0] : eased);
        }
        if (_onUpdateVector2 != null) {
            _onUpdateVector2(new Vector2(v[0], v[1]));
        }
        if (_onUpdateVector3 != null) {
            _onUpdateVector3(new Vector3(v[0], v[1], v[2]));
        }
        if (_onUpdateColor != null) {
            _onUpdateColor(new Color(v[0], v[1], v[2], v[3]));
        }
    }

    private bool IsSingle() {
        switch (_kind) {
            case Kind.Delay:
            case Kind.Value2:
            case Kind.Value3:
            case Kind.ValueColor:
            case Kind.Move:
            case Kind.MoveLocal:
            case Kind.Scale:
            case Kind.Rotate:
            case Kind.RotateLocal:
                return false;
            default:
                return true;
        }
    }

    // Rotations take the short way round: each target angle is moved to within 180 degrees of its start.
    private void ClosestAngles(int count) {
        for (int i = 0; i < count; i++) {
            while (_to[i] - _from[i] > 180f) {
                _to[i] -= 360f;
            }
            while (_from[i] - _to[i] > 180f) {
                _to[i] += 360f;
            }
        }
    }

    private void SetFrom(Vector3 v) {
        Set(_from, v.x, v.y, v.z, 0f);
    }

    private static void Set(float[] a, float x, float y, float z, float w) {
        a[0] = x;
        a[1] = y;
        a[2] = z;
        a[3] = w;
    }
}
