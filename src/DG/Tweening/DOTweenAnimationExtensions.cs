/*
 * Adds a type check that is true when the type equals tBase or derives from it, which IsSubclassOf
 * alone misses.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using DG.Tweening;

namespace DG.Tweening
{
    public static class DOTweenAnimationExtensions {
        public static bool IsSameOrSubclassOf(this System.Type t, System.Type tBase) {
            return t.IsSubclassOf(tBase) || t == tBase;
        }
    }
}
