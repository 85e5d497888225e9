// Stand-in for HOTween's EaseType and LoopType, with the easing curves written from their usual
// formulas. The game also picks eases in the Unity inspector, so the whole usual family is here.
using System;

namespace Holoville.HOTween {
	public enum EaseType {
		Linear,
		EaseInSine, EaseOutSine, EaseInOutSine,
		EaseInQuad, EaseOutQuad, EaseInOutQuad,
		EaseInCubic, EaseOutCubic, EaseInOutCubic,
		EaseInQuart, EaseOutQuart, EaseInOutQuart,
		EaseInQuint, EaseOutQuint, EaseInOutQuint,
		EaseInExpo, EaseOutExpo, EaseInOutExpo,
		EaseInCirc, EaseOutCirc, EaseInOutCirc,
		EaseInElastic, EaseOutElastic, EaseInOutElastic,
		EaseInBack, EaseOutBack, EaseInOutBack,
		EaseInBounce, EaseOutBounce, EaseInOutBounce
	}

	/// <summary>Restart jumps back to the start each loop, Yoyo plays every other loop backwards,
	/// Incremental starts each loop where the last ended and moves by the same amount again.</summary>
	public enum LoopType { Restart, Yoyo, Incremental }
}

namespace Holoville.HOTween.Core {
	internal static class Easing {
		const double back = 1.70158;

		/// <summary>Maps t in [0, 1] to the eased progress (0 at 0, 1 at 1; Back and Elastic overshoot).</summary>
		internal static double apply(EaseType type, double t) {
			switch (type) {
			case EaseType.EaseInSine: return 1 - Math.Cos(t * Math.PI / 2);
			case EaseType.EaseOutSine: return Math.Sin(t * Math.PI / 2);
			case EaseType.EaseInOutSine: return (1 - Math.Cos(t * Math.PI)) / 2;
			case EaseType.EaseInQuad: return power(t, 2, 0);
			case EaseType.EaseOutQuad: return power(t, 2, 1);
			case EaseType.EaseInOutQuad: return power(t, 2, 2);
			case EaseType.EaseInCubic: return power(t, 3, 0);
			case EaseType.EaseOutCubic: return power(t, 3, 1);
			case EaseType.EaseInOutCubic: return power(t, 3, 2);
			case EaseType.EaseInQuart: return power(t, 4, 0);
			case EaseType.EaseOutQuart: return power(t, 4, 1);
			case EaseType.EaseInOutQuart: return power(t, 4, 2);
			case EaseType.EaseInQuint: return power(t, 5, 0);
			case EaseType.EaseOutQuint: return power(t, 5, 1);
			case EaseType.EaseInOutQuint: return power(t, 5, 2);
			case EaseType.EaseInExpo: return inOut(expoIn, t, 0);
			case EaseType.EaseOutExpo: return inOut(expoIn, t, 1);
			case EaseType.EaseInOutExpo: return inOut(expoIn, t, 2);
			case EaseType.EaseInCirc: return inOut(circIn, t, 0);
			case EaseType.EaseOutCirc: return inOut(circIn, t, 1);
			case EaseType.EaseInOutCirc: return inOut(circIn, t, 2);
			case EaseType.EaseInElastic: return inOut(elasticIn, t, 0);
			case EaseType.EaseOutElastic: return inOut(elasticIn, t, 1);
			case EaseType.EaseInOutElastic: return inOut(elasticIn, t, 2);
			case EaseType.EaseInBack: return inOut(backIn, t, 0);
			case EaseType.EaseOutBack: return inOut(backIn, t, 1);
			case EaseType.EaseInOutBack: return inOut(backIn, t, 2);
			case EaseType.EaseInBounce: return inOut(bounceIn, t, 0);
			case EaseType.EaseOutBounce: return inOut(bounceIn, t, 1);
			case EaseType.EaseInOutBounce: return inOut(bounceIn, t, 2);
			default: return t;
			}
		}

		static double power(double t, int n, int mode) {
			return inOut(x => Math.Pow(x, n), t, mode);
		}

		/// <summary>mode 0 is the in curve itself, 1 its mirror (out), 2 in for the first half and
		/// out for the second.</summary>
		static double inOut(Func<double, double> easeIn, double t, int mode) {
			if (mode == 0) return easeIn(t);
			if (mode == 1) return 1 - easeIn(1 - t);
			return t < 0.5 ? easeIn(2 * t) / 2 : 1 - easeIn(2 - 2 * t) / 2;
		}

		static double expoIn(double t) { return t <= 0 ? 0 : Math.Pow(2, 10 * t - 10); }
		static double circIn(double t) { return 1 - Math.Sqrt(Math.Max(0, 1 - t * t)); }
		static double backIn(double t) { return t * t * ((back + 1) * t - back); }

		static double elasticIn(double t) {
			if (t <= 0 || t >= 1) return t <= 0 ? 0 : 1;
			return -Math.Pow(2, 10 * t - 10) * Math.Sin((10 * t - 10.75) * 2 * Math.PI / 3);
		}

		static double bounceIn(double t) {
			double u = 1 - t;
			const double k = 7.5625, d = 2.75;
			double o;
			if (u < 1 / d) o = k * u * u;
			else if (u < 2 / d) { u -= 1.5 / d; o = k * u * u + 0.75; }
			else if (u < 2.5 / d) { u -= 2.25 / d; o = k * u * u + 0.9375; }
			else { u -= 2.625 / d; o = k * u * u + 0.984375; }
			return 1 - o;
		}
	}
}
