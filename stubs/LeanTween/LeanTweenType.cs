// Stand-in for LeanTween's LeanTweenType (LeanTween is not part of this build): the ease names and Penner's easing equations.
using System;

/// <summary>
/// Unlike LeanTween's LeanTweenType, this stub has no easeSpring, punch, once, clamp or pingPong
/// members, so animationCurve has a smaller numeric value here than it has there.
/// </summary>
public enum LeanTweenType {
    notUsed,
    linear,
    easeOutQuad, easeInQuad, easeInOutQuad,
    easeInCubic, easeOutCubic, easeInOutCubic,
    easeInQuart, easeOutQuart, easeInOutQuart,
    easeInQuint, easeOutQuint, easeInOutQuint,
    easeInSine, easeOutSine, easeInOutSine,
    easeInExpo, easeOutExpo, easeInOutExpo,
    easeInCirc, easeOutCirc, easeInOutCirc,
    easeInBounce, easeOutBounce, easeInOutBounce,
    easeInBack, easeOutBack, easeInOutBack,
    easeInElastic, easeOutElastic, easeInOutElastic,
    animationCurve
}

// Maps a time ratio t in [0, 1] to an eased ratio (0 at 0, exactly 1 at 1).
internal static class LeanTweenEasing {
    private const double BackAmount = 1.70158;

    public static float Ease(LeanTweenType type, float ratio, float overshoot, float period) {
        if (ratio >= 1f) {
            return 1f;
        }
        if (ratio <= 0f) {
            return 0f;
        }
        double t = ratio;
        switch (type) {
            case LeanTweenType.easeInQuad: return (float)PowIn(t, 2);
            case LeanTweenType.easeOutQuad: return (float)PowOut(t, 2);
            case LeanTweenType.easeInOutQuad: return (float)PowInOut(t, 2);
            case LeanTweenType.easeInCubic: return (float)PowIn(t, 3);
            case LeanTweenType.easeOutCubic: return (float)PowOut(t, 3);
            case LeanTweenType.easeInOutCubic: return (float)PowInOut(t, 3);
            case LeanTweenType.easeInQuart: return (float)PowIn(t, 4);
            case LeanTweenType.easeOutQuart: return (float)PowOut(t, 4);
            case LeanTweenType.easeInOutQuart: return (float)PowInOut(t, 4);
            case LeanTweenType.easeInQuint: return (float)PowIn(t, 5);
            case LeanTweenType.easeOutQuint: return (float)PowOut(t, 5);
            case LeanTweenType.easeInOutQuint: return (float)PowInOut(t, 5);
            case LeanTweenType.easeInSine: return (float)(1 - Math.Cos(t * Math.PI / 2));
            case LeanTweenType.easeOutSine: return (float)Math.Sin(t * Math.PI / 2);
            case LeanTweenType.easeInOutSine: return (float)((1 - Math.Cos(t * Math.PI)) / 2);
            case LeanTweenType.easeInExpo: return (float)Math.Pow(2, 10 * t - 10);
            case LeanTweenType.easeOutExpo: return (float)(1 - Math.Pow(2, -10 * t));
            case LeanTweenType.easeInOutExpo:
                return (float)(t < 0.5 ? Math.Pow(2, 20 * t - 10) / 2 : (2 - Math.Pow(2, 10 - 20 * t)) / 2);
            case LeanTweenType.easeInCirc: return (float)(1 - Math.Sqrt(1 - t * t));
            case LeanTweenType.easeOutCirc: return (float)Math.Sqrt(1 - (t - 1) * (t - 1));
            case LeanTweenType.easeInOutCirc:
                return (float)(t < 0.5
                    ? (1 - Math.Sqrt(1 - 4 * t * t)) / 2
                    : (Math.Sqrt(1 - (2 - 2 * t) * (2 - 2 * t)) + 1) / 2);
            case LeanTweenType.easeInBounce: return (float)(1 - BounceOut(1 - t));
            case LeanTweenType.easeOutBounce: return (float)BounceOut(t);
            case LeanTweenType.easeInOutBounce:
                return (float)(t < 0.5 ? (1 - BounceOut(1 - 2 * t)) / 2 : (1 + BounceOut(2 * t - 1)) / 2);
            case LeanTweenType.easeInBack: return (float)BackIn(t, BackAmount * overshoot);
            case LeanTweenType.easeOutBack: return (float)(1 - BackIn(1 - t, BackAmount * overshoot));
            case LeanTweenType.easeInOutBack: {
                double s = BackAmount * overshoot * 1.525;
                return (float)(t < 0.5 ? BackIn(2 * t, s) / 2 : 1 - BackIn(2 - 2 * t, s) / 2);
            }
            case LeanTweenType.easeInElastic: return Elastic(1 - ElasticOut(1 - t, period), overshoot);
            case LeanTweenType.easeOutElastic: return Elastic(ElasticOut(t, period), overshoot);
            case LeanTweenType.easeInOutElastic:
                return Elastic(t < 0.5
                    ? (1 - ElasticOut(1 - 2 * t, period)) / 2
                    : (1 + ElasticOut(2 * t - 1, period)) / 2, overshoot);
            default: // linear, notUsed, animationCurve without a curve
                return ratio;
        }
    }

    private static double PowIn(double t, int p) {
        return Math.Pow(t, p);
    }

    private static double PowOut(double t, int p) {
        return 1 - Math.Pow(1 - t, p);
    }

    private static double PowInOut(double t, int p) {
        return t < 0.5 ? Math.Pow(2, p - 1) * Math.Pow(t, p) : 1 - Math.Pow(2 - 2 * t, p) / 2;
    }

    private static double BackIn(double t, double s) {
        return t * t * ((s + 1) * t - s);
    }

    private static double BounceOut(double t) {
        const double n = 7.5625, d = 2.75;
        if (t < 1 / d) {
            return n * t * t;
        }
        if (t < 2 / d) {
            t -= 1.5 / d;
            return n * t * t + 0.75;
        }
        if (t < 2.5 / d) {
            t -= 2.25 / d;
            return n * t * t + 0.9375;
        }
        t -= 2.625 / d;
        return n * t * t + 0.984375;
    }

    // Penner's elastic out with amplitude 1: a decaying sine wave around the end value.
    private static double ElasticOut(double t, float period) {
        if (t <= 0) {
            return 0;
        }
        if (t >= 1) {
            return 1;
        }
        double p = period > 0f ? period : 0.3;
        return Math.Pow(2, -10 * t) * Math.Sin((t - p / 4) * 2 * Math.PI / p) + 1;
    }

    // The overshoot scales how far the oscillation goes past either end (1 = Penner's curve).
    private static float Elastic(double v, float overshoot) {
        if (v > 1) {
            v = 1 + (v - 1) * overshoot;
        } else if (v < 0) {
            v *= overshoot;
        }
        return (float)v;
    }
}
