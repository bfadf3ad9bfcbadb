// Stand-in for the DOTween tweening library (DG.Tweening): the shortcuts the game calls. A hidden
// behaviour advances the tweens every frame; each takes its start value at its first update and
// eases linearly to its end.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public class Tweener
    {
        internal readonly UnityEngine.Object target;
        readonly float duration;
        readonly Func<Action<float>> begin;
        Action<float> apply;
        float elapsed;

        internal Tweener(UnityEngine.Object target, float duration, Func<Action<float>> begin)
        {
            this.target = target;
            this.duration = duration;
            this.begin = begin;
        }

        /// <summary>
        /// Advances the tween; false once it has reached its end.
        /// </summary>
        internal bool Step(float deltaTime)
        {
            if (apply == null)
            {
                apply = begin();
            }
            elapsed += deltaTime;
            // Progress runs linearly here, while DOTween itself eases with OutQuad by default.
            apply(duration > 0f ? Mathf.Clamp01(elapsed / duration) : 1f);
            return elapsed < duration;
        }

        internal void Complete()
        {
            elapsed = duration;
            Step(0f);
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return TweenRunner.Add(target, duration, () =>
            {
                Vector3 start = target.position;
                return t => target.position = Vector3.Lerp(start, endValue, t);
            });
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
        {
            return target.DORotateQuaternion(Quaternion.Euler(endValue), duration);
        }

        public static Tweener DORotateQuaternion(this Transform target, Quaternion endValue, float duration)
        {
            return TweenRunner.Add(target, duration, () =>
            {
                Quaternion start = target.rotation;
                return t => target.rotation = Quaternion.Lerp(start, endValue, t);
            });
        }

        public static Tweener DOFade(this Image target, float endValue, float duration)
        {
            return TweenRunner.Add(target, duration, () =>
            {
                float start = target.color.a;
                return t => target.color = new Color(target.color.r, target.color.g, target.color.b, Mathf.Lerp(start, endValue, t));
            });
        }

        /// <summary>
        /// Jumps every tween of the target to its end; returns how many there were.
        /// </summary>
        public static int DOComplete(this Transform target)
        {
            return TweenRunner.Complete(target);
        }
    }

    class TweenRunner : MonoBehaviour
    {
        static TweenRunner instance;
        static readonly List<Tweener> tweens = new List<Tweener>();

        internal static Tweener Add(UnityEngine.Object target, float duration, Func<Action<float>> begin)
        {
            if (!instance)
            {
                tweens.Clear();
                GameObject go = new GameObject("[DOTween]");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<TweenRunner>();
            }
            Tweener tween = new Tweener(target, duration, begin);
            tweens.Add(tween);
            return tween;
        }

        internal static int Complete(UnityEngine.Object target)
        {
            List<Tweener> done = tweens.FindAll(t => t.target == target);
            foreach (Tweener tween in done)
            {
                tween.Complete();
                tweens.Remove(tween);
            }
            return done.Count;
        }

        void Update()
        {
            foreach (Tweener tween in tweens.ToArray())
            {
                if (!tween.target || !tween.Step(Time.deltaTime))
                {
                    tweens.Remove(tween);
                }
            }
        }
    }
}
