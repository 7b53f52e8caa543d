// Stand-ins for DOTween (DG.Tweening) and HOTween (Holoville.HOTween): tweens and sequences that,
// once played, reach their end values at their times as frames pass and run their callbacks.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// The time line both tween libraries run on: actions at their times, then the completion callback.
internal class Timeline
{
    readonly List<KeyValuePair<float, Action>> steps = new List<KeyValuePair<float, Action>>();
    internal float duration;
    internal Action onUpdate, onComplete;
    float elapsed;
    bool playing;

    internal void Add(float at, Action action)
    {
        steps.Add(new KeyValuePair<float, Action>(at, action));
        duration = Math.Max(duration, at);
    }

    internal void Play()
    {
        if (!playing)
        {
            playing = true;
            Engine.tickers.Add(Tick);
            Tick(0f);
        }
    }

    internal void Stop()
    {
        playing = false;
        Engine.tickers.Remove(Tick);
    }

    internal void Restart()
    {
        Stop();
        elapsed = 0f;
        Play();
    }

    internal void Complete()
    {
        if (playing)
        {
            Tick(duration - elapsed);
        }
    }

    void Tick(float dt)
    {
        float from = elapsed;
        elapsed += dt;
        foreach (KeyValuePair<float, Action> step in steps.ToArray())
        {
            if (step.Key > from && step.Key <= elapsed || from == 0f && step.Key == 0f && dt == 0f)
            {
                step.Value();
            }
        }
        if (onUpdate != null)
        {
            onUpdate();
        }
        if (elapsed >= duration && playing)
        {
            Stop();
            if (onComplete != null)
            {
                onComplete();
            }
        }
    }
}

namespace DG.Tweening
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T value);
    public delegate void TweenCallback();

    public enum Ease
    {
        Linear,
        InQuad
    }

    public class Tween
    {
        internal readonly Timeline timeline = new Timeline();
    }

    public class Tweener : Tween
    {
        internal float duration;
        internal Action apply;
    }

    public class Sequence : Tween
    {
    }

    public static class DOTween
    {
        public static Sequence Sequence()
        {
            return new Sequence();
        }

        /// <summary>
        /// The getter is ignored and the setter runs once with the end value, only when this
        /// tweener's time is reached as a step of a Sequence it was appended to. DOTween instead
        /// moves the value gradually from the getter's value and plays a tween on its own by
        /// default.
        /// </summary>
        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            return new Tweener { duration = duration, apply = () => setter(endValue) };
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return new Tweener { duration = duration, apply = () => { Vector3 p = target.localPosition; p.x = endValue; target.localPosition = p; } };
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return new Tweener { duration = duration, apply = () => target.localScale = Vector3.one * endValue };
        }
    }

    public static class TweenSettingsExtensions
    {
        public static Sequence Append(this Sequence s, Tween t)
        {
            Tweener tweener = (Tweener)t;
            s.timeline.Add(s.timeline.duration + tweener.duration, tweener.apply);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            s.timeline.Add(s.timeline.duration + interval, () => { });
            return s;
        }

        public static T OnComplete<T>(this T t, TweenCallback callback) where T : Tween
        {
            t.timeline.onComplete = () => callback();
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback callback) where T : Tween
        {
            t.timeline.onUpdate = () => callback();
            return t;
        }

        /// <summary>
        /// The argument is ignored here, while in DOTween it decides whether the tween is killed
        /// once it completes.
        /// </summary>
        public static T SetAutoKill<T>(this T t, bool autoKill) where T : Tween
        {
            return t;
        }

        /// <summary>
        /// The ease is ignored here, because values jump to their end instead of moving gradually.
        /// </summary>
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            return t;
        }
    }

    public static class TweenExtensions
    {
        public static void Complete(this Tween t)
        {
            t.timeline.Complete();
        }

        public static T Play<T>(this T t) where T : Tween
        {
            t.timeline.Play();
            return t;
        }

        public static void Restart(this Tween t, bool includeDelay = true, float changeDelayTo = -1f)
        {
            t.timeline.Restart();
        }
    }
}

namespace Holoville.HOTween
{
    public enum EaseType
    {
        Linear
    }

    public interface IHOTweenComponent
    {
    }

    public class TweenDelegate
    {
        public delegate void TweenCallback();
    }

    public class ABSTweenComponent : IHOTweenComponent
    {
        internal readonly Timeline timeline = new Timeline();

        public void Play()
        {
            timeline.Play();
        }
    }

    public class Tweener : ABSTweenComponent
    {
    }

    public class Sequence : ABSTweenComponent
    {
        public float Insert(float time, IHOTweenComponent tween)
        {
            Tweener tweener = (Tweener)tween;
            tweener.timeline.Stop();
            // The inserted tweener is stopped, and its properties are set in one step at the
            // insert time plus its duration. In HOTween it would animate through the sequence
            // instead.
            timeline.Add(time + tweener.timeline.duration, () => tweener.timeline.onComplete());
            return timeline.duration;
        }

        public float AppendInterval(float interval)
        {
            timeline.Add(timeline.duration + interval, () => { });
            return timeline.duration;
        }

        public float AppendCallback(TweenDelegate.TweenCallback callback)
        {
            timeline.Add(timeline.duration, () => callback());
            return timeline.duration;
        }
    }

    public class TweenParms
    {
        internal readonly List<KeyValuePair<string, object>> props = new List<KeyValuePair<string, object>>();

        public TweenParms Prop(string property, object endValue)
        {
            props.Add(new KeyValuePair<string, object>(property, endValue));
            return this;
        }

        public TweenParms Id(string id)
        {
            return this;
        }

        public TweenParms Ease(EaseType ease, float amplitude, float period)
        {
            return this;
        }
    }

    public static class HOTween
    {
        public static Tweener To(object target, float duration, string property, object endValue)
        {
            return To(target, duration, new TweenParms().Prop(property, endValue));
        }

        // The tween sets each named property of its target by reflection when it ends.
        public static Tweener To(object target, float duration, TweenParms parms)
        {
            Tweener tweener = new Tweener();
            tweener.timeline.duration = duration;
            // The properties jump to their end values when the duration runs out, where HOTween
            // changes them gradually over that time.
            tweener.timeline.onComplete = () =>
            {
                foreach (KeyValuePair<string, object> prop in parms.props)
                {
                    target.GetType().GetProperty(prop.Key).SetValue(target, prop.Value);
                }
            };
            tweener.Play();
            return tweener;
        }
    }
}
