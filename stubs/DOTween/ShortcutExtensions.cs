// Stand-in of DOTween: DOScale moves a transform's scale over time on the frame loop; DOKill stops
// the target's tweens.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        class Tween
        {
            public Transform target;
            public Vector3 from;
            public float to;
            public float start;
            public float duration;
        }

        class Runner : MonoBehaviour
        {
            void Update()
            {
                foreach (Tween t in tweens.ToArray())
                {
                    float k = t.duration <= 0 ? 1 : Clamp01((Time.time - t.start) / t.duration);
                    if (t.target == null)
                    {
                        tweens.Remove(t);
                        continue;
                    }
                    // Scale changes linearly here, whereas DOTween's default ease is OutQuad;
                    // DOScale also returns nothing here, while DOTween's returns a Tweener.
                    t.target.localScale = new Vector3(t.from.x + (t.to - t.from.x) * k, t.from.y + (t.to - t.from.y) * k, t.from.z + (t.to - t.from.z) * k);
                    if (k >= 1)
                    {
                        tweens.Remove(t);
                    }
                }
            }
        }

        static List<Tween> tweens = new List<Tween>();
        static Runner runner;

        static float Clamp01(float value)
        {
            return value < 0 ? 0 : value > 1 ? 1 : value;
        }

        public static void DOScale(this Transform target, float endValue, float duration)
        {
            if (runner == null)
            {
                GameObject go = new GameObject("[DOTween]");
                Object.DontDestroyOnLoad(go);
                runner = go.AddComponent<Runner>();
            }
            tweens.Add(new Tween { target = target, from = target.localScale, to = endValue, start = Time.time, duration = duration });
        }

        public static void DOKill(this Component target)
        {
            tweens.RemoveAll(t => t.target == (Object)target);
        }
    }
}
